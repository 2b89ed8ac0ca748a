/*
 * Static helpers for a Windows desktop client: file and directory work done either through cmd.exe
 * command lines or through System.IO, start-at-login entries under the current user's Run registry
 * key, a timestamped log file, and diagnostic reports sent by mail and by HTTP. Most methods catch
 * their exceptions and turn them into false, an empty string or a log line instead of rethrowing.
 * OutPut writes nothing until InitLoger has opened _defaultWriter, so messages logged earlier are
 * dropped. MakeBody and SendLoggerToElk build their reports from GetExeVersion, GetMacAddress and
 * CaculateMD5. GetMacAddress keeps the interface list in CurrentNetworkInterfaces after its first
 * call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Interop;

namespace CynoLix
{
    public static class Helps
    {
        /// <summary>
        /// Releases the handle that _lopen returned; IsFileOccupied calls it right after each
        /// probe.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Opens a file by path with the given mode flags and returns HFILE_ERROR when the open
        /// fails; IsFileOccupied uses it only as a probe.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr _lopen(string lpPathName, int ReadWrite);

        /// <summary>
        /// Value _lopen returns on failure (-1), compared against each probe result.
        /// </summary>
        public static readonly IntPtr HFILE_ERROR = new IntPtr(-1);

        /// <summary>
        /// Combined with OF_SHARE_DENY_NONE, 2 | 0x40 gives 0x42: a read-write open that does not
        /// deny other processes access.
        /// </summary>
        public const int OF_READWRITE = 2;
        public const int OF_SHARE_DENY_NONE = 0x00000040;

        /// <summary>
        /// One client shared by every TrySend call; its timeout, port, SSL and credentials are set
        /// again on each send.
        /// </summary>
        static SmtpClient smtp_client { get; } = new SmtpClient("mail.bugreport.example");

        /// <summary>
        /// Filled by GetMacAddress the first time it runs while this is null; setting it back to
        /// null makes the next call enumerate the adapters again.
        /// </summary>
        public static NetworkInterface[] CurrentNetworkInterfaces
        {
            get;
            set;
        } = null;

        /// <summary>
        /// Reads ProductVersion from the version resource of the current process's main module;
        /// TrySend, MakeBody and SendLoggerToElk all stamp reports with it.
        /// </summary>
        public static string GetExeVersion()
        {
            System.Diagnostics.Process proc = System.Diagnostics.Process.GetCurrentProcess();
            System.Diagnostics.FileVersionInfo fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(proc.MainModule.FileName);
            return fileVersion.ProductVersion;
        }

        /// <summary>
        /// The command helpers put paths inside double quotes on a cmd.exe line, so a quote, a
        /// percent sign or a line break in a path would change the command; null passes this check.
        /// </summary>
        private static bool IsUnsafeCommandArgument(string value)
        {
            return value != null && value.IndexOfAny(new[] { '"', '%', '\r', '\n' }) >= 0;
        }

        /// <summary>
        /// Returns false without running anything if the path is rejected; otherwise true only when
        /// the del command exits with code 0.
        /// </summary>
        public static bool DeleteFile(string source_file)
        {
            if (IsUnsafeCommandArgument(source_file))
                return false;
            string command = string.Format("del \"{0}\" /q", source_file);
            return ExecuteCommand(command);
        }

        /// <summary>
        /// /y overwrites an existing target without prompting; the result is true only when copy
        /// exits with code 0.
        /// </summary>
        public static bool CopyFile(string source_file, string target_file)
        {
            if (IsUnsafeCommandArgument(source_file) || IsUnsafeCommandArgument(target_file))
                return false;
            string command = string.Format("copy \"{0}\" \"{1}\" /y", source_file, target_file);
            return ExecuteCommand(command);
        }

        public static bool CopyDirectory(string source_dir, string target_dir)
        {
            if (IsUnsafeCommandArgument(source_dir) || IsUnsafeCommandArgument(target_dir))
                return false;
            // xcopy switches: /c continue after errors, /h include hidden and system files, /e
            // include empty subfolders, /r overwrite read-only files, /k keep attributes, /y no
            // overwrite prompt, /i treat the target as a folder.
            string command = string.Format("xcopy \"{0}\" \"{1}\" /cherkyi", source_dir, target_dir);
            return ExecuteCommand(command);
        }

        public static bool CreateDirectory(string dir_path)
        {
            if (IsUnsafeCommandArgument(dir_path))
                return false;
            // InitLoger calls this to create the log folder; true only when md exits with code 0.
            string command = string.Format("md \"{0}\"", dir_path);
            return ExecuteCommand(command);
        }

        public static bool RemoveDirectory(string dir_path)
        {
            if (IsUnsafeCommandArgument(dir_path))
                return false;
            // /s removes the whole tree and /q skips the confirmation prompt.
            string command = string.Format("rd \"{0}\" /s /q", dir_path);
            return ExecuteCommand(command);
        }

        /// <summary>
        /// Runs the text through "cmd.exe /c" with no window and blocks until the command finishes,
        /// so exit code 0 becomes true and any other code becomes false. If the process cannot
        /// start, the exception reaches the caller.
        /// </summary>
        public static bool ExecuteCommand(string full_command)
        {
            System.Diagnostics.ProcessStartInfo start_info = new System.Diagnostics.ProcessStartInfo();
            start_info.UseShellExecute = false;
            start_info.FileName = "cmd.exe";
            start_info.Arguments = "/c " + full_command;
            start_info.CreateNoWindow = true;
            // Echoes to the console only, not to the log file that OutPut writes.
            System.Console.WriteLine("PrivotecAdmin > " + full_command);
            using System.Diagnostics.Process prcs = System.Diagnostics.Process.Start(start_info);
            // Blocks the calling thread for as long as the command takes, with no timeout.
            prcs.WaitForExit();

            if (prcs.ExitCode != 0)
                return false;
            return true;
        }

        /// <summary>
        /// Starts exePath directly without a shell. Each list item goes into ArgumentList as a
        /// separate argument, and the runtime does the quoting. Every argument and the exit code
        /// are logged, and the result is true only for exit code 0. The exit-code log line uses the
        /// same fixed wording whatever program is run.
        /// </summary>
        public static bool ExecuteCommand(string exePath, string workingDirectory, List<string> argumentList)
        {
            System.Diagnostics.ProcessStartInfo start_info = new System.Diagnostics.ProcessStartInfo()
            {
                UseShellExecute = false,
                FileName = exePath,
                CreateNoWindow = true,
                WorkingDirectory = workingDirectory
            };

            // Numbers the logged arguments only: a list of "x" and "a.7z" logs arg[0]=x and
            // arg[1]=a.7z.
            var index = 0;
            foreach (var item in argumentList)
            {
                start_info.ArgumentList.Add(item);
                OutPut($"arg[{index}]={item}");
                index++;
            }

            using System.Diagnostics.Process prcs = System.Diagnostics.Process.Start(start_info);
            prcs.WaitForExit();
            OutPut($"7z.exe 解压退出码 ExitCode={prcs.ExitCode}");
            if (prcs.ExitCode != 0)
                return false;
            return true;
        }

        /// <summary>
        /// Gives the built-in Users group Modify rights on the folder. Any failure, such as a
        /// missing folder or no right to change its ACL, is logged and not thrown.
        /// </summary>
        public static void SetFileSecurity(string foldPath)
        {
            // 文件夹权限所有用户允许
            try
            {
                var dirInfo = new DirectoryInfo(foldPath);
                var dirSecurity = dirInfo.GetAccessControl();
                // ContainerInherit and ObjectInherit pass the rule to subfolders and files, and
                // PropagationFlags.None applies it to the folder itself as well.
                dirSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null), System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow));
                // The rule was only added to an in-memory copy; nothing on disk changes until it
                // is written back here.
                dirInfo.SetAccessControl(dirSecurity);
            }
            catch (System.Exception ex)
            {
                OutPut("SetFileSecurity Error=" + ex.ToString());
            }
        }

        /// <summary>
        /// 拷贝文件夹，如果重复则跳过
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        /// <returns></returns>
        public static bool DirctoryCopyOverWrite_False(string sourceDirName, string destDirName)
        {
            // Makes every source subfolder first so that each file copy has a target folder, then
            // copies only files missing at the target. A target path is made by replacing
            // sourceDirName with destDirName: with source C:\a and target D:\b, C:\a\x\y.txt
            // becomes D:\b\x\y.txt. The first exception stops the copy, gets logged and returns
            // false, and whatever was already copied stays.
            try
            {
                foreach (var item in Directory.GetDirectories(sourceDirName, "*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(item.Replace(sourceDirName, destDirName));
                }
                foreach (var item in Directory.GetFiles(sourceDirName, "*", SearchOption.AllDirectories))
                {
                    var path = item.Replace(sourceDirName, destDirName);
                    if (!File.Exists(path))
                    {
                        File.Copy(item, path, false);
                    }
                }
            }
            catch (Exception ex)
            {
                OutPut(ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 是否开机启动
        /// </summary>
        /// <param name="autoRunKeyName">自启动的键名</param>
        /// <returns></returns>
        public static bool IsAutoStart(string autoRunKeyName)
        {
            // Returns true only if a value with exactly this name exists under the Run key.
            // string.Equals is ordinal and case-sensitive, so "App" does not match "app". A null
            // name throws inside the try and gives false.
            try
            {
                var regInfo = Microsoft.Win32.Registry.CurrentUser;
                var regRun = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\";
                // Creates the Run key if it is absent, so the OpenSubKey call that follows finds
                // it.
                regInfo.CreateSubKey(regRun);
                var regLocalMachine = regInfo.OpenSubKey(regRun, true);
                var regInfoNames = regLocalMachine.GetValueNames();
                if (regInfoNames == null || regInfoNames.Length == 0)
                    return false;
                foreach (var regName in regInfoNames)
                {
                    if (autoRunKeyName.Equals(regName))
                        return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes KeyName=autoRunParam as a string value under the current user's Run key,
        /// replacing any value of the same name; on error it logs and returns false.
        /// </summary>
        public static bool SetAutostart(string KeyName, string autoRunParam)
        {
            try
            {
                var regLocalMachine = Microsoft.Win32.Registry.CurrentUser;
                var regRun = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\";
                regLocalMachine.CreateSubKey(regRun);
                var regInfo = regLocalMachine.OpenSubKey(regRun, true);
                regInfo.SetValue(KeyName, autoRunParam);
            }
            catch (Exception ex)
            {
                OutPut(ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 取消自动启动
        /// </summary>
        /// <param name="autoRunKeyName"></param>
        /// <returns></returns>
        public static bool RemoveAutoStart(string autoRunKeyName)
        {
            // Returns true only when a matching value existed and was deleted. It returns false
            // when the name is absent, when the key has no values, or when an error occurs.
            try
            {
                var regLocalMachine = Microsoft.Win32.Registry.CurrentUser;
                var regRun = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\";
                regLocalMachine.CreateSubKey(regRun);
                var regInfo = regLocalMachine.OpenSubKey(regRun, true);
                var regInfoNames = regInfo.GetValueNames();
                if (regInfoNames == null || regInfoNames.Length == 0)
                    return false;
                foreach (var regName in regInfoNames)
                {
                    if (autoRunKeyName.Equals(regName))
                    {
                        regInfo.DeleteValue(regName);
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// 将bugReport发送到bug邮箱
        /// </summary>
        /// <param name="title"></param>
        /// <param name="loggerstr"></param>
        /// <returns></returns>
        public static async Task TrySend(string title, string loggerstr)
        {
            // With title "u1" and version "1.2.0" the subject is "[u1][privotec][1.2.0]". The body
            // is a "UserName:" line followed by the MakeBody output. The send waits at most the
            // 5-second timeout. If the delay finishes first, the method returns while the send
            // goes on in the background, and any failure of that send is not seen here. Errors
            // raised before the wait are logged.
            try
            {
                string version = GetExeVersion();

                var fromAddress = new MailAddress("bugreport@bugreport.example", "bugreport");
                var toAddress = new MailAddress("bugreport@bugreport.example");

                MailMessage newMail = new MailMessage(fromAddress, toAddress);

                newMail.Subject = "[" + title + "][privotec][" + version + "]";
                newMail.BodyEncoding = Encoding.UTF8;
                // MakeBody gets the title joined to the log text, so the title feeds both the
                // report ID hash and the callstack line.
                var body = MakeBody(title + loggerstr) ?? "";
                body = "UserName:" + title + "\r\n" + body;
                newMail.Body = body;

                // The same 5000 ms value later bounds the Task.Delay that this method waits on.
                smtp_client.Timeout = 5000; // 指定的超时时间
                smtp_client.EnableSsl = true;// 指定SMTP服务器是否使用安全套接字层(SSL)加密连接
                smtp_client.Port = 25;
                smtp_client.UseDefaultCredentials = false;
                smtp_client.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtp_client.Credentials = new NetworkCredential("<SMTP_USER>", "<SMTP_PASSWORD>");
                // SmtpClient runs one send at a time, so a call made while an earlier send is
                // still running throws InvalidOperationException; the catch below logs it.
                var task = smtp_client.SendMailAsync(newMail);
                OutPut("开始上传日志");
                // WhenAny never throws for a failed send task; it only reports which task finished
                // first.
                await Task.WhenAny(task, Task.Delay(smtp_client.Timeout));
                OutPut("结束上传日志");
            }
            catch (Exception ex)
            {
                OutPut("发送bugreport异常:" + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the mail body as "Key:value" lines joined by CRLF, with the callstack line last.
        /// Most fields are fixed text. The values that change are the time, the report ID,
        /// CurrentUserId, the exe version, the private working set, the machine name and the given
        /// text. The PerformanceCounter and GetExeVersion calls are not guarded here, so their
        /// exceptions go to the caller, which TrySend catches.
        /// </summary>
        public static string MakeBody(string LoggerStr)
        {
            string mailVersion = "MailVersion:" + "Ver4";
            string mailTime = string.Format("Time:{0}", DateTime.Now);
            // The formatted time line is part of the hashed input, so the same text sent at a
            // different moment gets a different report ID.
            string reportId = "ReportId:" + CaculateMD5(LoggerStr + mailTime);
            string userId = "UserID:" + CurrentUserId;
            string description = LoggerStr;
            string callStack = "callstack:" + description;
            string productName = "ProductName:privotec";
            string productVersion = "ProductVersion:" + GetExeVersion();
            string productBuild = "ProductBuild:" + GetExeVersion();
            string exceptionCode = "ExceptionCode:0";
            string exceptionType = "ExceptionType:0";
            string exceptionAddress = "ExceptionAddress:LR";

            var proc = System.Diagnostics.Process.GetCurrentProcess();
            using var perfCounter = new System.Diagnostics.PerformanceCounter("Process",
                "Working Set - Private",
               proc.ProcessName);
            // RawValue is in bytes, and integer division truncates to whole megabytes: 157,286,400
            // bytes gives 150.
            long memSize = perfCounter.RawValue / 1024 / 1024;
            string processWorkingSet = string.Format("ProcessWorkingSet:{0} MB", memSize);
            string operatingSystem = "OperatingSystem:" + "Windows";
            string internetExplorer = "InternetExplorer:IE11";
            string resolution = "Resolution:1920*1080";
            string dpi = "DPI:96";
            string computerName = "ComputerName:" + Environment.MachineName;

            return string.Join("\r\n", new List<string>
            {
                mailVersion,
                reportId,
                userId,
                productName,
                productVersion,
                productBuild,
                mailTime,
                exceptionCode,
                exceptionType,
                exceptionAddress,
                processWorkingSet,
                operatingSystem,
                internetExplorer,
                resolution,
                dpi,
                computerName,
                callStack,
            });
        }

        /// <summary>
        /// 发送日志到ELK
        /// </summary>
        /// <param name="elkId"></param>
        /// <param name="codeResult"></param>
        /// <param name="moduleName"></param>
        /// <param name="loggerString"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static async Task SendLoggerToElk(string elkId, int codeResult, string moduleName, string loggerString, string userId)
        {
            // Builds one trace line: timestamp, [TRACE], elkId, a fixed service tag and
            // moduleName, then a JSON object holding the code, the file version, the MAC address
            // in "message", the machine name, loggerString in output_0 and userId. Only
            // loggerString goes through JSON escaping; the other values are inserted as they are.
            // The line is gzip-compressed and posted. This method has no catch, so network or HTTP
            // client errors go to the caller.
            var str = DateTime.Now.ToString("[yyyy-MM-dd HH:mmm:ss.fff]");
            var output = str
                + "" + " [TRACE] ["
                + elkId + "] [apm-privotec-client] ["
                + moduleName + "] [{\"code\":\"" + codeResult + "\",\"filever\":\"" + GetExeVersion()
                + "\",\"flags\":\"1\",\"" + "kind\":\"CLIENT\",\"message\":\""
                + GetMacAddress() + "\",\"name\":\"" + Environment.MachineName
                + "\",\"output_0\":[\"" + System.Text.Json.JsonEncodedText.Encode(loggerString ?? "").Value + "\"],\"parent_span_id\":\"\",\"result\":\"N\",\"rt\":\"0\",\"span_id\":\"0\",\"subname\":\"0.00\","
                + "\"user_id\":\"" + userId + "\","
                + "\"ver\":\"1.1\"}]\n";

            #region  post到elk异步解决方案
            string requestUrl = "http://apm.telemetry.example/trace";
            // Each call creates its own HttpClient.
            var httpClient = new HttpClient() { BaseAddress = new Uri(requestUrl) };
            var bytes = Encoding.UTF8.GetBytes(output);
            var stream = new MemoryStream();
            // leaveOpen is true so the MemoryStream survives the GZipStream dispose; the
            // compressed data is complete only after that dispose writes the final block, so the
            // post must come after this block.
            using (var gzip = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Compress, true))
            {
                gzip.Write(bytes, 0, bytes.Length);
            }
            // Rewinds so StreamContent reads the compressed bytes from the start; without this the
            // request body would be empty.
            stream.Position = 0;
            var content = new StreamContent(stream);
            // The body is gzip data sent with a form content type, and the Content-Encoding header
            // and the isZip=1 query flag mark it as compressed.
            content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/x-www-form-urlencoded");
            content.Headers.ContentEncoding.Add("gzip");

            // PostAsync does not throw for error status codes, and the response body is read and
            // then dropped, so a rejected upload goes unnoticed here.
            await (await httpClient.PostAsync(requestUrl + "?appId=<APP_ID>&isZip=1", content)).Content.ReadAsStringAsync();
            #endregion
        }

        /// <summary>
        /// 计算字符串的MD5值，若出现异常，转而获取MacAddress（这俩者均可成为唯一ID）
        /// </summary>
        /// <param name="source_string"></param>
        /// <returns></returns>
        public static string CaculateMD5(string source_string)
        {
            // Hashes the UTF-16LE bytes (Encoding.Unicode) of the string, so the result differs
            // from a UTF-8 hash of the same text. BitConverter gives "2F-67-…", and removing the
            // dashes leaves 32 uppercase hex digits. If anything throws, including a null input,
            // the result is the MAC address without dashes followed by a fixed suffix.
            try
            {
                //md5计算

                System.Security.Cryptography.MD5CryptoServiceProvider md5 =
                new System.Security.Cryptography.MD5CryptoServiceProvider();

                byte[] data = md5.ComputeHash(Encoding.Unicode.GetBytes(source_string));
                string result = System.BitConverter.ToString(data);
                //2F-67-93-EB-A0-26-6F-B2-31-9A-BC-62-B6-6E-63-D9
                return string.Join("", result.Split('-'));
            }
            catch (Exception)
            {
                string result = GetMacAddress();
                // If GetMacAddress itself failed, its error text has no dashes and is returned
                // with the same suffix.
                return string.Join("", result.Split('-')) + "AABBCCDDEEFFGGHHIIGG";//20个字符串过长导致截断
            }
        }

        /// <summary>
        /// 获取文件的MD5值
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetMD5FromFile(string path)
        {
            // Reads the file through MD5 and returns 32 uppercase hex digits, the same form
            // CaculateMD5 returns. A missing file and a read error both return "", so callers
            // cannot tell them apart; errors are also logged.
            try
            {
                System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
                if (File.Exists(path))
                {
                    FileStream file = File.OpenRead(path);
                    byte[] hash = md5.ComputeHash(file);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < hash.Length; i++)
                    {
                        // "x2" gives two lowercase hex digits per byte, and the ToUpper below
                        // turns them uppercase.
                        sb.Append(hash[i].ToString("x2"));
                    }
                    if (file != null)
                    {
                        file.Close();
                    }
                    return sb.ToString().ToUpper();
                }
                else
                    return "";
            }
            catch (Exception ex)
            {
                OutPut("GetMD5FromFile Error:" + ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// 获取计算机Mac地址
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddress()
        {
            // Takes only the first adapter in enumeration order, whatever its state.
            // PhysicalAddress.ToString gives bare hex such as "00155D0A1B2C", which is split into
            // pairs: "00-15-5D-0A-1B-2C". If no adapter or no address exists, the result is an
            // empty string, and any exception gives a fixed error text.
            try
            {
                if (CurrentNetworkInterfaces == null)
                {
                    CurrentNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                }
                NetworkInterface[] networkInterface = CurrentNetworkInterfaces;
                string macAddress = string.Empty;

                if (networkInterface.Length != 0)
                {
                    NetworkInterface networkCard = networkInterface[0];
                    IPInterfaceProperties ips = networkCard.GetIPProperties();
                    macAddress = networkCard.GetPhysicalAddress().ToString();
                }

                List<string> macs = new List<string>();
                for (int i = 0; i < macAddress.Length; i = i + 2)
                {
                    macs.Add(string.Format("{0}{1}", macAddress[i], macAddress[i + 1]));
                }

                return string.Join("-", macs);
            }
            catch
            {
                return "GetMacAddress error";
            }
        }

        /// <summary>
        /// 获取硬盘的大小，str_HardDisName为盘符如C:\；FreeSize为输出值；返回值为磁盘总的大小。单位GB
        /// </summary>
        /// <param name="str_HardDisname"></param>
        /// <param name="FreeSize"></param>
        /// <returns></returns>
        public static double GetHardDiskSpace(string str_HardDisname, out double FreeSize)
        {
            // Returns the total size of the named drive in GB and passes its free space out
            // through FreeSize. The name must match DriveInfo.Name exactly, which ends in a
            // backslash: "C:\" matches, "C:" matches nothing and gives 0 for both. The divisor is
            // 2^30, so 512,110,190,592 bytes is about 476.9.
            double TotalSize = 0;
            FreeSize = 0;

            try
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.Name == str_HardDisname)
                    {
                        TotalSize = drive.TotalSize / (1024.0 * 1024.0 * 1024.0);
                        FreeSize = drive.TotalFreeSpace / (1024.0 * 1024.0 * 1024.0);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A drive that throws, such as one that is not ready, stops the scan; the error is
                // logged and the values set so far are returned.
                OutPut("GetHardDiskSpace Erro:" + ex.ToString());
            }

            return TotalSize;
        }

        /// <summary>
        /// 初始化文件输出API
        /// </summary>
        public static void InitLoger(string loggerDir, string fileName)
        {
            // Makes the log folder through the cmd helper if needed, then deletes any old file of
            // the same name so each run starts a new log. The writer it opens is what OutPut
            // writes to. Any failure is swallowed and _defaultWriter keeps its previous value, so
            // logging stays off if it was never opened.
            var path = System.IO.Path.Combine(loggerDir, fileName);
            try
            {
                if (!System.IO.Directory.Exists(loggerDir))
                {
                    CreateDirectory(loggerDir);
                }

                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
                // On .NET Core and later, code page encodings such as the GB2312 one that
                // GetLoggerStr asks for are only available after this provider is registered.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                _defaultWriter = new StreamWriter(path, true);
            }
            catch
            { }
        }

        /// <summary>
        /// 输出日志(一定要加try catch,有可能是客户端在关闭的瞬间选择历史版本,多线程之下可能读到空的日志路径,如果这里没有try catch,那么选择历史版本的时候会报错一个ObjectDisposedException异常，但是这个异常被界面捕获了，所以对客户无影响)
        /// </summary>
        /// <param name="format">文本</param>
        /// <param name="args">参数数组</param>
        public static void OutPut(string format, params object[] args)
        {
            // Returns at once for a null format or before InitLoger has opened the writer.
            // Messages with no args are written as they are, without string.Format, so exception
            // text containing braces cannot throw. Each line is flushed at once and also appended
            // to LoggerStr. Any exception is swallowed.
            try
            {
                if (format == null)
                {
                    return;
                }

                if (_defaultWriter == null)
                {
                    return;
                }

                // Serializes file writes and LoggerStr appends across threads.
                lock (_sync)
                {
                    var output = DateTime.Now.ToString("[yyyy-MM-dd HH:mmm:ss,fff] - ");
                    _defaultWriter.Write(output);
                    _defaultWriter.WriteLine(args.Length == 0 ? format : string.Format(format, args));
                    _defaultWriter.Flush();
                    LoggerStr.Append(output + format + "\r\n");
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 获取指定路径下的日志如果没有返回空字符串
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetLoggerStr(string filePath)
        {
            // Reads the whole file as GB2312 and returns "" when the file is missing or cannot be
            // read. The encoding must be registered first, which InitLoger does.
            string str = string.Empty;

            try
            {
                if (File.Exists(filePath))
                {
                    using (StreamReader reader = new StreamReader(filePath, Encoding.GetEncoding("GB2312")))
                    {
                        str = reader.ReadToEnd();
                    }
                }
            }
            catch
            {
                return str;
            }

            return str;
        }
        /// <summary>
        /// 拷贝文件夹
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        /// <returns></returns>
        public static bool DirctoryCopy(string sourceDirName, string destDirName)
        {
            // Uses the same path mapping as DirctoryCopyOverWrite_False but overwrites existing
            // target files, and logs each step. The first exception stops the copy and returns
            // false, leaving a partial copy.
            try
            {
                foreach (var item in Directory.GetDirectories(sourceDirName, "*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(item.Replace(sourceDirName, destDirName));
                    // Logs the two root paths, not the subfolder just created.
                    OutPut("Directory.CreateDirectory " + sourceDirName + "  $$$ " + destDirName);
                }
                //Copy all the files
                foreach (var item in Directory.GetFiles(sourceDirName, "*", SearchOption.AllDirectories))
                {
                    OutPut("File.Copy " + item + "  $$$ " + item.Replace(sourceDirName, destDirName) + " begin");
                    File.Copy(item, item.Replace(sourceDirName, destDirName), true);
                    OutPut("File.Copy end");
                }
            }
            catch (Exception ex)
            {
                OutPut(ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取应用程序的Icon对象
        /// </summary>
        public static Icon AppIcon
        {
            get
            {
                // Each read extracts a new Icon from the exe file, so a caller holding one owns
                // it.
                return Icon.ExtractAssociatedIcon(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            }
        }
        /// <summary>
        /// 创建图标的ImageSource对象
        /// </summary>
        /// <returns>图标的ImageSource对象</returns>
        public static System.Windows.Media.ImageSource CreateIconImageSource()
        {
            // Copies the app icon into a WPF ImageSource: Int32Rect.Empty takes the whole icon,
            // and FromEmptyOptions keeps its own size.
            return Imaging.CreateBitmapSourceFromHIcon(
                AppIcon.Handle,
                System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()).Clone();
        }
        /// <summary>
        /// 对文件进行复制，删除，移动操作
        /// </summary>
        /// <param name="pFrom">文件源，文件绝对路径</param>
        /// <param name="pTo">文件目的文件绝对路径</param>
        /// <param name="func">FO_Func枚举</param>
        /// <returns>是否操作成功</returns>
        public static bool ShellExecute(string pFrom, string pTo, FO_Func func)
        {
            // Fills the source, destination and function fields of InteropSHFileOperation and
            // returns what its Execute reports.
            InteropSHFileOperation sf = new InteropSHFileOperation();
            sf.pFrom = pFrom;
            sf.pTo = pTo;
            sf.wFunc = func;
            return sf.Execute();
        }
        /// <summary>
        /// 判断文件是否被占用
        /// </summary>
        /// <param name="filePathList">被判断的文件绝对路径</param>
        /// <param name="runingFilePath"> 返回被占用的文件路径</param>
        /// <returns> 返回false表示未被占用，返回true表示被占用,runingFilePath 返回被占用的文件路径</returns>
        public static bool IsFileOccupied(List<string> filePathList, ref string runingFilePath)
        {
            // Tries a read-write _lopen on each existing path and skips missing ones. The first
            // path that cannot be opened is written to runingFilePath and gives true. If none
            // fails, the result is false and runingFilePath is left as it was. An exception,
            // including a null list, is logged and also gives false.
            try
            {
                foreach (string filePath in filePathList)
                {
                    if (File.Exists(filePath))
                    {
                        IntPtr vHandle = _lopen(filePath, OF_READWRITE | OF_SHARE_DENY_NONE);
                        // Only the open result matters, so the handle is released before it is
                        // checked.
                        CloseHandle(vHandle);
                        if (vHandle == HFILE_ERROR)
                        {
                            runingFilePath = filePath;
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                OutPut("IsFileOccupied:" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Moves files one level at a time, replacing same-named files at the target, then recurses
        /// into each subfolder and finally removes the source folder. A file that fails to move is
        /// logged and left behind. The non-recursive Directory.Delete then throws because the
        /// folder is not empty, and nothing here catches that, so it goes up through every
        /// recursion level to the caller.
        /// </summary>
        public static void MoveDirectory(string sourceDir, string targetDir)
        {
            Directory.CreateDirectory(targetDir);
            foreach (var file in Directory.GetFiles(sourceDir))
            {
                try
                {
                    var destFile = Path.Combine(targetDir, Path.GetFileName(file));
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                    }
                    File.Move(file, destFile);
                }
                catch (Exception ex)
                {
                    OutPut($"文件移动错误：sourceDir={sourceDir}, file={file}, ex={ex}");
                }
            }

            var dirs = Directory.GetDirectories(sourceDir);
            foreach (var dir in dirs)
            {
                var destDir = Path.Combine(targetDir, Path.GetFileName(dir));
                MoveDirectory(dir, destDir);
            }
            Directory.Delete(sourceDir);
        }

        /// <summary>
        /// Does nothing for a missing folder. Without excludeFolderName it deletes the whole tree,
        /// targetDir included. With excludeFolderName it keeps targetDir and the direct subfolder
        /// of that exact name (case-sensitive match), and deletes the top-level files and every
        /// other subfolder. The first error stops the work and is logged.
        /// </summary>
        public static void DeleteDirectory(string targetDir, string excludeFolderName = null)
        {
            if (!Directory.Exists(targetDir))
            {
                return;
            }
            try
            {
                if (!string.IsNullOrEmpty(excludeFolderName))
                {
                    foreach (var file in Directory.GetFiles(targetDir))
                    {
                        // This rebuilds the same full path that GetFiles returned.
                        var deleteFile = Path.Combine(targetDir, Path.GetFileName(file));
                        File.Delete(deleteFile);
                    }

                    var cloudFolderPath = Directory.GetDirectories(targetDir);
                    foreach (var folderPath in cloudFolderPath)
                    {
                        var folderName = Path.GetFileName(folderPath);
                        if (folderName != excludeFolderName)
                        {
                            Directory.Delete(folderPath, true);
                        }
                    }
                }
                else Directory.Delete(targetDir, true);

            }
            catch (Exception ex)
            {
                OutPut($"文件夹删除错误：targetDir={targetDir}, ex={ex}");
            }
        }

        /// <summary>
        /// Returns true only when the path is an existing file that was deleted; a missing path or
        /// a folder path gives false, and an error is logged and gives false.
        /// </summary>
        public static bool Delete(string deletePath)
        {
            try
            {
                if (File.Exists(deletePath))
                {
                    File.Delete(deletePath);
                    return true;
                }
            }
            catch (Exception ex)
            {
                OutPut($"删除文件错误：targetDir={deletePath}, ex={ex}");
            }
            return false;
        }

        #region 写Log

        /// <summary>
        /// Lock object that OutPut holds while writing.
        /// </summary>
        private static object _sync = new object();
        /// <summary>
        /// Null until InitLoger opens the log file; while it is null, OutPut drops every message.
        /// </summary>
        private static StreamWriter _defaultWriter = null;
        /// <summary>
        /// Written into the UserID line of every MakeBody report.
        /// </summary>
        public static string CurrentUserId { get; set; } = "1111";
        /// <summary>
        /// Keeps a copy of every line OutPut logs in this process; it is appended to only inside
        /// OutPut's lock.
        /// </summary>
        public static StringBuilder LoggerStr { get; set; } = new StringBuilder();
        #endregion
    }
}
