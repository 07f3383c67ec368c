namespace SMCommon
{
    /// <summary>The messages the main program takes over its messenger pipe.</summary>
    public static class SMConstants
    {
        public const string AVDisplaySS = "AVDisplaySS";
    }
}
