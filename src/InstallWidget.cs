/*
 * Builds and runs a code-built WPF installer: a title bar, an image, and a header-less tab control
 * with three pages (welcome, progress, finish). The constructor loads theme dictionaries, reads
 * the command line and exits if RunMode is missing, then builds the layout. Clicking install
 * checks the chosen path, and StartInstallAsync then runs the install: it stops processes under
 * the bin, cache and transaction folders, renames an earlier install to a sibling Backup folder,
 * extracts the packages with 7z.exe, moves user data back, and writes the shortcut, uninstall
 * entry and autostart setting. A timer and the percentage field fake the progress bar while
 * extraction runs, and a final loop fills the bar to the end. The outcome is logged and passed to
 * SendToElk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Reflection.Metadata;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Win32;
using CynoLix.Properties;
using Image = System.Windows.Controls.Image;
using Path = System.IO.Path;
using Application = System.Windows.Application;

namespace CynoLix
{
    /// <summary>
    /// Acts as both view and controller: it builds every control in code, holds the install state
    /// in fields, and runs the install from UI event handlers, with the slow steps moved onto
    /// Task.Run.
    /// </summary>
    public class InstallWidget : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Starts enabled because the agreement checkbox starts checked. Checkitem_Checked and
        /// Checkitem_Unchecked toggle it, and its Click starts the install.
        /// </summary>
        private OkButton InstallBtn;
        /// <summary>
        /// Opens the folder picker. InstallBtn_ClickAsync also raises its Click event in code when
        /// the user rejects the suggested path.
        /// </summary>
        private DialogButton SelectBtn;
        private TextBlock AgreementBlock;
        private TabControl MainTab;
        private Button CloseBtn;
        /// <summary>
        /// Its Text holds the target install directory. StartInstallAsync, SelectBtn_Click,
        /// StartBtn_Click and WritUninstallInfo all read the path from here, so it is the only
        /// place the chosen path is kept.
        /// </summary>
        private TextBlock showSelectBlock;
        /// <summary>
        /// Range is 0 to 100. It is updated from background threads only through its Dispatcher,
        /// never directly.
        /// </summary>
        private ProgressBar InstallBar;
        private Label InstallProgressLab;
        /// <summary>
        /// Starts checked. InitLayout can override this from InstallConfig, and StartInstallAsync
        /// reads it to either set or remove the autostart entry.
        /// </summary>
        private CheckBox AutoStartCheck;

        private Grid MainGrid;

        // 安装进度条的值
        private int percentage = 0;
        /// <summary>
        /// Stays null when the QsidFilePath argument is absent. StartInstallAsync copies this file
        /// to bin\channel_info.xml.
        /// </summary>
        private string _qsidFilePath;
        private CommandLineArgs _cmdArgs;
        /// <summary>
        /// Subfolder names under the install path. GetRunProcesses looks for processes in all
        /// three, and MoveData and HasInstalled carry user data between the install folder and the
        /// backup folder using them.
        /// </summary>
        private const string BIN_NAME = "bin";
        private const string CACHE_NAME = "cache";
        private const string TRANSACTION_NAME = "transaction";
        /// <summary>
        /// The main executable inside bin. A running copy blocks the install, and it is the target
        /// of the shortcut, the autostart command, the uninstall DisplayIcon and the finish button.
        /// </summary>
        private const string HAPP_NAME = "happ.exe";
        // 模拟安装进度条的定时器
        private System.Timers.Timer InstallTimer;

        /// <summary>
        /// Passed unchanged to Helps.SendLoggerToElk. Of these four, only _codeReuslt and
        /// _errorCode are set in this class, and only after a successful install; after a failure
        /// they keep their defaults.
        /// </summary>
        private string _currentElkId { get; set; }
        private string _errorCode { get; set; }

        private string _currentRunMode { get; set; }
        private int _codeReuslt { get; set; }

        /// <summary>
        /// The controls are created first because InitLayout and the Make* methods attach these
        /// same instances. InitData runs before InitLayout, so a missing RunMode exits the process
        /// before any layout is built.
        /// </summary>
        public InstallWidget(string[] args)
        {
            InstallBtn = new OkButton() { Content = "立即安装", Width = 200, Height = 40, FontSize = 18, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 8, 0, 0) };
            SelectBtn = new DialogButton() { Content = "更改目录", Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(8, 0, 8, 0) };
            AgreementBlock = new TextBlock() { VerticalAlignment = VerticalAlignment.Center };
            MainTab = new TabControl() { BorderThickness = new Thickness(0), Padding = new Thickness(0) };
            showSelectBlock = new TextBlock() { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
            InstallBar = new ProgressBar() { Maximum = 100, Height = 16, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(40, 0, 40, 0) };
            InstallProgressLab = new Label() { Content = "正在安装......0%", HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 50, 0, 0) };
            AutoStartCheck = new CheckBox() { Content = "开机自动启动", IsChecked = true, Padding = new Thickness(8, 1, 0, 0), Margin = new Thickness(0, 0, 0, 8), IsTabStop = false };
            MainGrid = new Grid();
            // Ticks every 500 ms. Each tick adds 2 to percentage, so the faked progress goes from
            // 0 to 100 in 50 ticks, about 25 seconds.
            InstallTimer = new System.Timers.Timer(500);

            InitTheme();
            InitData(args);
            InitLayout();
        }

        /// <summary>
        /// Replaces the whole application resource dictionary with one that merges four XAML
        /// dictionaries and an empty one. Every SetBackgroundKey, SetResourceReference and drawing
        /// key used later resolves against it. With merged dictionaries, a key found in several of
        /// them is taken from the one merged last.
        /// </summary>
        public void InitTheme()
        {
            var installStyles = new ResourceDictionary() { Source = new Uri("pack://Application:,,,/CynoLix;component/Themes/InstallStyles.xaml") };

            var installColor = new ResourceDictionary() { Source = new Uri("pack://Application:,,,/CynoLix;component/Themes/ColorGray.xaml") };

            var drawResource = new ResourceDictionary() { Source = new Uri("pack://Application:,,,/CynoLix;component/Themes/InstallDrawings.xaml") };

            ResourceDictionary customMouduleStyles = new ResourceDictionary() { Source = new Uri("pack://Application:,,,/CynoLix;component/Themes/InstallModuleStyles.xaml") };

            Application.Current.Resources = new ResourceDictionary() { MergedDictionaries = { installStyles, installColor, drawResource, customMouduleStyles, new ResourceDictionary() } };
        }

        /// <summary>
        /// Starts the temp-folder logger before anything else, so every later Helps.OutPut call
        /// lands in InstallLoggerC#.txt. Each argument is logged as key=value.
        /// </summary>
        private void InitData(string[] args)
        {
            Helps.InitLoger(Path.GetTempPath(), "InstallLoggerC#.txt");
            this._cmdArgs = new CommandLineArgs(args);
            foreach (var key in this._cmdArgs.Keys)
            {
                Helps.OutPut("args:" + key + "=" + this._cmdArgs[key]);
            }
            if (!this._cmdArgs.ContainsKey("RunMode"))
            {
                Helps.OutPut("CommandLineArgs参数错误");
                new PrivotecMessageBox("安装", "命令行参数错误！").ShowDialog();
                // Ends the process at once with code 0 after the message box closes, so the
                // constructor never reaches InitLayout.
                Environment.Exit(0);
            }
            if (this._cmdArgs.ContainsKey("QsidFilePath"))
            {
                this._qsidFilePath = this._cmdArgs["QsidFilePath"];
            }

            // The package path is only logged. Its size and MD5 are added when the file exists,
            // for diagnosing broken downloads.
            if (this._cmdArgs.ContainsKey("InstallPackageFilePath"))
            {
                var file = this._cmdArgs["InstallPackageFilePath"];
                if (File.Exists(file))
                {
                    var fMD5 = Helps.GetMD5FromFile(file);
                    Helps.OutPut($"InstallPackageFilePath={file},size={new FileInfo(file).Length}B,md5={fMD5}");
                }
                else
                {
                    Helps.OutPut("InstallPackageFilePath=" + file);
                }
            }

            Helps.OutPut("QsidFilePath=" + this._qsidFilePath);
            Helps.OutPut("MacAddress=" + Helps.GetMacAddress());
        }

        /// <summary>
        /// The window is a fixed 560x340. The three tabs are added in the order welcome (index 0),
        /// progress (1) and finish (2), which StartInstallAsync relies on when it increments
        /// SelectedIndex to move between pages.
        /// </summary>
        private void InitLayout()
        {
            this.Height = 340;
            this.Width = 560;

            // Must be created before MakeTitle runs, because MakeTitle docks CloseBtn and attaches
            // its Click handler.
            this.CloseBtn = MakeCloseButton("DrawingGroup.CloseBtn");

            MainTab.Items.Add(this.MakeWelcomeLayout());
            MainTab.Items.Add(this.MakeInstallLayout());
            MainTab.Items.Add(this.MakeFinishLayout());
            MainTab.HideHeader();
            MainGrid.Children.Add(MainTab);
            var mainDockPanel = new DockPanel();
            this.SetBackgroundKey(BrushKeys.Window);
            this.FontSize = 12;
            mainDockPanel.AddChild(MakeTitle("安装 " + ProductInfo.Current.ProductName + " " + Helps.GetExeVersion()), Dock.Top);
            // Docked at the top after the title, so MainGrid, added last, fills the remaining
            // height.
            mainDockPanel.AddChild(MakeImage(), Dock.Top);
            mainDockPanel.AddChild(MainGrid, Dock.Top);
            this.Content = mainDockPanel;
            string autostart;
            bool autoStart;
            // Overrides the checkbox only when the config key exists and bool.TryParse accepts it
            // ("true" or "false", case-insensitive). Any other value leaves the default checked
            // state.
            if (InstallConfig.Current.TryGetValue("AutoStartCheck", out autostart) &&
                bool.TryParse(autostart, out autoStart))
            {
                AutoStartCheck.IsChecked = autoStart;
            }
        }

        /// <summary>
        /// If InstallResources\Install.png exists under the application base directory, that file
        /// and a caption are used and the 200x200 image built above is discarded. Otherwise the
        /// image shows the DrawingGroup.Install resource from the theme.
        /// </summary>
        private UIElement MakeImage()
        {
            var image = new Image() { Height = 200, Width = 200, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0) };

            string inFilePath = AppDomain.CurrentDomain.BaseDirectory + "InstallResources\\Install.png";
            if (File.Exists(inFilePath))
            {
                return MakeInstallResourceImage(inFilePath);
            }

            image.SetResourceReference(Image.SourceProperty, "DrawingGroup.Install");

            return image;
        }

        /// <summary>
        /// Builds a dock panel with the caption at the bottom and the bitmap filling the rest. The
        /// caption has a built-in default that the non-empty InstallTitle config value replaces.
        /// </summary>
        private UIElement MakeInstallResourceImage(string filepath)
        {
            var image = new Image() { Height = 165, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0) };
            var mainDockPanel = new DockPanel();
            var title = new TextBlock() { Text = "让 投 资 变 得 更 简 单", Padding = new Thickness(0), FontSize = 20, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 8) };

            if (InstallConfig.Current.TryGetValue("InstallTitle", out var installTitle) && !string.IsNullOrEmpty(installTitle))
            {
                title.Text = installTitle;
            }

            title.SetForegroundKey(BrushKeys.Text);
            // The caption is docked to the bottom before the image is added, so the image, as the
            // last child, fills the space above it.
            mainDockPanel.AddChild(title, Dock.Bottom);
            mainDockPanel.AddChild(image, Dock.Top);
            // The Uri is built from an absolute file path, so the bitmap is loaded straight from
            // disk.
            var source = new System.Windows.Media.Imaging.BitmapImage(new Uri(filepath));
            image.Source = source;
            return mainDockPanel;
        }

        /// <summary>
        /// Closing the window shuts down the application, which is how the installer is cancelled
        /// from any page.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
        #region 载入欢迎界面
        /// <summary>
        /// Lays out the welcome page in one of two ways. Without an agreement URL, the checkbox and
        /// agreement text are hidden and the path stretches beside the picker button. With one, the
        /// agreement sits on the left and the path and picker sit on the right. The auto-start
        /// checkbox sits above this row at the bottom left, and the install button is centred at
        /// the top.
        /// </summary>
        public TabItem MakeWelcomeLayout()
        {
            TabItem item = new TabItem();
            var grid = new Grid();
            grid.SetBackgroundKey(BrushKeys.Window);
            // LastChildFill starts false so the right-docked items keep their size. The
            // no-agreement branch sets it back to true so the path block can stretch.
            var checkdock = new DockPanel() { HorizontalAlignment = HorizontalAlignment.Stretch, Margin = new Thickness(0, 0, 16, 0) };
            checkdock.LastChildFill = false;
            CheckBox checkitem = new CheckBox() { IsChecked = true, Padding = new Thickness(8, 1, 0, 0), Content = "阅读并同意", Margin = new Thickness(0, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, IsTabStop = false };
            // The default target is the system drive's root plus the product's relative default
            // path, for example "C:\" + "Foo\Bar" gives "C:\Foo\Bar"; the expanded value has no
            // trailing separator, so one is added.
            var systemdrivestr = Environment.ExpandEnvironmentVariables("%systemdrive%") + @"\";
            showSelectBlock.Text = System.IO.Path.Combine(systemdrivestr, ProductInfo.Current.DefaultInstallPath);

            if (!EnableAgreement)
            {
                checkitem.Visibility = Visibility.Collapsed;
                AgreementBlock.Visibility = Visibility.Collapsed;
                checkdock.AddChild(SelectBtn, Dock.Left);
                checkdock.AddChild(showSelectBlock, Dock.Left);
                checkdock.LastChildFill = true;
            }
            else
            {
                // A fixed width, together with the character-ellipsis trimming, keeps long paths
                // from pushing the controls off the page. SelectBtn_Click sets a ToolTip that
                // shows the full path.
                showSelectBlock.Width = 100;
                checkdock.AddChild(checkitem, Dock.Left);
                checkdock.AddChild(AgreementBlock, Dock.Left);
                // The path block is docked right first, so it sits at the far right and SelectBtn,
                // docked right next, sits to its left.
                checkdock.AddChild(showSelectBlock, Dock.Right);
                checkdock.AddChild(SelectBtn, Dock.Right);
            }

            DockPanel rightactionPanel = new DockPanel() { LastChildFill = true, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(16, 0, 0, 16) };
            rightactionPanel.AddChild(AutoStartCheck, Dock.Top);
            rightactionPanel.AddChild(checkdock, Dock.Top);
            grid.Children.Add(rightactionPanel);

            // Added straight to the grid cell with top alignment, so it overlaps the
            // bottom-aligned action panel without taking space from it.
            grid.Children.Add(InstallBtn);
            InstallBtn.SetForegroundKey(BrushKeys.TextHighlight);
            InstallBtn.Click += this.InstallBtn_ClickAsync;

            AgreementBlock.Text = ProductInfo.Current.ProductName + "软件许可协议";
            AgreementBlock.MouseEnter += this.TextMore_MouseEnter;
            AgreementBlock.MouseLeave += this.TextMore_MouseLeave;
            // Preview event, so the click is seen on the TextBlock even though a TextBlock has no
            // Click event.
            AgreementBlock.PreviewMouseLeftButtonDown += AgreementBlock_PreviewMouseLeftButtonDown;
            SelectBtn.Click += this.SelectBtn_Click;
            checkitem.Unchecked += this.Checkitem_Unchecked;
            checkitem.Checked += this.Checkitem_Checked;
            item.Content = grid;
            return item;
        }
        #endregion

        /// <summary>
        /// 将安装日志信息发送到指定位置
        /// </summary>
        private async void SendErrorReportAsync()
        {
            Helps.OutPut("进入 SendErrorReportAsync");
            // Reads a second log, InstallLogger.txt in the temp folder, and appends it to the
            // in-memory Helps.LoggerStr before sending.
            string moreAnalyInfo = Helps.GetLoggerStr(Path.Combine(Path.GetTempPath(), "InstallLogger.txt"));

            // The report is sent only for two specific ProductId values; for every other product
            // this method just logs its entry.
            if (ProductInfo.Current.ProductId == "PrivotecB2C" || ProductInfo.Current.ProductId == "PrivotecFuturePro")
            {
                await Helps.TrySend(ProductInfo.Current.ProductId + "_InstallFailed", Helps.LoggerStr.ToString() + moreAnalyInfo);
            }
        }

        /// <summary>
        /// Sends the four status fields only for one specific ProductId. Any exception is logged
        /// and swallowed, so the click handler always finishes.
        /// </summary>
        private async Task SendToElk()
        {

            if (ProductInfo.Current.ProductId == "PrivotecB2C")
            {
                try
                {
                    await Helps.SendLoggerToElk(this._currentElkId, this._codeReuslt, this._currentRunMode, this._errorCode, Helps.CurrentUserId);

                }
                catch (Exception ex)
                {
                    Helps.OutPut(ex.ToString());
                }
            }
        }

        /// <summary>
        /// The agreement UI is shown only when ProductInfo supplies a non-empty protocol URL. The
        /// same test guards the click handler.
        /// </summary>
        private bool EnableAgreement => !string.IsNullOrEmpty(this.AgreementUrl);

        private string AgreementUrl => ProductInfo.Current.InstallProtocolsUrl;

        private void AgreementBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.EnableAgreement)
            {
                try
                {
                    // UseShellExecute is set so the URL opens through the shell in the default
                    // handler. Failures such as a missing handler are only logged.
                    Process.Start(new ProcessStartInfo(this.AgreementUrl) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    Helps.OutPut(ex.ToString());
                }
            }
        }

        private void Checkitem_Checked(object sender, RoutedEventArgs e)
        {
            this.InstallBtn.IsEnabled = true;
        }

        private void Checkitem_Unchecked(object sender, RoutedEventArgs e)
        {
            this.InstallBtn.IsEnabled = false;
        }
        /// <summary>
        /// 开始安装
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void InstallBtn_ClickAsync(object sender, RoutedEventArgs e)
        {
            // For example, dirveName "C:" gives systempath "C:\Program Files". The Contains test
            // is case-sensitive and matches any path that includes that text, so "C:\Program Files
            // (x86)\X" is caught as well.
            string dirveName = Environment.ExpandEnvironmentVariables("%systemdrive%");
            string systempath = dirveName + @"\Program Files";
            string defaultInstallPath = Path.Combine(dirveName + @"\", ProductInfo.Current.DefaultInstallPath);

            if (showSelectBlock.Text.Contains(systempath))
            {
                PrivotecMessageBox messgeBox = new PrivotecMessageBox();
                messgeBox.InitQuestionLayout("安装向导", "系统目录下无法正常使用程序，为您推系统盘下的默认安装路径 " + defaultInstallPath + "\r\n\n选择 ”是“ 按钮将继续下一步安装；\r\n\n选择 ”否“ 请重新选择路径！");
                // Either way the path is reset to the default under the system drive. A negative
                // answer also reopens the folder picker and returns without installing, while a
                // positive answer goes on with the default path.
                if (!messgeBox.ShowDialog().Value)
                {
                    showSelectBlock.Text = defaultInstallPath;
                    // Setting RoutedEvent to Button.ClickEvent turns these args into a Click, so
                    // raising them on SelectBtn runs SelectBtn_Click as if the button had been
                    // clicked.
                    var arg = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
                    arg.RoutedEvent = Button.ClickEvent;
                    this.SelectBtn.RaiseEvent(arg);
                    return;
                }
                else
                {
                    showSelectBlock.Text = defaultInstallPath;
                }
            }

            Helps.OutPut("systempath=" + systempath);

            // StartInstallAsync returns false when the user is turned away for a running process
            // or a locked folder, so those cases are reported as failures below.
            var installResult = await this.StartInstallAsync();
            if (!installResult)
            {
                Helps.OutPut("安装失败");
                // This is async void, so it is fired without waiting, and SendToElk below starts
                // while the report may still be sending.
                this.SendErrorReportAsync();
            }
            else
            {
                this._codeReuslt = 1;
                this._errorCode = "安装成功";
            }
            // Runs after both success and failure. On failure _codeReuslt and _errorCode keep
            // whatever values they already had.
            await this.SendToElk();

        }

        /// <summary>
        /// The order of steps matters. Running processes are stopped before the folder is renamed,
        /// the rename to Backup happens before InstallZip deletes and recreates the folder, and
        /// user data is moved back only after extraction. The method returns true only when the
        /// desktop shortcut was created; the uninstall, autostart, channel file and statistics
        /// results are only logged. Any exception gives false.
        /// </summary>
        private async Task<bool> StartInstallAsync()
        {
            Helps.OutPut("进入 StartInstallAsync");
            try
            {
                // The handler is removed first, so a repeated attempt still ticks once per interval.
                InstallTimer.Elapsed -= InstallTimer_Elapsed;
                InstallTimer.Elapsed += InstallTimer_Elapsed;
                InstallTimer.Start();

                string UserInstallPath = showSelectBlock.Text;

                // For example, "D:\Apps\Foo" gives root "D:\". The total and free sizes go to the
                // log with two decimals.
                string rootpath = Directory.GetDirectoryRoot(UserInstallPath);
                double rootsize = Helps.GetHardDiskSpace(rootpath, out var freesizeGb);
                Helps.OutPut("UserInstallPath=" + UserInstallPath + "**安装盘符：" + rootpath + "共 " + rootsize.ToString("F2") + "GB，可用 " + freesizeGb.ToString("F2") + @"GB");

                string runingFilePath = string.Empty;
                bool isrun = false;
                // The process scan and the kill-and-wait run on a pool thread so the UI stays
                // responsive. The lambda writes the captured locals, which are read after the
                // await.
                await Task.Run(() => isrun = IsRunHapp(UserInstallPath, ref runingFilePath));
                // Only a running happ.exe under the folders blocks the install; any other process
                // found there has already been killed inside IsRunHapp.
                if (isrun)
                {
                    string msg = $"安装目录已有相关程序”{runingFilePath}“正在运行，本次无法安装，请先关闭相应的进程再重试！";
                    Helps.OutPut(msg);
                    InstallTimer.Stop();
                    new PrivotecMessageBox("安装向导", msg).ShowDialog();
                    return false;
                }

                var installDir = new DirectoryInfo(UserInstallPath);
                // The backup is a sibling of the install folder, for example "D:\Apps\Foo" gives
                // "D:\Apps\Backup" followed by the ProductId. A drive root has no Parent, and the
                // resulting exception ends in the catch below with false.
                string backupInstallPath = Path.Combine(installDir.Parent.FullName, @"Backup" + ProductInfo.Current.ProductId);
                // Despite its name, this call also moves an existing install into the backup
                // folder. It must run before InstallZip, because InstallZip's CreateDirectory
                // deletes whatever is at the install path.
                bool isOccupied = FilesIsOccupied(UserInstallPath, backupInstallPath);
                Helps.OutPut($"isOccupied={isOccupied}");
                if (isOccupied)
                {
                    string msg = "安装目录\"" + UserInstallPath + "\"被其它应用占用，本次无法安装，请解除目录占用、或者重启系统后再重新安装！";
                    Helps.OutPut(msg);
                    InstallTimer.Stop();
                    new PrivotecMessageBox("安装向导", msg).ShowDialog();
                    return false;
                }

                // Switches to the progress page (index 1) while extraction runs.
                this.MainTab.SelectedIndex++;
                var InstallIsok = false;
                // Extraction runs on a pool thread and is retried once after 1.5 s. The retry
                // calls InstallZip again, which clears the folder first. Folder permissions are
                // set whatever the outcome.
                await Task.Run(async () =>
                {
                    InstallIsok = this.InstallZip(UserInstallPath);

                    if (!InstallIsok)
                    {
                        await Task.Delay(1500);
                        Helps.OutPut("第一次解压失败，重新解压一遍");
                        InstallIsok = this.InstallZip(UserInstallPath);
                    }
                    Helps.OutPut("设置安装路径权限=" + UserInstallPath);
                    Helps.SetFileSecurity(UserInstallPath);
                });

                if (!InstallIsok)
                {
                    InstallTimer.Stop();
                    new PrivotecMessageBox("安装向导", $"解压失败，本次安装失败！").ShowDialog();
                    // Shutdown does not stop this method, so it returns here and skips MoveData
                    // and the later steps.
                    Application.Current.Shutdown();
                    return false;
                }

                // Brings users, UserHistory.xml and transaction data back from the backup into the
                // new install, then deletes the backup.
                MoveData(UserInstallPath, backupInstallPath);


                // The timer is stopped before the loop so the two don't both raise percentage. The
                // loop adds 1 every 50 ms from wherever the timer left off; starting from 40, it
                // takes 61 steps (about 3 s) to reach 101. A value at or above 100 shows the
                // finished label.
                InstallTimer.Stop();
                await Task.Run(() =>
                {
                    // 进度条跑满
                    while (this.percentage <= 100)
                    {
                        Thread.Sleep(50);
                        this.percentage += 1;
                        // Posted through the Dispatcher because this loop runs off the UI thread.
                        // The current int value is passed at call time, so each queued update
                        // carries its own number.
                        this.InstallBar.Dispatcher.BeginInvoke(new ProgressBarsetter(this.SetProgressBar), this.percentage);
                    }
                });


                //创建快捷方式

                string binPath = Path.Combine(this.showSelectBlock.Text, BIN_NAME + Path.DirectorySeparatorChar);
                var productPath = Path.Combine(binPath, @"Product.xml");
                // A missing bin\Product.xml is treated as a failed extraction. The method returns
                // false while the progress page is still showing.
                if (!File.Exists(productPath))
                {
                    Helps.OutPut("productPath=" + productPath + "***缺少Product.xml文件");
                    new PrivotecMessageBox("安装向导", $@"安装失败，请重新尝试!").ShowDialog();
                    return false;
                }

                string linkname = ProductInfo.Current.ProductName;
                // A non-empty LinkName in InstallConfig replaces the product name as the shortcut
                // file name.
                if (InstallConfig.Current.TryGetValue("LinkName", out var customName) &&
                    !string.IsNullOrEmpty(customName))
                {
                    linkname = customName;
                }

                bool shortcut = this.CreateDesktopLink(binPath, linkname, ProductInfo.Current.ProductName + "客户端");
                bool write = WritUninstallInfo(binPath, ProductInfo.Current.ProductName, "Example Software Ltd.");
                Helps.OutPut($"AutoStartCheck.IsChecked={AutoStartCheck.IsChecked.Value}");
                // For example, with bin "D:\Apps\Foo\bin\" this gives: cmd /c start "" /d
                // "D:\Apps\Foo\bin\" "D:\Apps\Foo\bin\happ.exe". The empty quoted pair is the
                // window title that start takes from its first quoted argument, and /d sets the
                // working directory.
                var autoCommand = @"cmd /c start """" /d " + @"""" + binPath + @"""" + " " + @"""" + Path.Combine(binPath, HAPP_NAME) + @"""";
                if (AutoStartCheck.IsChecked.Value)
                {
                    bool setAutoStartSucess = Helps.SetAutostart(ProductInfo.Current.ProductName, autoCommand);
                    Helps.OutPut($"setAutoStartSucess={setAutoStartSucess}");
                }
                else
                {
                    // Clearing the box removes any autostart entry left by an earlier install with
                    // the same product name.
                    bool removeAutoStartSucess = Helps.RemoveAutoStart(ProductInfo.Current.ProductName);
                    Helps.OutPut($"removeAutoStartSucess={removeAutoStartSucess}");
                }

                var copyProduct = Path.Combine(binPath, @"channel_info.xml");

                // The result is only logged, and the install goes on whether or not the copy
                // worked.
                bool copySuccess = Helps.CopyFile(this._qsidFilePath, copyProduct);
                Helps.OutPut($"拷贝channel_info.xml文件{this._qsidFilePath}到{copyProduct}***result={copySuccess}");


                if (ProductInfo.Current.ProductId == "PrivotecB2C")
                {
                    DateTime now = DateTime.Now;
                    // Fire-and-forget statistics request for one ProductId. The returned task is
                    // not awaited and the response is ignored.
                    HttpClient client = new HttpClient();
                    string url = "http://stat.example/q?ts=" + now.ToString() + "&ld=client&id=YOUR_STAT_ID";
                    client.GetAsync(url);
                }

                // Moves to the finish page (index 2) even when the shortcut failed. The return
                // value still reports that failure to the caller.
                this.MainTab.SelectedIndex++;
                Helps.OutPut($"CreateDesktopLink={shortcut},WritUninstallInfo={write}");
                return shortcut;
            }
            catch (Exception ex)
            {
                Helps.OutPut(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, so the bar is updated through the
        /// Dispatcher. The field keeps rising by 2 per tick, but updates are posted only below 100,
        /// so the timer alone shows at most 98.
        /// </summary>
        private void InstallTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.percentage += 2;
            if (this.percentage < 100)
            {
                this.InstallBar.Dispatcher.BeginInvoke(new ProgressBarsetter(this.SetProgressBar), this.percentage);
            }

        }

        /// <summary>
        /// 判断安装路径的进程是否正在运行
        /// </summary>
        /// <param name="installPath"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool IsRunHapp(string installPath, ref string filePath)
        {
            Helps.OutPut("IsRunHapp 开始检测安装路径是否有进程运行");
            Process mainProcess = null;
            // GetRunProcesses fills the list with processes running from bin, cache or
            // transaction, and sets mainProcess when one of their paths contains happ.exe.
            List<Process> processList = GetRunProcesses(installPath, ref mainProcess);

            // A running main program is reported to the caller and nothing is killed, so the user
            // can close it themselves.
            if (mainProcess != null)
            {
                filePath = mainProcess.MainModule.FileName;
                return true;
            }

            // Each other process from those folders is killed and waited for so its files are
            // unlocked before the folder rename. Errors such as access denied or a process that
            // has already ended are ignored.
            foreach (Process process in processList)
            {
                try
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }

                    // WaitForExit has no timeout and blocks until the process ends, which is one
                    // reason the caller runs this on a pool thread.
                    process.WaitForExit();
                }
                catch
                {
                }
            }

            return false;
        }

        /// <summary>
        /// 获取安装路径有关的进程集合
        /// </summary>
        /// <param name="installpath"></param>
        /// <param name="mainProcess"></param>
        /// <returns></returns>
        private List<Process> GetRunProcesses(string installpath, ref Process mainProcess)
        {
            // Built by plain concatenation, for example "D:\Apps\Foo" gives "D:\Apps\Foo\bin".
            string binPath = installpath + @"\" + BIN_NAME;
            string cachePath = installpath + @"\" + CACHE_NAME;
            string transactionPath = installpath + @"\" + TRANSACTION_NAME;
            List<Process> processList = new List<Process>();
            // Scans every process on the machine. Reading MainModule throws for processes whose
            // modules can't be read, and the empty catch skips those.
            Process[] processes = Process.GetProcesses();
            Process current = Process.GetCurrentProcess();

            foreach (var process in processes)
            {
                try
                {
                    var filePath = process.MainModule.FileName;
                    // The installer's own process is excluded so it never adds itself to the kill
                    // list.
                    if (process.Id == current.Id)
                    {
                        continue;
                    }

                    // Each folder is matched with its trailing separator, so a sibling folder such as
                    // "...\bin2" is not counted; the match is case-sensitive.
                    if (filePath.Contains(binPath + @"\") || filePath.Contains(cachePath + @"\") || filePath.Contains(transactionPath + @"\"))
                    {
                        processList.Add(process);
                        // A substring test on the full path. If several processes match, the last
                        // one found becomes mainProcess.
                        if (filePath.Contains(HAPP_NAME))
                        {
                            mainProcess = process;
                        }
                    }
                }
                catch
                {
                }
            }

            return processList;
        }

        /// <summary>
        /// 选择安装路径
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectBtn_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();

            // Opens the picker at the parent of the current target. For example, "C:\Foo\Bar" with
            // DefaultInstallPath "Foo\Bar" starts the picker at "C:\".
            dialog.SelectedPath = showSelectBlock.Text.Replace(ProductInfo.Current.DefaultInstallPath, "");
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The default relative path is always appended to the chosen folder, so picking
                // "D:\Apps" gives "D:\Apps\Foo\Bar". The user picks a parent, not the final
                // folder. Cancelling leaves the path unchanged.
                string resultpath = Path.Combine(dialog.SelectedPath.Trim(), ProductInfo.Current.DefaultInstallPath);
                this.showSelectBlock.ToolTip = resultpath;
                this.showSelectBlock.Text = resultpath;
            }
        }

        //安装
        private TabItem MakeInstallLayout()
        {
            // The progress page puts an empty image, the bar and the label in one grid cell. The
            // label's top margin places it below the centred bar.
            TabItem item = new TabItem();
            var grid = new Grid();
            var panel = new Image();
            grid.Children.Add(panel);
            grid.Children.Add(this.InstallBar);
            grid.Children.Add(this.InstallProgressLab);
            grid.SetBackgroundKey(BrushKeys.Window);
            item.Content = grid;
            return item;
        }

        //安装完成
        private TabItem MakeFinishLayout()
        {
            // The finish page holds one button, 70 px above the bottom, that launches the
            // installed program through StartBtn_Click.
            TabItem item = new TabItem();
            var grid = new Grid();
            var panel = new Image();
            grid.Children.Add(panel);
            OkButton okButton = new OkButton() { Width = 200, Height = 40, Content = "立即使用", HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 0, 70) };
            grid.Children.Add(okButton);
            okButton.Click += this.StartBtn_Click;
            grid.SetBackgroundKey(BrushKeys.Window);
            okButton.FontSize = 18;
            item.Content = grid;
            return item;
        }

        private void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            // For example, "D:\Apps\Foo" gives "D:\Apps\Foo\bin\happ.exe", started with bin as its
            // working directory.
            string binpath = this.showSelectBlock.Text + "\\" + BIN_NAME + "\\";
            string processfilepath = binpath + HAPP_NAME;
            if (processfilepath.Length > 0 && File.Exists(processfilepath))
            {
                Helps.OutPut("StartBtn_Click=" + processfilepath);
                Process.Start(new ProcessStartInfo(processfilepath) { WorkingDirectory = binpath });
            }
            else
            {
                new PrivotecMessageBox("安装向导", "主程序不存在！").ShowDialog();
            }

            // The process ends here whether or not the program was found, once any message box is
            // closed.
            Environment.Exit(0);
        }

        private void TextMore_MouseEnter(object sender, MouseEventArgs e)
        {
            this.AgreementBlock.TextDecorations = TextDecorations.Underline;
            this.AgreementBlock.Cursor = Cursors.Hand;
        }

        private void TextMore_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the decorations by copying them from showSelectBlock instead of clearing
            // them.
            this.AgreementBlock.TextDecorations = this.showSelectBlock.TextDecorations;
            this.AgreementBlock.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Must run on the UI thread; every caller reaches it through InstallBar.Dispatcher.
        /// ProgressBar clamps Value to its 0 to 100 range, so 101 shows as full. For example, 42
        /// gives the label "正在安装......42%".
        /// </summary>
        private void SetProgressBar(double value)
        {
            this.InstallBar.Value = value;
            if (value >= 100)
            {
                this.InstallProgressLab.Content = "安装完成100%";
            }
            else
            {
                this.InstallProgressLab.Content = "正在安装......" + value.ToString() + "%";
            }
        }
        /// <summary>
        /// 创建快捷方式
        /// </summary>
        /// <param name="binPath"></param>
        /// <param name="LnkName"></param>
        /// <param name="DescriptionName"></param>
        /// <returns></returns>
        private bool CreateDesktopLink(string binPath, string LnkName, string DescriptionName)
        {
            try
            {
                Helps.OutPut("binPath=" + binPath + "**LnkName=" + LnkName + "**DescriptionName=" + DescriptionName);
                // The shortcut goes to the Public desktop built from the system drive, for example
                // "C:\Users\public\Desktop", so all users see it. If the folder is missing, it is
                // created and its permissions are set.
                string dirveName = Environment.ExpandEnvironmentVariables("%systemdrive%");
                Helps.OutPut("systemdir=" + dirveName);
                string DesktopDir = dirveName + @"\Users\public\Desktop";

                if (!Directory.Exists(DesktopDir))
                {
                    Helps.OutPut(DesktopDir + " 不存在 ");
                    Directory.CreateDirectory(DesktopDir);
                    Helps.SetFileSecurity(DesktopDir);
                }

                string linkPath = DesktopDir + @"\" + LnkName + ".lnk";
                Helps.OutPut("LinkFilePath=" + linkPath);
                Helps.OutPut("DesktopPath=" + DesktopDir + "**binPath=" + binPath);
                var targetPath = Path.Combine(binPath, HAPP_NAME);
                // The result of Shortcut.CreateDesktopShortcut becomes this method's result and
                // then StartInstallAsync's. Any exception gives false.
                return Shortcut.CreateDesktopShortcut(linkPath, targetPath, binPath, DescriptionName, targetPath);
            }
            catch (Exception ex)
            {
                Helps.OutPut(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 写入卸载信息
        /// </summary>
        /// <param name="binPath"></param>
        /// <param name="Keyname"></param>
        /// <param name="PublisherName"></param>
        /// <returns></returns>
        private bool WritUninstallInfo(string binPath, string Keyname, string PublisherName)
        {
            //HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\

            try
            {
                string CommandLine = @"cmd.exe /c start " + @"""""" + " /d " + '\u0022' + Path.Combine(binPath, "PrivotecUninst") + '\u0022' + " " + '\u0022' + System.IO.Path.Combine(System.IO.Path.Combine(binPath, "PrivotecUninst"), @"PrivotecUninst.exe") + '\u0022';
                // Writing under HKEY_LOCAL_MACHINE needs administrator rights. A refusal throws
                // into the catch below, which returns false, and the caller only logs that result.
                var software = Registry.LocalMachine;
                var regPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + Keyname;
                // CreateSubKey opens the key if it already exists, so reinstalling overwrites the
                // earlier entry's values instead of adding a second one.
                software.CreateSubKey(regPath).Close();
                using var newSubKey = software.OpenSubKey(regPath, true);
                newSubKey.SetValue("DisplayName", Keyname);
                newSubKey.SetValue("DisplayVersion", Helps.GetExeVersion());
                newSubKey.SetValue("DisplayIcon", System.IO.Path.Combine(binPath, HAPP_NAME));
                // InstallLocation is the chosen top folder, while the icon and uninstaller point
                // into its bin subfolder.
                newSubKey.SetValue("InstallLocation", this.showSelectBlock.Text);
                newSubKey.SetValue("Publisher", PublisherName);
                newSubKey.SetValue("UninstallString", CommandLine);
                newSubKey.Close();
            }
            catch (Exception ex)
            {
                Helps.OutPut(ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a vector icon button. The fill and the geometry are dynamic resource references,
        /// so they follow theme changes. The highlight on hover is wired only for the
        /// DrawingGroup.CloseBtn key.
        /// </summary>
        private CloseButton MakeCloseButton(string drawkey)
        {
            var img = new System.Windows.Shapes.Path();
            img.SetResourceReference(System.Windows.Shapes.Path.FillProperty, BrushKeys.Text);
            img.SetResourceReference(System.Windows.Shapes.Path.DataProperty, drawkey);
            CloseButton closebtn = new CloseButton() { MinHeight = 30, MinWidth = 30, BorderThickness = new Thickness(0), Padding = new Thickness(0), Content = img };
            closebtn.SetFontSizeKey(FontKeys.Bigger);
            closebtn.SetResourceReference(FontFamilyProperty, FontKeys.SystemButton);
            if (drawkey == "DrawingGroup.CloseBtn")
            {
                closebtn.MouseEnter += (sender, e) => img.SetResourceReference(System.Windows.Shapes.Path.FillProperty, BrushKeys.TextHighlight);
                closebtn.MouseLeave += (sender, e) => img.SetResourceReference(System.Windows.Shapes.Path.FillProperty, BrushKeys.Text);
            }

            return closebtn;
        }

        /// <summary>
        /// Reads 7z.exe, 7z.dll, install.7z, the core package and the red folder from one shared
        /// folder. Directory.GetParent on a path that ends with a separator only drops that
        /// separator, so with a base directory such as "X:\pkg\setup\" the two calls give "X:\pkg".
        /// </summary>
        bool InstallZip(string InstallPath)
        {
            bool result = true;
            try
            {
                // Deletes any existing folder at the target and recreates it empty. This is why
                // FilesIsOccupied must have already moved an earlier install into the backup
                // folder.
                CreateDirectory(InstallPath);
                string parentParentDir = Directory.GetParent(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).FullName)
                    .FullName;

                string un7zfilePath = Path.Combine(parentParentDir ?? "", "7z.exe");
                string un7zDllPath = Path.Combine(parentParentDir ?? "", "7z.dll");
                string installZipPath = Path.Combine(parentParentDir, "install.7z");
                string binZipPath = Path.Combine(parentParentDir, ProductInfo.Current.SystemCoreFolderName + ".7z");
                Helps.OutPut("_pparentDir=" + parentParentDir);
                bool is7zExists = File.Exists(un7zfilePath);
                bool is7zDllExists = File.Exists(un7zDllPath);
                bool isInstallZipExists = File.Exists(installZipPath);
                bool isbinZipExists = File.Exists(binZipPath);
                Helps.OutPut($"7z.exe filePath={un7zfilePath},isExists={is7zExists}");
                // The size and MD5 of each file found are logged so a damaged or missing package
                // can be told apart from an extraction error.
                if (is7zExists)
                {
                    Helps.OutPut($"7z.exe size={new FileInfo(un7zfilePath).Length}B,Md5={Helps.GetMD5FromFile(un7zfilePath)}");
                }
                Helps.OutPut($"7z.dll filePath={un7zDllPath},isExists={is7zDllExists}");
                if (is7zDllExists)
                {
                    Helps.OutPut($"7z.dll size={new FileInfo(un7zDllPath).Length}B,Md5={Helps.GetMD5FromFile(un7zDllPath)}");
                }
                Helps.OutPut($"install.7z filePath={installZipPath},isExists={isInstallZipExists}");
                if (isInstallZipExists)
                {
                    Helps.OutPut($"install.7z size={new FileInfo(installZipPath).Length}B,Md5={Helps.GetMD5FromFile(installZipPath)}");
                }
                Helps.OutPut($"{ProductInfo.Current.SystemCoreFolderName}.7z filePath={binZipPath},isExists={isbinZipExists}");
                if (isbinZipExists)
                {
                    Helps.OutPut($"{ProductInfo.Current.SystemCoreFolderName}.7z size={new FileInfo(binZipPath).Length}B,Md5={Helps.GetMD5FromFile(binZipPath)}");
                }

                // 解压install.7z文件到安装目录
                bool installUn7zResult = Helps.ExecuteCommand(un7zfilePath, parentParentDir, new List<string> { "x", "-y", installZipPath ?? "", "-o" + InstallPath});

                // 解压核心包到安装目录/bin
                bool coreUn7zResult = Helps.ExecuteCommand(un7zfilePath, parentParentDir, new List<string> { "x", "-y", binZipPath ?? "", "-o" + Path.Combine(InstallPath, BIN_NAME)});
                // Copies the red folder into bin\red. Its result is only logged and doesn't affect
                // the method's result.
                bool redCopyResult = Helps.CopyDirectory(Path.Combine(parentParentDir, "red"), Path.Combine(InstallPath, BIN_NAME ,"red"));
                Helps.OutPut($"installUn7zResult={installUn7zResult}***coreUn7zResult={coreUn7zResult}***redCopyResult={redCopyResult}");

                // Succeeds only when both 7z runs report success through Helps.ExecuteCommand.
                result = installUn7zResult && coreUn7zResult;
            }
            catch (Exception e)
            {
                Helps.OutPut("解压失败=" + e.ToString());
                return false;
            }
            Helps.OutPut($"解压result={result}");
            return result;
        }

        /// <summary>
        /// An existing install is recognised by bin\Product.xml. Any old backup is deleted, then
        /// the install folder is renamed to the backup path. The method returns true, meaning
        /// occupied, only when that rename fails, for example because a file inside is still in
        /// use. With no earlier install it returns false and moves nothing.
        /// </summary>
        private bool FilesIsOccupied(string installPath, string backupInstallPath)
        {
            string binPath = Path.Combine(installPath, BIN_NAME);
            if (System.IO.File.Exists(Path.Combine(binPath, @"Product.xml")))
            {
                if (Directory.Exists(backupInstallPath))
                {
                    bool deleteresult = Helps.ShellExecute(backupInstallPath, "", FO_Func.FO_DELETE);
                    Helps.OutPut($"delete {backupInstallPath}***deleteresult={deleteresult}");
                }
                bool renameResult = Helps.ShellExecute(installPath, backupInstallPath, FO_Func.FO_RENAME);
                Helps.OutPut($"rename from {installPath} to {backupInstallPath}***renameResult={renameResult}** !renameResult={!renameResult}");
                return !renameResult;
            }
            return false;
        }

        /// <summary>
        /// Copies users, workspace\UserHistory.xml and the transaction folder from an existing
        /// install into the installer's own base directory, removing any copies already there
        /// first. It does this only when bin\Product.xml exists.
        /// </summary>
        private void HasInstalled(string installPath)
        {
            Helps.OutPut("开始检测 是否覆盖安装");
            string binPath = Path.Combine(installPath, BIN_NAME);
            if (System.IO.File.Exists(Path.Combine(binPath, @"Product.xml")))
            {
                Helps.OutPut("***检测到此目录安装过，开始备份用户数据***");
                var bakUsersDir = Path.Combine(binPath, @"users");
                if (Directory.Exists(bakUsersDir))
                {
                    string userInfoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users");
                    if (Directory.Exists(userInfoPath))
                    {
                        Helps.RemoveDirectory(userInfoPath);
                    }

                    var copyUsersResult = Helps.CopyDirectory(bakUsersDir, userInfoPath);
                    Helps.OutPut($"拷贝{bakUsersDir}到{userInfoPath}***result={copyUsersResult}");
                }
                var bakUserHistoryFile = Path.Combine(binPath, @"workspace", @"UserHistory.xml");
                if (System.IO.File.Exists(bakUserHistoryFile))
                {
                    var userHistoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"UserHistory.xml");
                    if (System.IO.File.Exists(userHistoryPath))
                    {
                        Helps.DeleteFile(userHistoryPath);
                    }

                    var copyHistoryResult = Helps.CopyFile(bakUserHistoryFile, userHistoryPath);
                    Helps.OutPut($"拷贝{bakUserHistoryFile}到{userHistoryPath}***result={copyHistoryResult}");
                }

                var bakTransactionPath = Path.Combine(installPath, TRANSACTION_NAME);
                if (Directory.Exists(bakTransactionPath))
                {
                    var newTransactionPath =
                        Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TRANSACTION_NAME);
                    if (Directory.Exists(newTransactionPath))
                    {
                        Helps.RemoveDirectory(newTransactionPath);
                    }

                    bool moveTransactionResult = Helps.ShellExecute(bakTransactionPath, newTransactionPath, FO_Func.FO_COPY);
                    Helps.OutPut($"剪贴{bakTransactionPath}到{newTransactionPath}***result={moveTransactionResult}");
                }
                Helps.OutPut("***备份数据结束***");
            }
        }

        /// <summary>
        /// Runs after extraction and acts only when the new bin\Product.xml and the backup folder
        /// both exist. It moves users back, copies UserHistory.xml over the freshly extracted one,
        /// passes the transaction folder to Helps.DirctoryCopyOverWrite_False, and then deletes the
        /// backup folder.
        /// </summary>
        private void MoveData(string installPath, string backupInstallPath)
        {
            string binPath = Path.Combine(installPath, BIN_NAME);
            if (System.IO.File.Exists(Path.Combine(binPath, @"Product.xml")) && Directory.Exists(backupInstallPath))
            {
                Helps.OutPut("***开始迁移用户数据***");
                string backupUsersDir = Path.Combine(backupInstallPath, BIN_NAME, "users");

                if (Directory.Exists(backupUsersDir))
                {
                    string newUsersPath = Path.Combine(binPath, "users");
                    bool moveBackupUsersResult = Helps.ShellExecute(backupUsersDir, newUsersPath, FO_Func.FO_MOVE);
                    Helps.OutPut($"剪贴{backupUsersDir}到{newUsersPath}***moveBackupUsersResult={moveBackupUsersResult}");
                }

                string backupUserHistoryFile = Path.Combine(backupInstallPath, BIN_NAME, @"workspace", @"UserHistory.xml");

                if (System.IO.File.Exists(backupUserHistoryFile))
                {
                    string userHistoryFile = Path.Combine(binPath, @"workspace", @"UserHistory.xml");
                    bool copyHistoryResult = Helps.CopyFile(backupUserHistoryFile, userHistoryFile);
                    Helps.OutPut($"拷贝{backupUserHistoryFile}到{userHistoryFile}***result={copyHistoryResult}");
                }

                var transactionPath = Path.Combine(installPath, TRANSACTION_NAME);
                var backupTransactionPath = Path.Combine(backupInstallPath, TRANSACTION_NAME);

                // The transaction data is carried over only when both the new and the backup
                // transaction folders exist.
                if (Directory.Exists(transactionPath) && Directory.Exists(backupTransactionPath))
                {
                    bool resultRev = Helps.DirctoryCopyOverWrite_False(backupTransactionPath, transactionPath);
                    Helps.OutPut($"迁移交易数据result={resultRev}");
                }

                bool RemoveBackupInstallPathResult = Helps.RemoveDirectory(backupInstallPath);
                Helps.OutPut($"删除备份目录{backupInstallPath}***RemoveBackupInstallPathResult={RemoveBackupInstallPathResult}");
                Helps.OutPut("***迁移用户数据结束***");
            }
        }

        #region 自定义控件
        /// <summary>
        /// Builds the title bar with the icon and text on the left and the close button on the
        /// right. It attaches CloseBtn_Click, so CloseBtn must already exist when this runs.
        /// </summary>
        private DockPanel MakeTitle(string tip)
        {
            DockPanel dockPanel = new DockPanel() { VerticalAlignment = VerticalAlignment.Top };
            dockPanel.LastChildFill = false;
            Label titleLable = new Label() { Content = tip, Margin = new Thickness(2, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            Image image = new Image() { Source = Helps.CreateIconImageSource(), Height = 24, Width = 24, Margin = new Thickness(4, 3, 8, 3) };
            titleLable.SetFontSizeKey(FontKeys.Smaller);
            dockPanel.SetBackgroundKey("PrivotecWindow.TitleBackground");

            dockPanel.AddChild(image, Dock.Left);
            dockPanel.AddChild(titleLable, Dock.Left);
            dockPanel.AddChild(CloseBtn, Dock.Right);
            CloseBtn.Click += this.CloseBtn_Click;

            return dockPanel;
        }

        #endregion
        /// <summary>
        /// Clears any existing folder and then recreates it. The return value is true only when an
        /// existing folder was removed successfully, and InstallZip ignores it. Exceptions are
        /// logged and swallowed, so a failure here surfaces later as a failed 7z run.
        /// </summary>
        private bool CreateDirectory(string dir)
        {
            bool removeResult = false;
            try
            {
                if (Directory.Exists(dir))
                {
                    removeResult = Helps.RemoveDirectory(dir);
                    Helps.OutPut($"删除已存在的目录{dir}***result={removeResult}**目录是否存在={Directory.Exists(dir)}");
                }

                Directory.CreateDirectory(dir);
            }
            catch (Exception e)
            {
                Helps.OutPut($"{e}");
            }
            return removeResult;
        }
    }
}
