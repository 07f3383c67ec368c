using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Cleanup;
using InstallerUI;
using talnenia.InstallerCommon;

namespace InstallerExample
{
    /// <summary>
    /// The installer program's part: makes the window for a product and version, hands it its
    /// callbacks, shows the conflict screen when a conflicting product is installed and the install
    /// screen otherwise, and runs it.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new Application();
            var brand = new Brand { ProductID = Brand.Products.SMStd.ProductId };
            var window = new InstallerWindow(brand.ProductName, "22.5");
            var progress = new talnenia.InstallerCommon.Cleanup();
            progress.CleanupEvent += window.ControlEventCallback;

            window.InitializeLocale(new Locale("en"));
            window.InitializeLogCallback(text => Console.WriteLine(text));
            window.Initialize_ClosedCallback((sender, args) => app.Shutdown());
            window.InitializeInstallCallback((isUpgrade, installPath, oldPath) =>
            {
                // Stands in for the installer's work, reporting its progress to the window.
                for (int percent = 20; percent <= 100; percent += 20)
                {
                    Thread.Sleep(500);
                    progress.RaiseCleanupEvent("Installing to " + installPath, percent, 7, true);
                }
                return 0;
            });
            window.InitializeUninstallCallback(uninstallP360 => 0);
            window.InitializeUI(false);

            InstallProduct conflicting = CleanupControl.AuditSystem().DetectedProducts
                .FirstOrDefault(p => talnenia.InstallerCommon.Cleanup.ConflictingProducts.Contains(p.DisplayName));
            if (conflicting != null)
            {
                window.InitializeConflictingProductScreen(conflicting.DisplayName);
            }
            else
            {
                window.InitializeInstallScreen1();
            }

            app.Run(window);
        }
    }
}
