// Stand-in for vsecapi, the COM classes of a third party's AV engine (not on these machines, and
// there is no COM here). The engine lives in %CommonProgramFiles%\CommTouch\Antivirus5 (the
// environment variable CommonProgramFiles names the folder above it) and is installed when its
// aivse000.dll is there. It keeps the version of the definitions it holds in defs.version; a
// definitions file carries its version on its first line, and applying it brings the engine to
// that version.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace vsecapi
{
    public class CVSEScannerClass
    {
        // REGDB_E_CLASSNOTREG: the engine's classes are not registered.
        private const int NotInstalled = unchecked((int)0x80040154);
        private bool initialized;

        internal static string EngineFolder =>
            Path.Combine(Environment.GetEnvironmentVariable("CommonProgramFiles") ?? string.Empty, "CommTouch", "Antivirus5");

        private static string VersionFile => Path.Combine(EngineFolder, "defs.version");

        internal static void EnsureInstalled()
        {
            if (!File.Exists(Path.Combine(EngineFolder, "aivse000.dll")))
            {
                throw new COMException("The AV engine is not installed.", NotInstalled);
            }
        }

        public void Initialize()
        {
            EnsureInstalled();
            initialized = true;
        }

        public void UnInitialize()
        {
            initialized = false;
        }

        public ulong GetDefinitionsVersion()
        {
            CheckInitialized();
            return File.Exists(VersionFile) ? ulong.Parse(File.ReadAllText(VersionFile).Trim(), CultureInfo.InvariantCulture) : 0;
        }

        public void UpdateDefinitions(string definitionsFile)
        {
            CheckInitialized();
            string firstLine;
            using (var reader = new StreamReader(definitionsFile))
            {
                firstLine = reader.ReadLine();
            }
            if (!ulong.TryParse(firstLine?.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out ulong version))
            {
                throw new COMException("Not a definitions file: " + definitionsFile);
            }
            File.WriteAllText(VersionFile, version.ToString(CultureInfo.InvariantCulture));
        }

        private void CheckInitialized()
        {
            if (!initialized)
            {
                throw new COMException("The scanner is not initialized.");
            }
        }
    }

    public class CVSEActiveProtectionClass
    {
        public void Initialize()
        {
            CVSEScannerClass.EnsureInstalled();
        }

        public void UnInitialize()
        {
        }
    }
}
