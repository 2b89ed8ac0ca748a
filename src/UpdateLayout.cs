/*
 * Runs an in-place upgrade of an installed client inside a WPF control and shows its progress and
 * outcome. The constructor reads the command-line arguments, decodes the update description and
 * builds three hidden-header tabs: progress, success and failure. When the control loads, the
 * update runs on a background task. It extracts the packaged archives with 7z into a cache folder
 * beside bin and stops processes running from the install folder. It then swaps the bin and
 * transaction folders with the staged ones, restoring the backups if either swap fails, and on
 * success migrates user data and patches the files listed in Update.json. A timer moves the
 * progress bar meanwhile; at the end the control switches tab, reveals the close button and sends
 * status reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.IO.Path;

namespace CynoLix
{
    /// <summary>
    /// Shares its fields across threads: the timer's Elapsed handler and the Task.Run body in
    /// UpdateAsync both change percentage, while controls are touched only on the UI thread or
    /// through the dispatcher.
    /// </summary>
    public class UpdateLayout : UserControl
    {
        #region 字段
        private TabControl _mainTab;
        private ProgressBar _updateProgressBar;
        private TextBlock _updateProgressLab;
        private Button _closeBtn;
        private Grid _mainGrid;
        private TabItem _failedItem;

        /// <summary>
        /// Built in InitData from the decoded UpdateValue argument; its UpdateDescription fills the
        /// progress and success tabs, so InitData must run before InitLayou.
        /// </summary>
        private UpdateInfo _info;
        /// <summary>
        /// Its parent is the install folder, and the cache and transaction folders are derived as
        /// siblings of it, e.g. D:\App\bin gives D:\App\cache and D:\App\transaction.
        /// </summary>
        private string _userBinDir;//用户程序路径
        private string _userTransactionDir;//客户端交易路径
        private System.Timers.Timer _updateTimer;//模拟加载进度条
        private CommandLineArgs _cmdArgs;//传入参数
        /// <summary>
        /// Raised by one on each timer tick and then run up past 100 by the completion loop in
        /// UpdateAsync; only its latest value reaches the bar, through the dispatcher.
        /// </summary>
        private int percentage; //进度条
        private string _currentElkId { get; set; }
        private string _errorCode { get; set; }
        private string _currentRunMode { get; set; }
        /// <summary>
        /// StartUpdateAsync sets _codeReuslt to 1 and _errorCode only on success; on failure they
        /// keep their defaults, 0 and null, when SendToElk reports them.
        /// </summary>
        private int _codeReuslt { get; set; }


        #endregion

        /// <summary>
        /// The bar, label and timer are created before InitData and InitLayou because InitData
        /// attaches the timer handler and the progress tab places the bar and label; InitData may
        /// end the process before any layout is built.
        /// </summary>
        public UpdateLayout(string[] args)
        {
            _mainTab = new TabControl
            {
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
            };
            _mainGrid = new Grid();
            // The label sits on the bar, so its text uses the DataWhite brush.
            _updateProgressBar = new ProgressBar
            {
                Maximum = 100,
                Height = 20,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(24, 0, 24, 20),
            };
            _updateProgressLab = new TextBlock
            {
                Text = "正在更新......0%",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 0, 22),
            };
            // Each 500 ms tick adds one percent, so with no other input the bar would reach 99
            // after 99 ticks, about 49.5 seconds.
            _updateTimer = new System.Timers.Timer(500);

            InitTheme();
            InitData(args);
            InitLayou();
            // The update starts only on Loaded, once the control is hosted, because
            // ShowWindowInTaskbar needs Window.GetWindow to find the window.
            Loaded += UpdateLayout_Loaded;
        }

        #region UI
        /// <summary>
        /// As an async void handler it has no caller to observe errors, so StartUpdateAsync catches
        /// whatever the update throws.
        /// </summary>
        private async void UpdateLayout_Loaded(object sender, RoutedEventArgs e)
        {
            //下载窗口不设置任务栏可见性，会触发导致整个界面暗闪
            ShowWindowInTaskbar(false);
            // Awaiting here resumes on the UI thread, which lets the finally block in
            // StartUpdateAsync change tabs and buttons directly.
            await StartUpdateAsync();
        }

        #region DATA
        /// <summary>
        /// Starts the log, validates the arguments and derives the folder paths; on invalid
        /// arguments it shows a modal message and exits before the layout is built.
        /// </summary>
        private void InitData(string[] args)
        {
            // The log goes under the temp folder, e.g. %TEMP%\<ProductId>\<exe
            // version>\UpdateLoggerC#.txt, the same folder SendErrorReportAsync reads from.
            Helps.InitLoger(System.IO.Path.Combine(System.IO.Path.GetTempPath(), ProductInfo.Current.ProductId, Helps.GetExeVersion()), "UpdateLoggerC#.txt");
            Helps.OutPut("********C# UpdateLayout 部分********");

            _cmdArgs = new CommandLineArgs(args);
            foreach (string key in _cmdArgs.Keys)
            {
                Helps.OutPut("args:"+ key + "=" + _cmdArgs[key]);
            }

            // Four keys must be present and UserBinDir must be an existing folder; any missing
            // piece takes the exit path.
            if (!_cmdArgs.ContainsKey("RunMode") ||
                !_cmdArgs.ContainsKey("UserBinDir") ||
                !_cmdArgs.ContainsKey("HistoryVersion") ||
                !_cmdArgs.ContainsKey("UpdateValue") ||
                !Directory.Exists(_cmdArgs["UserBinDir"]))
            {
                Helps.OutPut("CommandLineArgs参数错误");
                new PrivotecMessageBox("更新", "命令行参数错误！").ShowDialog();
                // Exits with code 0 after the user closes the dialog, so none of the following
                // steps run.
                Environment.Exit(0);
            }

            _cmdArgs = new CommandLineArgs(args);
            // _updateTimer must already be constructed before InitData runs.
            _updateTimer.Elapsed += UpdateTimer_Elapsed;
            _userBinDir = _cmdArgs["UserBinDir"];
            // GetParent of the bin folder is the install folder; it is also the root that
            // UpdateFiles resolves Update.json paths against.
            string installPath = Directory.GetParent(_userBinDir).FullName;
            _userTransactionDir = Path.Combine(installPath, "transaction");
            Helps.OutPut("_userTransactionDir=" + _userTransactionDir);

            // Stored globally so SendToElk can send it with the final report.
            Helps.CurrentUserId = _cmdArgs["UserId"];

            //解析UpdateValue
            byte[] bytes = Convert.FromBase64String(_cmdArgs["UpdateValue"]);
            // UpdateValue is Base64 of UTF-8 text; FromBase64String throws FormatException on
            // malformed input, which propagates out of the constructor.
            string str = Encoding.UTF8.GetString(bytes);
            Helps.OutPut("updatevalue=" + str);
            _info = new UpdateInfo(str);
        }
        #endregion

        /// <summary>
        /// Replaces the whole Application resource dictionary, dropping any resources set before,
        /// with four merged theme dictionaries loaded from pack URIs plus an empty one; in merged
        /// dictionaries a later entry wins a key lookup.
        /// </summary>
        private void InitTheme()
        {
            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new Uri("pack://Application:,,,/CynoLix;component/Themes/InstallStyles.xaml");
            ResourceDictionary dictBack = new ResourceDictionary();
            dictBack.Source = new Uri("pack://Application:,,,/CynoLix;component/Themes/ColorGray.xaml");
            ResourceDictionary dictDrawings = new ResourceDictionary();
            dictDrawings.Source = new Uri("pack://Application:,,,/CynoLix;component/Themes/InstallDrawings.xaml");
            ResourceDictionary dictState = new ResourceDictionary();
            dictState.Source = new Uri("pack://Application:,,,/CynoLix;component/Themes/InstallModuleStyles.xaml");
            Application.Current.Resources = new ResourceDictionary()
            {
                MergedDictionaries =
                {
                    dict,
                    dictBack,
                    dictDrawings,
                    dictState,
                    new ResourceDictionary(),
                }
            };
        }

        /// <summary>
        /// Uses a fixed 480×330 size, with the title docked on top and a grid that stacks the tab
        /// control and the side image in one cell. StartUpdateAsync relies on the tab order: index
        /// 0 for progress, index 1 for success, and _failedItem for failure.
        /// </summary>
        private void InitLayou()
        {
            Width = 480;
            Height = 330;
            FontSize = 14;

            var dock = new DockPanel();
            dock.AddChild(MakeTitle("更新"), Dock.Top);
            dock.AddChild(_mainGrid, Dock.Top);

            _mainTab.Items.Add(MakeUpdateingLayout());
            _mainTab.Items.Add(MakeSuccessLayout());
            _failedItem = MakeFailedLayout();
            _mainTab.Items.Add(_failedItem);

            // With headers hidden, tabs change only through SelectedIndex or SelectedItem in code.
            _mainTab.HideHeader();
            _mainGrid.Children.Add(_mainTab);
            // Added after the tab control, so the image draws above every tab at the top right of
            // the grid.
            _mainGrid.Children.Add(MakeImage());

            this.SetBackgroundKey(BrushKeys.Window);

            // Index 0 shows the progress tab while the update runs.
            _mainTab.SelectedIndex = 0;
            Content = dock;
        }


        /// <summary>
        /// Builds the title bar and assigns _closeBtn as a side effect; the button starts collapsed
        /// and StartUpdateAsync makes it visible only after the update ends.
        /// </summary>
        private DockPanel MakeTitle(string tip)
        {
            //标题栏
            var titleBar = new DockPanel
            {
                VerticalAlignment = VerticalAlignment.Top,
                LastChildFill = false
            };

            var labelText = new Label
            {
                Content = tip,
                Margin = new Thickness(2, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };

            //标题图标
            var image = new Image()
            {
                Height = 24,
                Width = 24,
                Margin = new Thickness(5, 4, 8, 4),
            };
            image.SetResourceReference(Image.SourceProperty, "DrawingGroup.Updateing");

            // The field is set here because StartUpdateAsync must reach this button later.
            _closeBtn = MakeCloseButton("DrawingGroup.CloseBtn");
            _closeBtn.Click += CloseBtn_Click;

            titleBar.SetBackgroundKey("PrivotecWindow.TitleBackground");
            titleBar.AddChild(image);
            titleBar.AddChild(labelText);
            // With LastChildFill false, the Dock.Right child stays at the right edge instead of
            // stretching across the remaining space.
            titleBar.AddChild(_closeBtn, Dock.Right);

            _closeBtn.Visibility = Visibility.Collapsed;

            return titleBar;
        }

        /// <summary>
        /// Returns a fixed-size image bound to the same drawing resource as the title icon, placed
        /// by margins at the upper right.
        /// </summary>
        private UIElement MakeImage()
        {
            var image = new Image
            {
                Width = 120,
                Height = 180,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 70, 50, 0),
            };
            image.SetResourceReference(Image.SourceProperty, "DrawingGroup.Updateing");

            return image;
        }

        /// <summary>
        /// 正在更新
        /// </summary>
        /// <returns></returns>
        public TabItem MakeUpdateingLayout()
        {
            // Reads _info, so InitData must already have run. It also parents the shared bar and
            // label fields, and since a WPF element can have only one parent, it can be called
            // only once per control.
            var item = new TabItem();

            var grid = new Grid();
            grid.SetBackgroundKey(BrushKeys.Window);

            var dock = new DockPanel
            {
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(24, 16, 0, 0),
            };

            var topDock = new DockPanel();

            var titleText = new Label
            {
                FontWeight = System.Windows.FontWeights.Bold,
                Content = @"正在更新",
                Padding = new Thickness(0, 2, 2, 2),
            };
            var infoText = new TextBlock
            {
                Margin = new Thickness(0, 8, 0, 0),
                TextWrapping = TextWrapping.Wrap
            };

            titleText.SetFontSizeKey(FontKeys.Bigger);
            topDock.AddChild(titleText);
            dock.AddChild(topDock, Dock.Top);
            dock.AddChild(infoText, Dock.Top);

            var scroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Height = 150,
                Width = 285,
                Margin = new Thickness(0, 8, 0, 0),
            };
            var descText = new TextBlock
            {
                Text = _info.UpdateDescription,
                TextWrapping = TextWrapping.Wrap
            };
            scroll.Content = descText;

            dock.AddChild(scroll, Dock.Top);
            // Shows the updater's own version, the same value that names the staging folder under
            // cache.
            infoText.Text = "正在安装新版本 " + Helps.GetExeVersion() + ",请耐心等待";
            infoText.SetForegroundKey(BrushKeys.Text);

            grid.Children.Add(dock);
            // The bar and label share the grid cell and are both bottom-aligned; the label's 22 px
            // bottom margin against the bar's 20 px lays the text over the bar.
            grid.Children.Add(_updateProgressBar);
            grid.Children.Add(_updateProgressLab);
            _updateProgressLab.SetForegroundKey(BrushKeys.DataWhite);
            descText.SetForegroundKey(BrushKeys.Text);


            item.Content = grid;

            return item;
        }

        /// <summary>
        /// 更新失败
        /// </summary>
        /// <returns></returns>
        public TabItem MakeFailedLayout()
        {
            // The failure tab shows a fixed message and a button that opens the official download
            // URL and then closes the window.
            var item = new TabItem();

            var contnt = new Grid();
            contnt.SetBackgroundKey(BrushKeys.Window);


            // The trailing space in the title matches the success tab's title.
            var panel = MakeTopTipContent("更新失败 ", "软件更新失败");

            contnt.Children.Add(panel);
            var stackPanel = new DockPanel()
            {
                LastChildFill = false,
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 30, 15),
            };

            var textBlock = new TextBlock()
            {
                Margin = new Thickness(0, 0, 60, 0),
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
            };
            textBlock.Text = "请去官网手动下载最新版本";
            var downBtn = new DialogButton()
            {
                Content = "官网下载",
                MinHeight = 28,
            };

            stackPanel.AddChild(textBlock);
            stackPanel.AddChild(downBtn);
            contnt.Children.Add(stackPanel);
            item.Content = contnt;
            downBtn.Click += WebBtn_Click;

            return item;
        }


        /// <summary>
        /// 更新成功
        /// </summary>
        /// <returns></returns>
        public TabItem MakeSuccessLayout()
        {
            // Repeats the update description under a success title and adds a button that starts
            // the client and ends this process.
            var item = new TabItem();

            var contnt = new Grid();
            contnt.SetBackgroundKey(BrushKeys.Window);

            var panel = MakeTopTipContent("更新成功 ", _info.UpdateDescription);
            contnt.Children.Add(panel);

            var stackPanel = new DockPanel()
            {
                LastChildFill = false,
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 30, 15),
            };

            var textBlock = new TextBlock()
            {
                Margin = new Thickness(0, 0, 10, 0),
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
            };
            textBlock.Text = "立即运行，即可体验新版本";
            textBlock.SetForegroundKey(BrushKeys.Text);

            var reStartBtn = new OkButton()
            {
                Content = "立即运行",
                MinHeight = 28,
            };

            stackPanel.AddChild(textBlock);
            stackPanel.AddChild(reStartBtn);
            contnt.Children.Add(stackPanel);
            item.Content = contnt;
            reStartBtn.Click += RestartBtn_Click;

            return item;
        }

        /// <summary>
        /// Builds a bold title above a 285×180 scrolling, wrapping text block, the shared header
        /// used by the success and failure tabs.
        /// </summary>
        private DockPanel MakeTopTipContent(string title, string text)
        {
            var panel = new DockPanel
            {
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(24, 16, 0, 0),
            };
            var titleBlock = new Label
            {
                FontWeight = System.Windows.FontWeights.Bold,
                Content = title,
                Padding = new Thickness(0, 2, 2, 2),
            };
            titleBlock.SetFontSizeKey(FontKeys.Bigger);

            var scroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Height = 180,
                Width = 285,
                Margin = new Thickness(0, 16, 0, 0),
            };
            var descText = new TextBlock
            {
                Text = text,
                TextWrapping = TextWrapping.Wrap
            };
            scroll.Content = descText;
            descText.SetForegroundKey(BrushKeys.Text);

            panel.AddChild(titleBlock, Dock.Top);
            panel.AddChild(scroll, Dock.Top);

            return panel;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole application; the button is reachable only after the update has
            // finished.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Logs the URL, or an empty string when it is null, before trying to open it.
        /// </summary>
        private void WebBtn_Click(object sender, RoutedEventArgs e)
        {
            Helps.OutPut(ProductInfo.Current.OfficialDownloadUrl ?? "");
            if (!string.IsNullOrEmpty(ProductInfo.Current.OfficialDownloadUrl))
            {
                try
                {
                    // UseShellExecute set to true lets the shell open the URL with the default
                    // handler; a failed launch is only logged.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ProductInfo.Current.OfficialDownloadUrl) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    Helps.OutPut(ex.ToString());
                }
            }
            // Closes the window whether or not the URL opened; it does nothing when the control is
            // not hosted in a window.
            Window.GetWindow(this)?.Close();
        }

        /// <summary>
        /// Starts the client executable from the bin folder, with bin as working directory, only if
        /// the file exists.
        /// </summary>
        private void RestartBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string path = Path.Combine(_userBinDir, "happ.exe");
                Helps.OutPut("启动路径="+ path);
                System.Diagnostics.ProcessStartInfo startInfo =
new System.Diagnostics.ProcessStartInfo(path);
                startInfo.WorkingDirectory = _userBinDir;
                if (System.IO.File.Exists(path))
                {
                    System.Diagnostics.Process.Start(startInfo);
                }
            }
            catch (Exception ex)
            {
                Helps.OutPut("Restart失败="+ex.ToString());
            }
            finally { Environment.Exit(0); }
        }

        /// <summary>
        /// 右上角的关闭按钮
        /// </summary>
        private CloseButton MakeCloseButton(string drawkey)
        {
            // The icon is a Path shape filled with the text brush and given geometry from the
            // drawkey resource; resource references keep both in step with theme changes.
            var img = new System.Windows.Shapes.Path();
            img.SetResourceReference(Shape.FillProperty, BrushKeys.Text);
            img.SetResourceReference(System.Windows.Shapes.Path.DataProperty, drawkey);

            var button = new CloseButton
            {
                MinHeight = 30,
                MinWidth = 30,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
                Content = img,
            };
            button.SetFontSizeKey(FontKeys.Bigger);
            button.SetResourceReference(FontFamilyProperty, FontKeys.SystemButton);

            // Only the close-icon key gets the hover effect, which swaps the fill to the highlight
            // brush on enter and back on leave.
            if (drawkey == "DrawingGroup.CloseBtn")
            {
                button.MouseEnter += (sender, e) => { img.SetResourceReference(Shape.FillProperty, BrushKeys.TextHighlight); };
                button.MouseLeave += (sender, e) => { img.SetResourceReference(Shape.FillProperty, BrushKeys.Text); };
            }

            return button;
        }
        #endregion

        /// <summary>
        /// Any exception from UpdateAsync is logged and counts as failure. The finally block then
        /// stops the timer, restores the taskbar button and reveals the close button before it
        /// picks the tab and sends reports.
        /// </summary>
        private async Task<bool> StartUpdateAsync()
        {
            var updateIsok = false;
            try
            {
                updateIsok = await UpdateAsync(_userBinDir, _userTransactionDir);
            }
            catch (Exception ex)
            {
                Helps.OutPut(ex.ToString());
            }
            finally
            {
                _updateTimer.Stop();
                ShowWindowInTaskbar(true);
                _closeBtn.Visibility = Visibility.Visible;

                if (updateIsok)
                {
                    _codeReuslt = 1;
                    _errorCode = "升级成功";
                    // Index 1 is the success tab, given the order in which InitLayou adds the
                    // tabs.
                    _mainTab.SelectedIndex = 1;
                    SendMaiDian(UpdateStatues.Success);
                    Helps.OutPut("本次升级成功");

                }
                else
                {
                    _mainTab.SelectedItem = _failedItem;
                    Helps.OutPut("本次升级失败");
                    SendMaiDian(UpdateStatues.Failed);
                    // SendErrorReportAsync is async void and is not awaited, so the ELK send below
                    // can begin before it finishes.
                    SendErrorReportAsync();
                }
                // Runs for both outcomes, after the status ping, and SendToElk catches its own
                // exceptions.
                await SendToElk();
            }
            return updateIsok;
        }

        /// <summary>
        /// Starts the timer on the UI thread, then does all file work inside Task.Run so the window
        /// stays responsive; the captured updateResult local carries the outcome out of the lambda.
        /// </summary>
        private async Task<bool> UpdateAsync(string userBinDir, string userTransactionDir)
        {
            var updateResult = false;
            _updateTimer.Start();
            await Task.Run(async () =>
            {
                Helps.OutPut("*******开始解压*******");
                string parentParentDir = Directory.GetParent(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).FullName).FullName;
                string cacheDir = Path.Combine(Directory.GetParent(userBinDir).FullName, "cache");
                //删除cache文件夹            
                if (Directory.Exists(cacheDir))
                {
                    // Stale staging or backup folders from an earlier run are deleted, and the
                    // cache is then recreated empty with adjusted permissions.
                    bool delCacheResult = Helps.ShellExecute(cacheDir, "", FO_Func.FO_DELETE);
                    Helps.OutPut($"删除缓存目录{cacheDir}**delCacheResult={delCacheResult}");
                }
                Helps.CreateDirectory(cacheDir);
                //权限
                Helps.SetFileSecurity(cacheDir);
                //backup/sourceversion
                string cacheCurrentVerDir = Path.Combine(cacheDir, Helps.GetExeVersion());
                string _7zFilePath = Path.Combine(parentParentDir??"", "7z.exe");
                string installFilePath = Path.Combine(parentParentDir, "install.7z");
                string zipFilePath = Path.Combine(parentParentDir, ProductInfo.Current.SystemCoreFolderName + ".7z");
                Helps.OutPut("_pparentDir=" + parentParentDir);
                Helps.OutPut($"7z.exe filePath={_7zFilePath}****isExists={File.Exists(_7zFilePath)}");
                Helps.OutPut($"install.7z filePath={installFilePath}****isExists={File.Exists(installFilePath)}");
                Helps.OutPut($"{ProductInfo.Current.SystemCoreFolderName}.7z filePath={zipFilePath}****isExists={File.Exists(zipFilePath)}");
                // 7z options: x extracts with full paths, -y answers yes to prompts, and -o is
                // glued to the output folder with no space. install.7z unpacks into
                // cache\<version> and the core archive into cache\<version>\bin.
                bool installUn7zResult = Helps.ExecuteCommand(_7zFilePath, parentParentDir, new List<string>() { "x", "-y", installFilePath, "-o" + cacheCurrentVerDir});
                //解压完成
                bool coreUn7zResult = Helps.ExecuteCommand(_7zFilePath, parentParentDir, new List<string> { "x", "-y", zipFilePath, "-o" + Path.Combine(cacheCurrentVerDir,"bin") });
                // The red folder copy result is logged but does not count toward the success check
                // below.
                bool redCopyResult= Helps.CopyDirectory(Path.Combine(parentParentDir, "red"),Path.Combine(cacheCurrentVerDir, "bin","red"));
                Helps.OutPut($"installUn7zResult={installUn7zResult}***coreUn7zResult={coreUn7zResult}***redCopyResult={redCopyResult}");

                // Only the two extraction results gate the update; either failure returns false
                // before any user folder is touched.
                if (!installUn7zResult || !coreUn7zResult)
                {
                    Helps.OutPut("解压失败");
                    updateResult = false;
                    return;
                }


                // Runs before the swap, so the old bin still holds the uninstaller that gets
                // copied into the staged bin.
                DoHistoryVersion(cacheCurrentVerDir, userBinDir);
                updateResult = await UpdateExeAsync(cacheDir, userBinDir, userTransactionDir);

                // Stopping the timer leaves percentage to the completion loop alone.
                _updateTimer.Stop();
                if (updateResult)
                {
                    //之前的线程忙，而进度条没有拉完，拉不完，导致这个循环没跳出来
                    while (percentage <= 100)
                    {
                        Thread.Sleep(10);
                        percentage++;
                        // BeginInvoke queues the update to the UI thread without waiting, because
                        // this code runs on a pool thread.
                        _updateProgressBar.Dispatcher.BeginInvoke(new ProgressBarsetter(SetProgressBar), percentage);
                    }

                }
            });

            return updateResult;
        }

        /// <summary>
        /// Copies the uninstaller from the current bin into the staged bin. If autostart is set for
        /// the product name, it rewrites the autostart command to launch the client from the bin
        /// folder.
        /// </summary>
        private void DoHistoryVersion(string cacheCurrentVerDir, string userBinDir)
        {
            //更改卸载程序
            string uninstFilePathFrom = Path.Combine(userBinDir, "PrivotecUnist.exe");
            string uninstFilePathTo = Path.Combine(cacheCurrentVerDir, "bin", "PrivotecUnist.exe");
            Helps.OutPut("uninstFilePathFrom="+ uninstFilePathFrom+ "***uninstFilePathTo="+ uninstFilePathTo);
            if (File.Exists(uninstFilePathFrom))
            {
                bool copyResult = Helps.ShellExecute(uninstFilePathFrom, uninstFilePathTo, FO_Func.FO_COPY);
                Helps.OutPut($"uninstFile copy result={copyResult}");
            }

            //若开机自启动，更改自启动
            if (Helps.IsAutoStart(ProductInfo.Current.ProductName))
            {
                string slash = userBinDir + @"\";
                // For D:\App\bin this builds: cmd /c start "" /d "D:\App\bin\"
                // "D:\App\bin\happ.exe", where the empty quotes are start's window title.
                var param = @"cmd /c start """" /d """ + slash + @""" """ + Path.Combine(userBinDir, "happ.exe") + @"""";
                Helps.SetAutostart(ProductInfo.Current.ProductName,param);
                Helps.OutPut("重新设置开机自启动param="+param);
            }
        }


        /// <summary>
        /// Runs only after both swaps succeed, when the old bin and transaction sit under backupDir
        /// and the new ones are in place. It moves the users folder and channel_info.xml from the
        /// old bin into the new bin and copies old transaction data into the new transaction
        /// folder.
        /// </summary>
        private void MoveUserData(string backupDir, string userBinDir, string userTransactionDir)
        {
            Helps.OutPut("*******开始迁移行情客户端用户数据*******");
            //个人信息剪贴
            string userFrom = Path.Combine(backupDir, "bin", "users");
            // Path.Combine with a single argument returns it unchanged, so userTo is the bin
            // folder itself.
            string userTo = Path.Combine(userBinDir);
            Helps.OutPut("userFrom=" + userFrom+ "***userTo=" + userTo);

            if (Directory.Exists(userFrom))
            {
                bool MoveUsersResult = Helps.ShellExecute(userFrom, userTo, FO_Func.FO_MOVE);
                Helps.OutPut($"MoveUsersResult={MoveUsersResult}");
            }

            string channelInfoFrom = Path.Combine(backupDir, "bin", "channel_info.xml");
            string channelInfoTo = Path.Combine(userBinDir, "channel_info.xml");

            if (File.Exists(channelInfoFrom))
            {
                // Overwrites any channel_info.xml shipped in the new bin with the user's old copy.
                File.Copy(channelInfoFrom, channelInfoTo,true);
            }


            Helps.OutPut("*******开始迁移交易数据*******");
            string transactionFrom = Path.Combine(backupDir, "transaction");
            // Both folders must exist; without a local transaction folder or a packaged one there
            // is nothing to migrate.
            if (Directory.Exists(userTransactionDir) && Directory.Exists(transactionFrom))
            {
                bool copyTransactionResult = Helps.DirctoryCopyOverWrite_False(transactionFrom, userTransactionDir);
                Helps.OutPut($"迁移交易数据result={copyTransactionResult}");
            }
            else
            {
                Helps.OutPut("本地没有交易，或者升级包没有带交易，交易无需升级，不需要迁移用户数据");
            }
        }

        /// <summary>
        /// Reads bin\UpdateFiles\Update.json and resolves each entry's source and destination
        /// against the install folder. It copies the source over the destination only when both
        /// exist and the destination's MD5 differs from the entry's Md5Value, and returns false if
        /// any copy fails.
        /// </summary>
        private bool UpdateFiles(string userBinDir)
        {
            var result = true;
            try
            {
                string updateJsonpath = Path.Combine(userBinDir, "UpdateFiles", "Update.json");
                string parentDir = Directory.GetParent(userBinDir).FullName;
                bool isExistUpdateJson = File.Exists(updateJsonpath);
                Helps.OutPut($"updateJsonpath={updateJsonpath},isExistUpdateJson={isExistUpdateJson}");
                if (isExistUpdateJson )
                {
                    string updateData = File.ReadAllText(updateJsonpath);
                    var updateFileData = JsonSerializer.Deserialize<UpdateFileData>(updateData);
                    // A missing file list or malformed JSON throws and lands in the catch, so
                    // entries after the failure are skipped while result keeps its value, true if
                    // no copy had failed yet.
                    foreach (var item in updateFileData.FileList)
                    {
                        string sourceFilePath = Path.Combine(parentDir, item.SourceFilePath);
                        string destFilePath = Path.Combine(parentDir, item.DestFilePath);
                        bool isExistSourceFile= File.Exists(sourceFilePath);
                        bool isExistDestFile= File.Exists(destFilePath);
                        Helps.OutPut($"sourceFilePath={sourceFilePath},isExistSourceFile={isExistSourceFile};destFilePath={destFilePath},isExistDestFile={isExistDestFile}");
                        if (isExistSourceFile&& isExistDestFile)
                        {
                            string destFileMd5 = Helps.GetMD5FromFile(destFilePath);
                            Helps.OutPut("sourceFileMd5="+ item.Md5Value+";destFileMd5="+ destFileMd5);
                            // The comparison is ordinal and case-sensitive, so hashes that differ
                            // only in letter case count as different and trigger a copy.
                            if (destFileMd5 != item.Md5Value)
                            {
                                bool copyResult = Helps.CopyFile(sourceFilePath, destFilePath);
                                Helps.OutPut($"{item.FileName} copyResult={copyResult}");
                                if (!copyResult)
                                {
                                    result = false;
                                }
                            }
                        }

                       
                    }
                }
            }
            catch (Exception ex)
            {
                Helps.OutPut(ex.ToString());
            }

            return result;
        }

        private async Task<bool> UpdateExeAsync(string cacheDir, string userBinDir, string userTransactionDir)
        {
            //backup/firstversion
            string backupDir = Path.Combine(cacheDir ,_cmdArgs["HistoryVersion"]??"");
            //backup/sourceversion
            string cacheCurrentVerDir = Path.Combine(cacheDir, Helps.GetExeVersion() ?? "");
            // Backups normally go to cache\<HistoryVersion>. When that equals the current version,
            // the name would clash with the staging folder cache\<version>, so "Old" is appended,
            // e.g. cache\<version>Old.
            if (_cmdArgs["HistoryVersion"] == Helps.GetExeVersion())
            {
                backupDir = Path.Combine(cacheDir, _cmdArgs["HistoryVersion"] + "Old");
            }

            string userInstallDir = System.IO.Directory.GetParent(userBinDir).FullName; 
            Helps.OutPut("userInstallDir=" + userInstallDir);

            string runfilepath = string.Empty;
            // Kills every process whose main module lies under the install folder, so files under
            // bin and transaction are not locked during the moves. After 1.5 s it scans and kills
            // again. The second result is not used.
            if (IsRunHapp(userInstallDir, ref runfilepath))
            {
                await Task.Delay(1500);
                IsRunHapp(userInstallDir, ref runfilepath);
            }

            // Stays false when the main swap fails, so the trade step is skipped and the rollback
            // below runs.
            var tradeUpdateResult = false;

            //主程序升级成功后才升级交易，任一失败则全部回退
            var mainUpdateResult = UpdateMain(cacheCurrentVerDir, backupDir, userBinDir);
            // Trade files are swapped only after the main program swap succeeds.
            if (mainUpdateResult)
            {
                tradeUpdateResult = UpdateTrade(cacheCurrentVerDir, backupDir, userTransactionDir);
            }


            if (!mainUpdateResult || !tradeUpdateResult)
            {
                // Rollback also runs when UpdateMain failed on its first move; then backup\bin
                // does not exist and Return skips the bin branch.
                Return(cacheCurrentVerDir, backupDir, userBinDir,userTransactionDir);
            }
            else
            {
                // User data migration and file patching happen only on full success; the patch
                // result is logged but does not change the return value.
                MoveUserData(backupDir, userBinDir, userTransactionDir);
                bool updateFilesResult = UpdateFiles(userBinDir);
                Helps.OutPut($"updateFilesResult={updateFilesResult}");
            }

            // The non-short-circuit & gives the same result as && here, since both values are
            // already computed.
            return mainUpdateResult& tradeUpdateResult;
        }


        //升级主程序
        private bool UpdateMain(string cacheCurrentVerDir, string backupDir, string userBinDir)
        {
            //用户备份
            string backupBinDir = Path.Combine(backupDir, "bin");
            // Two moves: bin to backupDir\bin, then the staged cache bin into bin. If the second
            // fails, bin is absent until Return moves the backup back.
            Helps.OutPut("备份主程序:"+ userBinDir + "***到***" + backupBinDir);
            bool moveBinResult = Helps.ShellExecute(userBinDir, backupBinDir, FO_Func.FO_MOVE);
            Helps.OutPut($"moveBinResult={moveBinResult}");

            if (!moveBinResult)
            {
                Helps.OutPut("主程序升级失败");
                return false;
            }

            string currentVerDir = Path.Combine(cacheCurrentVerDir, "bin");
            Helps.OutPut("剪切主程序:" + currentVerDir + "***到***" + userBinDir);
            bool hsetupBinResult = Helps.ShellExecute(currentVerDir, userBinDir, FO_Func.FO_MOVE);
            Helps.OutPut($"movehsetupBinResult={hsetupBinResult}");
            if (!hsetupBinResult)
            {
                Helps.OutPut("主程序升级失败");
                return false;
            }

            Helps.OutPut("主程序升级成功");
            return true;
        }



        //升级交易软件
        private bool UpdateTrade(string cacheCurrentVerDir, string backupDir, string userTransactionDir)
        {
            //交易剪切
            string transactionBackupDir = Path.Combine(backupDir, "transaction");
            // Runs only when both a local transaction folder and a staged one exist; otherwise it
            // reports success with nothing moved, and any staged transaction stays in the cache.
            if (Directory.Exists(userTransactionDir) && Directory.Exists(Path.Combine(cacheCurrentVerDir, "transaction")))
            {
                Helps.OutPut("备份交易程序:" + userTransactionDir + "***剪贴到***" + transactionBackupDir);
                // Uses the same move-out, move-in order as UpdateMain, so a failure after this
                // line leaves transaction absent until Return restores it.
                bool moveTransactionResult = Helps.ShellExecute(userTransactionDir, transactionBackupDir, FO_Func.FO_MOVE);
                Helps.OutPut($"moveTransactionResult={moveTransactionResult}");
                if (!moveTransactionResult)
                {
                    Helps.OutPut("交易升级失败");
                    return false;
                }

                string transactionCurrentverDir = Path.Combine(cacheCurrentVerDir, "transaction");
                Helps.OutPut("剪切交易:" + transactionCurrentverDir + "***剪贴到***" + userTransactionDir);
                bool hsetupTransactionResult = Helps.ShellExecute(transactionCurrentverDir, userTransactionDir, FO_Func.FO_MOVE);
                Helps.OutPut($"movehTransactionResult={hsetupTransactionResult}");

                if (!hsetupTransactionResult)
                {
                    Helps.OutPut("交易升级失败");
                    return false;
                }

                Helps.OutPut("交易升级成功");
            }
            else
            {
                Helps.OutPut("本地没有交易，或者升级包没有带交易，交易无需升级");
                return true;
            }
            return true;
        }


        /// <summary>
        /// 回退主程序和交易
        /// </summary>
        /// <param name="cacheCurrentVerDir"></param>
        /// <param name="backupDir"></param>
        /// <param name="userBinDir"></param>
        /// <param name="userTransactionDir"></param>
        private void Return(string cacheCurrentVerDir, string backupDir, string userBinDir, string userTransactionDir)
        {
            // Undoes the swaps in reverse. For each part with a backup it first moves the present
            // folder back into the staging folder, if one exists, and then moves the backup into
            // place.
            string backUpBinDir = Path.Combine(backupDir, "bin");
            string backUpTransactionDir = Path.Combine(backupDir, "transaction");
            string currentVerDir = Path.Combine(cacheCurrentVerDir, "bin");
            string currentVerTransactionDir = Path.Combine(cacheCurrentVerDir, "transaction");
                //主程序
            if (Directory.Exists(backUpBinDir))
            {
                //这里先把升级的主文件剪切出去，再剪贴备份的目录文件。
                if (Directory.Exists(userBinDir)) {
                    // Moving the upgraded bin out first clears the destination, so the backup can
                    // move in as bin again.
                    Helps.OutPut("剪贴已升级的主程序：从" + userBinDir + "剪贴到" + currentVerDir);
                   bool backUpBinResult = Helps.ShellExecute(userBinDir, currentVerDir, FO_Func.FO_MOVE);
                    Helps.OutPut($"backUpBinResult={backUpBinResult}");
                }



                Helps.OutPut("主程序回退：从" + backUpBinDir + "剪贴到" + userBinDir);
                // The result is only logged; Return reports nothing, and StartUpdateAsync shows
                // failure either way.
                bool rollwBackBinResult = Helps.ShellExecute(backUpBinDir, userBinDir, FO_Func.FO_MOVE);
                Helps.OutPut($"主程序回退结果：rollwBackBinResult={rollwBackBinResult}");

            }

            //交易
            if (Directory.Exists(backUpTransactionDir))
            {
                // After a failed second move no transaction folder exists, so only the backup is
                // moved back.
                if (Directory.Exists(userTransactionDir))
                {
                    Helps.OutPut("剪贴已升级的交易：从" + userTransactionDir + "剪贴到" + currentVerTransactionDir);
                    bool backUpTransactionResult = Helps.ShellExecute(userTransactionDir, currentVerTransactionDir, FO_Func.FO_MOVE);
                    Helps.OutPut($"backUpTransactionResult={backUpTransactionResult}");
                }
                Helps.OutPut("交易回退：从" + backUpTransactionDir + "剪贴到" + userTransactionDir);
                bool rollwBackTransactionResult = Helps.ShellExecute(backUpTransactionDir, userTransactionDir, FO_Func.FO_MOVE);
                Helps.OutPut($"交易程序退结果：rollwBackTransactionResult={rollwBackTransactionResult}");
            }


        }

        /// <summary>
        /// Runs on a pool thread every 500 ms. percentage keeps rising past 99 while the timer
        /// runs, but only values below 100 are sent, so the timer alone never shows completion.
        /// </summary>
        private void UpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            percentage++;
            if (percentage < 100)
            {
                _updateProgressBar.Dispatcher.BeginInvoke(new ProgressBarsetter(SetProgressBar), percentage);
            }
        }

        /// <summary>
        /// Must run on the UI thread, where the dispatcher calls place it; a value of 100 or more
        /// shows the completion text.
        /// </summary>
        private void SetProgressBar(double value)
        {
            _updateProgressBar.Value = value;
            if (value >= 100)
            {
                _updateProgressLab.Text = "更新完成100%";
            }
            else
            {
                _updateProgressLab.Text = "正在更新......" + value.ToString() + "%";
            }
        }

        /// <summary>
        /// Does nothing when the control is not yet hosted in a window.
        /// </summary>
        private void ShowWindowInTaskbar(bool isShow)
        {
            var window = Window.GetWindow(this);
            if (window != null)
            {
                window.ShowInTaskbar = isShow;
            }
        }

        /// <summary>
        /// Kills every process whose main module path contains the install path plus a backslash,
        /// e.g. D:\App\ matches D:\App\bin\x.exe but not D:\AppOld\x.exe. filePath ends up holding
        /// the last match.
        /// </summary>
        private bool IsRunHapp(string Installpath, ref string filePath)
        {
            Helps.OutPut("检测安装目录Installpath="+ Installpath + " 是否有进程运行");
            bool result = false;
            var allProcess = System.Diagnostics.Process.GetProcesses();
            foreach (var process in allProcess)
            {
                try
                {
                    // MainModule throws for processes that cannot be inspected, such as those
                    // denied access; the empty catch skips them and any process that fails to die.
                    if (process.MainModule.FileName.Contains(Installpath + @"\"))
                    {
                        filePath = process.MainModule.FileName;
                        Helps.OutPut("杀死进程 Process=" + process.MainModule.FileName);
                        process.Kill();
                        result = true;
                    }
                }
                catch
                {

                }

            }
            return result;

        }

        #region ELK


        /// <summary>
        /// Maps a status and the current product id to a fixed statistics id; any other product or
        /// status yields an empty string.
        /// </summary>
        private static string GetId(UpdateStatues statue)
        {
            string id = string.Empty;
            switch (statue)
            {
                case UpdateStatues.Now:
                    if (ProductInfo.Current.ProductId == "PrivotecB2C")
                    {
                        id = "STAT_ID_PLACEHOLDER_B2C_NOW";
                    }
                    else if (ProductInfo.Current.ProductId == "PrivotecFuturePro")
                    {
                        id = "STAT_ID_PLACEHOLDER_FUTUREPRO_NOW";
                    }
                    break;
                case UpdateStatues.Later:
                    if (ProductInfo.Current.ProductId == "PrivotecB2C")
                    {
                        id = "STAT_ID_PLACEHOLDER_B2C_LATER";
                    }
                    else if (ProductInfo.Current.ProductId == "PrivotecFuturePro")
                    {
                        id = "STAT_ID_PLACEHOLDER_FUTUREPRO_LATER";
                    }
                    break;
                case UpdateStatues.Success:
                    if (ProductInfo.Current.ProductId == "PrivotecB2C")
                    {
                        id = "STAT_ID_PLACEHOLDER_B2C_SUCCESS";
                    }
                    else if (ProductInfo.Current.ProductId == "PrivotecFuturePro")
                    {
                        id = "STAT_ID_PLACEHOLDER_FUTUREPRO_SUCCESS";
                    }
                    break;
                case UpdateStatues.Failed:
                    if (ProductInfo.Current.ProductId == "PrivotecB2C")
                    {
                        id = "STAT_ID_PLACEHOLDER_B2C_FAILED";
                    }
                    else if (ProductInfo.Current.ProductId == "PrivotecFuturePro")
                    {
                        id = "STAT_ID_PLACEHOLDER_FUTUREPRO_FAILED";
                    }
                    break;
                default:
                    break;
            }

            return id;
        }

        private static void SendMaiDian(UpdateStatues statue)
        {
            // Only the two product ids listed send the ping; other products send nothing.
            if (ProductInfo.Current.ProductId == "PrivotecB2C" || ProductInfo.Current.ProductId == "PrivotecFuturePro")
            {
                DateTime timestamp = DateTime.Now;
                // The timestamp uses DateTime.ToString with the current culture and is placed in
                // the query unescaped.
                string baseUrl = $"http://stat.10jqka.com.cn/q?ts={timestamp.ToString()}" +
                $"&ld=client&id={GetId(statue)}";

                var client = new System.Net.Http.HttpClient();

                 // The request is not awaited, so its response and any error go unobserved and the
                 // update flow never waits on it.
                 client.GetAsync(baseUrl);

            }
        }

        private async void SendErrorReportAsync()
        {
            // Reads UpdateLogger.txt from the same temp folder as this control's log, a different
            // file from the UpdateLoggerC#.txt that InitData opens.
            string updateLoggerStr = Helps.GetLoggerStr(Path.Combine(Path.GetTempPath(), ProductInfo.Current.ProductId, Helps.GetExeVersion(), "UpdateLogger.txt"));
            if (ProductInfo.Current.ProductId == "PrivotecB2C" || ProductInfo.Current.ProductId == "PrivotecFuturePro")
            {
               // Sends the in-memory log text followed by that file's contents, tagged with the
               // product id plus "_UpdateFailed".
               await Helps.TrySend(ProductInfo.Current.ProductId + "_UpdateFailed", Helps.LoggerStr.ToString() + updateLoggerStr);
            }
        }

        private async Task SendToElk()
        {
            // Awaited last in StartUpdateAsync, after the tab switch and status ping, so the
            // result is already on screen while this sends.
            if (ProductInfo.Current.ProductId == "PrivotecB2C")
            {
                try
                {
                    // Only PrivotecB2C reports to ELK. Exceptions are logged so that reporting
                    // cannot change the update result.
                    await Helps.SendLoggerToElk(_currentElkId, _codeReuslt, _currentRunMode, _errorCode, Helps.CurrentUserId);
                }
                catch (Exception ex)
                {
                    Helps.OutPut(ex.ToString());
                }

            }
        }

        #endregion
    }
}
