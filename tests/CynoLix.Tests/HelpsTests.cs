/*
 * xUnit tests for the Helps file utilities: MD5 hashing, directory copy, move and delete, running
 * a process, and logging. xUnit builds a new class instance for each test, so every test gets its
 * own empty folder under the temp path, and Dispose removes that folder afterwards. Each test lays
 * out its files with Write and then checks the file contents or the return value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace CynoLix.Tests
{
    public class HelpsTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so the folder name is unique to each
        /// test instance.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "CynoLixTests", Guid.NewGuid().ToString("N"));

        public HelpsTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            // The recursive delete throws if a test leaves a file open.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Creates any missing parent folders and returns the full path, so a test can lay out a
        /// nested tree in one call.
        /// </summary>
        private string Write(string relativePath, string text)
        {
            string path = Path.Combine(_root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Md5Values()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Helps.GetMD5FromFile(Write("abc.txt", "abc")));
            // A missing file gives an empty string rather than an exception.
            Assert.Equal("", Helps.GetMD5FromFile(Path.Combine(_root, "missing.txt")));
            // CaculateMD5 hashes the UTF-16 bytes of the string.
            Assert.Equal("CE1473CF80C6B3FDA8E3DFC006ADC315", Helps.CaculateMD5("abc"));
        }

        [Fact]
        public void DirectoryCopiesKeepOrOverwriteExistingFiles()
        {
            string source = Path.Combine(_root, "source");
            // Both targets already hold same.txt with "old", so each copy mode shows in its
            // content.
            Write("source/sub/new.txt", "new");
            Write("source/same.txt", "new");
            string keep = Path.Combine(_root, "keep");
            Write("keep/same.txt", "old");
            string overwrite = Path.Combine(_root, "overwrite");
            Write("overwrite/same.txt", "old");

            // Files new to the target are copied, but the existing same.txt keeps "old".
            Assert.True(Helps.DirctoryCopyOverWrite_False(source, keep));
            Assert.Equal("new", File.ReadAllText(Path.Combine(keep, "sub", "new.txt")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(keep, "same.txt")));

            Assert.True(Helps.DirctoryCopy(source, overwrite));
            Assert.Equal("new", File.ReadAllText(Path.Combine(overwrite, "sub", "new.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(overwrite, "same.txt")));

            // A missing source gives false rather than throwing.
            Assert.False(Helps.DirctoryCopy(Path.Combine(_root, "missing"), overwrite));
        }

        [Fact]
        public void MoveDirectoryReplacesFilesAndRemovesTheSource()
        {
            string source = Path.Combine(_root, "cache", "bin");
            Write("cache/bin/happ.exe", "new");
            Write("cache/bin/users/u.xml", "user");
            string target = Path.Combine(_root, "bin");
            Write("bin/happ.exe", "old");
            // keep.txt has no counterpart in the source, so it shows that the move merges into the
            // target rather than replacing it.
            Write("bin/keep.txt", "kept");

            // Same-named files are replaced, new subfolders are carried over and the source folder
            // is removed.
            Helps.MoveDirectory(source, target);

            Assert.False(Directory.Exists(source));
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "happ.exe")));
            Assert.Equal("user", File.ReadAllText(Path.Combine(target, "users", "u.xml")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(target, "keep.txt")));
        }

        [Fact]
        public void DeleteIsTrueOnlyForAnExistingFile()
        {
            string path = Write("gradeini.txt", "x");

            Assert.True(Helps.Delete(path));
            Assert.False(File.Exists(path));
            // Deleting an already deleted file gives false.
            Assert.False(Helps.Delete(path));
        }

        [Fact]
        public void DeleteDirectoryKeepsOnlyTheExcludedFolder()
        {
            string target = Path.Combine(_root, "install");
            Write("install/happ.exe", "x");
            Write("install/bin/a.dll", "x");
            Write("install/users/u.xml", "user");

            // The second argument names a top-level folder to keep, and everything else is
            // deleted.
            Helps.DeleteDirectory(target, "users");

            // A single remaining entry proves that happ.exe and the bin folder are both gone.
            Assert.Equal(new[] { Path.Combine(target, "users") }, Directory.GetFileSystemEntries(target));
            Assert.Equal("user", File.ReadAllText(Path.Combine(target, "users", "u.xml")));

            // Without an exclusion, the target folder itself is removed.
            Helps.DeleteDirectory(target);
            Assert.False(Directory.Exists(target));
        }

        [Fact]
        public void ExecuteCommandReportsTheExitCode()
        {
            // Needs dotnet on PATH; exit code 0 gives true, and an unknown command exits nonzero
            // and gives false.
            Assert.True(Helps.ExecuteCommand("dotnet", _root, new List<string> { "--version" }));
            Assert.False(Helps.ExecuteCommand("dotnet", _root, new List<string> { "no-such-command" }));
        }

        [Fact]
        public void LoggerWritesIntoAnExistingFolder()
        {
            Helps.InitLoger(_root, "UpdateLoggerC#.txt");
            // OutPut formats like string.Format, so the bool is written as "True".
            Helps.OutPut("installUn7zResult={0}", true);

            Assert.Contains("installUn7zResult=True", Helps.GetLoggerStr(Path.Combine(_root, "UpdateLoggerC#.txt")));
            // The other logs it reads, such as UpdateLogger.txt, are GB2312 text.
            string gbLog = Path.Combine(_root, "UpdateLogger.txt");
            // The text is written as GB2312 bytes to check that GetLoggerStr decodes it back.
            File.WriteAllBytes(gbLog, System.Text.Encoding.GetEncoding("GB2312").GetBytes("解压失败"));
            Assert.Equal("解压失败", Helps.GetLoggerStr(gbLog));
            // A missing log gives an empty string.
            Assert.Equal("", Helps.GetLoggerStr(Path.Combine(_root, "missing.txt")));
        }
    }
}
