namespace CVReportSearch
{
    /// <summary>
    /// The level argument of EvEventLogger.DebugLvl, from the most to the least important.
    /// </summary>
    public static class RPTLOGGER
    {
        public const int LOG_ERROR = 0;
        public const int LOG_DEFAULT = 1;
        public const int LOG_TRACING = 2;
        public const int LOG_VERBOSE = 3;
    }
}
