namespace talnenia.Common
{
    public static class CommonConstants
    {
        // The AV engine's Windows Installer product codes. Their real values are not known here:
        // both are placeholders.
        public const string CyrenGuid64 = "{00000000-0000-0000-0000-000000000064}";
        public const string CyrenGuid32 = "{00000000-0000-0000-0000-000000000032}";
    }
}
