/*
 * Holds the message the exports put in gcErrormessage when they are handed a connection that is
 * not open.
 */
namespace Ldcommon
{
    public static class CommonFunctions
    {
        public const string msConnstate_notopen = "The database connection is not open.";
    }
}
