/*
 * Backs a WPF launcher window. It fetches a JSON payload that lists the latest client files, login
 * servers and news, compares that payload with the install folder, and downloads, extracts or
 * patches files on BackgroundWorker threads. Progress is reported through bound properties and an
 * appended status log. Launching the game needs a token: the browser is opened at the payload's
 * login URL and the redirect is caught on a local HttpListener, and a timer re-checks the token's
 * expiry. The install, update and play flows share the static EvrolinModel payload, FilesToUpdate
 * and StatusText, so InitCommands must create the collections and UpdatePayload must load the
 * payload before anything reads them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VellaTra.Helpers;
using VellaTra.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.WindowsAPICodePack.Dialogs;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Threading;
using Serilog;
using System.Drawing;
using Ultima;
using System.Text;
using Newtonsoft.Json.Linq;
using System.IdentityModel.Tokens.Jwt;

namespace VellaTra.ViewModel
{
    /// <summary>
    /// View model for the main window: commands and bound properties for install and update,
    /// sign-in and launch, backups, map files and art or gump mods, plus the dialog commands that
    /// drive MahApps message and input dialogs.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private ImageBrush _windowBackground;
        /// <summary>
        /// Payload addresses indexed by a ClientSource value cast to int; UpdatePayload reads the
        /// DO slot first and the HTTP slot as its fallback.
        /// </summary>
        public List<string> EVROLINUpdateUrls;
        /// <summary>
        /// Base folder addresses for client files, indexed by Config.ClientSource; a file's address
        /// is the chosen entry plus '/' plus the file name with backslashes turned into slashes.
        /// </summary>
        public List<string> EVROLINResourceUrls;
        /// <summary>
        /// Reassigned on every UpdatePayload call, while the payload data itself is read through
        /// EvrolinModel's static EvrolinPayload.
        /// </summary>
        private static EvrolinModel _evrolinModel;
        private readonly IDialogCoordinator _dialogCoordinator;
        /// <summary>
        /// Assigned inside the constructor's try block, after the payload has been read, so it
        /// stays null if anything before it throws.
        /// </summary>
        private readonly DispatcherTimer _newsBannerTimer;
        /// <summary>
        /// Created in the constructor but started only after a successful sign-in; its Elapsed
        /// handler runs on a thread-pool thread.
        /// </summary>
        private System.Timers.Timer _jwtTokenTimer;
        /// <summary>
        /// Runs ListenForCallback off the UI thread, and its completion handler turns the returned
        /// token into a signed-in state.
        /// </summary>
        private BackgroundWorker _callbackListenerWorker;
        public RelayCommand InstallUpdateCommand { get; set; }
        public RelayCommand PlayUoCommand { get; set; }
        public RelayCommand SetUoPathCommand { get; set; }
        public RelayCommand SetBackupPathCommand { get; set; }
        public RelayCommand PerformBackupCommand { get; set; }
        public RelayCommand PerformRestoreCommand { get; set; }
        public RelayCommand MyEVROLINCommand { get; set; }
        public RelayCommand WebsiteCommand { get; set; }
        public RelayCommand TutorialCommand { get; set; }
        public RelayCommand ForumsCommand { get; set; }
        public RelayCommand DiscordCommand { get; set; }
        public RelayCommand OptionsCommand { get; set; }
        public RelayCommand LogsCommand { get; set; }
        public RelayCommand ArtModsCommand { get; set; }
        public RelayCommand PortalCommand { get; set; }
        public RelayCommand CodexCommand { get; set; }
        public RelayCommand CleanupCommand { get; set; }
        public RelayCommand ReleaseNotesCommand { get; set; }
        public RelayCommand NewsGalleryCommand { get; set; }
        public RelayCommand OpenBackupFolderCommand { get; set; }
        public RelayCommand AddAccountCommand { get; set; }
        public RelayCommand RemoveAccountCommand { get; set; }
        public RelayCommand ApplyMods { get; set; }
        public RelayCommand EnableMaps { get; set; }

        /// <summary>
        /// CloseOnEnter, MinimizeOnEnter and NothingOnEnter work as one radio group: InitCommands
        /// sets one of them from the stored launcher action (2 close, 1 minimize, anything else
        /// nothing), and DoPlayZalsaLin saves the choice back with the same precedence.
        /// </summary>
        private bool _closeOnEnter { get; set; }
        public bool CloseOnEnter
        {
            get => _closeOnEnter;
            set { _closeOnEnter = value; RaisePropertyChanged("CloseOnEnter"); }
        }
        private bool _minimizeOnEnter { get; set; }
        public bool MinimizeOnEnter
        {
            get => _minimizeOnEnter;
            set { _minimizeOnEnter = value; RaisePropertyChanged("MinimizeOnEnter"); }
        }
        private bool _nothingOnEnter { get; set; }
        public bool NothingOnEnter
        {
            get => _nothingOnEnter;
            set { _nothingOnEnter = value; RaisePropertyChanged("NothingOnEnter"); }
        }
        /// <summary>
        /// Plain auto-properties with no change notification; OpenMultipleClients and OpenOnAuth
        /// are loaded in InitCommands and saved on each launch, and DisableRazor is copied to
        /// VellaTraHelper just before a launch.
        /// </summary>
        public bool OpenMultipleClients { get; set; }
        public bool OpenOnAuth { get; set; }
        public bool DisableRazor { get; set; }
        public bool DisableMusic { get; set; }
        public string WelcomeMessage { get; set;}

        /// <summary>
        /// All four collections are created in InitCommands. EVROLINServers and Releases keep the
        /// payload's order, so their combo indexes map straight back to payload entries.
        /// </summary>
        public ObservableCollection<string> EVROLINServers { get; set; }
        public ObservableCollection<string> EVROLINAccounts { get; set; }
        public ObservableCollection<string> Releases { get; set; }
        public ObservableCollection<string> BackupList { get; set; }

        /// <summary>
        /// Mod selections read by ApplySelectedMods. Within the bag, spell-icon and reagent groups
        /// only the first true flag in code order is applied; the other flags apply on their own.
        /// </summary>
        public bool ArtBetterRegs { get; set; }
        public bool ArtBoatSails { get; set; }
        public bool ArtGemsJewelry { get; set; }
        public bool ArtLargeRegs { get; set; }
        public bool ArtIoloRegs { get; set; }
        public bool ArtTools { get; set; }
        public bool GumpBrighterBags { get; set; }
        public bool ColoredSpellIcons1 { get; set; }
        public bool ColoredSpellIcons2 { get; set; }
        public bool ColoredSpellIcons3 { get; set; }
        public bool GumpPepperSpellIcons { get; set; }
        public bool GumpGreenBags { get; set; }
        public bool GumpIoloBags { get; set; }
        public bool GumpTradeWindow { get; set; }
        /// <summary>
        /// Passed to BackupHelper.ProcessBackup; it also picks which status message the backup
        /// shows.
        /// </summary>
        public bool CreateFullZipBackup { get; set; }
        /// <summary>
        /// Set by UpdatePayload when the primary payload address fails. While true, installs and
        /// downloads overwrite Config.ClientSource with the HTTP slot before they build any
        /// address.
        /// </summary>
        public bool UseHttp { get; set; }

        private Visibility tabVisibility { get; set; }
        public Visibility TabVisibility
        {
            get => tabVisibility;
            set { tabVisibility = value; RaisePropertyChanged("TabVisibility"); }
        }
        private Visibility progressBarIndeterminateVisibility { get; set; }
        public Visibility ProgressBarIndeterminateVisibility
        {
            get => progressBarIndeterminateVisibility;
            set { progressBarIndeterminateVisibility = value; RaisePropertyChanged("ProgressBarIndeterminateVisibility"); }
        }
        private ImageSource avatarImage { get; set; }
        public ImageSource AvatarImage
        {
            get => avatarImage;
            set { avatarImage = value; RaisePropertyChanged("AvatarImage"); }
        }
        private ICommand playButton { get; set; }
        public ICommand PlayButton
        {
            get { return playButton; }
            set { playButton = value;  RaisePropertyChanged("PlayButton"); }
        }
        private Visibility releaseNotesVisibility { get; set; }
        public Visibility ReleaseNotesVisibility
        {
            get => releaseNotesVisibility;
            set { releaseNotesVisibility = value; RaisePropertyChanged("ReleaseNotesVisibility"); }
        }

        /// <summary>
        /// Raises a notification only on a real change. It is true while no valid token is held and
        /// becomes false only after a successful sign-in callback.
        /// </summary>
        private bool useGrayImages {  get; set; }
        public bool UseGrayImages
        {
            get => useGrayImages;
            set { if (useGrayImages != value) { useGrayImages = value; RaisePropertyChanged("UseGrayImages"); } }
        }

        /// <summary>
        /// False when the install is missing, true when the installed version matches the payload;
        /// it raises a notification only when the value changes.
        /// </summary>
        private bool useVerifyInstallButton { get; set; }
        public bool UseVerifyInstallButton
        {
            get => useVerifyInstallButton;
            set { if (useVerifyInstallButton != value) { useVerifyInstallButton = value; RaisePropertyChanged("UseVerifyInstallButton"); } }
        }

        public ImageBrush WindowBackground
        {
            get { return _windowBackground; }
            set
            {
                _windowBackground = value;
                RaisePropertyChanged("WindowBackground");
            }
        }
        /// <summary>
        /// PerformUpdate replaces this with a new collection without notifying, so bindings keep
        /// the old instance until InstallUpdateBackgroundWorkerCompleted raises FilesToUpdate.
        /// </summary>
        public ObservableCollection<EvrolinFile> FilesToUpdate { get; set; }
        /// <summary>
        /// Set just before ShowUpdateMessage starts a fresh check, so the update dialog that this
        /// check opens skips its prompt and downloads at once; it is cleared after that download.
        /// </summary>
        private bool _suppressUpdateDialog { get; set; }
        /// <summary>
        /// _validLogin and _jwtToken are set together, and only when the callback token carries
        /// both the discord_id and discord_user claims.
        /// </summary>
        private bool _validLogin {  get; set; }
        private string _jwtToken { get; set; }
        private string _discordId { get; set; }
        private string _discordAvatar { get; set; }
        /// <summary>
        /// True from the moment the HttpListener starts until the callback worker completes without
        /// error; StartListeningForCallback checks it so a second click does not start another
        /// listener on the same port.
        /// </summary>
        private bool _listenerEnabled { get; set; }

        /// <summary>
        /// Order matters: logging and config come first, then InitCommands creates the collections
        /// that the backup list, news, servers and releases are added to, and only then is the
        /// payload fetched.
        /// </summary>
        public MainViewModel(IDialogCoordinator dialogCoordinator)
        {
            //init log
            LogHelper.InitLogging();

            WelcomeMessage = "Thank you for downloading ZalsaLin.\n\nBefore you begin, you can select which client you'd like to use.";

            //local vars
            _dialogCoordinator = dialogCoordinator;
            EVROLINResourceUrls = new List<string>
            {
                "https://zalsalin.nyc3.cdn.digitaloceanspaces.com/client",
                "https://zalsalin.nyc3.digitaloceanspaces.com/client",
                "https://zalsalin.nyc3.digitaloceanspaces.com/client"
            };
            EVROLINUpdateUrls = new List<string>
            {
                "https://zalsalin.nyc3.digitaloceanspaces.com/client/payload.json",
                "https://zalsalin.nyc3.cdn.digitaloceanspaces.com/client/payload.json",
                "https://zalsalin.nyc3.digitaloceanspaces.com/client/payload.json"
            };

            // Both start hidden; the progress bar is shown only while a backup, restore or mod job
            // runs.
            ProgressBarIndeterminateVisibility = Visibility.Collapsed;
            TabVisibility = Visibility.Collapsed;

            //init config
            VellaTraHelper.InitConfig();
            // The last argument is false on both calls, so neither line gets an extra blank line
            // before it.
            AddToStatus("ZalsaLin Launcher v" + VellaTraHelper.GetLauncherVersion(), true, true, false);
            AddToStatus(string.Empty, true, true, false);

            // Gray stays on until a valid token arrives in the sign-in callback.
            UseGrayImages = true;

            //init commands
            InitCommands();

            //set install directory
            try
            {
                // A failure to read either folder is only logged, and the paths stay null.
                EvrolinPath = VellaTraHelper.GetInstallDir();
                RaisePropertyChanged("EvrolinPath");
                BackupPath = VellaTraHelper.GetBackupDir();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            // Needs BackupList, which InitCommands has just created; any error from BackupHelper
            // is logged and leaves the list empty.
            RefreshBackupList();

            // show tab
            if (VellaTraHelper.DoWeHailIolo())
            {
                // The extra tabs show at start-up only when VellaTraHelper.DoWeHailIolo reports
                // true; ShowAdvancedQuestion and DoArtModsCommand are the paths that set that
                // stored flag.
                TabVisibility = Visibility.Visible;
            }
            else
            {
                TabVisibility = Visibility.Collapsed;
            }

            //check version
            try
            {
                AddToStatus("Connecting to ZalsaLin.. ", false, true, false);
                // If both the primary and the HTTP source fail, the payload reads below may throw;
                // the catch at the end then reports a general error, and the news and token timers
                // are never set up.
                UpdatePayload();

                AddToStatus("done", true, true, false);
                AddToStatus(string.Empty, true, true, false);

                // NewsGallery and the payload's News list are filled in the same order, so
                // NewsFlipIndex indexes both of them.
                foreach (var newsItem in EvrolinModel.EvrolinPayload.News)
                {
                    NewsGallery.Add(newsItem.ImageUrl);
                }

                // The order of these entries must match SelectedRelease: 0 is the main payload and
                // 1 is the beta payload in UpdatePayload.
                Releases.Add("Main");
                Releases.Add("Beta");

                // Server names keep the payload order, so SelectedEVROLINServer indexes
                // LoginServers directly in DoPlayZalsaLin.
                foreach (var server in EvrolinModel.EvrolinPayload.Config.LoginServers)
                {
                    EVROLINServers.Add(server.Name);
                }

                // This is an exact string comparison, so any difference in format counts as a new
                // launcher version.
                if (!EvrolinModel.EvrolinPayload.Config.LauncherVersion.Equals(VellaTraHelper.GetLauncherVersion()))
                {
                    AddToStatus("A new version of the ZalsaLin Launcher is available.\n\nYour version: v" + VellaTraHelper.GetLauncherVersion() + " | Latest Version: v" + EvrolinModel.EvrolinPayload.Config.LauncherVersion + "\n", true, true, false);
                }

                // not installed or out of date
                if (!VellaTraHelper.IsInstalled())
                {
                    // The verify button is hidden until an install exists.
                    UseVerifyInstallButton = false;
                    // A one-shot DispatcherTimer: its Tick handler stops it, so the message shows
                    // once, two seconds after start-up, on the UI thread.
                    var installDispatch = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(2),
                    };
                    installDispatch.Tick += (o, args) =>
                    {
                        AddToStatus("ZalsaLin isn't installed. Click 'Install' above to get started.", true, true, false);
                        installDispatch.Stop();
                    };
                    installDispatch.Start();
                }
                else if (!EvrolinModel.EvrolinPayload.Config.ClientVersion.Equals(VellaTraHelper.GetEvrolinVersion()))
                {
                    // Same one-shot pattern as above. The two-second delay also gives the window
                    // time to show before the update dialog opens.
                    var updateDispatch = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(2),
                    };
                    updateDispatch.Tick += (o, args) =>
                    {
                        AddToStatus("A new version of the ZalsaLin client is available. Your version: v" + VellaTraHelper.GetEvrolinVersion() + " | Latest Version: v" + EvrolinModel.EvrolinPayload.Config.ClientVersion, true, true, false);
                        // Passing null means the parameter does not equal "DISPATCHER_THREAD", so
                        // PerformDialogCoordinatorAction runs the dialog on a task instead of
                        // inline.
                        if (ShowUpdateDialogCommand.CanExecute(null))
                        {
                            ShowUpdateDialogCommand.Execute(null);
                        }
                        updateDispatch.Stop();
                    };
                    updateDispatch.Start();
                }
                else
                {
                    UseVerifyInstallButton = true;
                    AddToStatus("You are running the latest version of ZalsaLin v" + VellaTraHelper.GetEvrolinVersion(), true, true, false);
                }

                // Advances the banner every 10 seconds and stops after wrapping back. With 3 news
                // items the index moves 0→1 at 10 s and 1→2 at 20 s; at 30 s, 2+1 ≥ 3, so it
                // resets to 0 and stops. With no news it resets to 0 and stops on the first tick.
                _newsBannerTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(10),
                };
                _newsBannerTimer.Tick += (o, args) =>
                {
                    if((NewsFlipIndex + 1) >= EvrolinModel.EvrolinPayload.News.Count)
                    {
                        NewsFlipIndex = 0;
                        _newsBannerTimer.Stop();
                    }
                    else
                    {
                        NewsFlipIndex++;
                    }
                };
                _newsBannerTimer.Start();

                // 1000 ms × 120 gives a 120000 ms interval between expiry checks.
                var checkTimer = 1000 * 120; // 120 seconds
                _jwtTokenTimer = new System.Timers.Timer(checkTimer);
                _jwtTokenTimer.Elapsed += Timer_Elapsed;
                // AutoReset repeats the check until Timer_Elapsed stops it; the timer is started
                // only in the sign-in callback.
                _jwtTokenTimer.AutoReset = true;
            }
            catch (Exception ex)
            {
                // Any failure while reading the payload lands here, so the welcome, news and
                // server setup may be only partly done.
                AddToStatus("There was an error. Please review the logs.", true, true, false);
                LogHelper.LogError(ex);
            }
            // Placeholder avatar loaded from a pack resource; it is set even when the payload step
            // failed.
            AvatarImage = new BitmapImage(new Uri(@"/VellaTra;component/Resources/discord-round.png", UriKind.Relative));
        }

        /// <summary>
        /// Runs on a thread-pool thread. An empty token is skipped, so the timer keeps running
        /// until a token it holds has expired; then it grays the UI and stops itself.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_jwtToken) && TokenManager.IsTokenExpired(_jwtToken)){
                AddToStatus("The launcher is no longer authenticated. Click 'Enter Britannia' to authenticate again", true, true, true);
                UseGrayImages = true;
                // Once stopped, the timer restarts only after the next successful callback.
                _jwtTokenTimer.Stop();
            }            
        }

        /// <summary>
        /// Must run before RefreshBackupList and before any payload data is added, because it
        /// creates every collection those steps fill.
        /// </summary>
        private void InitCommands()
        {
            InstallUpdateCommand = new RelayCommand(DoConfirmInstall, () => true);
            PlayUoCommand = new RelayCommand(DoPlayZalsaLin, () => true);
            SetUoPathCommand = new RelayCommand(DoSetEvrolinPath, () => true);
            SetBackupPathCommand = new RelayCommand(DoSetBackupPath, () => true);

            // Buttons start enabled; the install, update and mod workers turn them off while they
            // run.
            IsButtonEnabled = true;

            // GetLauncherAction is read once per comparison; stored values other than 1 and 2 fall
            // through to NothingOnEnter.
            if(VellaTraHelper.GetLauncherAction() == 2)
            {
                CloseOnEnter = true;
            } else if(VellaTraHelper.GetLauncherAction() == 1) {

                MinimizeOnEnter = true;
            }
            else
            {
                NothingOnEnter = true;
            }

            OpenMultipleClients = VellaTraHelper.OpenMultipleClients();
            OpenOnAuth = VellaTraHelper.OpenOnAuth();

            // Set before the constructor calls UpdatePayload, which picks the beta payload file
            // when this is 1.
            if (!VellaTraHelper.UseBeta())
            {
                SelectedRelease = 0;
            }
            else
            {
                SelectedRelease = 1;
            }

            MyEVROLINCommand = new RelayCommand(DoMyUOR, () => true);
            WebsiteCommand = new RelayCommand(DoWebsite, () => true);
            TutorialCommand = new RelayCommand(DoTutorial, () => true);
            ForumsCommand = new RelayCommand(DoForums, () => true);
            DiscordCommand = new RelayCommand(DoDiscord, () => true);
            OptionsCommand = new RelayCommand(DoOptions, () => true);
            LogsCommand = new RelayCommand(DoLogs, () => true);
            ArtModsCommand = new RelayCommand(DoArtModsCommand, () => true);
            PortalCommand = new RelayCommand(DoPortal, () => true);
            CodexCommand = new RelayCommand(DoCodex, () => true);
            ReleaseNotesCommand = new RelayCommand(DoReleaseNotes, () => true);
            PerformBackupCommand = new RelayCommand(DoProcessBackup, () => true);
            PerformRestoreCommand = new RelayCommand(DoProcessRestore, () => true);
            OpenBackupFolderCommand = new RelayCommand(DoOpenBackupFolder, () => true);
            ApplyMods = new RelayCommand(DoApplyMods, () => true);
            EnableMaps = new RelayCommand(DoEnableMaps, () => true);
            // These collections are created here rather than as field initializers, so nothing may
            // read them before InitCommands runs.
            BackupList = new ObservableCollection<string>();

            NewsGalleryCommand = new RelayCommand(DoNewsGallery, () => true);
            NewsGallery = new ObservableCollection<string>();

            EVROLINServers = new ObservableCollection<string>();
            EVROLINAccounts = new ObservableCollection<string>();
            Releases = new ObservableCollection<string>();
            FilesToUpdate = new ObservableCollection<EvrolinFile>();
        }

        /// <summary>
        /// Rebuilds the list as "name - time" strings. PerformRestore and DoOpenBackupFolder take
        /// the text before the first space, so an entry "Backup_A - &lt;time&gt;" yields the folder
        /// "Backup_A".
        /// </summary>
        private void RefreshBackupList()
        {
            try
            {
                BackupList.Clear();
                foreach (var item in BackupHelper.GetBackupList())
                {
                    // Format "g" is the short date and short time pattern of the current culture.
                    BackupList.Add(string.Format("{0} - {1:g}", item.Name, item.LastWriteTime));
                }
            }
            catch(Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        #region UI Specific

        /// <summary>
        /// Grows only by appending through AddToStatus; nothing here trims it.
        /// </summary>
        private string _statusText;
        public string StatusText
        {
            get { return _statusText; }
            set
            {
                _statusText = value;
                RaisePropertyChanged("StatusText");
            }
        }

        /// <summary>
        /// Progress of the current file, 0 to 100, reset to 0 after each file.
        /// </summary>
        private double _currentProgress;
        public double CurrentProgress
        {
            get { return _currentProgress; }
            private set
            {
                _currentProgress = value;
                RaisePropertyChanged("CurrentProgress");
            }
        }

        private string _currentProgressString;
        public string CurrentProgressString
        {
            get { return _currentProgressString; }
            private set
            {
                _currentProgressString = value;
                RaisePropertyChanged("CurrentProgressString");
            }
        }

        private string _currentSizeString;
        public string CurrentSizeString
        {
            get { return _currentSizeString; }
            private set
            {
                _currentSizeString = value;
                RaisePropertyChanged("CurrentSizeString");
            }
        }

        /// <summary>
        /// Sum of the payload Size values of FilesToUpdate, computed in PerformUpdate.
        /// </summary>
        private long _currentTotalDownloadSize;
        public long CurrentTotalDownloadSize
        {
            get { return _currentTotalDownloadSize; }
            private set
            {
                _currentTotalDownloadSize = value;
                RaisePropertyChanged("CurrentTotalDownloadSize");
            }
        }

        /// <summary>
        /// Adds a file's payload Size after its download returns, not the bytes that were actually
        /// received.
        /// </summary>
        private long _currentTotalBytesDownloaded;
        public long CurrentTotalBytesDownloaded
        {
            get { return _currentTotalBytesDownloaded; }
            private set
            {
                _currentTotalBytesDownloaded = value;
                RaisePropertyChanged("CurrentTotalBytesDownloaded");
            }
        }

        /// <summary>
        /// Percentage of CurrentTotalBytesDownloaded over CurrentTotalDownloadSize, updated once
        /// per file in DownloadFiles.
        /// </summary>
        private double _currentTotalDownloadedProgress;
        public double CurrentTotalDownloadedProgress
        {
            get { return _currentTotalDownloadedProgress; }
            private set
            {
                _currentTotalDownloadedProgress = value;
                RaisePropertyChanged("CurrentTotalDownloadedProgress");
            }
        }

        /// <summary>
        /// Text of the form "&lt;done&gt; of &lt;total&gt;", which also feeds the "Total:" part of
        /// CurrentSizeString.
        /// </summary>
        private string _currentTotalDownloadedString;
        public string CurrentTotalDownloadedString
        {
            get { return _currentTotalDownloadedString; }
            private set
            {
                _currentTotalDownloadedString = value; 
                RaisePropertyChanged("CurrentTotalDownloadedString"); 
            }
        }

        private string _newsBannerText;
        public string NewsBannerText 
        { 
            get { return _newsBannerText; } 
            private set 
            { 
                _newsBannerText = value; 
                RaisePropertyChanged("NewsBannerText"); 
            } 
        }

        private string _evrolinPath;

        /// <summary>
        /// Private setter: the path changes only through VellaTraHelper, and the value is read back
        /// after each update so it matches what the helper stored.
        /// </summary>
        public string EvrolinPath //Install Directory Path
        {
            get { return _evrolinPath; }
            private set
            {
                _evrolinPath = value;
                RaisePropertyChanged("EvrolinPath");
            }
        }
        private string _backupPath;

        /// <summary>
        /// Read back from VellaTraHelper after each change in the same way as EvrolinPath.
        /// </summary>
        public string BackupPath //Backup Directory Path
        {
            get { return _backupPath; }
            private set
            {
                _backupPath = value;
                RaisePropertyChanged("BackupPath");
            }
        }
        private bool _IsButtonEnabled;

        /// <summary>
        /// Cleared by the install, update and mod workers and set again by their completion
        /// handlers.
        /// </summary>
        public bool IsButtonEnabled
        {
            get { return _IsButtonEnabled; }
            private set
            {
                _IsButtonEnabled = value;
                RaisePropertyChanged("IsButtonEnabled");
            }
        }

        private ObservableCollection<string> _newsGallery;

        /// <summary>
        /// Image addresses in the same order as the payload's News list.
        /// </summary>
        public ObservableCollection<string> NewsGallery //Used for News Banner
        {
            get { return _newsGallery; }
            set
            {
                _newsGallery = value;
                RaisePropertyChanged("NewsGallery");
            }
        }

        private int _newsFlipIndex;
        /// <summary>
        /// Shared by the banner timer and DoNewsGallery, which indexes the payload's News list with
        /// it.
        /// </summary>
        public int NewsFlipIndex //Used for News Banner
        {
            get { return _newsFlipIndex; }
            set
            {
                _newsFlipIndex = value;
                RaisePropertyChanged("NewsFlipIndex");
            }
        }

        private int _selectedEvrolinServer;
        /// <summary>
        /// Index into the payload's LoginServers; when it is out of range, DoPlayZalsaLin falls
        /// back to a fixed server.
        /// </summary>
        public int SelectedEVROLINServer //server dd combobox index
        {
            get { return _selectedEvrolinServer; }
            set
            {
                _selectedEvrolinServer = value;
                RaisePropertyChanged("SelectedEVROLINServer");
            }
        }


        private int _backupIndex;
        /// <summary>
        /// Index into BackupList; a value outside the list throws in restore (reported as a failed
        /// restore) and in open-folder (logged).
        /// </summary>
        public int BackupIndex //Backup dd Index
        {
            get { return _backupIndex; }
            set
            {
                _backupIndex = value;
                RaisePropertyChanged("BackupIndex");
            }
        }

        private int _tabIndex;
        /// <summary>
        /// DoOptions sets this to 2 to switch to the options tab.
        /// </summary>
        public int TabIndex //General tab.. used to show General/Gumps tabs after hailing Iolo
        {
            get { return _tabIndex; }
            set
            {
                _tabIndex = value;
                RaisePropertyChanged("TabIndex");
            }
        }

        private System.Windows.WindowState _curWindowState;

        /// <summary>
        /// DoPlayZalsaLin sets Minimized here when the minimize option is chosen.
        /// </summary>
        public System.Windows.WindowState CurWindowState
        {
            get { return _curWindowState; }
            set
            {
                _curWindowState = value;
                RaisePropertyChanged("CurWindowState");
            }
        }

        private int _selectedRelease;

        /// <summary>
        /// 0 is the main release and 1 the beta; DoPlayZalsaLin saves it through UpdateRelease, and
        /// UpdatePayload reads it to choose the payload file.
        /// </summary>
        public int SelectedRelease //release dd index
        {
            get { return _selectedRelease; }
            set
            {
                _selectedRelease = value;
                RaisePropertyChanged("SelectedRelease");
            }
        }

        #endregion

        #region Public Commands
        private void DoMyUOR()
        {
            OpenUrl("https://www.uozalsalin.com/");
        }
        private void DoWebsite()
        {
            OpenUrl("https://www.uozalsalin.com/");
        }

        private void DoTutorial()
        {
            OpenUrl("https://www.uozalsalin.com");
        }

        private void DoForums()
        {
            OpenUrl("https://www.uozalsalin.com");
        }

        private void DoDiscord()
        {
            // The invite link comes from the payload, so this throws if the payload never loaded.
            OpenUrl(EvrolinModel.EvrolinPayload.Config.DiscordInviteLink);
        }

        private void DoOptions()
        {
            // Index 2 is the options tab in the window's tab control.
            TabIndex = 2;
        }

        /// <summary>
        /// Passes the log folder path to OpenUrl, which starts it the same way as a web address.
        /// </summary>
        private void DoLogs()
        {
            //open logs directory
            OpenUrl(LogHelper.LogPath);
        }

        /// <summary>
        /// Shows the extra tabs and saves the flag without asking the question that
        /// ShowAdvancedQuestion asks.
        /// </summary>
        private void DoArtModsCommand()
        {
            TabVisibility = Visibility.Visible;
            VellaTraHelper.AllHailIolo();
        }

        private void DoPortal()
        {
            OpenUrl("https://portal.uozalsalin.com/");
        }

        private void DoCodex()
        {
            OpenUrl("https://codex.uozalsalin.com/");
        }
        private void DoReleaseNotes()
        {
            // Flips between Visible and Collapsed; any other value, such as Hidden, becomes
            // Visible.
            ReleaseNotesVisibility = ReleaseNotesVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        private void DoNewsGallery()
        {
            // Indexes the payload's News list with the banner index, so both must come from the
            // same list.
            var url = EvrolinModel.EvrolinPayload.News[NewsFlipIndex].Url;
            OpenUrl(url);
        }

        /// <summary>
        /// open url helper
        /// </summary>
        /// <param name="url"></param>
        private void OpenUrl(string url)
        {
            // Failures from Process.Start are logged by message only, so a link that does not open
            // leaves the UI unchanged.
            try
            {
                Process.Start(new ProcessStartInfo(url));
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.Message);
            }
        }

        /// <summary>
        /// logic to start the game
        /// </summary>
        private void DoPlayZalsaLin()
        {
            // Steps in order: make sure the client is installed, then a valid token, then resolve
            // the server, launch, save the options, and finally close or minimize the window.
            if (!VellaTraHelper.IsInstalled())
            {
                LogHelper.LogInfo($"ZalsaLin is not installed, prompting to install");
                // The install prompt runs on a task (null parameter), and this method returns
                // without waiting for it.
                if (ShowInstallDialogCommand.CanExecute(null))
                {
                    ShowInstallDialogCommand.Execute(null);
                }
                return;
            }

            //if jwt not set
            if (!_validLogin || string.IsNullOrEmpty(_jwtToken) || TokenManager.IsTokenExpired(_jwtToken))
            {
                // With no token, an invalid login or an expired token the method only starts
                // sign-in and returns. The callback calls this method again when OpenOnAuth is
                // set.
                UseGrayImages = true;
                LogHelper.LogInfo($"Launching browser for authentication..");
                AddToStatus("Launching browser for authentication..", true, false, true);
                StartAuthFlow();
                return;
            }

            // The new LoginServer only matters on the fallback path below.
            var server = new LoginServer();
            //get selected uon server
            try
            {
                // An index outside LoginServers (or a missing payload) throws here, and the catch
                // fills the fresh LoginServer with a fixed host and port 2593.
                server = EvrolinModel.EvrolinPayload.Config.LoginServers[SelectedEVROLINServer];
            }
            catch
            {
                server.Host = "proxy.uozalsalin.com";
                server.Port = 2593;
            }

            //update razor
            VellaTraHelper.DisableRazor = DisableRazor;

            // The chosen release is saved first, and UseBeta reads it back, so the launch uses the
            // stored setting.
            VellaTraHelper.UpdateRelease(SelectedRelease);
            var beta = VellaTraHelper.UseBeta();

            // Each of the three launches is followed by SendTokenToClient with the same token.
            if (OpenMultipleClients)
            {
                if (beta)
                {
                    AddToStatus("Launching three game clients.. (beta enabled)", true, true, false);
                }
                else
                {
                    AddToStatus("Launching three game clients..", true, true, false);
                }
                ClassicUOHelper.RunClassicUO(server, VellaTraHelper.GetForceDriver(), _jwtToken, beta);
                TokenManager.SendTokenToClient(_jwtToken);
                ClassicUOHelper.RunClassicUO(server, VellaTraHelper.GetForceDriver(), _jwtToken, beta);
                TokenManager.SendTokenToClient(_jwtToken);
                ClassicUOHelper.RunClassicUO(server, VellaTraHelper.GetForceDriver(), _jwtToken, beta);
                TokenManager.SendTokenToClient(_jwtToken);
                AddToStatus("..done", true, true, false);
            }
            else
            {
                if (beta)
                {
                    AddToStatus("Launching the game client.. (beta enabled)", true, true, true);
                }
                else
                {
                    AddToStatus("Launching the game client..", true, true, true);
                }
                ClassicUOHelper.RunClassicUO(server, VellaTraHelper.GetForceDriver(), _jwtToken, beta);
                TokenManager.SendTokenToClient(_jwtToken);
                AddToStatus("..done", true, true, false);
            }           

            // Saves 2, 1 or 0 with the same precedence InitCommands uses to read it back.
            if (CloseOnEnter)
            {
                VellaTraHelper.UpdateLauncherAction(2);
            }else if (MinimizeOnEnter)
            {
                VellaTraHelper.UpdateLauncherAction(1);
            }
            else
            {
                VellaTraHelper.UpdateLauncherAction(0);
            }

            // These two settings are saved on every launch, not when their checkboxes change.
            VellaTraHelper.UpdateOpenMultiple(OpenMultipleClients);
            VellaTraHelper.UpdateOpenOnAuth(OpenOnAuth);

            // Shutdown comes after all settings have been saved, so closing the launcher loses
            // none of them.
            if (CloseOnEnter)
            {
                System.Windows.Application.Current.Shutdown();
            }
            else if (MinimizeOnEnter)
            {
                CurWindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// The flag check stops a second listener from starting while one is active; the flag
        /// itself is set inside ListenForCallback once the listener starts.
        /// </summary>
        private void StartListeningForCallback()
        {
            if (_listenerEnabled)
                return;

            // A new worker is created for each sign-in; its DoWork blocks on the listener until a
            // token arrives.
            _callbackListenerWorker = new BackgroundWorker();
            _callbackListenerWorker.DoWork += CallbackBackgroundWorker_DoWork;
            _callbackListenerWorker.RunWorkerCompleted += CallbackBackgroundWorker_RunWorkerCompleted;
            _callbackListenerWorker.RunWorkerAsync();
        }

        private void CallbackBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The token string returned by ListenForCallback becomes e.Result for the completion
            // handler.
            e.Result = ListenForCallback();
        }

        /// <summary>
        /// Runs on the thread that started the worker, normally the UI thread because sign-in
        /// starts from the play command.
        /// </summary>
        private void CallbackBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if(e.Error != null)
            {
                // On error the method returns before clearing _listenerEnabled, so the flag keeps
                // its current value.
                MessageBox.Show("An error occurred: " + e.Error.Message);
                
                return;
            }

            _listenerEnabled = false;
            // The cast is safe because ListenForCallback returns a string or keeps blocking.
            var token = (string)e.Result;

            // Decode the JWT payload section from the token
            var tokenHandler = new JwtSecurityTokenHandler();
            // A token that is no JWT at all reads as one without claims.
            var tokenDetail = tokenHandler.CanReadToken(token) ? tokenHandler.ReadJwtToken(token) : new JwtSecurityToken();

            // A string that is not a JWT gives an empty payload, so both claims are missing and
            // the invalid-token branch runs.
            tokenDetail.Payload.TryGetValue("discord_id", out var discordId);
            tokenDetail.Payload.TryGetValue("discord_user", out var discordUsername);

            if (discordId != null && discordUsername != null)
            {
                // The token is stored only when both claims are present, and DoPlayZalsaLin checks
                // these fields on its next call.
                _discordId = (string)discordId;
                _validLogin = true;
                _jwtToken = token;

                AddToStatus("Successfully authenticated..", true, true, true);
                AddToStatus("Welcome to ZalsaLin, " + (string)discordUsername + "!", true, true, true);
                UseGrayImages = false;
                // From here the expiry check runs every 120 seconds.
                _jwtTokenTimer.Start();
                if (OpenOnAuth)
                {
                    // Goes straight back into the launch flow, which now passes the token check.
                    DoPlayZalsaLin();
                }
                else
                {
                    AddToStatus("Click 'Enter Britannia' to launch the client", true, true, true);
                }
            }
            else
            {
                // The UI stays gray, so the next play click starts a new sign-in.
                _validLogin = false;
                AddToStatus("Invalid token. You won't be able to log in. Close the launcher and try again.", true, true, false);
                UseGrayImages = true;
            }
        }

        /// <summary>
        /// Blocks until a GET request with a non-empty token query parameter arrives, answers it
        /// with a redirect page and returns the token. Wrong methods get 405 and requests without a
        /// token get 400, and in both cases listening goes on.
        /// </summary>
        private string ListenForCallback()
        {
            // The using block disposes the listener when the token is returned, which frees port
            // 4512 for a later sign-in.
            using(var listener = new HttpListener())
            {
                // Define the URI prefix for the callback
                listener.Prefixes.Add("http://localhost:4512/callback/");

                // Start the listener
                listener.Start();
                // Set only after Start succeeds, so a failed Start leaves the flag false.
                _listenerEnabled = true;
                Console.WriteLine("Listening for callback...");

                // GetContext blocks this worker thread until a request arrives, and the loop ends
                // only by returning a token.
                while (true)
                {
                    try
                    {
                        // Wait for an incoming request
                        HttpListenerContext context = listener.GetContext();
                        HttpListenerRequest request = context.Request;

                        // Ensure the HTTP method is GET
                        if (request.HttpMethod != "GET")
                        {
                            Console.WriteLine("Invalid HTTP method. Only GET requests are supported.");
                            // 405 (Method Not Allowed) goes back to the browser and the listener
                            // waits for the next request.
                            context.Response.StatusCode = 405; // Method Not Allowed
                            context.Response.Close();
                            continue; // Keep listening
                        }

                        // Read from the query string, for example "?token=…" on the callback path.
                        string token = request.QueryString["token"];

                        // Ensure the token query parameter is present
                        if (string.IsNullOrEmpty(token))
                        {
                            Console.WriteLine("Missing token in the request.");
                            // 400 (Bad Request) goes back and the listener keeps waiting.
                            context.Response.StatusCode = 400; // Bad Request
                            context.Response.Close();
                            continue; // Keep listening
                        }

                        var message = "The ZalsaLin launcher should now be authorized. You can close this window or go back.";
                        // Removes one trailing '/' from the shared payload LoginUrl, so "…/login/"
                        // becomes "…/login" and the appended "/auth-success" has a single slash.
                        // The change persists for later sign-ins.
                        var loginUrl = EvrolinModel.EvrolinPayload.Config.LoginUrl;
                        if (loginUrl.EndsWith("/"))
                        {
                            EvrolinModel.EvrolinPayload.Config.LoginUrl = loginUrl.Substring(0, loginUrl.Length - 1);
                        }
                        // The page below sends the browser here through a one-second meta refresh,
                        // with a link as a second way.
                        var redirectUrl = EvrolinModel.EvrolinPayload.Config.LoginUrl + "/auth-success";

                        // Build the HTML response
                        string responseString = $@"
<!DOCTYPE html>
<html>
<head>
    <title>Authorization Successful</title>
    <meta http-equiv=""refresh"" content=""1;url={redirectUrl}"">
    <style>
        body {{
            background-color: #000000; /* Black */
            color: #f0f8ff; /* Off-white (aliceblue) - you can adjust this */
            font-family: sans-serif; /* A common and readable font */
            display: flex;
            flex-direction: column;
            align-items: center;
            justify-content: center;
            height: 100vh; /* Make the content centered vertically */
            margin: 0; /* Remove default body margin */
            padding: 20px; /* Add some padding around the content */
            box-sizing: border-box; /* Ensure padding doesn't affect height */
        }}
        p {{
            font-size: 1.2em; /* Slightly larger font for better readability */
            margin-bottom: 15px; /* Add some space between paragraphs */
            text-align: center; /* Center the text */
        }}
        a {{
            color: #add8e6; /* Light blue for the link - adjust as needed */
            text-decoration: none; /* Remove underline for a cleaner look */
        }}
        a:hover {{
            text-decoration: underline; /* Add underline on hover for better interaction */
        }}
    </style>
