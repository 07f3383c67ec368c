namespace SMCommon
{
    /// <summary>The messages the main program takes over its messenger pipe, and SSDefs's verbs.</summary>
    public static class SMConstants
    {
        public const string AVDisplaySS = "AVDisplaySS";

        public const string InstallAVEngine = "InstallAVEngine";
        public const string UnInstallAVEngine = "UnInstallAVEngine";
        public const string CheckAVEngine = "CheckAVEngine";

        public const string AVInstallFailed = "AVInstallFailed";
        public const string AVInstalled = "AVInstalled";
        public const string AVDefsMessage = "AVDefsUpdated";
        public const string AVDefsFailedMessage = "AVDefsFailed";
    }
}
