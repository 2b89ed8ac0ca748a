/*
 * Runs a silent in-place upgrade inside a WPF control: the constructor checks the command-line
 * arguments and then queues StartUpdateAsync on the dispatcher. UpdateAsync clears and rebuilds a
 * cache folder next to the user's bin folder, extracts the install and core archives into
 * cache/<exe version>, and copies user data into that staged tree. It then hands off to
 * UpdateExeAsync, which stops processes running from the install folder, moves the staged bin onto
 * the user's bin, swaps the transaction folder and applies Update.json file replacements. Whatever
 * the outcome, StartUpdateAsync reports it through a stat request, a failure mail and the ELK
 * helper, then shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
namespace CynoLix
{
    public class PrivotecAutoUpdateLayout : UserControl
    {
        /// <summary>
        /// Parsed arguments; InitData fills this, and UpdateExeAsync later reads HistoryVersion
        /// from it.
        /// </summary>
        private CommandLineArgs _cmdArgs;
        /// <summary>
        /// Counter for the post-install wait in UpdateAsync; it starts at 0 and is only advanced
        /// there.
        /// </summary>
        private int _percentage;
        /// <summary>
        /// Only StartUpdateAsync changes this, and only on success; it is sent as the result code
        /// in the ELK report.
        /// </summary>
        private int _codeReuslt { get; set; }// 0升级失败，1升级成功
        /// <summary>
        /// InitData stores this without a trailing separator, so Directory.GetParent on it yields
        /// the install folder.
        /// </summary>
        private string _userBinDir = string.Empty;
        /// <summary>
        /// Transaction folder beside bin; for example, C:\App\bin gives C:\App\transaction.
        /// </summary>
        private string _userTransactionDir = string.Empty;
        private string _currentElkId { get; set; } = "YOUR_ELK_ID";
        /// <summary>
        /// Report text sent to ELK; it is replaced with the success text only when the upgrade
        /// succeeds.
        /// </summary>
        private string _errorCode { get; set; } = "升级失败";
        private string _currentRunMode { get; set; } = "RunUpdate";
        /// <summary>
        /// InitData may end the process before anything else runs. The upgrade is queued with
        /// BeginInvoke instead of being started here, so it runs once the dispatcher loop is
        /// running after app.Run. The returned task is not observed, and StartUpdateAsync catches
        /// and logs its own exceptions.
        /// </summary>
        public PrivotecAutoUpdateLayout(string[] args)
        {
            InitData(args);
            Helps.OutPut("静默升级，直接运行升级");
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Helps.OutPut("异步执行静默升级bin=" + _userBinDir);
                StartUpdateAsync();
            }));
        }

        /// <summary>
        /// 获取命令行参数并检测参数的有效
        /// </summary>
        /// <param name="args"></param>
        private void InitData(string[] args)
        {
            // The log goes to <temp>/<product id>/<exe version>/UpdateLoggerC#.txt; it is set up
            // first so the exit paths below are also logged.
            Helps.InitLoger(Path.Combine(Path.GetTempPath(), ProductInfo.Current.ProductId, Helps.GetExeVersion()), "UpdateLoggerC#.txt");
            Helps.OutPut("********C# PrivotecAutoUpdateLayout 部分********");
            _cmdArgs = new CommandLineArgs(args);
            if (_cmdArgs.ContainsKey("UserBinDir"))
            {
                // Trailing quote characters are stripped before the Directory.Exists check below;
                // for example, C:\App\bin\" becomes C:\App\bin\.
                _cmdArgs["UserBinDir"] = _cmdArgs["UserBinDir"].TrimEnd('"');
            }
            foreach (string key in _cmdArgs.Keys)
            {
                Helps.OutPut("args:" + key + "=" + _cmdArgs[key]);
            }
            // Only silent runs are accepted; any other run exits with code 0 without touching
            // files.
            if (!_cmdArgs.ContainsKey("SilentUpdate"))
            {
                Helps.OutPut("CommandLineArgs参数错误，当前为非静默升级，新版自动升级一定是静默升级");
                Environment.Exit(0);
            }
            // All four keys must be present and UserBinDir must exist; otherwise the process exits
            // with code 0 before any upgrade step.
            if (!_cmdArgs.ContainsKey("RunMode")
                || !_cmdArgs.ContainsKey("UserBinDir")
                || !_cmdArgs.ContainsKey("HistoryVersion")
                || !_cmdArgs.ContainsKey("UpdateValue")
               || !Directory.Exists(_cmdArgs["UserBinDir"]))
            {
                Helps.OutPut("CommandLineArgs参数错误");
                Environment.Exit(0);
            }

            // If the trailing separator were not removed, GetParent of C:\App\bin\ would return
            // C:\App\bin instead of C:\App.
            _userBinDir = GetPureDir(_cmdArgs["UserBinDir"]);
            string parentDir = Directory.GetParent(_userBinDir).FullName;
            Helps.OutPut("parentDir=" + parentDir);
            _userTransactionDir = Path.Combine(parentDir, "transaction");
            Helps.OutPut("_userTransactionDir=" + _userTransactionDir);
            // UserId is optional; when it is missing, Helps.CurrentUserId keeps its prior value
            // for the ELK report.
            if (_cmdArgs.ContainsKey("UserId"))
            {
                Helps.CurrentUserId = _cmdArgs["UserId"];
            }
        }
        /// <summary>
        /// Removes a trailing separator through GetDirectoryName, so C:\App\bin\ becomes
        /// C:\App\bin; a path without one is returned unchanged.
        /// </summary>
        private string GetPureDir(string strPath)
        {
            if (Path.EndsInDirectorySeparator(strPath))
            {
                return Path.GetDirectoryName(strPath);
            }
            return strPath;
        }

        #region 关键升级代码

        /// <summary>
        /// 启动升级
        /// </summary>
        /// <returns></returns>
        private async Task<bool> StartUpdateAsync()
        {
            // This stays false if UpdateAsync throws, so an exception counts as a failed upgrade.
            bool updateIsok = false;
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
                // The finally block runs on success, failure and exception alike, so the taskbar
                // state and the reporting below happen for each outcome.
                ShowWindowInTaskbar(true);
                if (updateIsok)
                {
                    _codeReuslt = 1;
                    _errorCode = "升级成功";
                    SendMaiDian(UpdateStatues.Success);
                    Helps.OutPut("本次升级成功");
                }
                else
                {
                    Helps.OutPut("本次升级失败");
                    SendMaiDian(UpdateStatues.Failed);
                    // Awaited, so the mail is sent or timed out before Shutdown runs.
                    await SendErrorReportAsync();
                }
                // This runs for both outcomes after the status fields above are set, so the ELK
                // report carries the final code and text.
                await SendToElk();
            }

            // Execution reaches shutdown only after every awaited report in the finally block has
            // finished.
            Helps.OutPut("静默升级结束，关闭程序");
            Application.Current.Shutdown();//重新安装后程序会关闭
            return updateIsok;
        }
        /// <summary>
        /// 安装压缩包再安装
        /// </summary>
        /// <param name="userBinDir"></param>
        /// <returns></returns>
        private async Task<bool> UpdateAsync(string userBinDir, string userTransactionDir)
        {
            // Written inside the worker lambda and read after the task completes; the early return
            // in the lambda leaves it false.
            bool updateResult = false;
            // Extraction and the file moves run on a thread-pool thread, so the dispatcher is not
            // blocked while 7z.exe runs.
            await Task.Run(async () =>
            {
                Helps.OutPut("*******开始解压*******");
                // When the base directory ends in a separator, the first GetParent only drops that
                // separator, so this resolves to the folder holding the executable's folder, where
                // 7z.exe, the archives and the red folder are looked up.
                string parentDir = Directory.GetParent(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).FullName).FullName;

                // The cache sits beside the user's bin folder. It is deleted and recreated on
                // every run, so files from an earlier attempt are not reused.
                string cacheDir = Path.Combine(Directory.GetParent(userBinDir).FullName, "cache");
                if (Directory.Exists(cacheDir))
                {
                    // Deletion goes through the shell file-operation helper; its result is only
                    // logged, and the folder is created again right after.
                    bool delCacheResult = Helps.ShellExecute(cacheDir, "", FO_Func.FO_DELETE);
                    Helps.OutPut($"删除缓存目录{cacheDir}**delCacheResult={delCacheResult}");
                }
                Helps.CreateDirectory(cacheDir);
                Helps.SetFileSecurity(cacheDir);
                // The staged tree is cache/<exe version>; UpdateExeAsync builds the same path from
                // the same version, so the two must agree.
                string cacheCurrentVerDir = Path.Combine(cacheDir, Helps.GetExeVersion());
                string un7zPath = Path.Combine(parentDir, "7z.exe");
                string installfilePath = Path.Combine(parentDir, "install.7z");
                string corefilePath = Path.Combine(parentDir, $"{ProductInfo.Current.SystemCoreFolderName}.7z");
                Helps.OutPut("_pparentDir=" + parentDir);
                Helps.OutPut($"7z.exe filePath={un7zPath}****isExists={File.Exists(un7zPath)}");
                Helps.OutPut($"install.7z filePath={installfilePath}****isExists={File.Exists(installfilePath)}");
                Helps.OutPut($"{ProductInfo.Current.SystemCoreFolderName}.7z filePath={corefilePath}****isExists={File.Exists(corefilePath)}");
                // install.7z is extracted into the staged root and the core archive into its bin
                // subfolder; -y answers yes to prompts and -o sets the output folder.
                bool installUn7zResult = Helps.ExecuteCommand(un7zPath, parentDir, new List<string>() { @"x", @"-y", installfilePath ?? "", $"-o{cacheCurrentVerDir}" });
                bool coreUn7zResult = Helps.ExecuteCommand(un7zPath, parentDir, new List<string>() { @"x", @"-y", corefilePath ?? "", $"-o{Path.Combine(cacheCurrentVerDir, "bin")}" });

                // The result of the red folder copy is only logged and does not fail the upgrade.
                bool redCopyResult = Helps.CopyDirectory(Path.Combine(parentDir, "red"), Path.Combine(cacheCurrentVerDir, "bin", "red"));
                Helps.OutPut($"installUn7zResult={installUn7zResult}***coreUn7zResult={coreUn7zResult}***redCopyResult={redCopyResult}");

                // If either extraction fails, the upgrade stops here; return leaves only the
                // lambda, so UpdateAsync still logs and returns false.
                if (!installUn7zResult || !coreUn7zResult)
                {
                    Helps.OutPut($"解压失败");
                    updateResult = false;
                    return;
                }

                // User data is copied into the staged bin before UpdateExeAsync moves that bin
                // onto the user's bin folder, so the data lands there together with the new files.
                MoveUserData(cacheCurrentVerDir, userBinDir, userTransactionDir);

                updateResult = await UpdateExeAsync(cacheDir, userBinDir, userTransactionDir);

                if (updateResult)
                {
                    Helps.OutPut("UpdateAsync等待安装完成");
                    // Starting from 0, this loops 101 times with 10 ms sleeps, about one second,
                    // before success is returned.
                    while (_percentage <= 100)
                    {
                        Thread.Sleep(10);
                        _percentage++;
                    }
                }
                else
                {
                    Helps.OutPut("UpdateAsync无需等待安装完成");
                }
            });
            Helps.OutPut("UpdateAsync Task返回了");
            return updateResult;
        }
        /// <summary>
        /// Copies what must survive the upgrade into the staged tree: the users folder and
        /// channel_info.xml into bin, existing transaction data into the staged transaction folder,
        /// and the uninstaller. Results of the shell copies are only logged. An existing autostart
        /// entry is also rewritten.
        /// </summary>
        private void MoveUserData(string cacheCurrentVerDir, string userBinDir, string userTransactionDir)
        {
            Helps.OutPut("*******开始迁移行情客户端用户数据*******");
            string userFrom = Path.Combine(userBinDir, "users");
            string userTo = Path.Combine(cacheCurrentVerDir, "bin");
            Helps.OutPut($"userFrom=" + userFrom + "***userTo=" + userTo);
            if (Directory.Exists(userFrom))
            {
                bool copyUsersResult = Helps.ShellExecute(userFrom, userTo, FO_Func.FO_COPY);
                Helps.OutPut($"copyUsersResult={copyUsersResult}");
            }


            string chanelInfoFilePathFrom = Path.Combine(userBinDir, "channel_info.xml");
            string chanelInfoFilePathTo = Path.Combine(cacheCurrentVerDir, "bin", "channel_info.xml");
            if (File.Exists(chanelInfoFilePathFrom))
            {
                // This overwrites the file the package brought. Unlike the shell copies, an error
                // here throws and, through StartUpdateAsync's catch, fails the whole upgrade.
                File.Copy(chanelInfoFilePathFrom, chanelInfoFilePathTo, true);
            }


            Helps.OutPut("*******开始迁移交易数据*******");
            string transactionDir = Path.Combine(cacheCurrentVerDir, "transaction");
            // Data is copied only when both folders exist; a package without a transaction folder
            // also makes UpdateTrade skip the swap.
            if (Directory.Exists(userTransactionDir) && Directory.Exists(transactionDir))
            {
                bool result = Helps.DirctoryCopyOverWrite_False(userTransactionDir, transactionDir);
                Helps.OutPut($"迁移交易数据result={result}");
            }
            else
            {
                Helps.OutPut("本地没有交易，或者升级包没有带交易，交易无需升级，不需要迁移用户数据");
            }
            //UNINST
            string uninstFilePathFrom = Path.Combine(userBinDir, "PrivotecUnist.exe");
            string uninstFilePathTo = Path.Combine(cacheCurrentVerDir, "bin", "PrivotecUnist.exe");
            Helps.OutPut("uninstFilePathFrom=" + uninstFilePathFrom + "***uninstFilePathTo=" + uninstFilePathTo);
            if (File.Exists(uninstFilePathFrom))
            {
                bool copyUsersResult = Helps.ShellExecute(uninstFilePathFrom, uninstFilePathTo, FO_Func.FO_COPY);
                Helps.OutPut($"uninstFile copy result={copyUsersResult}");
            }

            // Only an existing autostart entry is rewritten, so that it points at happ.exe in the
            // user's bin folder and starts there.
            if (Helps.IsAutoStart(ProductInfo.Current.ProductName))
            {
                var currentStartupDir = userBinDir + "\\";
                // For C:\App\bin this gives: cmd /c start "" /d "C:\App\bin\"
                // "C:\App\bin\happ.exe". The empty quoted argument is start's window title, and /d
                // sets the working folder.
                var startParam = "cmd /c start \"\" /d \"" + currentStartupDir + "\" \"" + Path.Combine(userBinDir, "happ.exe") + "\"";
                Helps.SetAutostart(ProductInfo.Current.ProductName, startParam);
                Helps.OutPut("重新设置开机自启动param=" + startParam);
            }
        }
        /// <summary>
        /// Applies Update.json from UserBinDir\UpdateFiles; source and destination paths are
        /// resolved against the install folder. The method returns true when the file is absent and
        /// false once any copy fails; an exception is logged and the value held so far is returned.
        /// </summary>
        private bool UpdateFiles(string userBinDir)
        {
            bool result = true;
            try
            {
                string updateJsonpath = Path.Combine(userBinDir, "UpdateFiles", "Update.json");
                string parentDir = Directory.GetParent(userBinDir).FullName;
                bool isExistUpdateJson = File.Exists(updateJsonpath);
                Helps.OutPut($"updateJsonpath={updateJsonpath},isExistUpdateJson={isExistUpdateJson}");
                if (isExistUpdateJson)
                {
                    // Each FileList entry carries relative source and destination paths plus the
                    // MD5 value the destination should have.
                    UpdateFileData updateFileData = JsonSerializer.Deserialize<UpdateFileData>(File.ReadAllText(updateJsonpath));
                    foreach (FileProperties fileProperties in updateFileData.FileList)
                    {
                        string sourceFilePath = Path.Combine(parentDir, fileProperties.SourceFilePath);
                        string destFilePath = Path.Combine(parentDir, fileProperties.DestFilePath);
                        bool isExistSourceFile = File.Exists(sourceFilePath);
                        bool isExistDestFile = File.Exists(destFilePath);
                        Helps.OutPut($"sourceFilePath={sourceFilePath},isExistSourceFile={isExistSourceFile};destFilePath={destFilePath},isExistDestFile={isExistDestFile}");
                        // A source is copied only when both files exist and the destination's MD5
                        // differs from the recorded value; matching hashes mean the file is
                        // already current.
                        if (isExistSourceFile && isExistDestFile)
                        {
                            string destFileMd5 = Helps.GetMD5FromFile(destFilePath);
                            Helps.OutPut("sourceFileMd5=" + fileProperties.Md5Value + ";destFileMd5=" + destFileMd5);
                            if (destFileMd5 != fileProperties.Md5Value)
                            {
                                bool copyResult = Helps.CopyFile(sourceFilePath, destFilePath);
                                Helps.OutPut($"{fileProperties.FileName} copyResult={copyResult}");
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

        /// <summary>
        /// The return value is true only when both the main program move and the transaction swap
        /// succeed. Update.json is applied after that, and its result is only logged.
        /// </summary>
        private async Task<bool> UpdateExeAsync(string cacheDir, string userBinDir, string userTransactionDir)
        {
            string backupDir = Path.Combine(cacheDir, _cmdArgs["HistoryVersion"] ?? "");
            string cacheCurrentVerDir = Path.Combine(cacheDir, Helps.GetExeVersion() ?? "");
            // When the history version equals the running version, the backup gets an Old suffix
            // so it does not share cache/<version> with the staged tree; for example, 2.1 and 2.1
            // give cache/2.1Old.
            if (_cmdArgs["HistoryVersion"] == Helps.GetExeVersion())
            {
                backupDir = Path.Combine(cacheDir, _cmdArgs["HistoryVersion"] + "Old");
            }
            string userInstallDir = Directory.GetParent(userBinDir).FullName;
            string updateWorkingDir = Path.Combine(userBinDir, "UpdateWorking");
            Helps.OutPut("userInstallDir=" + userInstallDir);
            string runfilepath = string.Empty;
            // Processes under the install folder are killed, except those under bin\UpdateWorking.
            // If any were killed, a second scan runs after 1.5 s and kills any that match then;
            // its result is ignored.
            if (IsRunHapp(userInstallDir, ref runfilepath, updateWorkingDir))
            {
                await Task.Delay(1500);
                IsRunHapp(userInstallDir, ref runfilepath, updateWorkingDir);
            }
            bool updateMainResult = UpdateMain(cacheCurrentVerDir, backupDir, userBinDir);
            bool updateTradeResult = false;
            // A failed main move skips the transaction swap entirely, leaving the user's
            // transaction folder untouched.
            if (updateMainResult)
            {
                updateTradeResult = UpdateTrade(cacheCurrentVerDir, backupDir, userTransactionDir);
            }
            if (updateMainResult && updateTradeResult)
            {
                bool updateFilesResult = UpdateFiles(userBinDir);
                Helps.OutPut($"updateFilesResult={updateFilesResult}");
            }
            return updateMainResult && updateTradeResult;
        }

        /// <summary>
        /// 升级主程序
        /// </summary>
        /// <param name="cacheCurrentVerDir"></param>
        /// <param name="backupDir"></param>
        /// <param name="userBinDir"></param>
        /// <returns></returns>
        private bool UpdateMain(string cacheCurrentVerDir, string backupDir, string userBinDir)
        {
            Helps.Delete(Path.Combine(userBinDir, "gradeini.txt"));
            Helps.OutPut("静默升级，无需备份");

            string moveCachehsetupBinDir = Path.Combine(cacheCurrentVerDir, "bin");
            Helps.OutPut("剪切主程序:" + moveCachehsetupBinDir + "***到***" + userBinDir);
            bool isMoveSucceed = false;
            try
            {
                // Any exception from MoveDirectory is logged and turned into false, which stops
                // UpdateTrade from running.
                Helps.MoveDirectory(moveCachehsetupBinDir, userBinDir);
                isMoveSucceed = true;
            }
            catch (Exception ex)
            {
                isMoveSucceed = false;
                Helps.OutPut($"移动文件夹失败:{moveCachehsetupBinDir}***到***{userBinDir}, {ex}");
            }
            Helps.OutPut($"movehsetupBinResult={isMoveSucceed}");
            if (!isMoveSucceed)
            {
                Helps.OutPut("主程序升级失败");
                return false;
            }
            Helps.OutPut("主程序升级成功");
            return true;
        }

        /// <summary>
        /// 升级交易程序
        /// </summary>
        /// <param name="cacheCurrentVerDir"></param>
        /// <param name="backupDir"></param>
        /// <param name="userTransactionDir"></param>
        /// <returns></returns>
        private bool UpdateTrade(string cacheCurrentVerDir, string backupDir, string userTransactionDir)
        {
            // The old transaction folder is first moved to backupDir\transaction, then the staged
            // one takes its place. If the second move fails, the old copy is left in the backup.
            string cacheTradeDir = Path.Combine(cacheCurrentVerDir, "transaction");
            string backupTradeDir = Path.Combine(backupDir, "transaction");
            // If either folder is missing, nothing is moved and the step counts as success.
            if (Directory.Exists(userTransactionDir) && Directory.Exists(cacheTradeDir))
            {
                Helps.OutPut("备份交易程序:" + userTransactionDir + "***剪贴到***" + backupTradeDir);
                bool moveTransactionResult = Helps.ShellExecute(userTransactionDir, backupTradeDir, FO_Func.FO_MOVE);
                Helps.OutPut($"moveTransactionResult={moveTransactionResult}");
                if (!moveTransactionResult)
                {
                    Helps.OutPut("交易升级失败");
                    return false;
                }
                Helps.OutPut("剪切交易:" + cacheTradeDir + "***剪贴到***" + userTransactionDir);
                bool hsetupTransactionResult = Helps.ShellExecute(cacheTradeDir, userTransactionDir, FO_Func.FO_MOVE);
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
                return true;// 没有交易，直接交互提示升级成功
            }
            return true;
        }
        #endregion

        #region 帮助函数
        /// <summary>
        /// 设置窗口是否在任务栏显示
        /// </summary>
        private void ShowWindowInTaskbar(bool isShow)
        {
            // GetWindow returns null while the control is not inside a window, and then nothing
            // changes.
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.ShowInTaskbar = isShow;
            }
        }
        /// <summary>
        /// 检测安装目录下是否有程序运行，有则结束该进程
        /// </summary>
        /// <param name="Installpath">检测目录</param>
        /// <param name="filePath">运行的程序目录</param>
        /// <param name="excludepath">排除的目录</param>
        /// <returns></returns>
        private bool IsRunHapp(string Installpath, ref string filePath, string excludepath)
        {
            // Returns true if at least one matching process was killed; filePath is left holding
            // the path of the last one.
            Helps.OutPut($"检测安装目录Installpath={Installpath} 是否有进程运行, excludePath=" + excludepath);
            bool isRun = false;
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                try
                {
                    // The appended backslash keeps a sibling such as C:\App2 from matching C:\App.
                    // Reading MainModule throws for some processes, and the empty catch skips
                    // those along with any Kill failure.
                    if (process.MainModule.FileName.Contains(Installpath + @"\")
                        && !process.MainModule.FileName.Contains(excludepath)
                        )
                    {
                        filePath = process.MainModule.FileName;
                        Helps.OutPut("杀死进程 Process=" + process.MainModule.FileName);
                        process.Kill();
                        isRun = true;
                    }
                }
                catch { }
            }
            return isRun;
        }
        #endregion


        #region Maidian

        #region 迈点
        /// <summary>
        /// Maps a status to a stat id for the two product ids handled here; any other product or
        /// status yields an empty string.
        /// </summary>
        private static string GetId(UpdateStatues statue)
        {
            var result = string.Empty;
            switch (statue)
            {
                case UpdateStatues.Now:
                    if (ProductInfo.Current.ProductId == "PrivotecB2C")
                    {
                        result = "Privotec_5ebe0657_529";
                    }
                    else if (ProductInfo.Current.ProductId == "PrivotecFuturePro")
                    {
                        result = "Privotec_5ebe08e4_829";
                    }
                    break;
                case UpdateStatues.Later:
                    if (ProductInfo.Current.ProductId == "PrivotecB2C")
                    {
                        result = "Privotec_5ebe0753_381";
                    }
                    else if (ProductInfo.Current.ProductId == "PrivotecFuturePro")
                    {
                        result = "Privotec_5ebe0929_819";
                    }
                    break;
                case UpdateStatues.Success:
                    if (ProductInfo.Current.ProductId == "PrivotecB2C")
                    {
                        result = "Privotec_5ebe07b9_753";
                    }
                    else if (ProductInfo.Current.ProductId == "PrivotecFuturePro")
                    {
                        result = "Privotec_5ebe095e_750";
                    }
                    break;
                case UpdateStatues.Failed:
                    if (ProductInfo.Current.ProductId == "PrivotecB2C")
                    {
                        result = "Privotec_5ebe07f3_823";
                    }
                    else if (ProductInfo.Current.ProductId == "PrivotecFuturePro")
                    {
                        result = "Privotec_5ebe0989_69";
                    }
                    break;
                default:
                    break;
            }
            return result;
        }



        /// <summary>
        /// For the two listed product ids, sends a GET carrying the local time and the GetId value.
        /// The request task is not awaited, so the caller continues at once and the response is not
        /// read.
        /// </summary>
        private static void SendMaiDian(UpdateStatues statue)
        {
            if (ProductInfo.Current.ProductId == "PrivotecB2C"
                || ProductInfo.Current.ProductId == "PrivotecFuturePro")
            {
                DateTime currentTime = DateTime.Now; string urlString = "http://stat.example/q?ts=" + currentTime.ToString() + "&ld=client&id=" + GetId(statue);

                var client = new HttpClient();
                client.GetAsync(urlString);
            }
        }
        #endregion

        #region 向邮箱发送邮箱
        /// <summary>
        /// 向邮箱发送邮箱
        /// </summary>
        private async Task SendErrorReportAsync()
        {
            // Mails the in-memory log text followed by the contents of UpdateLogger.txt from
            // <temp>/<product id>/<version>, only for the two listed product ids.
            string curVersion = Helps.GetExeVersion();
            string logpath = Path.Combine(Path.GetTempPath(), ProductInfo.Current.ProductId, curVersion, "UpdateLogger.txt");
            string loggerStr = Helps.GetLoggerStr(logpath);
            if (ProductInfo.Current.ProductId == "PrivotecB2C"
                || ProductInfo.Current.ProductId == "PrivotecFuturePro")
            {
                await Helps.TrySend(ProductInfo.Current.ProductId + "_UpdateFailed", Helps.LoggerStr.ToString() + loggerStr);
            }
        }

        #endregion


        /// <summary>
        /// 发送给探针
        /// </summary>
        /// <returns></returns>
        private async Task SendToElk()
        {
            // Only the PrivotecB2C product reports to ELK; a send failure is logged and never
            // rethrown.
            if (ProductInfo.Current.ProductId == "PrivotecB2C")
            {
                try
                {
                    // Passes the result code, run mode and text set by StartUpdateAsync, plus the
                    // user id taken from the arguments when one was given.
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
