namespace BLL
{
    /// <summary>
    /// Texts shared by the business-logic classes for their error messages and error log.
    /// </summary>
    public static class BusinessLogicLayer
    {
        // The line part of a stack trace frame, such as ":line 123". LineTxt is the text before
        // the number.
        public const string FindLineNumber = @":line \d+";
        public const string LineTxt = ":line ";

        public const string ErrorLogSource = "Greek";
        public const string MessageTitle = "Greek";

        public const string GeneralErr1 = "Error: ";
        public const string GeneralErr2 = "Method: ";
        public const string GeneralErr3 = ", line: ";
    }
}
