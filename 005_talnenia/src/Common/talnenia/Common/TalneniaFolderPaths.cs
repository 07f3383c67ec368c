namespace talnenia.Common
{
    public static class TalneniaFolderPaths
    {
        /// <summary>The main program's file, installed beside WSC.exe.</summary>
        public const string SystemMechanicExecutableName = "SystemMechanic.exe";
    }
}
