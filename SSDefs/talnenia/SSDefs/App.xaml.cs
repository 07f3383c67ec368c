using System;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using talnenia.Common;
using talnenia.Controller;
using talnenia.Controller.Entitlement;
using talnenia.Controller.SQLite;
using talnenia.Infrastructure;
using talnenia.Resources;
using Microsoft.Practices.Prism.Logging;
using SMCommon;
using Timer = System.Timers.Timer;


namespace talnenia.SSDefs
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed partial class App : Application, IDisposable
    {
        public static AppCommandLine Commands;

        private Timer m_UpdaterTimer;

        public App()
        {
            // An unhandled exception ends the process. Debug logging is forced on so the exception
            // gets written, then telemetry is flushed, and after two seconds the process exits
            // with code 1.
            AppDomain.CurrentDomain.UnhandledException +=
                delegate (object sender, UnhandledExceptionEventArgs eventArgs)
                {
                    Controller.Controller.IsDebugLog = true;
                    Logging.Log((Exception) eventArgs.ExceptionObject, Category.Exception, Priority.Medium);
                    Telemetry.Active.Flush();
                    Thread.Sleep(2000);

                    Environment.Exit(1);
                };


            // Only the inner exception is logged, and it is null when the task exception has none.
            // The process is not ended here.
            TaskScheduler.UnobservedTaskException +=
                delegate (object sender, UnobservedTaskExceptionEventArgs ex)
                {
                    Controller.Controller.IsDebugLog = true;
                    Logging.Log(ex.Exception?.InnerException, Category.Exception, Priority.Medium );
                    Telemetry.Active.Flush();
                };

            // Environment.Exit raises ProcessExit, so every Close() also passes through this flush
            // and the two-second wait.
            AppDomain.CurrentDomain.ProcessExit += delegate(object sender, EventArgs e)
            {
                Telemetry.Active.Flush();
                Thread.Sleep(2000);
            };
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
        }

        /// <summary>
        /// This is a hard limit on run time: when UpdateWaitTime elapses, the process exits with
        /// code 0 whatever work is still going on.
        /// </summary>
        private void UpdateTimer()
        {
            // setup updater timer
            m_UpdaterTimer = new Timer(SystemShieldConstants.UpdateWaitTime);
            m_UpdaterTimer.Elapsed += UpdaterTimer_Elapsed;
            m_UpdaterTimer.Start();
        }

        /// <summary>
        /// This runs on a thread-pool thread, since the timer has no synchronizing object.
        /// </summary>
        private void UpdaterTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // stop updater timer
            if (m_UpdaterTimer != null)
            {
                m_UpdaterTimer.Stop();
                m_UpdaterTimer.Elapsed -= UpdaterTimer_Elapsed;
                m_UpdaterTimer.Dispose();
                m_UpdaterTimer = null;
            }

            Close();
        }

        /// <summary>
        /// Every path ends the process through Close() except the download, install and uninstall
        /// branch, which keeps running until its window or the updater timer ends it.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            bool isDownloadDefs = false;
            bool isInstallAVEngine = false;
            bool isUninstallAVEngine = false;
            bool checkAVEngine = false;

            try
            {
                Commands = new AppCommandLine();


                Commands.Validate(e.Args);


                Controller.Controller.IsDebugLog = Commands.IsDebugLog;

                // check for full screen
                if (CommonUtil.IsFullScreen())
                {
                    Close();
                }

                // This must come before IsServiceExpired is read below.
                EntitlementController.Initialize(false);

                // setup updater timer
                UpdateTimer();

                //Normal startup
                if (e.Args.Length > 0)
                {
                    var controller = Controller.Controller.Instance;
                    var dbController = UserDBController.Instance;
                    // Only the first argument selects the action, and it is matched without regard
                    // to case.
                    isDownloadDefs = e.Args[0].Equals(TaskSchedulerConstants.AVDefs, StringComparison.CurrentCultureIgnoreCase);
                    isInstallAVEngine = e.Args[0].Equals(SMConstants.InstallAVEngine, StringComparison.CurrentCultureIgnoreCase);
                    isUninstallAVEngine = e.Args[0].Equals(SMConstants.UnInstallAVEngine, StringComparison.CurrentCultureIgnoreCase);
                    checkAVEngine = e.Args[0].Equals(SMConstants.CheckAVEngine, StringComparison.CurrentCultureIgnoreCase);
                    SetLanguage();

                    if (EntitlementController.IsServiceExpired && !(isInstallAVEngine|| isDownloadDefs) )//expired service: only defs download or AV engine install may go on
                    {
                        Close();
                    }
                    base.OnStartup(e);

                    if (isDownloadDefs | isInstallAVEngine | isUninstallAVEngine)
                    {
                        // the download window does the work in the background and closes the app when done
                        new AVDefsDownloadWindow(isDownloadDefs, isInstallAVEngine,  isUninstallAVEngine);
                    }
                    else if (checkAVEngine)
                    {
                        // Creating and initializing both engine objects is the health check: any
                        // failure exits with code 1, and success exits with code 0.
                        try
                        {
                            var AIScan              = new vsecapi.CVSEScannerClass();
                            AIScan.Initialize();
                            var AISPlus             = new vsecapi.CVSEActiveProtectionClass();
                            AISPlus.Initialize();
                            AIScan.UnInitialize();
                            AISPlus.UnInitialize();

                            // This drops the COM references now instead of at finalization, just
                            // before the process exits.
                            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(AIScan);
                            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(AISPlus);
                        }
                        catch
                        {
                            Logging.Log("Av engine is broken. Force to reinstall", Category.Warn, Priority.Medium);
                            Environment.Exit(1);
                        }

                        Close();
                    }
                    else//Do not call downloadwindow, Close App immediately
                    {
                        Close();
                    }
                }
                else
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                Telemetry.Active.TrackException(ex);
                // Nothing was started, so the app would stay with no work and no window
                Close();
            }


            if (e.Args.Length == 0)
            {
                Close();
            }
        }

        /// <summary>
        /// Ends the process at once with exit code 0, so no code after a call runs.
        /// </summary>
        private void Close(int errorCode=0)
        {
            Environment.Exit(0);
        }
        private void SetLanguage()
        {
            try
            {
                // An empty setting gives English. A culture name that does not exist throws, and
                // the current UI culture is kept.
                string cultureCode = Settings.AppData.Language;
                //set default en
                if (string.IsNullOrEmpty(cultureCode))
                {
                    cultureCode = "en";
                }

                CultureManager.UICulture = new CultureInfo(cultureCode);
            }
            catch
            {
                //something is wrong - keep current culture
            }
        }

        public void Dispose()
        {
            // stop updater timer
            if (m_UpdaterTimer != null)
            {
                m_UpdaterTimer.Stop();
                m_UpdaterTimer.Dispose();
                m_UpdaterTimer = null;
            }
        }
    }
}
