namespace DSAUtility
{
    /// <summary>
    /// Entry point to the shared utility controllers.
    /// </summary>
    public static class DsaUtility
    {
        /// <summary>
        /// Both return one shared instance for the whole process.
        /// </summary>
        public static LoggingController Logging => LoggingController.GetInstance();

        public static WebController Web => WebController.GetInstance();
    }
}
