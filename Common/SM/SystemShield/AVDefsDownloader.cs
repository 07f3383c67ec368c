using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Practices.Prism.Logging;
using talnenia.Infrastructure;
using vsecapi;

namespace SM.SystemShield
{
    /// <summary>Asks the AV engine for its definitions version and hands it downloaded definitions files.</summary>
    public sealed class AVDefsDownloader : IDisposable
    {
        private CVSEScannerClass scanner;

        /// <summary>Initializes the engine's scanner; false when the engine is not installed or broken.</summary>
        public bool Init()
        {
            try
            {
                var engine = new CVSEScannerClass();
                engine.Initialize();
                scanner = engine;
                return true;
            }
            catch (Exception ex)
            {
                Logging.Log("AV engine initialization failed: ", ex, Category.Exception, Priority.Medium, false);
                return false;
            }
        }

        public ulong GetDefVersion()
        {
            return scanner.GetDefinitionsVersion();
        }

        /// <summary>
        /// Applies the files in their order. A file that is not there is passed over. The engine is
        /// initialized first when Init was not called.
        /// </summary>
        public void UpdateDatFiles(string[] files)
        {
            if (scanner == null && !Init())
            {
                throw new InvalidOperationException("The AV engine is not available.");
            }
            foreach (string file in files)
            {
                if (File.Exists(file))
                {
                    scanner.UpdateDefinitions(file);
                }
                else
                {
                    Logging.Log("AV definitions file missing, not applied: " + file, Category.Warn, Priority.Medium);
                }
            }
        }

        public void Dispose()
        {
            if (scanner != null)
            {
                scanner.UnInitialize();
                if (Marshal.IsComObject(scanner))
                {
                    Marshal.FinalReleaseComObject(scanner);
                }
                scanner = null;
            }
        }
    }
}
