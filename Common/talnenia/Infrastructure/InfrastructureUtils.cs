using System;
using System.Diagnostics;

namespace talnenia.Infrastructure
{
    public static class InfrastructureUtils
    {
        /// <summary>The product's tray program.</summary>
        public const string TrayAppName = "SystemMechanicTray";

        /// <summary>Ends the product's tray program if it runs, waiting up to 5 seconds for each copy.</summary>
        public static void StopTrayApp()
        {
            foreach (Process tray in Process.GetProcessesByName(TrayAppName))
            {
                try
                {
                    tray.Kill();
                    tray.WaitForExit(5000);
                }
                catch (Exception)
                {
                    // It ended by itself, or cannot be ended: the install goes on.
                }
                finally
                {
                    tray.Dispose();
                }
            }
        }
    }
}
