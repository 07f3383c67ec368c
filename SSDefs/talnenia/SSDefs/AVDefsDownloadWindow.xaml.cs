using System;
using System.ComponentModel;
using System.Windows;
using System.Timers;
using talnenia.Common;
using talnenia.Common.EASLicensing;
using talnenia.Controller;
using talnenia.Controller.Entitlement;
using talnenia.Controller.SQLite;
using talnenia.Infrastructure;
using talnenia.Resources;
using Microsoft.ApplicationInsights;
using Microsoft.Practices.Prism.Logging;
using SMCommon;
using Application = System.Windows.Application;


namespace talnenia.SSDefs
{
    /// <summary>
    /// Interaction logic for AVDefsDownloadWindow
    /// </summary>
    public sealed partial class AVDefsDownloadWindow : Window
    {
        private readonly AVDownloader downloader = new AVDownloader();
        private BackgroundWorker backgroundInstaller;
        private bool m_downloadDefs;
        private bool m_installAVEngine;

        private bool m_unInstallAVEngine;

        public AVDefsDownloadWindow(bool isDownloadDefs, bool isInstallAVEngine, bool isUninstallAVEngine)
        {
            InitializeComponent();
            m_downloadDefs = isDownloadDefs;
            m_installAVEngine = isInstallAVEngine;
            m_unInstallAVEngine = isUninstallAVEngine;

            Loaded += MainWindow_Loaded;
             

            // setup Background Installer
            backgroundInstaller = new BackgroundWorker();
            backgroundInstaller.DoWork += backgroundInstaller_DoWork;
            backgroundInstaller.RunWorkerCompleted += backgroundInstaller_RunWorkerCompleted;
            backgroundInstaller.WorkerReportsProgress = true;


            // show installing updates page
            InstallingUpdatesState.Visibility = Visibility.Visible;
            UpdateErrorState.Visibility = Visibility.Collapsed;

            if (Settings.UserData.SSShowProgressDuringAVUpdatesIsChecked && !m_unInstallAVEngine)
            {
                Show();
            }

            //Begin Downloading and Installing Newer AV defs
            backgroundInstaller.RunWorkerAsync();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // position to bottom right of screen
            var workingArea = SystemParameters.WorkArea;
            Left = workingArea.Right - Width;
            Top = workingArea.Bottom - Height;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() => Close());
            Environment.Exit(0);
        }

        private void btnHide_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() => Hide());
            if (UpdateErrorState.Visibility == Visibility.Visible)
            {
                Environment.Exit(0);
            }
        }

        private void backgroundInstaller_DoWork(object sender, DoWorkEventArgs e)
        {
            bool isSuccess = false;
            string Status = SMConstants.AVInstallFailed;
            try
            {
                if (m_downloadDefs && downloader.UpdateDefs())
                {
                    isSuccess= true;
                }

                else if  (m_installAVEngine)
                {
                    if  (downloader.InstallUpdateAVEngine())
                    {
                        isSuccess = downloader.UpdateDefs();
                        if (isSuccess)
                        {
                            Status = SMConstants.AVInstalled;
                        }
                    }
                   
                    downloader.UpdateAVUpdateStatus(Status);
                }

                else if (m_unInstallAVEngine)
                {
                    isSuccess = downloader.UnInstallAVEngine();
                    if (isSuccess)
                        Logging.Log("AV Engine uninstalled successfully", Category.Warn, Priority.Medium);
                }
            }
            catch (Exception ex)
            {
                Logging.Log("AV Defs Updated failed ", ex, Category.Exception, Priority.Medium, false);
            }

            if (isSuccess == false)
            {
                Dispatcher.Invoke(() => 
                {
                    InstallingUpdatesState.Visibility = Visibility.Collapsed;
                    UpdateErrorState.Visibility = Visibility.Visible;
                });
            }
        }

        private void backgroundInstaller_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A shown error page stays until the user closes or hides it; otherwise the app closes now.
            Dispatcher.Invoke(() =>
            {
                if (!IsVisible || UpdateErrorState.Visibility != Visibility.Visible)
                    btnClose_Click(null, null);
            });
        }

    }
}
