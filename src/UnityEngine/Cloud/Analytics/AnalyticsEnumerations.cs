namespace UnityEngine.Cloud.Analytics
{
    /// <summary>
    /// Various results for analytics UnityAnalytics.CustomData calls.
    /// </summary>
    /// <see cref="UnityAnalytics.INFO_RESULT_STRINGS"/>
    /// <see cref="UnityAnalytics.RESULT_STRINGS"/>
    public enum AnalyticsResult
    {
        /// <summary>
        /// Data successfully recorded.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Analytics was not initialized.
        /// </summary>
        NotInitialized = 1,

        /// <summary>
        /// Analytics has been disabled by the game server.
        /// </summary>
        AnalyticsDisabled = 2,

        /// <summary>
        /// Call count per minute has been exceeded.
        /// </summary>
        TooManyItems = 3,

        /// <summary>
        /// Call size limit was reached.
        /// </summary>
        SizeLimitReached = 4,

        /// <summary>
        /// Call count per minute has been exceeded.
        /// </summary>
        TooManyRequests = 5,

        /// <summary>
        /// Invalid data was supplied.
        /// </summary>
        InvalidData = 6,

        /// <summary>
        /// Unsupported platform
        /// </summary>
        UnsupportedPlatform = 7
    }

    /// <summary>
    /// The log level used by the Unity Analytics service.
    /// Use UnityAnalytics.SetLogLevel to modify this property.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// No logging will occur.
        /// </summary>
        None = 0,

        /// <summary>
        /// Log errors. Errors will include invalid state and exception information.
        /// </summary>
        Error = 1,

        /// <summary>
        /// Log warnings. Warnings will include most errors, as well as information that
        /// may indicate out-of-order calls, or low memory situations.
        /// </summary>
        Warning = 2,

        /// <summary>
        /// Information logging. This level will log most messages, along with information
        /// about the status of various Analytics components.
        /// </summary>
        Info = 3,
    }

    /// <summary>
    /// Enumeration of sex property for user in the Unity service.
    /// </summary>
    public enum SexEnum { M, F, U };
}
