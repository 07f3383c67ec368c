/*
 * Runs the installer window: it switches between full-screen panels (welcome, progress, uninstall,
 * offer, conflict, .NET prompt) by collapsing all but one, and runs the install, upgrade or
 * uninstall delegates on worker threads. Progress and status from those operations come back
 * through ControlEventCallback and ControlUninstallEventCallback, which marshal text and
 * percentages onto the UI thread. The host supplies behaviour through the Initialize* methods.
 * InitializeLocale and InitializeLogCallback must run before anything that reads Locale or calls
 * Log, because neither field is null-checked. The public Canceled flag tells the host whether the
 * user closed the window before installing started.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Diagnostics;
using System.Threading;

namespace InstallerUI
{
    public partial class InstallerWindow : Window
    {
        public delegate void ClosedCallback(object sender, EventArgs args);
        /// <summary>
        /// Parameters are the upgrade flag, the target folder and an old installation path; Install
        /// always passes false, InstallFolder and null.
        /// </summary>
        public delegate int InstallCallback(bool IsUpgrade, string InstallPath, string oldP360InstallationPath);
        public delegate void InstallDotNetCallback();
        public delegate void LogCallback(string text);
        public delegate string PlayaNextAcceptCallback();
        public delegate string PlayaNextDeclineCallback();
        public delegate int UninstallCallback(bool UNINSTALLP360);
        /// <summary>
        /// Install passes !thisProductInstalled as AddProductOnly, so an upgrade where this product
        /// is not yet present only adds it.
        /// </summary>
        public delegate int UpgradeCallback(bool AddProductOnly = false);

        /// <summary>
        /// Set only by InitializeUpgradeCallback; it makes Install call Execute_Upgrade instead of
        /// Execute_Install.
        /// </summary>
        bool isUpgrade;
        bool thisProductInstalled;
        /// <summary>
        /// Becomes true only after EnableChromeOffer has fully built the offer screen; it decides
        /// whether a finished install shows that screen or closes.
        /// </summary>
        bool PlayaNextOfferEnabled;
        string ProductName;
        string ProductVersion;
        talnenia.InstallerCommon.Locale Locale;
        InstallCallback Execute_Install;
        UpgradeCallback Execute_Upgrade;
        UninstallCallback Execute_Uninstall;
        LogCallback Log;
        ClosedCallback InstallerWindow_Closed;
        PlayaNextAcceptCallback Accept_PlayaNext;
        PlayaNextDeclineCallback Decline_PlayaNext;
        /// <summary>
        /// Progress ceiling advanced by LimitInstallProgress. Starting at 100, it lets the hold
        /// loop in ControlEventCallback exit immediately.
        /// </summary>
        int InstallProgressLimit = 100;
        /// <summary>
        /// Events at DebugLevel 4 or higher may be shown on screen, and at 6 or higher are logged.
        /// A level-5 event with Display set is shown but not logged.
        /// </summary>
        int VerboseDisplay = 4;
        int VerboseLog = 6;
        public bool Canceled = false;
        /// <summary>
        /// Used by LimitInstallProgress to bound its pause window; DisablePrivacySlide lowers it
        /// from 3 to 1.
        /// </summary>
        int adCount = 3;
        public string InstallFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "talnenia technologies", "System Mechanic");
        public InstallerWindow(string _productName, string _productVersion)
        {
            InitializeComponent();

            percentValue.Text = "0%";

            ProductName = _productName;
            ProductVersion = _productVersion;

            closeButton.Click += new RoutedEventHandler(OnClose);
            closeButton1.Click += new RoutedEventHandler(OnClose);
            closeButton2.Click += new RoutedEventHandler(OnClose);
            ConflictCloseButton.Click += new RoutedEventHandler(OnClose);
            closeButton_Copy.Click += new RoutedEventHandler(OnClose);
        }

        /// <summary>
        /// Canceled is set only while the welcome screen is visible, so closing from the progress,
        /// offer or other screens does not count as a cancel.
        /// </summary>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            if (screen1.IsVisible)
                Canceled = true;
            this.Close();
        }

        private async Task Install()
        {
           // Task.Run keeps the UI thread free so the Dispatcher.Invoke calls in the progress
           // callbacks can run while the delegate works.
           if (this.isUpgrade)
                await Task.Run(() => { return Execute_Upgrade.Invoke(!this.thisProductInstalled); });
           else { 
                await Task.Run(() => { return Execute_Install.Invoke(false, this.InstallFolder, null); });
            }
        }

        private async Task Uninstall(bool uninstallP360)
        {
            await Task.Run(() => { return Execute_Uninstall.Invoke(uninstallP360); });
        }

        private void ShowScreen(FrameworkElement screen)
        {
            // A null screen leaves the current visibility unchanged instead of collapsing every
            // panel.
            if (screen == null) return;

            screen1.Visibility = Visibility.Collapsed;
            screen2.Visibility = Visibility.Collapsed;
            UninstallScreen.Visibility = Visibility.Collapsed;
            GoogleInstallScreen.Visibility = Visibility.Collapsed;
            ConflictDetected.Visibility = Visibility.Collapsed;
            DotNetScreen.Visibility = Visibility.Collapsed;
            screen.Visibility = Visibility.Visible;
        }

        #region Control Event Handlers
        public void ControlEventCallback(object sender, talnenia.InstallerCommon.ControlEventArgs e)
        {
            // Log is called directly, so InitializeLogCallback must have run before any event
            // arrives.
            if (e.DebugLevel >= VerboseLog)
                Log(e.Text);

            if (e.Display && (e.DebugLevel >= VerboseDisplay))
            {
                // Dispatcher.Invoke marshals the update to the UI thread and blocks the caller
                // until it is applied.
                installInProgresstext.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => 
                {
                    installInProgresstext.Text = e.Text;
                }));
            }

            // A zero percent is skipped, so status-only events do not reset the displayed
            // percentage.
            if (e.Percent != 0)
            {
               Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.percentValue.Text = String.Format("{0}%", e.Percent);
                    }));
            }

            if (e.Percent >= 100)
            {
                // At 100% the callback holds the caller, repainting the capped value once a second
                // until InstallProgressLimit reaches 100. With the default of 100 it returns at
                // once.
                while (InstallProgressLimit < 100)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.percentValue.Text = String.Format("{0}%", InstallProgressLimit);
                    }));
                    Thread.Sleep(1000);
                }
            }
        }

        public void ControlUninstallEventCallback(object sender, talnenia.InstallerCommon.ControlEventArgs e)
        {
            if (e.Percent != 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.percentValue1.Text = String.Format("{0}%", e.Percent);
                }));
            }

            // Unlike ControlEventCallback, uninstall events are never displayed as text; they only
            // update percentValue1 and may be logged.
            if (e.DebugLevel >= VerboseLog)
                Log(e.Text);
        }
        #endregion

        #region Screen Initializers


        public void InitializeDotNetInstaller(InstallDotNetCallback installDotNet)
        {
            ShowScreen(DotNetScreen);
            // Yes runs the supplied .NET installer synchronously on the UI thread and then closes.
            // No just closes. Every call attaches another pair of handlers.
            DotNetYesButton.Click += new RoutedEventHandler(delegate (object sender, RoutedEventArgs args)
            {
                 installDotNet();
                 Close();
            });

            DotNetNoButton.Click += new RoutedEventHandler(delegate (object sender, RoutedEventArgs args)
            {
                 Close();
            });
        }


        public void InitializeInstallScreen1()
        {
            ShowScreen(screen1);
        }

        /// <summary>
        /// The (sender, RoutedEventArgs) signature lets it serve as a Click handler. Locale must
        /// already be set for the preparing text.
        /// </summary>
        private async void InitializeInstallScreen2(object sender, RoutedEventArgs e)
        {
            this.installInProgresstext.Text = Locale.GetString("ProgressInstallPreparing");

            ShowScreen(screen2);
            // The close button stays disabled while Install awaits. When it finishes, the offer
            // screen appears only if EnableChromeOffer succeeded, and otherwise the window closes.
            this.closeButton.IsEnabled = false;
            await Install();
            this.closeButton.IsEnabled = true;
            if (PlayaNextOfferEnabled)
                InitializeChromeInstallScreen();
            else
                this.Close();
        }

        private void InitializeChromeInstallScreen()
        {
            ShowScreen(GoogleInstallScreen);
        }

        public async void InitializeUninstallScreen(bool uninstallP360)
        {
            // The window closes automatically once the uninstall delegate returns.
            ShowScreen(UninstallScreen);
            this.closeButton.IsEnabled = false;
            await Uninstall(uninstallP360);
            this.closeButton.IsEnabled = true;
            this.Close();
        }

        private void ShiftMovingTranslatorLeft()
        {
        }

        /// <summary>
        /// Raises the ceiling by 3 and reschedules itself one second later through a Task.Delay
        /// continuation until it reaches 100. With adCount 3, ad is 89. Starting from 0 the ceiling
        /// passes 30 and 60, and at each it pauses about 4.35 s (435 × 10 ms); 90 is not below 89.
        /// With adCount 1, ad is 29 and no pause happens.
        /// </summary>
        private void LimitInstallProgress()
        {
            if (InstallProgressLimit >= 100)
                return;

            InstallProgressLimit += 3;

            int ad = -1 + (adCount * 30);
            try
            {
                if (InstallProgressLimit > 0 && InstallProgressLimit % 30 == 0 && InstallProgressLimit < ad)
                {
                    for (int j = 0; j < 435; ++j)
                    {
                        ShiftMovingTranslatorLeft();
                        Thread.Sleep(10);
                    }
                }
            }
            catch
            {
            }

            try
            {
                // The continuation is not awaited, so each step returns immediately and the chain
                // runs in the background.
                Task delayTask = Task.Delay(1000).ContinueWith((t) =>
                {
                    LimitInstallProgress();
                });
            }
            catch (Exception e) 
            {
                Log(String.Format("Error limiting install progress, install will fail: {0}", e));
            }
        }

        public void InitializeInstallCallback(InstallCallback callback)
        {
            Execute_Install = callback;
        }

        public void InitializeUpgradeCallback(UpgradeCallback callback, bool _thisProductInstalled = false)
        {

            // Besides selecting the upgrade path, this relabels the install button and agreement
            // text, so Locale must already be initialized.
            this.isUpgrade = true;
            this.thisProductInstalled = _thisProductInstalled;
            Execute_Upgrade = callback;
            this.installButton.Content = Locale.GetString("Update_Now");
            this.agreeText.Text = Locale.GetString("agreeTextUpdateNow");
        }

        public void InitializeUninstallCallback(UninstallCallback callback)
        {
            Execute_Uninstall = callback;
        }

        public void InitializeLogCallback(LogCallback log)
        {
            Log = log;
        }

        public void Initialize_ClosedCallback(ClosedCallback callback)
        {
            InstallerWindow_Closed = callback;
            // The host's callback is attached to the window's Closed event and so runs however the
            // window closes.
            this.Closed += new EventHandler(InstallerWindow_Closed);
        }

        public void InitializeConflictingProductScreen(string conflictingProduct)
        {
            // The {ConflictingProduct} placeholder in the localized string is replaced with the
            // supplied name.
            conflictingText.Text = Locale.GetString("ConflictTitle_TextBlock1").Replace("{ConflictingProduct}",conflictingProduct);
            ShowScreen(ConflictDetected);
        }

        public void InitializeUI(bool disablePPanel)
        {
            this.InstallerWindowDefaultGrid.Visibility = Visibility.Visible;
            this.MasterWindow.WindowStyle = WindowStyle.None;
            this.MasterWindow.Visibility = Visibility.Visible;

            // The window is borderless (WindowStyle.None), so each header grid is a drag handle
            // for DragMove.
            this.HeaderGrid.MouseLeftButtonDown += (sender, args) =>
            {
                DragMove();
            };

            this.HeaderGrid1.MouseLeftButtonDown += (sender, args) =>
            {
                DragMove();
            };

            this.HeaderGrid2.MouseLeftButtonDown += (sender, args) =>
            {
                DragMove();
            };

            this.HeaderGrid3.MouseLeftButtonDown += (sender, args) =>
            {
                DragMove();
            };

            // closeButton already has OnClose from the constructor; this adds a second handler
            // that also closes.
            this.closeButton.Click += (sender, args) =>
            {
                this.Close();
            };

            if (disablePPanel)
                DisablePrivacySlide();

            // For a product "X" at version "1.0" this yields "X 1.0 Installer", which is shown on
            // the window and on every screen's title.
            string calculatedTitle = String.Format("{0} {1} Installer", this.ProductName, this.ProductVersion);
            MasterWindow.Title = calculatedTitle;
            TitleInstall.Text = calculatedTitle;
            Title1.Text = calculatedTitle;
            Title2.Text = calculatedTitle;
            Title3.Text = calculatedTitle;
            TitleUninstall.Text = calculatedTitle;
            ProductNameText.Text = this.ProductName;
        }
        private void DisablePrivacySlide()
        {
            // Lowering adCount from 3 to 1 shrinks the pause window in LimitInstallProgress and
            // switches the subtitle to its no-privacy text.
            adCount = adCount - 2;
            subtitleText.Text = Locale.GetString("subtitleTextNoPrivacy");
        }

        public void EnableChromeOffer(String OfferXaml, PlayaNextAcceptCallback accept, PlayaNextDeclineCallback decline)
        {
            try
            {
                Log(String.Format("Checking If Chrome Installation Is Supported For This Country And Build: TRUE"));
                // The XAML must have a Grid root with elements named checkbox, acceptbutton,
                // skipbutton, eulaLink and privacyLink. A different root or a missing name throws,
                // and the catch logs it with the offer left disabled.
                Grid chromeOfferGrid = XamlReader.Parse(OfferXaml) as Grid;
  
                System.Windows.Controls.CheckBox checkbox = (System.Windows.Controls.CheckBox)chromeOfferGrid.FindName("checkbox");
                checkbox.Checked += new RoutedEventHandler(this.ChromeAcceptCheck);
                checkbox.Unchecked += new RoutedEventHandler(this.ChromeAcceptCheck);
                Button acceptChromeButton = (System.Windows.Controls.Button)chromeOfferGrid.FindName("acceptbutton");
                Button skipChromeButton = (System.Windows.Controls.Button)chromeOfferGrid.FindName("skipbutton");

                acceptChromeButton.Click += new RoutedEventHandler(this.InstallAcceptChromeOffer);
                skipChromeButton.Click += new RoutedEventHandler(this.InstallSkipChromeOffer);

                ((Hyperlink)chromeOfferGrid.FindName("eulaLink")).RequestNavigate += (sender, e) =>
                {
                    System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                };

                ((Hyperlink)chromeOfferGrid.FindName("privacyLink")).RequestNavigate += (sender, e) =>
                {
                    System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                };

                GoogleInstallScreen.Children.Clear();
                GoogleInstallScreen.Children.Add(chromeOfferGrid);
                // The parsed grid has its own name scope, so the buttons are registered on
                // GoogleInstallScreen for ChromeAcceptCheck's FindName to resolve them.
                GoogleInstallScreen.RegisterName("acceptbutton", acceptChromeButton);
                GoogleInstallScreen.RegisterName("skipbutton", skipChromeButton);
                Accept_PlayaNext = accept;
                Decline_PlayaNext = decline;
                PlayaNextOfferEnabled = true;
            }
            catch (Exception e)
            {
                Log(String.Format("Error Initializing Google Chrome Offer String: {0}",e));
            }
        }

        private void InstallSkipChromeOffer(object sender, RoutedEventArgs e)
        {
            try
            {
                Log("PlayaNext Offer Declined");
                // Exceptions from the decline delegate are swallowed so the window still closes.
                Decline_PlayaNext();
            }
            catch { }
            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                this.Close();
            }));
        }

        private void InstallAcceptChromeOffer(object sender, RoutedEventArgs e)
        {
            try
            {
                Log("PlayaNext Offer Accepted");
                Accept_PlayaNext();
                // The accept delegate runs on the UI thread, followed by a 4 s blocking wait
                // before the window closes.
                Thread.Sleep(4000);
            }
            catch { }
            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                this.Close();
            }));
        }

        private void ChromeAcceptCheck(object sender, RoutedEventArgs e)
        {
            try
            {
                ((Button)GoogleInstallScreen.FindName("acceptbutton")).IsEnabled = ((CheckBox)sender).IsChecked.Value;
            }
            catch { };
        }

        public void InitializeLocale(talnenia.InstallerCommon.Locale locale)
        {
            this.Locale = locale;
            // Applies localized strings to the whole default grid tree; this must precede any
            // Locale.GetString call elsewhere.
            Locale.InitializeGridTreeForLocale(this.InstallerWindowDefaultGrid);
        }
        #endregion

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            var uri = e.Uri.AbsoluteUri;
            // Links whose URI contains "IGNORED" are not opened. Handled is set either way, so no
            // link navigates inside the window.
            if (!uri.Contains("IGNORED"))
                Process.Start(new ProcessStartInfo(uri));
            e.Handled = true;
        }
    }
}
