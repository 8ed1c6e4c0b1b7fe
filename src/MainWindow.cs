/*
 * Lists the running processes that own at least one visible, titled window and offers actions on
 * them: per-process close and restart entries in a tray menu, plus buttons that restart every
 * process with one resource-named image, shut the system down or restart it. The constructor asks
 * a pipe server whether a privileged request succeeds, builds the first list, creates the tray
 * icon and then starts a five-second timer that rebuilds the list. Opening the tray menu also
 * rebuilds the list. On the first render a downloaded setup file is checked and an updater is
 * started. Closing the window only hides it to the tray unless the tray's quit item set quitFlag,
 * and only a real close disposes the tray icon.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DrawingIcon = System.Drawing.Icon;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using ToolStripSeparator = System.Windows.Forms.ToolStripSeparator;
using WinFormMouseEventArgs = System.Windows.Forms.MouseEventArgs;
using WinFormMouseEventHandler = System.Windows.Forms.MouseEventHandler;
using WinFormMouseButtons = System.Windows.Forms.MouseButtons;
using WinFormDialogResult = System.Windows.Forms.DialogResult;
using WinFormMessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using WinFormMessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
namespace App
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Created in initialNotify and made visible only while the window is hidden. Window_Closed
        /// disposes it and sets it to null, which is why SetTrayIconVisible checks for null.
        /// </summary>
        private NotifyIcon notifyIcon = null;
        /// <summary>
        /// Makes InitialVersion run at most once, even if ContentRendered is raised again.
        /// </summary>
        private bool isFirstRendered = false;
        /// <summary>
        /// Thread-pool timer whose callbacks run off the UI thread, so MyTimerCallback has to
        /// marshal the refresh onto the dispatcher.
        /// </summary>
        private System.Threading.Timer timerRefreshList;
        static private MainWindow current;
        /// <summary>
        /// Set only by quitMenuItem_Click; Window_Closing lets a close go through only when this is
        /// true.
        /// </summary>
        private bool quitFlag = false;

        public MainWindow()
        {
            // InitializeComponent must run first, because ScanAdminExe and refreshApplicationList
            // use the named controls it creates.
            InitializeComponent();
            current = this;
            // On versions below Windows 10 the window keeps whatever icon it already has.
            if (EnvironmentInfo.OSVersion >= OSVersion.Windows10)
            {
                this.Icon = BitmapFrame.Create(new Uri(ResourceStrings.ReadResourceString(1871), UriKind.RelativeOrAbsolute));
            }

            ScanAdminExe();
            refreshApplicationList();
            initialNotify();
            // The timer is started last, so its first tick comes five seconds after the initial
            // list has been built.
            initialTimer();
        }

        public static MainWindow Current
        {
            get { return current; }
            set { current = value; }
        }

        /// <summary>
        /// Sets isAdmin from one pipe request. Success means true at once; Pending waits on Receive
        /// and uses the response's Success flag; any other result, or any exception such as a
        /// failed Connect, leaves it false and disables the shutdown and restart buttons.
        /// </summary>
        private void ScanAdminExe()
        {
            bool isAdmin = false;
            PipeClient client = null;
            try
            {
                client = PipeClient.Connect(PipeConfig.GetDefault());
                PipeRequest request = new PipeRequest(ResourceStrings.ReadResourceString(1186));
                PipeResult r = client.Send(request);
                if (r == PipeResult.Success)
                {
                    isAdmin = true;
                }
                else if (r == PipeResult.Pending)
                {
                    PipeResponse response = client.Receive(request, true);
                    if (response.Success)
                    {
                        isAdmin = true;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // client is still null when Connect throws, so the check prevents a null
                // dereference in finally.
                if (client != null)
                {
                    client.Dispose();
                }
            }
            if (isAdmin == false)
            {
                shutDownButton.IsEnabled = false;
                resSystemButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Builds the setup path as DownloadFolder + resource name + FileExtension. A newer
        /// downloaded setup is offered to the user: Yes runs it and shuts the application down, No
        /// skips the online check for this run. Any other setup file found there is deleted. The
        /// updater is then wired and started only while checkUpdate is still true.
        /// </summary>
        private void InitialVersion()
        {
            bool checkUpdate = true;
            UpdateSettings updateSettings = new UpdateSettings();
            VersionProvider versionProvider = new VersionProvider();
            Updater updater = new Updater(versionProvider, updateSettings, null);
            string setupPath = string.Concat(updateSettings.DownloadFolder, ResourceStrings.ReadResourceString(1225), updateSettings.FileExtension);
            FileVersionInfo fileVersion = null;
            // Any error reading the version info leaves fileVersion null, and the file then counts
            // as not newer, so it is deleted below.
            try
            {
                if (File.Exists(setupPath))
                {
                    fileVersion = FileVersionInfo.GetVersionInfo(setupPath);
                }
            }
            catch
            {
            }
            if (File.Exists(setupPath))
            {
                // A suffix is appended to the file's version string before parsing. Only a setup
                // strictly newer than the running version is offered; one with no version string,
                // or one that does not parse, counts as not newer.
                if (fileVersion != null && fileVersion.FileVersion != null && Version.TryParse(string.Concat(fileVersion.FileVersion.Trim(), ResourceStrings.ReadResourceString(1228)), out Version setupVersion) && setupVersion > versionProvider.GetCurrentVersion())
                {
                    MessageBoxEx.YesText = ResourceStrings.ReadResourceString(1233);
                    MessageBoxEx.NoText = ResourceStrings.ReadResourceString(1248);
                    WinFormDialogResult result = MessageBoxEx.Show(ResourceStrings.ReadResourceString(1259), ResourceStrings.ReadResourceString(978), WinFormMessageBoxButtons.YesNo, WinFormMessageBoxIcon.Question);
                    if (result == WinFormDialogResult.Yes)
                    {
                        updateSettings.RunSetup(setupPath);
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        checkUpdate = false;
                    }
                }
                else
                {
                    // A setup that is not newer, or whose version cannot be read, is removed; a
                    // failed delete is ignored.
                    try
                    {
                        File.Delete(setupPath);
                    }
                    catch
                    {
                    }
                }
            }
            // A failed update run deletes the setup file at the same path, so a partial download
            // is not offered on the next start.
            updater.Completed += (sender, args) =>
            {
                if (!args.Success)
                {
                    try
                    {
                        File.Delete(setupPath);
                    }
                    catch
                    {
                    }
                }
            };
            // Each state change is answered with Continue, so the updater moves on without asking
            // the user.
            updater.StateChanged += (sender, args) =>
            {
                updater.Continue();
            };
            if (checkUpdate)
            {
                updater.Start(false, false);
            }
        }

        private void initialTimer()
        {
            // Due time and period are both 5000 ms: first callback after five seconds, then every
            // five seconds.
            timerRefreshList = new System.Threading.Timer(new TimerCallback(MyTimerCallback), null, 5000, 5000);
        }

        private void MyTimerCallback(object state)
        {
            // Invoke blocks the timer thread until the refresh finishes on the UI thread, which
            // owns processList. If a refresh outlasts the period, further timer callbacks wait on
            // the dispatcher in turn.
            Dispatcher.Invoke(DispatcherPriority.Normal, new VoidAction(refreshApplicationList));
        }

        /// <summary>
        /// Gathers, for each process except id 0 and the one whose lower-cased name equals resource
        /// string 1415, every visible top-level window with a non-empty title, enumerated thread by
        /// thread. A process with at least one such window gets a panel. Any exception while
        /// reading a process, such as one on MainModule, drops that process from this refresh only.
        /// setProcessList then applies the result to the UI.
        /// </summary>
        private void refreshApplicationList()
        {
            List<ProcessPanel> panels = new List<ProcessPanel>();
            foreach (Process p in Process.GetProcesses())
            {
                if (p.Id != 0 && p.ProcessName.ToLower() != ResourceStrings.ReadResourceString(1415))
                {
                    try
                    {
                        ObservableCollection<ProcessInfo> windows = new ObservableCollection<ProcessInfo>();
                        foreach (ProcessThread thread in p.Threads)
                        {
                            // The callback always returns true, so enumeration covers every window
                            // of the thread; matches are added to the collection the lambda
                            // captures.
                            NativeMethods.EnumThreadWindows((uint)thread.Id, (hWnd, lParam) =>
                            {
                                if (NativeMethods.IsWindowVisible(hWnd))
                                {
                                    // The buffer is twice the reported length, e.g. 12 characters
                                    // gives a capacity of 24. A length of 0 skips the window
                                    // without reading its text.
                                    int nLength = NativeMethods.GetWindowTextLength(hWnd) * 2;
                                    if (nLength > 0)
                                    {
                                        StringBuilder sbRet = new StringBuilder(nLength);
                                        NativeMethods.GetWindowText(hWnd, sbRet, sbRet.Capacity);
                                        string title = sbRet.ToString();
                                        if (title != "")
                                        {
                                            windows.Add(new ProcessInfo { WindowHandle = hWnd, Title = title });
                                        }
                                    }
                                }
                                return true;
                            }, IntPtr.Zero);
                        }

                        if (windows.Count > 0)
                        {
                            // A panel found for this process id keeps its icon, user name and
                            // title, and only its window list is replaced.
                            ProcessPanel panel = GetProcessPanelByProcessId(p.Id);
                            if (panel == null)
                            {
                                // The large icon becomes a WPF ImageSource for the panel and the
                                // small icon becomes a Bitmap for the tray menu. ToBitmap has to
                                // run before the Dispose below.
                                DrawingIcon icon = IconExtractor.GetIcon(p.MainModule.FileName, true, IconSize.Large, IconState.Normal);
                                ImageSource image = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                icon.Dispose();
                                icon = IconExtractor.GetIcon(p.MainModule.FileName, true, IconSize.Small, IconState.Normal);
                                WindowsIdentity identity = SystemHelper.GetProcessUser(p);
                                string userName = identity.Name;
                                int index = userName.IndexOf('\\');
                                if (index > 0 && index < userName.Length)
                                {
                                    userName = userName.Substring(index + 1);
                                }
                                userName = string.Concat(ResourceStrings.ReadResourceString(1432), userName, ResourceStrings.ReadResourceString(1437));
                                ProcessViewModel model = new ProcessViewModel
                                {
                                    AssociatedProcess = p,
                                    ProcessOwnerName = userName,
                                    ProcessImage = image,
                                    ProcessIcon = icon.ToBitmap(),
                                    MainWindowTitle = p.MainWindowTitle,
                                    ProcessName = p.ProcessName,
                                    ChildWindows = windows
                                };
                                icon.Dispose();
                                panels.Add(new ProcessPanel { AssociatedProcessData = model });
                            }
                            else
                            {
                                panel.AssociatedProcessData.ChildWindows = windows;
                                // The reused panel is the same object already in
                                // processList.Items, so setProcessList leaves it in place instead
                                // of removing and re-adding it.
                                panels.Add(panel);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            setProcessList(panels);
        }

        /// <summary>
        /// Reconciles processList.Items with the new list in two passes. The first goes backwards
        /// so RemoveAt does not shift indices still to be visited. Example: Items [A, X] and panels
        /// [A, B, C], where A was reused: X is removed, then the reverse loop appends C and then B,
        /// giving [A, C, B].
        /// </summary>
        private void setProcessList(List<ProcessPanel> panels)
        {
            for (int i = (processList.Items.Count - 1); i >= 0; i--)
            {
                ProcessPanel processApp = processList.Items[i];
                if (processApp == null || panels.Contains(processApp) == false)
                {
                    processList.Items.RemoveAt(i);
                }
            }

            for (int i = panels.Count - 1; i >= 0; i--)
            {
                ProcessPanel processApp = panels[i];
                if (processApp != null)
                {
                    if (processList.Items.Contains(processApp) == false)
                    {
                        processList.Items.Add(processApp);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first panel whose process has this id, or null when none
        /// matches.
        /// </summary>
        private ProcessPanel GetProcessPanelByProcessId(int pid)
        {
            foreach (ProcessPanel panel in processList.Items)
            {
                if (panel != null && panel.AssociatedProcessData != null && panel.AssociatedProcessData.AssociatedProcess != null && panel.AssociatedProcessData.AssociatedProcess.Id == pid)
                {
                    return panel;
                }
            }
            return null;
        }

        /// <summary>
        /// The tray icon starts hidden, since NotifyIcon is invisible by default, and its menu
        /// holds only a quit item until the first Opening rebuilds it.
        /// </summary>
        private void initialNotify()
        {
            notifyIcon = new NotifyIcon();
            notifyIcon.Text = ResourceStrings.ReadResourceString(978);
            notifyIcon.Icon = DrawingIcon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
            notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            notifyIcon.ContextMenuStrip.Opening += new CancelEventHandler(ContextMenuStrip_Opening);
            ToolStripMenuItem quitMenuItem = new ToolStripMenuItem(ResourceStrings.ReadResourceString(1440));
            quitMenuItem.Click += new EventHandler(quitMenuItem_Click);
            notifyIcon.ContextMenuStrip.Items.Add(quitMenuItem);
            notifyIcon.MouseUp += new WinFormMouseEventHandler(notify_MouseUp);
        }

        /// <summary>
        /// Refreshes the process list first so the menu matches current processes. It then rebuilds
        /// the whole menu: open, separator, one entry per panel with a close/restart dropdown, and
        /// quit.
        /// </summary>
        private void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            ContextMenuStrip contextMenuStrip = sender as ContextMenuStrip;
            if (contextMenuStrip != null)
            {
                refreshApplicationList();
                contextMenuStrip.Items.Clear();
                ToolStripMenuItem openMenuItem = new ToolStripMenuItem(ResourceStrings.ReadResourceString(1449));
                openMenuItem.Click += new EventHandler(openMenuItem_Click);
                contextMenuStrip.Items.Add(openMenuItem);
                contextMenuStrip.Items.Add(new ToolStripSeparator());

                foreach (ProcessPanel panel in processList.Items)
                {
                    if (panel != null)
                    {
                        ProcessViewModel model = panel.AssociatedProcessData;
                        ToolStripMenuItem moreMenuItem = new ToolStripMenuItem(model.ProcessName, model.ProcessIcon);
                        // The kill and restart handlers read the view model back from this Tag
                        // through their OwnerItem.
                        moreMenuItem.Tag = model;
                        contextMenuStrip.Items.Add(moreMenuItem);
                        ToolStripMenuItem killMenuItem = new ToolStripMenuItem(ResourceStrings.ReadResourceString(1458));
                        killMenuItem.Click += new EventHandler(killMenuItem_Click);
                        ToolStripMenuItem restartMenuItem = new ToolStripMenuItem(ResourceStrings.ReadResourceString(1479));
                        restartMenuItem.Click += new EventHandler(restartMenuItem_Click);
                        moreMenuItem.DropDownItems.Add(killMenuItem);
                        moreMenuItem.DropDownItems.Add(restartMenuItem);
                    }
                }
                // Open and the first separator make two items, so with no process entries the menu
                // is just open, separator and quit, with no second separator.
                if (contextMenuStrip.Items.Count > 2)
                {
                    contextMenuStrip.Items.Add(new ToolStripSeparator());
                }
                ToolStripMenuItem quitMenuItem = new ToolStripMenuItem(ResourceStrings.ReadResourceString(1440));
                quitMenuItem.Click += new EventHandler(quitMenuItem_Click);
                contextMenuStrip.Items.Add(quitMenuItem);
            }
        }

        /// <summary>
        /// Also called from notify_MouseUp with null arguments, which it does not use.
        /// </summary>
        private void openMenuItem_Click(object sender, EventArgs e)
        {
            this.Show();
            SetTrayIconVisible(false);
        }

        /// <summary>
        /// Restarts the process of the parent menu entry through ProcessHelper, with no
        /// confirmation, unlike the kill item. If the flag setting keyed by 4 and resource string
        /// 1130 is on, a ProcessErrorArgs built with the main window's icon is shown.
        /// </summary>
        private void restartMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem != null && menuItem.OwnerItem is ToolStripMenuItem parentItem)
            {
                ProcessViewModel model = parentItem.Tag as ProcessViewModel;
                if (model != null)
                {
                    ProcessHelper.StartProcessRunner(model, null);
                    if (AppSettings.GetFlag(SettingKey.Build(4, ResourceStrings.ReadResourceString(1130))))
                    {
                        new ProcessErrorArgs(Application.Current.MainWindow.Icon, TipType.ProcessTask, null).Show();
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation unless SkipConfirmation is set, then hands the parent entry's view
        /// model to ProcessHelper.StartWindowCloser.
        /// </summary>
        private void killMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem != null && menuItem.OwnerItem is ToolStripMenuItem parentItem)
            {
                if (!AppSettings.SkipConfirmation)
                {
                    Window window = Window.GetWindow(this);
                    ConfirmDialog msgwindow = new ConfirmDialog(window.Icon, ResourceStrings.ReadResourceString(978));
                    msgwindow.Owner = window;
                    // ShowDialog returns bool?, so both false and null cancel the action.
                    if (msgwindow.ShowDialog() != true)
                    {
                        return;
                    }
                }
                ProcessViewModel model = parentItem.Tag as ProcessViewModel;
                if (model != null)
                {
                    ProcessHelper.StartWindowCloser(model, null);
                    if (AppSettings.GetFlag(SettingKey.Build(4, ResourceStrings.ReadResourceString(1130))))
                    {
                        new ProcessErrorArgs(Application.Current.MainWindow.Icon, TipType.ProcessTask, null).Show();
                    }
                }
            }
        }

        private void quitMenuItem_Click(object sender, EventArgs e)
        {
            // The flag must be set before Close, or Window_Closing would cancel the close and hide
            // the window instead.
            quitFlag = true;
            Close();
        }

        public void SetTrayIconVisible(bool visible)
        {
            if (notifyIcon != null)
            {
                notifyIcon.Visible = visible;
            }
        }

        /// <summary>
        /// After this, notifyIcon is null and SetTrayIconVisible does nothing.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
            notifyIcon = null;
        }
        /// <summary>
        /// Unless quitting, the close is cancelled and the tray icon is shown. Hide is queued
        /// rather than called here, because WPF does not allow changing a window's visibility while
        /// it is closing.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (quitFlag == false)
            {
                e.Cancel = true;
                SetTrayIconVisible(true);
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new VoidAction(Hide));
            }
        }

        /// <summary>
        /// Uses the same resource name, 1415, that refreshApplicationList excludes from the list.
        /// </summary>
        private void resExplorerBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!AppSettings.SkipConfirmation)
            {
                Window window = Window.GetWindow(this);
                ConfirmDialog msgwindow = new ConfirmDialog(window.Icon, ResourceStrings.ReadResourceString(978));
                msgwindow.Owner = window;
                if (msgwindow.ShowDialog() != true)
                {
                    return;
                }
            }

            Process[] procList = Process.GetProcessesByName(ResourceStrings.ReadResourceString(1415));
            foreach (Process proc in procList)
            {
                try
                {
                    // Each matching process is killed and waited for; one new instance is started
                    // once none is left. A failure on one process does not stop the loop.
                    proc.Kill();
                    proc.WaitForExit();
                    // The check runs after each kill. With two instances, the first kill leaves
                    // one running, so nothing starts; the second leaves none, so one instance is
                    // started. Errors from Kill or Start are swallowed.
                    if (Process.GetProcessesByName(ResourceStrings.ReadResourceString(1415)).Length == 0)
                    {
                        Process.Start(ResourceStrings.ReadResourceString(1415));
                    }
                }
                catch { }
            }
        }

        private void resSystemBtn_Click(object sender, RoutedEventArgs e)
        {
            ShutDownOrResetSystem(true);
        }

        private void shutDownBtn_Click(object sender, RoutedEventArgs e)
        {
            ShutDownOrResetSystem(false);
        }

        /// <summary>
        /// Builds one command line from resource strings: prefix, then 1517 for restart or 1514 for
        /// shutdown, then a suffix, concatenated with nothing between them. It runs the command
        /// hidden through the shell and blocks the UI thread until it exits. An exit code of 5
        /// shows an error box titled with the window title.
        /// </summary>
        private void ShutDownOrResetSystem(bool Reset)
        {
            if (!AppSettings.SkipConfirmation)
            {
                Window window = Window.GetWindow(this);
                ConfirmDialog msgwindow = new ConfirmDialog(window.Icon, ResourceStrings.ReadResourceString(978));
                msgwindow.Owner = window;
                if (msgwindow.ShowDialog() != true)
                {
                    return;
                }
            }

            string cmd = ResourceStrings.ReadResourceString(1494);
            string argumentPrefix = ResourceStrings.ReadResourceString(1511);
            string shutdownOrRestart;
            if (Reset == true)
            {
                shutdownOrRestart = ResourceStrings.ReadResourceString(1517);
            }
            else
            {
                shutdownOrRestart = ResourceStrings.ReadResourceString(1514);
            }
            ProcessStartInfo info = new ProcessStartInfo(cmd, string.Concat(argumentPrefix, shutdownOrRestart, ResourceStrings.ReadResourceString(1520)));
            info.UseShellExecute = true;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            Process proc = Process.Start(info);
            proc.WaitForExit();
            if (proc.ExitCode == 5)
            {
                MessageBox.Show(ResourceStrings.ReadResourceString(1531), this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void donateLbl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ConfirmDialog.OpenDonatePage();
        }

        /// <summary>
        /// Runs the update check after the first paint, so any prompt appears over an already
        /// visible window.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (isFirstRendered == false)
            {
                isFirstRendered = true;
                InitialVersion();
            }
        }

        private void supportLbl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // string.Concat turns the integer 4 into the text "4" appended to the resource URL.
            SystemHelper.OpenUrl(string.Concat(ResourceStrings.ReadResourceString(1715), 4));
        }

        private void notify_MouseUp(object sender, WinFormMouseEventArgs e)
        {
            // Only the left button opens the window; a right click is left to the NotifyIcon's
            // context menu.
            if (e.Button == WinFormMouseButtons.Left)
            {
                openMenuItem_Click(null, null);
            }
        }
    }
}