</head>
<body>
    <p>{message}</p>
    <p>You will be redirected automatically in 1 seconds...</p>
    <p><a href=""{redirectUrl}"">Click here if you are not redirected.</a></p>
</body>
</html>";

                        // Convert the response string to bytes
                        byte[] buffer = Encoding.UTF8.GetBytes(responseString);

                        // Write the response to the client
                        context.Response.StatusCode = 200;
                        // Content length is set before writing, so the browser knows where the
                        // page ends.
                        context.Response.ContentLength64 = buffer.Length;
                        context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                        context.Response.OutputStream.Flush();
                        context.Response.OutputStream.Close();
                        context.Response.Close();

                        // A half-second pause before returning, and so before the using block
                        // disposes the listener.
                        Thread.Sleep(500);

                        // Ends the loop; the worker's completion handler receives this token as
                        // e.Result.
                        return token;

                    } catch(Exception ex)
                    {
                        // Errors in a single request are written to the console only, and the loop
                        // waits for the next request.
                        Console.WriteLine("An error occurred: " + ex.Message);
                    }
                }                
            }
        }

        private void StartAuthFlow()
        {
            // Open the default web browser
            Process.Start(new ProcessStartInfo(EvrolinModel.EvrolinPayload.Config.LoginUrl + "/auth?launcher=true")
            {                 
                UseShellExecute = true 
            });

            // The listener starts only after the browser has launched; if Process.Start throws, no
            // listener starts and the exception goes to the caller.
            StartListeningForCallback();
        }

        /// <summary>
        /// set uo directory
        /// </summary>
        private void DoSetEvrolinPath()
        {
            // Folder picker that opens at the current install path.
            var dialog = new CommonOpenFileDialog
            {
                Title = "Select ZalsaLin Install Folder:",
                IsFolderPicker = true,
                InitialDirectory = EvrolinPath,

                AddToMostRecentlyUsedList = false,
                AllowNonFileSystemItems = false,
                DefaultDirectory = EvrolinPath,
                EnsureFileExists = true,
                EnsurePathExists = true,
                EnsureReadOnly = false,
                EnsureValidNames = true,
                Multiselect = false,
                ShowPlacesList = true
            };

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // The helper stores the choice, and the path is read back so the property shows
                // the stored value.
                VellaTraHelper.UpdateInstallDir(dialog.FileName);
                EvrolinPath = VellaTraHelper.GetInstallDir();
            }
        }

        /// <summary>
        /// set backup directory
        /// </summary>
        private void DoSetBackupPath()
        {
            var dialog = new CommonOpenFileDialog
            {
                Title = "Select Backup Folder:",
                IsFolderPicker = true,
                InitialDirectory = BackupPath,

                AddToMostRecentlyUsedList = false,
                AllowNonFileSystemItems = false,
                DefaultDirectory = BackupPath,
                EnsureFileExists = true,
                EnsurePathExists = true,
                EnsureReadOnly = false,
                EnsureValidNames = true,
                Multiselect = false,
                ShowPlacesList = true
            };

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // After saving the folder, the list is rebuilt from it, because BackupHelper is
                // what lists the backups.
                VellaTraHelper.UpdateBackupPath(dialog.FileName);
                BackupPath = VellaTraHelper.GetBackupDir();
                RefreshBackupList();
            }
        }
        #endregion Public Commands

        #region Presentation Helpers
        /// <summary>
        /// logic to perform install or update
        /// </summary>
        private void DoConfirmInstall()
        {
            // When nothing is installed the user is asked first, and the dialog runs
            // DoInstallUpdate on yes; an existing install goes straight to the worker.
            if (!VellaTraHelper.IsInstalled())
            {
                //download and install
                if(ShowInstallDialogCommand.CanExecute(null))
                {
                    ShowInstallDialogCommand.Execute(null);
                }
            }
            else
            {
                DoInstallUpdate();
            }
        }

        private void DoInstallUpdate()
        {
            // A new worker is created for each call; its completion handler re-enables the buttons
            // and raises FilesToUpdate.
            var worker = new BackgroundWorker();
            worker.DoWork += InstallUpdateBackgroundWorkerDoWork;
            worker.RunWorkerCompleted += InstallUpdateBackgroundWorkerCompleted;
            worker.RunWorkerAsync(null);
        }
        #endregion Presentation Helpers

        #region Advanced Commands
        /// <summary>
        /// start the backup
        /// </summary>
        private void DoProcessBackup() {
            // Runs PerformBackup off the UI thread; PerformBackupCompleted reports the result.
            var backupWorker = new BackgroundWorker();
            backupWorker.DoWork += PerformBackup;
            backupWorker.RunWorkerCompleted += PerformBackupCompleted;
            backupWorker.RunWorkerAsync();
            return;
        }

        /// <summary>
        /// background backup complete
        /// </summary>
        private void PerformBackupCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The progress bar is hidden first, so it disappears on success and on failure.
            ProgressBarIndeterminateVisibility = Visibility.Collapsed;
            if (e.Error != null)
            {
                LogHelper.LogError(e.Error);
                AddToStatus("Backup failed. Please review the logs.", true, true, false);
                return;
            }
            AddToStatus("Backup complete", true, true, false);
        }

        /// <summary>
        /// perform backup in the background
        /// </summary>
        private void PerformBackup(object sender, DoWorkEventArgs e)
        {
            // The status line uses no line break, so "Backup complete" from the completion handler
            // finishes the same line.
            if (CreateFullZipBackup) {
                AddToStatus("Creating full zip backup, please wait.. ", false, true, false);
            }
            else
            {
                AddToStatus("Creating backup, please wait.. ", false, true, false);
            }
                
            ProgressBarIndeterminateVisibility = Visibility.Visible;
            // Blocks this worker thread until BackupHelper finishes.
            BackupHelper.ProcessBackup(CreateFullZipBackup);
            // The list is rebuilt so the new backup can be chosen for a restore.
            RefreshBackupList();
        }

        /// <summary>
        /// start the restore of the selected backup
        /// </summary>
        private void DoProcessRestore()
        {
            // Same worker pattern as the backup, with PerformRestoreCompleted reporting the
            // result.
            var restoreWorker = new BackgroundWorker();
            restoreWorker.DoWork += PerformRestore;
            restoreWorker.RunWorkerCompleted += PerformRestoreCompleted;
            restoreWorker.RunWorkerAsync();
        }

        /// <summary>
        /// background restore complete
        /// </summary>
        private void PerformRestoreCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressBarIndeterminateVisibility = Visibility.Collapsed;
            if (e.Error != null)
            {
                LogHelper.LogError(e.Error);
                AddToStatus("Restore failed. Please review the logs.", true, true, false);
                return;
            }
            AddToStatus("Restore complete", true, true, false);
        }

        /// <summary>
        /// restore the selected backup in the background
        /// </summary>
        private void PerformRestore(object sender, DoWorkEventArgs e)
        {
            // Takes the text before the first space, so "Backup_A - <time>" gives "Backup_A".
            var folder = BackupList[BackupIndex].Split(' ')[0];
            AddToStatus("Restoring backup " + folder + ", please wait.. ", false, true, false);
            ProgressBarIndeterminateVisibility = Visibility.Visible;
            // Blocks this worker thread until BackupHelper finishes; any exception becomes e.Error
            // in the completion handler.
            BackupHelper.ProcessRestore(folder);
        }

        /// <summary>
        /// open backup folder
        /// </summary>
        private void DoOpenBackupFolder()
        {
            try
            {
                // Same name parsing as PerformRestore, joined with the backup folder the helper
                // currently reports.
                var folder = BackupList[BackupIndex].Split(' ')[0];
                var path = System.IO.Path.Combine(VellaTraHelper.GetBackupDir(), folder);
                // Starting a folder path opens it in the shell; failures are only logged.
                System.Diagnostics.Process.Start(path);
            }
            catch(Exception ex)
            {
                LogHelper.LogError(ex);
            }

        }
        #endregion Advanced Commands

        #region Map Commands

        private void DoEnableMaps()
        {
            // Map files arrive with an extra ".x" extension; removing it lets the client load
            // them.
            var geoMap = System.IO.Path.Combine(ClassicUOHelper.GetClientDataFolder(), "UORGeoSurvey.csv.x");
            var oakMap = System.IO.Path.Combine(ClassicUOHelper.GetClientDataFolder(), "UOROakMap.csv.x");

            AddToStatus("Renaming map files..", true, true, false);

            // The target is deleted before the move because File.Move throws when the destination
            // exists, and File.Delete does not throw for a missing file. A file that is already
            // enabled is therefore replaced by the new ".x" copy.
            if (File.Exists(geoMap))
            {
                AddToStatus("UORGeoSurvey.csv.x -> UORGeoSurvey.csv", true, true, false);
                // An updated .x file replaces the map enabled before it.
                File.Delete(System.IO.Path.Combine(ClassicUOHelper.GetClientDataFolder(), "UORGeoSurvey.csv"));
                File.Move(geoMap, System.IO.Path.Combine(ClassicUOHelper.GetClientDataFolder(), "UORGeoSurvey.csv"));
            }

            if (File.Exists(oakMap))
            {
                AddToStatus("UOROakMap.csv.x -> UOROakMap.csv", true, true, false);
                File.Delete(System.IO.Path.Combine(ClassicUOHelper.GetClientDataFolder(), "UOROakMap.csv"));
                File.Move(oakMap, System.IO.Path.Combine(ClassicUOHelper.GetClientDataFolder(), "UOROakMap.csv"));
            }

            // Printed even when neither ".x" file existed and nothing was renamed.
            AddToStatus("Complete. Right-click World Map in ClassicUO and reload the maps.", true, true, false);
        }

        #endregion

        #region Mod Commands
        /// <summary>
        /// start the background mod process
        /// </summary>
        private void DoApplyMods()
        {
            // Starts the mod worker without asking; ShowApplyModsDialogCommand asks first and
            // starts the same two handlers.
            var modsWorker = new BackgroundWorker();
            modsWorker.DoWork += ApplySelectedMods;
            modsWorker.RunWorkerCompleted += ApplySelectedModsCompleted;
            modsWorker.RunWorkerAsync();
            return;
        }

        /// <summary>
        /// apply the selected mods
        /// </summary>
        /// <param name="modFolder"></param>
        private void PatchFile(string modFolder)
        {
            // Each mod is a folder of bitmaps under Resources/Mods next to the launcher.
            var folder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Mods", modFolder);
            var bmpFiles = Directory.GetFiles(folder, "*.bmp");
            foreach (var bmp in bmpFiles)
            {
                Bitmap inputImage;
                // The loaded bitmap is disposed once the conversion is done; only the converted
                // copy is kept and handed to the library.
                using (var original = new Bitmap(bmp))
                    inputImage = Utils.ConvertBmp(original);
                // Each file name is a hexadecimal index: "0A3C.bmp" gives 0x0A3C = 2620. A name
                // that is not hex throws a FormatException, which ends the whole worker.
                var dex = Convert.ToInt32(System.IO.Path.GetFileNameWithoutExtension(bmp), 16);

                // The folder name decides the target: "GUMP_" replaces a gump, "ART_" replaces a
                // static, and anything else is read but not used.
                if (modFolder.Contains("GUMP_"))
                {
                    Gumps.ReplaceGump(dex, inputImage);
                }
                else if (modFolder.Contains("ART_"))
                {
                    Art.ReplaceStatic(dex, inputImage);
                }
            }
        }

        /// <summary>
        /// apply the selected mods
        /// </summary>
        private void ApplySelectedMods(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread. Gumps are patched and saved first, then art, and a failed
            // gump save does not stop the art pass.
            AddToStatus("Applying gump mods, please wait..", true, true, false);

            ProgressBarIndeterminateVisibility = Visibility.Visible;
            IsButtonEnabled = false;

            // Any process whose main module path starts with the install path stops the job,
            // because the mul files would be overwritten while in use.
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    if (process.MainModule != null && process.MainModule.FileName.StartsWith(EvrolinPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        AddToStatus(string.Empty, true, true, false);
                        var msg = "Error: `" + process.MainModule.FileName + "` is running/open in `" + EvrolinPath + "`. Please close out any clients or other files that are open in that folder and try again.";
                        AddToStatus(msg, true, true, false);
                        System.Windows.MessageBox.Show(msg, "Open Files Detected", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        LogHelper.LogError(msg);
                        // This early return leaves the buttons disabled and the bar visible until
                        // ApplySelectedModsCompleted resets them.
                        return;
                    }
                }
                catch
                {
                    //something is using the process that blocks getting the main module
                }
            }

            AddToStatus("- Loading gump file", true, true, false);
            // The mul path must be set before Gumps.Reload and Art.Reload, so both load from the
            // current install folder.
            Files.SetMulPath(VellaTraHelper.GetInstallDir());
            Gumps.Reload();

            var gumpModified = false;
            var artModified = false;

            // Bag mods exclude each other: when both are selected, Brighter Bags wins.
            if (GumpBrighterBags)
            {
                AddToStatus("- Patching 'Brighter Bags'", true, true, false);
                PatchFile("GUMP_BrighterBags");
                AddToStatus("..done", true, true, false);
                gumpModified = true;
            } else if (GumpGreenBags)
            {
                AddToStatus("- Patching 'Green Bags'", true, true, false);
                PatchFile("GUMP_GreenBags");
                AddToStatus("..done", true, true, false);
                gumpModified = true;
            }
            // Spell-icon mods exclude each other in this order: set 1, then 2, then 3, then
            // Pepper's.
            if (ColoredSpellIcons1)
            {
                AddToStatus("- Patching 'Colored Spell Icons 1'", true, true, false);
                PatchFile("GUMP_ColoredSpellIcons1");
                AddToStatus("..done", true, true, false);
                gumpModified = true;
            } else if (ColoredSpellIcons2)
            {
                AddToStatus("- Patching 'Colored Spell Icons 2'", true, true, false);
                PatchFile("GUMP_ColoredSpellIcons2");
                AddToStatus("..done", true, true, false);
                gumpModified = true;
            }else if (ColoredSpellIcons3)
            {
                AddToStatus("- Patching 'Colored Spell Icons 3'", true, true, false);
                PatchFile("GUMP_ColoredSpellIcons3");
                AddToStatus("..done", true, true, false);
                gumpModified = true;
            } else if (GumpPepperSpellIcons)
            {
                AddToStatus("- Patching 'Pepper's Spell Icons'", true, true, false);
                PatchFile("GUMP_PepperSpellIcons");
                AddToStatus("..done", true, true, false);
                gumpModified = true;
            }
            // Trade Window and Iolo's Bags apply on their own, on top of the groups above.
            if (GumpTradeWindow)
            {
                AddToStatus("- Patching 'Trade Window'", true, true, false);
                PatchFile("GUMP_TradeWindow");
                AddToStatus("..done", true, true, false);
                gumpModified = true;
            }
            if (GumpIoloBags)
            {
                AddToStatus("- Patching 'Iolo's Bags'", true, true, false);
                PatchFile("GUMP_IoloBags");
                AddToStatus("..done", true, true, false);
                gumpModified = true;
            }
            try
            {
                // Nothing is written when no gump mod was chosen, so the installed files stay as
                // they are.
                if (gumpModified)
                {
                    AddToStatus("- Saving gump, this may take a few moments..", true, true, false);
                    var path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "temp");
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);

                    // Saves to a temp folder under the launcher, not into the install folder
                    // directly.
                    Gumps.Save(path);

                    AddToStatus("- Save complete, copying files..", true, true, false);
                    // The copy overwrites the installed gump files; the temp copies are then
                    // deleted, so only the install keeps the patched files.
                    File.Copy(System.IO.Path.Combine(path, "gumpart.mul"), System.IO.Path.Combine(VellaTraHelper.GetInstallDir(), "gumpart.mul"), true);
                    File.Copy(System.IO.Path.Combine(path, "gumpidx.mul"), System.IO.Path.Combine(VellaTraHelper.GetInstallDir(), "gumpidx.mul"), true);

                    File.Delete(System.IO.Path.Combine(path, "gumpart.mul"));
                    File.Delete(System.IO.Path.Combine(path, "gumpidx.mul"));
                    AddToStatus("Done applying gump mods\n\n", true, true, false);
                }
                else
                {
                    AddToStatus("No gump mods selected, skipping..\n\n", true, true, false);
                }
            }
            catch(Exception ex)
            {
                // Save or copy errors are logged here and the method moves on to the art pass.
                AddToStatus("Issue patching gump files", true, true, false);
                LogHelper.LogError(ex);
            }

            AddToStatus("Applying art mods, please wait..", true, true, false);

            AddToStatus("- Loading art file", true, true, false);
            // The art is reloaded from the mul path set above, so each run patches the files
            // currently installed.
            Art.Reload();
            // Reagent mods exclude each other: Better, then Larger, then Iolo's.
            if (ArtBetterRegs)
            {
                AddToStatus("- Patching 'Better Regs'", true, true, false);
                PatchFile("ART_BetterReagents1");
                AddToStatus("..done", true, true, false);
                artModified = true;
            }
            else if (ArtLargeRegs)
            {
                AddToStatus("- Patching 'Larger Regs'", true, true, false);
                PatchFile("ART_BetterReagents2");
                AddToStatus("..done", true, true, false);
                artModified = true;
            } else if (ArtIoloRegs)
            {
                AddToStatus("- Patching 'Iolo's Regs'", true, true, false);
                PatchFile("ART_IoloReagents1");
                AddToStatus("..done", true, true, false);
                artModified = true;
            }
            if (ArtBoatSails)
            {
                AddToStatus("- Patching 'No Boat Sails'", true, true, false);
                PatchFile("ART_NoBoatSails");
                AddToStatus("..done", true, true, false);
                artModified = true;
            }
            if (ArtGemsJewelry)
            {
                AddToStatus("- Patching 'Gems and Jewelry'", true, true, false);
                PatchFile("ART_GemsJewelry");
                AddToStatus("..done", true, true, false);
                artModified = true;
            }
            if (ArtTools)
            {
                AddToStatus("- Patching 'Misc Items'", true, true, false);
                PatchFile("ART_MiscItems");
                AddToStatus("..done", true, true, false);
                artModified = true;
            }
            try
            {
                // Same save, copy and delete steps as the gump pass, applied to art.mul and
                // artidx.mul.
                if (artModified)
                {
                    AddToStatus("- Saving art file, this may take a few moments..", true, true, false);
                    var path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "temp");
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);

                    Art.Save(path);

                    AddToStatus("- Save complete, copying files..", true, true, false);
                    File.Copy(System.IO.Path.Combine(path, "art.mul"), System.IO.Path.Combine(VellaTraHelper.GetInstallDir(), "art.mul"), true);
                    File.Copy(System.IO.Path.Combine(path, "artidx.mul"), System.IO.Path.Combine(VellaTraHelper.GetInstallDir(), "artidx.mul"), true);

                    File.Delete(System.IO.Path.Combine(path, "art.mul"));
                    File.Delete(System.IO.Path.Combine(path, "artidx.mul"));
                    AddToStatus("Done applying art mods\n\n", true, true, false);
                }
                else
                {
                    AddToStatus("No art mods selected, skipping..\n\n", true, true, false);
                }
            }
            catch (Exception ex)
            {
                AddToStatus("Issue patching art files", true, true, false);
                LogHelper.LogError(ex);
            }

        }

        /// <summary>
        /// apply selected mods completed
        /// </summary>
        private void ApplySelectedModsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs whether the worker finished, returned early or threw, and restores the buttons
            // and the bar.
            ProgressBarIndeterminateVisibility = Visibility.Collapsed;
            IsButtonEnabled = true;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// backgroundworker install/update process
        /// </summary>
        private void InstallUpdateBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread. It first refuses to touch files that are in use, then
            // either downloads and extracts the full zip (nothing installed and the zip not
            // bypassed) or compares files and fetches the differences.
            try
            {
                IsButtonEnabled = false;

                AddToStatus("Checking for open files in " + EvrolinPath + "..", true, true, false);
                foreach (var process in Process.GetProcesses())
                {
                    try
                    {
                        // Processes whose module cannot be read throw here, and the empty catch
                        // skips them.
                        if (process.MainModule != null && process.MainModule.FileName.StartsWith(EvrolinPath, StringComparison.InvariantCultureIgnoreCase))
                        {
                            AddToStatus(string.Empty, true, true, false);
                            var msg = "Error: `" + process.MainModule.FileName + "` is running/open in `" + EvrolinPath + "`. Please close out any clients or other files that are open in that folder and try again.";
                            AddToStatus(msg, true, true, false);
                            System.Windows.MessageBox.Show(msg, "Open Files Detected", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                            LogHelper.LogError(msg);
                            // Returning from inside the try skips the IsButtonEnabled reset below;
                            // the completion handler re-enables the buttons.
                            return;
                        }
                    }
                    catch
                    {
                        //something is using the process that blocks getting the main module
                    }
                }

                if (UseHttp)
                {
                    // Points all later address lookups at the HTTP slot once the primary payload
                    // address has failed.
                    EvrolinModel.EvrolinPayload.Config.ClientSource = (int)ClientSource.HTTP;
                }

                if (!VellaTraHelper.IsInstalled() && !VellaTraHelper.BypassZip())
                {
                    AddToStatus("Installing ZalsaLin..", true, true, false);
                    var zip = "ZalsaLin-latest.zip";
                    // Address = the resource base for the current ClientSource + "/" + zip name.
                    var localUrl = EVROLINResourceUrls[EvrolinModel.EvrolinPayload.Config.ClientSource] + "/" + zip;
                    var dw = System.IO.Path.Combine(EvrolinPath, zip);
                    AddToStatus("Downloading " + zip + ", this make take a few minutes..", true, true, true);

                    if (!Directory.Exists(EvrolinPath))
                    {
                        Directory.CreateDirectory(EvrolinPath);
                    }

                    // A leftover zip from an earlier attempt is removed first so the download
                    // writes a fresh file.
                    if (File.Exists(dw))
                    {
                        File.Delete(dw);
                    }

                    // Blocks this worker thread until the download ends; a failed download throws
                    // into the outer catch.
                    DownloadFileHttpClient(localUrl, dw);
                    CurrentSizeString = string.Empty;
                    CurrentProgress = 0;
                    CurrentProgressString = string.Empty;
                    AddToStatus("Download complete, installing to " + EvrolinPath + "..", true, true, true);
                    // The root is normalized and given a trailing separator so the prefix check
                    // below compares whole folder names: "C:\Games\Z" becomes "C:\Games\Z\", and
                    // "C:\Games\Z2\x" does not match it.
                    var extractRoot = System.IO.Path.GetFullPath(EvrolinPath);
                    if (!extractRoot.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    {
                        extractRoot += System.IO.Path.DirectorySeparatorChar;
                    }
                    using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(dw))
                    {
                        int fileCount = 0;
                        foreach (ZipArchiveEntry file in archive.Entries)
                        {
                            fileCount++;
                            // Entries with an empty Name are folder entries; their folders come
                            // from CreateDirectory when a file inside them is extracted.
                            if (!string.IsNullOrEmpty(file.Name))
                            {
                                var filePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(extractRoot, file.FullName));
                                // An entry such as "..\x.dll" resolves above the root, so it fails
                                // this prefix check and is skipped with a log line.
                                if (!filePath.StartsWith(extractRoot, StringComparison.OrdinalIgnoreCase))
                                {
                                    LogHelper.LogError("Skipping archive entry outside the install folder: " + file.FullName);
                                    continue;
                                }
                                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));

                                AddToStatus(filePath, false, true, false);
                                // Existing files are overwritten.
                                file.ExtractToFile(filePath, true);
                                AddToStatus("..done", true, true, false);
                            }
                        }
                    }

                    // The zip is removed once extraction ends.
                    File.Delete(dw);
                    AddToStatus("All files have been extracted, running file integrity check..", true, true, true);
                    // A forced check right after extraction collects any file whose hash differs
                    // from the payload into FilesToUpdate.
                    PerformUpdate(true);
                    AddToStatus("ZalsaLin has been installed. Click 'Enter Britannia' to begin!", true, true, true);
                }
                else
                {
                    AddToStatus("Updating ZalsaLin..", true, true, false);
                    PerformUpdate(true);
                    // A count of zero means every payload file exists and matches its hash, or has
                    // no hash to check.
                    if (FilesToUpdate.Count == 0)
                    {
                        AddToStatus(VellaTraHelper.GetEvrolinVersion().Equals("0.0.0.0") ? "Error: Unable to verify latest ZalsaLin version, can't read uondversion.txt" : "You are running the latest version of ZalsaLin v" + VellaTraHelper.GetEvrolinVersion(), true, true, true);
                    }
                    else
                    {
                        // With an install present the update dialog runs on a task (null
                        // parameter); otherwise the files are downloaded at once on this worker.
                        if (VellaTraHelper.IsInstalled())
                        {
                            if (ShowUpdateDialogCommand.CanExecute(null))
                            {
                                ShowUpdateDialogCommand.Execute(null);
                            }
                        }
                        else
                        {
                            AddToStatus(string.Format("Downloading and installing {0} files, this make take a few minutes.", FilesToUpdate.Count), true, true, false);
                            DownloadFiles();
                            AddToStatus("ZalsaLin has been updated. Click 'Enter Britannia' to begin!", true, true, true);
                        }
                    }
                }                  
            }
            catch (Exception ex)
            {
                // The message box tells the user where the log is; the inner exception is logged
                // separately so its details are kept.
                System.Windows.MessageBox.Show("Unexpected error. Please review generated log file in '" + VellaTraHelper.GetConfigDir() + "'");
                LogHelper.LogError(ex);

                if (ex.InnerException != null)
                {
                    LogHelper.LogError(ex.InnerException);
                }
            }
            IsButtonEnabled = true;
        }

        /// <summary>
        /// completed install/update background worker
        /// </summary>
        private void InstallUpdateBackgroundWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raising FilesToUpdate makes bindings pick up the new collection that PerformUpdate
            // created.
            if (FilesToUpdate != null)
            {
                if (FilesToUpdate.Count > 0)
                {
                    RaisePropertyChanged("FilesToUpdate");
                }                
            }
            IsButtonEnabled = true;
            // Resets the per-file bar; the total progress keeps its last value.
            CurrentProgress = 0;
        }

        /// <summary>
        /// perform uon file integrity check and install any updates
        /// </summary>
        private void PerformUpdate(bool force)
        {
            // Reloads the payload first, so the comparison uses the current file list. Buttons
            // stay disabled until the caller re-enables them.
            IsButtonEnabled = false;
            UpdatePayload();

            //clear list for new items
            FilesToUpdate = new ObservableCollection<EvrolinFile>();

            // check for updates
            if (force)
            {
                // With force false only the payload reload and the collection reset happen, and no
                // files are compared.
                FileManagementHelper.CheckDirectory(EvrolinPath);
                AddToStatus("Comparing payload to " + EvrolinPath + ".. " , true, true, false);
                foreach (var evrolinFile in EvrolinModel.EvrolinPayload.Files)
                {
                    // Payload names are relative to the install folder; for example "data\x.mul"
                    // becomes "<install>\data\x.mul".
                    var localFile = EvrolinPath + "\\" + evrolinFile.Name;
                    AddToStatus("Checking " + evrolinFile.Name + ".. ", false, true, false);
                    if (File.Exists(localFile))
                    {
                        // An empty hash checks only that the file exists. Otherwise the MD5 string
                        // must equal the payload hash exactly, so case and format must match what
                        // FileManagementHelper returns.
                        if (string.IsNullOrEmpty(evrolinFile.Hash))
                        {
                            AddToStatus("file exists, hash check skipped", true, true, false);
                        }
                        else if (FileManagementHelper.GetMd5CheckSum(localFile).Equals(evrolinFile.Hash))
                        {
                            //file is good
                            AddToStatus("ok", true, true, false);
                        }
                        else
                        {
                            //mismatch
                            AddToStatus("mismatch", true, true, false);
                            FilesToUpdate.Add(evrolinFile);
                        }
                    }
                    else
                    {
                        AddToStatus("missing", true, true, false);
                        FilesToUpdate.Add(evrolinFile);
                    }
                }

                // The total is the sum of payload sizes for the files that will be fetched;
                // DownloadFiles divides by it.
                CurrentTotalDownloadSize = 0;
                foreach (var file in FilesToUpdate)
                {
                    CurrentTotalDownloadSize += file.Size;
                }

                // Operations run after the comparison and touch only files that exist.
                foreach(var op in EvrolinModel.EvrolinPayload.Config.Operations)
                {
                    var targetFile = System.IO.Path.Combine(EvrolinPath, op.File);
                    if (!File.Exists(targetFile))
                    {
                        continue;
                    }

                    // Type names are compared case-sensitively; any type other than "delete" or
                    // "rename" is ignored.
                    if (op.Type.Equals("delete"))
                    {
                        try
                        {
                            AddToStatus("Deleting " + targetFile, true, true, false);
                            File.Delete(targetFile);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogError(ex);
                        }
                    }
                    else if (op.Type.Equals("rename"))
                    {
                        try
                        {
                            var targetValue = System.IO.Path.Combine(EvrolinPath, op.Value);
                            AddToStatus("Renaming " + targetFile + " to " + targetValue, true, true, false);
                            // An existing destination is deleted so the move can take its name;
                            // each failure is logged and the next operation runs.
                            if (File.Exists(targetValue))
                            {
                                File.Delete(targetValue);
                            }

                            File.Move(targetFile, targetValue);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogError(ex);
                        }
                    }
                }
            }

            // Tells the install command to query CanExecute again; its predicate currently returns
            // true.
            InstallUpdateCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// download the patch files
        /// </summary>
        public void DownloadFiles()
        {
            // Counts from 1 for the "(i/n)" status text.
            var index = 1;

            CurrentTotalBytesDownloaded = 0;

            if (UseHttp)
            {
                EvrolinModel.EvrolinPayload.Config.ClientSource = (int)ClientSource.HTTP;
            }

            // The switch only reports the source; the address comes from indexing
            // EVROLINResourceUrls with the same value.
            switch (EvrolinModel.EvrolinPayload.Config.ClientSource)
            {
                case (int)ClientSource.DO:
                    AddToStatus(string.Format("Source: DO ({0})", EvrolinModel.EvrolinPayload.Config.ClientSource), true, true, false);
                    break;
                case (int)ClientSource.DO_CDN:
                    AddToStatus(string.Format("Source: DO-CDN ({0})", EvrolinModel.EvrolinPayload.Config.ClientSource), true, true, false);
                    break;
                case (int)ClientSource.HTTP:
                    AddToStatus(string.Format("Source: HTTP DO ({0})", EvrolinModel.EvrolinPayload.Config.ClientSource), true, true, false);
                    break;
            }

            foreach (var evrolinFile in FilesToUpdate)
            {
                // The address uses Name with backslashes turned into slashes, while the local path
                // comes from the file's ToString.
                var localUrl = EVROLINResourceUrls[EvrolinModel.EvrolinPayload.Config.ClientSource] + "/" + evrolinFile.Name.Replace("\\","/");
                var filepath = System.IO.Path.Combine(EvrolinPath, evrolinFile.ToString());

                try
                {
                    AddToStatus(string.Format("Downloading {0} ({1}/{2})", evrolinFile, index, FilesToUpdate.Count), true, true, false);

                    if (!Directory.Exists(System.IO.Path.GetDirectoryName(filepath)))
                    {
                        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filepath));
                    }

                    DownloadFileHttpClient(localUrl, filepath);                    
                    CurrentProgress = 0;
                    // Adds payload sizes: for files of 300 and 700 bytes (total 1000) the total
                    // reads 30% after the first and 100% after the second. With a total of zero
                    // the double division gives NaN or infinity instead of throwing.
                    CurrentTotalBytesDownloaded += evrolinFile.Size;
                    CurrentTotalDownloadedProgress = ((double)CurrentTotalBytesDownloaded / CurrentTotalDownloadSize) * 100;
                }
                catch(Exception e)
                {
                    // A failed file is logged and skipped, so its size is not added, while the
                    // index still moves on.
                    LogHelper.LogError(e.Message);
                    AddToStatus("error " + e.Message, true, true, false);
                }
                index++;
            }
            // Cleared after every run, including files that failed.
            FilesToUpdate.Clear();
            CurrentProgress = 0;
            CurrentProgressString = string.Empty;
            CurrentSizeString = string.Empty;
        }

        /// <summary>
        /// get http client download with progress
        /// </summary>
        public void DownloadFileHttpClient(string url, string destination)
        {
            // Blocks the calling thread until HttpClientHelper reports completion or the download
            // task fails, then rethrows a failure to the caller.
            using (var client = new HttpClientHelper(url, destination))
            {
                // Subscribe to the ProgressChanged event
                client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                {
                    // Update the progress bar and size information
                    CurrentProgress = progressPercentage;
                    // The progress handler recomputes both the per-file and the total text on each
                    // report.
                    CurrentProgressString = $"{progressPercentage}%";

                    CurrentTotalDownloadedString = FileManagementHelper.GetSizeString(CurrentTotalBytesDownloaded)
                        + " of "
                        + FileManagementHelper.GetSizeString(CurrentTotalDownloadSize);

                    CurrentSizeString = "Current: "
                        + FileManagementHelper.GetSizeString(totalBytesDownloaded) + " of "
                        + FileManagementHelper.GetSizeString(totalFileSize)
                        + "\nTotal: "
                        + CurrentTotalDownloadedString;
                };

                // Create an object to synchronize access to the client's download status.
                object syncObject = new object();

                // Subscribe to the ProgressCompleted event.
                client.ProgressCompleted += (size, downloaded) => {
                    lock (syncObject)
                    {
                        Monitor.Pulse(syncObject);
                    }
                };

                // The lock is held from StartDownload until Wait, so handlers running on other
                // threads can pulse only once this thread is waiting and the signal is not lost.
                lock (syncObject)
                {
                    // Start the download and wait until the ProgressCompleted event, or a failed download, pulses the syncObject; a failure is thrown to the caller.
                    var download = client.StartDownload();
                    // NotOnRanToCompletion wakes the waiter only when the task faults or is
                    // canceled; a normal finish is signaled by ProgressCompleted.
                    download.ContinueWith(t => { lock (syncObject) { Monitor.Pulse(syncObject); } }, TaskContinuationOptions.NotOnRanToCompletion);
                    Monitor.Wait(syncObject);
                    // GetResult rethrows the task's own exception (TaskCanceledException when
                    // canceled) rather than an AggregateException.
                    if (download.IsFaulted || download.IsCanceled)
                        download.GetAwaiter().GetResult();
                }

            }
        }

        /// <summary>
        /// legacy download file code
        /// </summary>
        public void DownloadFile(Uri uri, string destination)
        {
            // Same wait pattern with WebClient: syncObject goes in as the UserState, and
            // HandleDownloadComplete pulses it.
            using (WebClient client = new WebClient())
            {
                // Subscribe to the events.
                client.
                    DownloadProgressChanged +=
                        new DownloadProgressChangedEventHandler(
                            HandleDownloadProgress);

                client.DownloadFileCompleted += new AsyncCompletedEventHandler(HandleDownloadComplete);

                // Create an object to synchronize access to the client's download status.
                object syncObject = new object();

                lock (syncObject)
                {
                    // Start the download and wait for the HandleDownloadComplete event from the WebClient.
                    client.DownloadFileAsync(uri, destination, syncObject);
                    // Wait releases the lock, so the completion handler can take it and pulse.
                    Monitor.Wait(syncObject);
                }
            }
        }

        public void HandleDownloadComplete(object sender, AsyncCompletedEventArgs e)
        {
            // Locks the same object that DownloadFile is waiting on, as Monitor.Pulse requires.
            lock (e.UserState)
            {
                Monitor.Pulse(e.UserState);
            }
        }

        public void HandleDownloadProgress(
            object sender, DownloadProgressChangedEventArgs args)
        {
            // Mirrors the HttpClient progress handler, using the byte counts WebClient reports.
            CurrentProgress = args.ProgressPercentage;
            CurrentProgressString = $"{args.ProgressPercentage}%";

            CurrentTotalDownloadedString = FileManagementHelper.GetSizeString(CurrentTotalBytesDownloaded) 
                + " of " 
                + FileManagementHelper.GetSizeString(CurrentTotalDownloadSize);

            CurrentSizeString = "Current: " 
                + FileManagementHelper.GetSizeString(args.BytesReceived) + " of " 
                + FileManagementHelper.GetSizeString(args.TotalBytesToReceive) 
                + "\nTotal: " 
                + CurrentTotalDownloadedString;
        }

        /// <summary>
        /// fetch the latest payload, falling back to the backup source
        /// </summary>
        public void UpdatePayload()
        {
            // Tries the DO address first and the HTTP address second; UseHttp stays true once the
            // fallback is used.
            _evrolinModel = new EvrolinModel();

            //get release type
            var url = EVROLINUpdateUrls[(int)ClientSource.DO];

            try
            {
                // For the beta release the file name payload.json becomes payload-beta.json in the
                // same folder.
                EvrolinModel.UpdateModel(SelectedRelease == 1 ? url.Replace("payload.json", "payload-beta.json") : url);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                AddToStatus("Unable to get payload from uozalsalin.com, trying http backup..", true, true, false);

                url = EVROLINUpdateUrls[(int)ClientSource.HTTP];

                // Set before the second attempt, so later downloads use the HTTP source even if
                // this attempt also fails.
                UseHttp = true; 
                try
                {
                    EvrolinModel.UpdateModel(SelectedRelease == 1 ? url.Replace("payload.json", "payload-beta.json") : url);
                }
                catch (Exception backupEx)
                {
                    LogHelper.LogError(backupEx);
                    // When both sources fail only status and log are updated, and the caller goes
                    // on with the static payload as it stands.
                    AddToStatus("Unable to pull from backup, is your connection down?", true, true, false);
                }                
            }                             
        }

        /// <summary>
        /// add output to status text and log
        /// </summary>
        private void AddToStatus(string str, bool lineBreak = true, bool log = true, bool emptyLine = false)
        {
            // With lineBreak false the next call continues the same line: "Checking a.. " followed
            // by "ok" shows as "Checking a.. ok".
            if (emptyLine)
            {
                StatusText += "\n";
            }

            StatusText += str + (lineBreak ? "\n" : string.Empty);

            if (log)
            {
                LogHelper.LogInfo(str);
            }
        }
        #endregion
        private ICommand _showAdvancedTabCmd;
        public ICommand ShowAdvancedTabCmd
        {
            get
            {
                // Each dialog command is created once on first access. The parameter
                // "DISPATCHER_THREAD" runs the dialog inline; any other value, including null,
                // runs it on a task.
                return _showAdvancedTabCmd ?? (_showAdvancedTabCmd = new SimpleCommand
                {
                    CanExecuteDelegate = x => true,
                    ExecuteDelegate = x => PerformDialogCoordinatorAction(ShowAdvancedQuestion((string)x), (string)x == "DISPATCHER_THREAD")
                });
            }
        }
        /// <summary>
        /// Asks one of ten questions at random. A matching answer, compared case-insensitively,
        /// shows the extra tabs and saves the flag; a wrong answer or cancel hides them.
        /// </summary>
        private Action ShowAdvancedQuestion(string startingThread)
        {
            return () =>
            {
                var mySettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "OK",
                    NegativeButtonText = "Cancel",
                    ColorScheme = MetroDialogColorScheme.Theme,
                    DefaultButtonFocus = MessageDialogResult.Affirmative,
                };

                Dictionary<string, string> Questions = new Dictionary<string, string>();
                Questions.Add("How wert the headlesses produced?", "Wizard");
                Questions.Add("What valued item canst one find near the spawning grounds of Hydras?", "Nightshade Mushroom");
                Questions.Add("What art reapers remnants of?", "Enchanted Forest");
                Questions.Add("How canst one fend off Rotworms?", "Torch");
                Questions.Add("How doth Sea Serpents attack?", "Fireballs");
                Questions.Add("Where hath images of the Silver Serpent been seen?", "Tomb walls");
                Questions.Add("How doth giant squids cruch their prey?", "Beak");
                Questions.Add("What part of the tangle vine doth put one to sleep?", "Pod");
                Questions.Add("What doth Trolls lack?", "Endurance");
                Questions.Add("What creature art wisps oft mistaken for?", "Firefly");

                var random = new Random();
                // Next(Count) gives 0 to 9, and ElementAt reads the same pair for the question and
                // its answer.
                var index = random.Next(Questions.Count);

                var result = _dialogCoordinator.ShowInputAsync(this, "Iolo asks..", Questions.ElementAt(index).Key, settings: mySettings);
                // Result blocks the thread running the action until the dialog closes; cancel
                // yields null.
                var reply = result.Result;
                if (reply != null)
                {
                    var answer = Questions.ElementAt(index).Value;

                    if (reply.Equals(answer, StringComparison.OrdinalIgnoreCase))
                    {
                        TabVisibility = Visibility.Visible;
                        VellaTraHelper.AllHailIolo();
                        return;
                    }
                }
                // Runs after a wrong answer or cancel, since the correct-answer path returns
                // earlier.
                TabVisibility = Visibility.Collapsed;
            };
        }

        private ICommand _showInstallDialogCommand;
        public ICommand ShowInstallDialogCommand
        {
            get
            {
                // Same lazy creation and thread choice as ShowAdvancedTabCmd.
                return _showInstallDialogCommand ?? (_showInstallDialogCommand = new SimpleCommand
                {
                    CanExecuteDelegate = x => true,
                    ExecuteDelegate = x => PerformDialogCoordinatorAction(ShowInstallMessage((string)x), (string)x == "DISPATCHER_THREAD")
                });
            }
        }
        private Action ShowInstallMessage(string startingThread)
        {
            return () =>
            {
                var mySettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Yes",
                    NegativeButtonText = "No",
                    ColorScheme = MetroDialogColorScheme.Theme,
                    DefaultButtonFocus = MessageDialogResult.Affirmative,
                };

                var result = _dialogCoordinator.ShowMessageAsync(this, 
                    "Install ZalsaLin",
                    "Would you like to download and install ZalsaLin?", 
                    MessageDialogStyle.AffirmativeAndNegative, 
                    mySettings);

                var mdr = result.Result;
                // Anything other than an explicit No, including a dialog closed another way,
                // starts the install.
                if (mdr != MessageDialogResult.Negative)
                {
                    DoInstallUpdate();
                }
            };
        }

        private ICommand _showUpdateDialogCommand;
        public ICommand ShowUpdateDialogCommand
        {
            get
            {
                // Same lazy creation and thread choice as the other dialog commands.
                return _showUpdateDialogCommand ?? (_showUpdateDialogCommand = new SimpleCommand
                {
                    CanExecuteDelegate = x => true,
                    ExecuteDelegate = x => PerformDialogCoordinatorAction(ShowUpdateMessage((string)x), (string)x == "DISPATCHER_THREAD")
                });
            }
        }
        private Action ShowUpdateMessage(string startingThread)
        {
            return () =>
            {
                var mySettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Yes",
                    NegativeButtonText = "No",
                    ColorScheme = MetroDialogColorScheme.Theme,
                    DefaultButtonFocus = MessageDialogResult.Affirmative,
                };

                // Defaults to yes, so when _suppressUpdateDialog is set no prompt appears and the
                // update goes ahead.
                var mdr = MessageDialogResult.Affirmative;
                if (!_suppressUpdateDialog)
                {
                    var result = _dialogCoordinator.ShowMessageAsync(this, 
                        "Update ZalsaLin", 
                        "An update is available for ZalsaLin. Would you like to download the updated client files?", 
                        MessageDialogStyle.AffirmativeAndNegative, 
                        mySettings);
                    mdr = result.Result;
                }
                

                if (mdr == MessageDialogResult.Affirmative)
                {
                    // With no file list yet, a fresh check runs first; that worker finds the
                    // differences and opens this dialog again with the prompt suppressed, which
                    // then downloads them.
                    if (FilesToUpdate == null || FilesToUpdate.Count == 0)
                    {
                        _suppressUpdateDialog = true;
                        DoInstallUpdate();
                    }
                    else
                    {
                        AddToStatus(string.Format("Found {0} mis-matched or missing files", FilesToUpdate.Count), true, true, false);
                        AddToStatus("Starting download/update process..", true, true, false);
                        DownloadFiles();
                        AddToStatus(VellaTraHelper.GetEvrolinVersion().Equals("0.0.0.0") ? "Error: Unable to verify latest version, can't read uondversion.txt" : "You are running the latest version of ZalsaLin v" + VellaTraHelper.GetEvrolinVersion(), true, true, true);
                        // Cleared after downloading, so the next update prompt asks again.
                        _suppressUpdateDialog = false;
                    }
                }
                else
                {
                    // The notice is not awaited, so the status line is added while the message is
                    // still open.
                    _dialogCoordinator.ShowMessageAsync(this, "Update ZalsaLin", "You may experience in-game issues if you aren't running the latest version of ZalsaLin. You will be reminded next time you open the launcher.", MessageDialogStyle.Affirmative,null);
                    AddToStatus("Skipping update. If you experience issues in-game, reopen the launcher and update", true, true, true);
                }                    

                // Empties the list on every path, so a declined update is found again by the next
                // check.
                FilesToUpdate.Clear();
            };
        }

        private ICommand _showApplyModsCommand;
        public ICommand ShowApplyModsDialogCommand
        {
            get
            {
                // Same lazy creation and thread choice as the other dialog commands.
                return _showApplyModsCommand ?? (_showApplyModsCommand = new SimpleCommand
                {
                    CanExecuteDelegate = x => true,
                    ExecuteDelegate = x => PerformDialogCoordinatorAction(ShowApplyModsMessage((string)x), (string)x == "DISPATCHER_THREAD")
                });
            }
        }
        private Action ShowApplyModsMessage(string startingThread)
        {
            return () =>
            {
                var mySettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Yes",
                    NegativeButtonText = "No",
                    ColorScheme = MetroDialogColorScheme.Theme,
                    DefaultButtonFocus = MessageDialogResult.Affirmative,
                };

                var result = _dialogCoordinator.ShowMessageAsync(this,
                    "Art and Gump Mods",
                    "Do you want to apply the selected art and/or gump mods?\n\nDepending on your computer, the process may take a few moments.\n\nTo revert your changes at any time, click 'Install' and it will download the default non-modded art and gump files",
                    MessageDialogStyle.AffirmativeAndNegative,
                    mySettings);

                var mdr = result.Result;
                // Only an explicit yes starts the mod worker; its completion handler re-enables
                // the buttons.
                if (mdr == MessageDialogResult.Affirmative)
                {
                    var worker = new BackgroundWorker();
                    worker.DoWork += ApplySelectedMods;
                    worker.RunWorkerCompleted += ApplySelectedModsCompleted;
                    worker.RunWorkerAsync(null);
                }
            };
        }

        #region Dialog Helper

        /// <summary>
        /// false starts the action on a new task so blocking dialog waits stay off the caller; true
        /// runs it on the calling thread.
        /// </summary>
        private static void PerformDialogCoordinatorAction(Action action, bool runInMainThread)
        {
            if (!runInMainThread)
            {
                Task.Factory.StartNew(action);
            }
            else
            {
                action.Invoke();
            }
        }

        #endregion
    }
}
