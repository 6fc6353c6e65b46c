namespace Belvinia
{
    /// <summary>
    /// Where the SDK talks to: the platform address and the application the game is registered as. The
    /// Controller fills them from its scene fields when it wakes up.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Address of the platform, ending with "/"; relative service paths are resolved against it.
        /// </summary>
        public static string BaseUri { get; set; }

        public static string ApplicationID { get; set; }

        public static bool IsLogEnabled { get; set; }

        /// <summary>
        /// With logging on, also keeps every engine log message in Log.PersistedEntries.
        /// </summary>
        public static bool IsLogPersisted { get; set; }
    }
}
