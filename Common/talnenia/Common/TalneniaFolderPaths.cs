using System;
using System.IO;

namespace talnenia.Common
{
    public static class TalneniaFolderPaths
    {
        /// <summary>The main program's file, installed beside WSC.exe.</summary>
        public const string SystemMechanicExecutableName = "SystemMechanic.exe";

        /// <summary>The product's folder for all users, under %ProgramData%.</summary>
        public static string AppDataFolder => Path.Combine(
            Environment.GetEnvironmentVariable("ProgramData") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "talnenia technologies",
            "System Mechanic");
    }
}
