namespace fecommon
{
    /// <summary>
    /// OliviaDateFormat writes a date as text and OracleDateMask reads that text back in SQL,
    /// so the two describe the same layout.
    /// </summary>
    public static class DataTypeFormats
    {
        public const string YyyyMmddDateString = "yyyyMMdd";
        public const string OliviaDateFormat = "yyyy-MM-dd HH:mm:ss";
        public const string OracleDateMask = "YYYY-MM-DD HH24:MI:SS";
    }
}
