/*
 * Runs a launcher window that checks its own version against a server file and can replace itself
 * through a batch script. It then fetches the client version file, downloads and extracts the
 * client archive, verifies the result and starts the client. Steps are chained: OnLoaded,
 * GetLauncherSetting, ProcessLauncherVersionData, CheckLauncherVersionData, then either
 * ProcessLauncherData or ProcessClientVersionData, CheckVersionData, the Install click,
 * ProcessClientData, UnzipClient, CheckVersionData again and LaunchClient. Download callbacks hand
 * the next step to AddJob, and a dispatcher timer runs it on the UI thread. The steps share
 * _setting, the local and latest version records, the zip path, the button state and the
 * extraction cancel flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace WWMPCLauncher
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Pending timer jobs; the list is locked on every access because AddJob is called from
        /// download callbacks and worker threads as well as the UI thread.
        /// </summary>
        private readonly List<TimerJob> _jobs = new List<TimerJob>();

        /// <summary>
        /// Jobs run only after this has been called, because the timer is their only consumer.
        /// </summary>
        private void StartTimer()
        {
            var timer = new DispatcherTimer();
            timer.Tick += TimerOnElapsed;
            // The 1 ms interval makes the timer poll as often as the dispatcher allows, so a job
            // with zero interval runs on the next tick.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            timer.Start();
        }

        /// <summary>
        /// Runs on the dispatcher thread, so job actions may touch controls directly.
        /// </summary>
        private void TimerOnElapsed(object sender, EventArgs e)
        {
            try
            {
                List<TimerJob> jobs;

                lock (_jobs)
                {
                    // Jobs that are due are copied out under the lock, and their actions run after
                    // the lock is released, so an action can call AddJob without holding up other
                    // threads.
                    jobs = _jobs.Where(x => x.Next <= DateTime.UtcNow).ToList();
                    // One-shot jobs are removed before they run, so each runs at most once even if
                    // its action throws.
                    _jobs.RemoveAll(x => !x.Repeat && jobs.Contains(x));
                }

                jobs.ForEach(x =>
                {
                    x.Action();
                    // For a repeating job, the next due time is measured from the end of its
                    // action. For example, a 5 s job whose action ends at 10:00:00 is next due at
                    // 10:00:05.
                    x.Next = x.Repeat ? DateTime.UtcNow.Add(x.Interval) : x.Next;
                });
            }
            catch (Exception exception)
            {
                // An exception from an action stops the remaining due jobs of this tick, but the
                // timer keeps ticking.
                Console.WriteLine(exception);
            }
        }

        /// <summary>
        /// Schedules an action to run on the UI thread once the interval has passed. A null
        /// interval means zero, so the action runs on the next tick.
        /// </summary>
        public void AddJob(Action action, TimeSpan? interval = null, bool repeat = false)
        {
            var job = new TimerJob
            {
                Action = action,
                Interval = interval ?? TimeSpan.Zero,
                Repeat = repeat
            };
            job.Next = DateTime.UtcNow.Add(job.Interval);

            lock (_jobs)
            {
                _jobs.Add(job);
            }
        }

        public void HideNotice()
        {
            // Sets the control directly, without the dispatcher, so it must be called on the UI
            // thread.
            NoticeTextBox.Visibility = Visibility.Hidden;
        }

        private void ShowNotice(string notice)
        {
            // Invoke blocks the caller until the UI thread has set the text, so this may be called
            // from any thread.
            Application.Current.Dispatcher.Invoke(() => { NoticeTextBox.Text = notice; });
        }

        private void ErrorExit(string notice, TimeSpan? duration = null)
        {
            ShowNotice(notice);
            // Exit is delayed, 3 s by default, so the notice stays readable before the process
            // ends with code 0.
            AddJob(() => { Environment.Exit(0); }, duration ?? TimeSpan.FromSeconds(3));
        }

        private void ErrorDialog(LauncherErrorCode code, bool exit = false)
        {
            // The popup is modal, and Invoke blocks the calling thread until the user closes it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var popup = new ErrorPopupDialogWindow
                {
                    ErrorCode = (int)code,
                    ErrorText = MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_ERROR_NOTICE01"),
                    CustomerCenterUrl = MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_CUSTOMER_SERVICE_URL")
                };
                popup.ShowDialog();

                if (exit)
                {
                    // The exit is queued only after the dialog closes, so the process ends 2 s
                    // after the user dismisses it.
                    AddJob(() => { Environment.Exit(0); }, TimeSpan.FromSeconds(2));
                }
            });
        }

        /// <summary>
        /// Also serves extraction progress, with entry counts in place of byte counts. For example,
        /// 512 of 2048 shows "25%" and sets the bar to 25. It sets controls directly, so callers
        /// off the UI thread wrap it in Invoke, as UnzipClient does.
        /// </summary>
        private void DownloadProgress(long received, long totalBytes)
        {
            ProgressTextBox.Visibility = Visibility.Visible;
            ProgressTextBox.Text = $"{received * 100L / totalBytes}%";
            ActionProgressBar.Value = received * 100f / totalBytes;
        }

        /// <summary>
        /// Ready shows a disabled button, Install starts a download, Cancel stops a download or an
        /// extraction, and Launch starts the client.
        /// </summary>
        internal enum ActionButtonState
        {
            Ready,
            Install,
            Cancel,
            Launch
        }

        private ActionButtonState _actionButtonState;

        /// <summary>
        /// Passed with the window title to CheckGlobalMutex in the constructor.
        /// </summary>
        private string _appID = "43cb12c7-2985-4150-9932-a4b4122438ec";
        private string _mode;
        private string _versionJsonUrl;
        private string _launcherVersionJsonUrl;
        private const string LauncherSettingResourceName = "LauncherSetting.json";
        private const string LauncherVersionFileName = "LauncherVersion.json";
        private const string LauncherLocalizationFileName = "localization.json";
        private const string UpdaterBatchFile = "update-launcher.bat";
        private const string MainTitleImageFile = "MainTitle.bytes";

        /// <summary>
        /// Passed unchanged as the command line when the client is started.
        /// </summary>
        private string _clientArgument = "hippopotomonstrosesquippedaliophobia";

        private LauncherSetting _setting;
        private LauncherVersionData _localLauncherVersionData;
        private LauncherVersionData _latestLauncherVersionData;

        /// <summary>
        /// Holds only the checksum computed from the installed files; _latestClientVersion holds
        /// the server's record.
        /// </summary>
        private GWPCVersion _localClientVersion;
        private GWPCVersion _latestClientVersion;
        /// <summary>
        /// The file name is the last segment of the client URL, and the file is placed in the
        /// client folder.
        /// </summary>
        private string _localClientZipPath;

        /// <summary>
        /// Written by the button handler on the UI thread and read by the extraction worker at each
        /// entry.
        /// </summary>
        private bool _cancelZipExtraction;

        public MainWindow()
        {
            InitializeComponent();

            // 런쳐 중복 실행 방지
            MyExtension.CheckGlobalMutex(_appID, Title);

            Loaded += OnLoaded;
            Closed += OnClosed;
            // Lets the borderless window be dragged from any point that does not handle the mouse
            // press itself.
            MouseDown += (a, b) => { DragMove(); };
        }

        private void OnClosed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The order matters. LoadLauncherVersionData needs _setting for the install folder and
        /// guarantees the version record that the checkbox reads. Localization must be loaded
        /// before any Localize call.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // 설정파일 읽어오기
                var txt = Utility.GetResourceText(LauncherSettingResourceName);
                _setting = MiniJSON.MiniJsonHelper.Deserialize<LauncherSetting>(txt);

                // Shows the banner cached by an earlier run; a missing file leaves the default
                // image.
                SetMainTitleImage(null, Path.Combine(_setting.InstallDir, MainTitleImageFile));

                _localClientVersion = new GWPCVersion();

                LoadLauncherVersionData();
                AutoLauncherCheckBox.IsChecked = _localLauncherVersionData.AutoLaunch;

                LocalizationHandler.Instance.Load(LauncherLocalizationFileName);

                ActionProgressBar.Maximum = 100;
                ActionProgressBar.Minimum = 0;

                ProgressTextBox.Visibility = Visibility.Hidden;

                StartTimer();

                SetActionButtonState(ActionButtonState.Ready);
                ShowNotice(MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_CONFIRMING"));
                MyExtension.Localize(this);

                // Queued rather than called, so the network work starts on a later timer tick
                // after loading has finished.
                AddJob(GetLauncherSetting);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                // No exit is scheduled, so the window stays open after this dialog.
                ErrorDialog(LauncherErrorCode.LauncherSettingNotFound);
            }
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Selects the version URLs and requests the launcher version file, with
        /// ProcessLauncherVersionData as the callback. As elsewhere in this class, success returns
        /// from inside the try block, and any exception falls through to the error dialog below it.
        /// </summary>
        private void GetLauncherSetting()
        {
            try
            {
                _mode = "Live";

                // The match ignores case and surrounding spaces, and a null mode is read as dev.
                // Any unmatched name also gets the dev URLs. With _mode set just above, the live
                // pair is taken.
                switch ((_mode ?? "Dev").Trim().ToLower())
                {
                    case "dev":
                        _versionJsonUrl = _setting.VersionJsonUrlDev;
                        _launcherVersionJsonUrl = _setting.LauncherVersionJsonUrlDev;
                        break;
                    case "qa":
                        _versionJsonUrl = _setting.VersionJsonUrlQA;
                        _launcherVersionJsonUrl = _setting.LauncherVersionJsonUrlQA;
                        break;
                    case "mirror":
                        _versionJsonUrl = _setting.VersionJsonUrlMirror;
                        _launcherVersionJsonUrl = _setting.LauncherVersionJsonUrlMirror;
                        break;
                    case "live":
                        _versionJsonUrl = _setting.VersionJsonUrlLive;
                        _launcherVersionJsonUrl = _setting.LauncherVersionJsonUrlLive;
                        break;
                    case "review":
                        _versionJsonUrl = _setting.VersionJsonUrlReviewQA;
                        _launcherVersionJsonUrl = _setting.LauncherVersionJsonUrlReview;
                        break;
                    case "livebackup":
                        _versionJsonUrl = _setting.VersionJsonUrlLiveBackup;
                        _launcherVersionJsonUrl = _setting.LauncherVersionJsonUrlLiveBackup;
                        break;
                    default:
                        _versionJsonUrl = _setting.VersionJsonUrlDev;
                        _launcherVersionJsonUrl = _setting.LauncherVersionJsonUrlDev;
                        break;
                }

                WebDownLoader.Instance.GetDataAsync(
                    Path.Combine(_launcherVersionJsonUrl, LauncherVersionFileName),
                    ProcessLauncherVersionData
                );
                return;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            ErrorDialog(LauncherErrorCode.LauncherSettingNotFound);
        }

        /// <summary>
        /// Called by the downloader with the launcher version file.
        /// </summary>
        private void ProcessLauncherVersionData(DownloadResult result, byte[] bytes)
        {
            if (result == DownloadResult.Fail)
            {
                ErrorDialog(LauncherErrorCode.LauncherDownloadFail);
                return;
            }

            try
            {
                // The parsed record is kept for the version comparison and for the banner URL.
                _latestLauncherVersionData = MiniJSON.MiniJsonHelper.Deserialize<LauncherVersionData>(Encoding.UTF8.GetString(bytes));

                // The banner download is not awaited. When it succeeds, the image is shown and
                // cached for the next start, and a failure changes nothing.
                WebDownLoader.Instance.GetDataAsync(GetLanguage_MaintitleImageUrl(), (r, data) =>
                {
                    if (r == DownloadResult.Success)
                    {
                        SetMainTitleImage(data);
                        WriteMainTitleImage(data);
                    }
                });

                // Queued so the version comparison runs on the UI thread, whichever thread
                // delivered this callback.
                AddJob(CheckLauncherVersionData);
                return;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            ErrorDialog(LauncherErrorCode.VersionFileCorrupted);
        }


        /// <summary>
        /// Inserts a language folder before the file name. For example, ".../banner/Main.png"
        /// becomes ".../banner/kor/Main.png" for "kor" or "jpn", and ".../banner/eng/Main.png" for
        /// any other language. A URL without "/Main.png" is returned unchanged.
        /// </summary>
        private string GetLanguage_MaintitleImageUrl()
        {
            if (LocalizationHandler.Instance.Language == "kor" || LocalizationHandler.Instance.Language == "jpn")
            {
                return _latestLauncherVersionData.MainTitleImageURL.Replace("/Main.png", "/" + LocalizationHandler.Instance.Language + "/Main.png");
            }

            return _latestLauncherVersionData.MainTitleImageURL.Replace("/Main.png", "/eng/Main.png");
        }

        /// <summary>
        /// Gives the file name the process was started from. It names the launcher file to
        /// download, the ".new" copy and the argument passed to the update batch file.
        /// </summary>
        private string GetLauncherExeName()
        {
            return AppDomain.CurrentDomain.FriendlyName;
        }

        private void CheckLauncherVersionData()
        {
            try
            {
                // When CheckUpdated returns false, the launcher is kept and the client version
                // file is requested next. Otherwise the launcher executable is downloaded from the
                // launcher version folder, with progress shown.
                if (!MyExtension.CheckUpdated(_localLauncherVersionData, _latestLauncherVersionData))
                {
                    ShowNotice(MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_GAMEVERSION_CONFIRMING"));
                    WebDownLoader.Instance.GetDataAsync(_versionJsonUrl, ProcessClientVersionData);
                    return;
                }

                ShowNotice(MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_DOWNLODING"));
                WebDownLoader.Instance.GetDataAsync(
                    Path.Combine(
                        _launcherVersionJsonUrl,
                        GetLauncherExeName()
                    ),
                    ProcessLauncherData,
                    DownloadProgress);
                return;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            ErrorDialog(LauncherErrorCode.VersionFileCorrupted);
        }

        /// <summary>
        /// If the local file is missing or cannot be read or parsed, WriteLauncherVersionData saves
        /// a default record in its place. This ensures _localLauncherVersionData is non-null
        /// afterwards, which OnLoaded relies on.
        /// </summary>
        private void LoadLauncherVersionData()
        {
            try
            {
                var file = Path.Combine(_setting.InstallDir, LauncherVersionFileName);
                if (File.Exists(file))
                {
                    _localLauncherVersionData = MiniJSON.MiniJsonHelper.Deserialize<LauncherVersionData>(Encoding.UTF8.GetString(File.ReadAllBytes(file)));
                    return;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            WriteLauncherVersionData();
        }

        private void WriteLauncherVersionData()
        {
            try
            {
                // A null record is replaced by a default one, so this also creates the record.
                _localLauncherVersionData = _localLauncherVersionData ?? new LauncherVersionData();
                var txt = MiniJSON.Json.Serialize(_localLauncherVersionData);
                var file = Path.Combine(_setting.InstallDir, LauncherVersionFileName);
                File.WriteAllText(file, txt);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        /// <summary>
        /// The downloaded launcher is written beside the running one as "&lt;exe name&gt;.new". The
        /// update batch file is taken from the resources and started with the exe name as its
        /// argument and the install folder as its working directory.
        /// </summary>
        private void ProcessLauncherData(DownloadResult result, byte[] bytes)
        {
            try
            {
                if (result == DownloadResult.Fail)
                {
                    ErrorDialog(LauncherErrorCode.LauncherDownloadFail);
                    return;
                }

                ShowNotice(MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_UPDATE"));

                File.WriteAllBytes(Path.Combine(_setting.InstallDir, GetLauncherExeName() + ".new"), bytes);

                var batchFile = Path.Combine(_setting.InstallDir, UpdaterBatchFile);
                var txt = Utility.GetResourceText(UpdaterBatchFile);
                File.WriteAllText(batchFile, txt);

                // The local record takes the latest version and is saved before the batch starts,
                // so the next comparison sees the new version.
                MyExtension.Update(_localLauncherVersionData, _latestLauncherVersionData);
                WriteLauncherVersionData();

                Process.Start(new ProcessStartInfo(batchFile)
                {
                    Arguments = GetLauncherExeName(),
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WorkingDirectory = _setting.InstallDir
                });

                return;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }

            ErrorDialog(LauncherErrorCode.LauncherDownloadFail);
        }

        /// <summary>
        /// A cancelled request ends the chain silently, while a failure shows a dialog.
        /// </summary>
        private void ProcessClientVersionData(DownloadResult result, byte[] bytes)
        {
            if (result == DownloadResult.Fail)
            {
                ErrorDialog(LauncherErrorCode.VersionDownloadFail);
                return;
            }

            if (result == DownloadResult.Cancel)
            {
                return;
            }

            try
            {
                _latestClientVersion = MiniJSON.MiniJsonHelper.Deserialize<GWPCVersion>(Encoding.UTF8.GetString(bytes));
                // The executable name from the server record overwrites the one from the settings
                // file.
                _setting.ClientExecutable = _latestClientVersion.ClientExeFileName;
                // For example, a ClientUrl ending in "/Client_1.zip" gives "Client_1.zip" inside
                // the client folder.
                _localClientZipPath = Path.Combine(_setting.ClientFolderPath, _latestClientVersion.ClientUrl.Split('/').Last());

                if (!Directory.Exists(_setting.ClientFolderPath))
                {
                    Directory.CreateDirectory(_setting.ClientFolderPath);
                }

                ShowNotice(string.Empty);
                // Queued so the install check runs on the UI thread.
                AddJob(CheckVersionData);
                return;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }

            ErrorDialog(LauncherErrorCode.VersionFileCorrupted);
        }

        /// <summary>
        /// Also called again by UnzipClient after an extraction finishes.
        /// </summary>
        private void CheckVersionData()
        {
            try
            {
                // A leftover archive means the download or extraction did not finish, so the
                // client is only ready when no archive remains and every check in
                // GetLocalClientVersion passes. Because of the short-circuit, those checks are
                // skipped while an archive is present.
                if (!File.Exists(_localClientZipPath) && GetLocalClientVersion())
                {
                    ShowNotice(MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_START_TEXT"));
                    SetActionButtonState(ActionButtonState.Launch);
                    if (_localLauncherVersionData.AutoLaunch)
                    {
                        // Auto-launch applies only on this path, so it never starts a client that
                        // still needs installing.
                        LaunchClient();
                    }
                    return;
                }

                // The checksum is recorded only once the client executable has been found, so no
                // checksum means a fresh install, and any checksum means an update. The notice
                // here replaces the one GetLocalClientVersion showed.
                if (_localClientVersion.ClientChecksum == null)
                {
                    ShowNotice(MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_INSTALL_TEXT"));
                }
                else
                {
                    ShowNotice(MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_UPDATE_TEXT"));
                }

                SetActionButtonState(ActionButtonState.Install);
                return;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }

            ErrorDialog(LauncherErrorCode.VersionFileCorrupted);
        }

        private WebDownLoader.DownloadJob _clientDownloadJob;

        /// <summary>
        /// Receives the result of the client archive download started by ActionButton_OnClick.
        /// Failure and cancellation both return the button to Install so the user can retry.
        /// </summary>
        private void ProcessClientData(DownloadResult result, string path)
        {
            switch (result)
            {
                case DownloadResult.Success:
                    _clientDownloadJob = null;
                    // Extraction is queued rather than started here, so it begins from the UI
                    // thread.
                    AddJob(UnzipClient);
                    break;

                case DownloadResult.Fail:
                    SetActionButtonState(ActionButtonState.Install);
                    break;

                case DownloadResult.Cancel:
                    SetActionButtonState(ActionButtonState.Install);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
        }

        /// <summary>
        /// Extraction runs on a worker thread so the window keeps responding. The flag is reset
        /// first so an earlier cancel does not stop this run.
        /// </summary>
        private void UnzipClient()
        {
            bool unzipSuccess = false;
            _cancelZipExtraction = false;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // If the folder cannot be cleared, the dialog blocks until it is closed, and
                    // unzipSuccess stays false, which returns the button to Install.
                    if (!CleanUpFolder())
                    {
                        ErrorDialog(LauncherErrorCode.CleanUpFolderFail);
                        return;
                    }

                    ShowNotice(MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_DECOMPRESSING"));

                    using (var zf = new Ionic.Zip.ZipFile(_localClientZipPath))
                    {
                        zf.ExtractProgress += (sender, e) =>
                        {
                            // Because the button is still in its Cancel state during extraction, a
                            // click sets the flag. The flag is copied into the event at each
                            // entry, which stops the extraction.
                            if (e.EventType == Ionic.Zip.ZipProgressEventType.Extracting_BeforeExtractEntry || e.EventType == Ionic.Zip.ZipProgressEventType.Extracting_AfterExtractEntry)
                            {
                                e.Cancel = _cancelZipExtraction;

                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    DownloadProgress(e.EntriesExtracted, e.EntriesTotal);
                                });
                            }
                        };

                        // Files already in the folder are overwritten without prompting.
                        zf.ExtractAll(_setting.ClientFolderPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                    }

                    // False when the user cancelled, even if every entry was already written.
                    unzipSuccess = !_cancelZipExtraction;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }).ContinueWith((task) =>
            {
                if (!unzipSuccess)
                {
                    SetActionButtonState(ActionButtonState.Install);
                    return;
                }

                ShowNotice(MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_INSTALL_COMPLETE"));
                // The version is saved before the archive is deleted, so the CheckVersionData call
                // below finds no archive and a matching version.dat, and offers Launch.
                SaveClientVersion();
                File.Delete(_localClientZipPath);
                CheckVersionData();
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// The client counts as current only if three checks pass in order: the client executable
        /// exists, the checksum of the game assembly equals the server's, and version.dat holds the
        /// server's version string. Each failed check shows a notice and returns false. As a side
        /// effect, the checksum is stored on _localClientVersion.
        /// </summary>
        private bool GetLocalClientVersion()
        {
            if (!File.Exists(_setting.ClientPath))
            {
                ShowNotice(MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_INSTALL_TEXT"));
                return false;
            }

            _localClientVersion.ClientChecksum = Utility.GetChecksum(_setting.GameAssemblyPath);

            if (_localClientVersion.ClientChecksum != _latestClientVersion.ClientChecksum)
            {
                ShowNotice(MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_UPDATE_TEXT"));
                return false;
            }

            // The strings are compared exactly, with no trimming, and a missing file reads as
            // empty.
            if (LoadClientVersion() != _latestClientVersion.ClientVersion)
            {
                ShowNotice(MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_UPDATE_TEXT"));
                return false;
            }

            return true;
        }

        private string LoadClientVersion()
        {
            var file = Path.Combine(_setting.InstallDir, "version.dat");
            if (!File.Exists(file))
            {
                return string.Empty;
            }

            return File.ReadAllText(file);
        }

        /// <summary>
        /// Records the installed version for the version.dat check in GetLocalClientVersion.
        /// </summary>
        private bool SaveClientVersion()
        {
            try
            {
                File.WriteAllText(Path.Combine(_setting.InstallDir, "version.dat"), _latestClientVersion.ClientVersion);
                return true;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }

            return false;
        }

        /// <summary>
        /// Only processes whose executable lies under the client folder are ended, matched as a
        /// case-insensitive prefix, so processes with the same name elsewhere are left running.
        /// Each wait lasts at most 500 ms. A failure such as being denied access to MainModule is
        /// logged, and the loop moves on to the next process.
        /// </summary>
        private void KillProcess(string ProcessName)
        {
            if (string.IsNullOrEmpty(ProcessName)) return;

            foreach (var process in Process.GetProcessesByName(ProcessName))
            {
                try
                {
                    if (!process.HasExited && process.MainModule.FileName.StartsWith(_setting.ClientFolderPath, StringComparison.OrdinalIgnoreCase))
                    {
                        process.Kill();
                        process.WaitForExit(500);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[WARN] " + ProcessName + " 종료 실패: " + ex.Message);
                }
                finally
                {
                    process.Dispose();
                }
            }
        }

        /// <summary>
        /// The processes are ended first so their files are not locked. Files whose extension
        /// contains ".zip" are kept, so a downloaded archive survives; for example, "Client.zip"
        /// stays and "Client.exe" goes. Every subfolder is deleted recursively. A missing folder
        /// makes GetFiles throw, and the method returns false.
        /// </summary>
        private bool CleanUpFolder()
        {
            try
            {
                KillProcess("UnityCrashHandler64");
                KillProcess("WWM_Client_DEV");

                var dir = new DirectoryInfo(_setting.ClientFolderPath);
                foreach (var file in dir.GetFiles())
                {
                    if (!file.Extension.Contains(".zip"))
                        file.Delete();
                }

                foreach (var d in dir.GetDirectories())
                {
                    d.Delete(true);
                }

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return false;
        }

        /// <summary>
        /// A missing client executable is reported as a corrupted archive. On a successful start
        /// the launcher exits at once, so the dialog at the end is reached only when Process.Start
        /// throws.
        /// </summary>
        private void LaunchClient()
        {
            if (!File.Exists(_setting.ClientPath))
            {
                ErrorDialog(LauncherErrorCode.ZipFileCorrupted);
                return;
            }
            try
            {
                Process.Start(_setting.ClientPath, _clientArgument);
                Environment.Exit(0);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }

            ErrorDialog(LauncherErrorCode.LaunchGameFail);
        }

        private void MinimizeButton_OnClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Ready does nothing, because the button is disabled in that state.
        /// </summary>
        private void ActionButton_OnClick(object sender, RoutedEventArgs e)
        {
            switch (_actionButtonState)
            {
                case ActionButtonState.Ready:
                    break;
                case ActionButtonState.Install:
                    SetActionButtonState(ActionButtonState.Cancel);
                    ShowNotice(MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_GAMEDOWNLODING"));
                    // The job is kept so the Cancel state can stop it.
                    _clientDownloadJob = WebDownLoader.Instance.GetFileAsync(
                        _latestClientVersion.ClientUrl,
                        _localClientZipPath,
                        ProcessClientData,
                        DownloadProgress
                    );
                    break;

                // The button state is not changed here. The download and extraction callbacks
                // return it to Install once they see the stop.
                case ActionButtonState.Cancel:
                    _clientDownloadJob?.StopDownload();
                    _clientDownloadJob = null;
                    _cancelZipExtraction = true;
                    break;

                case ActionButtonState.Launch:
                    LaunchClient();
                    break;
            }
        }

        /// <summary>
        /// Uses Invoke so any thread may call it. Ready and Install both show the install text, and
        /// only Ready disables the button. Only Launch hides the progress bar and shows the play
        /// image.
        /// </summary>
        private void SetActionButtonState(ActionButtonState state)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                switch (state)
                {
                    case ActionButtonState.Ready:
                        _actionButtonState = ActionButtonState.Ready;
                        ActionDisabledImage.Visibility = Visibility.Visible;
                        ActionButton.IsEnabled = false;
                        PlayImage.Visibility = Visibility.Hidden;
                        ActionTextBox.Text = MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_INSTALL");
                        break;

                    case ActionButtonState.Install:
                        _actionButtonState = ActionButtonState.Install;
                        ActionDisabledImage.Visibility = Visibility.Hidden;
                        ActionButton.IsEnabled = true;
                        PlayImage.Visibility = Visibility.Hidden;
                        ActionTextBox.Text = MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_INSTALL");
                        break;

                    case ActionButtonState.Cancel:
                        _actionButtonState = ActionButtonState.Cancel;
                        ActionDisabledImage.Visibility = Visibility.Hidden;
                        ActionButton.IsEnabled = true;
                        PlayImage.Visibility = Visibility.Hidden;
                        ActionTextBox.Text = MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_CANCEL");
                        break;

                    case ActionButtonState.Launch:
                        _actionButtonState = ActionButtonState.Launch;
                        ActionDisabledImage.Visibility = Visibility.Hidden;
                        ActionProgressBar.Visibility = Visibility.Hidden;
                        ActionButton.IsEnabled = true;
                        PlayImage.Visibility = Visibility.Visible;
                        ActionTextBox.Text = MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_LAUNCH");
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(state), state, null);
                }
            });
        }

        private void CheckFileButton_OnClick(object sender, RoutedEventArgs e)
        {
            new ConfirmDialogWindow
            {
                OnYes = OnCheckFile,
                Caption = "TEXT_SYSTEM_LAUNCHER_FILETEST_NOTICE"
            }.ShowDialog();
        }

        /// <summary>
        /// Deletes the installed files and any archive so the next Install click downloads
        /// everything again. The button returns to Install only when the server version is known,
        /// because that click reads its ClientUrl.
        /// </summary>
        private void OnCheckFile()
        {
            try
            {
                CleanUpFolder();
                if (!string.IsNullOrEmpty(_localClientZipPath) && File.Exists(_localClientZipPath))
                {
                    File.Delete(_localClientZipPath);
                }

                if (_latestClientVersion != null)
                {
                    SetActionButtonState(ActionButtonState.Install);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        /// <summary>
        /// Toggles the stored flag rather than reading IsChecked. The two stay in step because
        /// OnLoaded set the checkbox from the same flag. The change is saved at once.
        /// </summary>
        private void AutoLauncherCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _localLauncherVersionData.AutoLaunch = !_localLauncherVersionData.AutoLaunch;
                WriteLauncherVersionData();
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        /// <summary>
        /// A file path that exists takes precedence over the bytes passed in. With neither, the
        /// current image is kept, and a decoding error is logged without changing it.
        /// </summary>
        private void SetMainTitleImage(byte[] data, string file = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    data = File.ReadAllBytes(file);
                }

                if (data == null)
                {
                    return;
                }

                TitleBannerImage.Source = Utils.ConvertByteArrayToBitmapImage(data);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
            }
        }

        /// <summary>
        /// Saves the banner in the install folder so OnLoaded can show it at the next start.
        /// </summary>
        private void WriteMainTitleImage(byte[] data)
        {
            try
            {
                File.WriteAllBytes(Path.Combine(_setting.InstallDir, MainTitleImageFile), data);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        private void Window_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks right-button presses as handled so they stop here.
            e.Handled = true;
        }
    }

    /// <summary>
    /// A scheduled action for the timer loop in MainWindow. Next is a UTC time, and a job runs on
    /// the first tick at or after it.
    /// </summary>
    public class TimerJob
    {
        public Action Action { get; set; }
        public bool Repeat { get; set; }
        public TimeSpan Interval { get; set; }
        public DateTime Next { get; set; }
    }
}
