using System;
using System.IO;
using talnenia.Common;

namespace SMCommon
{
    public static class SystemShieldConstants
    {
        /// <summary>How long SSDefs may run before its watchdog closes it: 30 minutes, in ms.</summary>
        public const double UpdateWaitTime = 30 * 60 * 1000;

        public const string SSDefsIni = "ssdefs.ini";
        public const string AVDefsIni = "avdefs.ini";
        public const string AVEngineIni = "avengine.ini";
        public const string AVEngineMSI = "avengine.msi";

        public static string DefsFolder => Path.Combine(TalneniaFolderPaths.AppDataFolder, "Defs");

        /// <summary>The AV engine's scanner, whose file version is the installed engine's.</summary>
        public static string AiscanPath => Environment.ExpandEnvironmentVariables(@"%CommonProgramFiles%\CommTouch\Antivirus5\aiscan.dll");

        public static string MSIExec => Path.Combine(Environment.SystemDirectory, "msiexec.exe");

        /// <summary>Installs, quietly and without a restart, the msi that AVDownloader downloads into the Updater folder.</summary>
        public static string AVEngineInstallCommandLine =>
            "/i \"" + Path.Combine(TalneniaFolderPaths.AppDataFolder, "Updater", AVEngineMSI) + "\" /qn /norestart";
    }
}
