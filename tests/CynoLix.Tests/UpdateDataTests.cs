/*
 * Tests the decoding of update data. One path takes an XML reply, passed Base64-encoded in an
 * UpdateValue argument, and parses it into UpdateInfo. The other checks how CommandLineArgs splits
 * Key=Value arguments and how Update.json deserializes into UpdateFileData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
using Xunit;

namespace CynoLix.Tests
{
    public class UpdateDataTests
    {
        /// <summary>
        /// The reply holds each UpdateInfo field; ForceUpdate is "False" with a capital letter and
        /// UpdateSize is a decimal.
        /// </summary>
        private const string FullReply =
            "<Reply><PrivotecUpdate>" +
            "<UpdateUrl>https://example.com/pkg.7z</UpdateUrl><UpdateDescription>修复问题</UpdateDescription>" +
            "<IsUpdate>true</IsUpdate><ForceUpdate>False</ForceUpdate><UpdateSize>12.5</UpdateSize>" +
            "<MD5Value>ABC123</MD5Value><TargetVersion>2.0.1</TargetVersion>" +
            "</PrivotecUpdate></Reply>";

        // Decoded as UpdateLayout.InitData does: Base64 UpdateValue argument, UTF-8 text, UpdateInfo.
        private static UpdateInfo FromUpdateValue(string reply)
        {
            // The Base64 text can end in '=' padding, which survives because arguments are split
            // at the first '='.
            var args = new CommandLineArgs(new[] { "RunMode=RunUpdate", "UpdateValue=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(reply)) });
            return new UpdateInfo(Encoding.UTF8.GetString(Convert.FromBase64String(args["UpdateValue"])));
        }

        [Fact]
        public void FullReplyFromUpdateValueGivesEveryField()
        {
            var culture = CultureInfo.CurrentCulture;
            // Under the invariant culture, "12.5" reads with '.' as the decimal separator on any
            // machine; the finally block restores the culture for other tests.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var info = FromUpdateValue(FullReply);
                Assert.Equal("https://example.com/pkg.7z", info.UpdateUrl);
                Assert.Equal("修复问题", info.UpdateDescription);
                Assert.Equal("ABC123", info.MD5Value);
                Assert.Equal("2.0.1", info.TargetVersion);
                Assert.True(info.IsUpdate);
                Assert.False(info.ForceUpdate);
                Assert.Equal(12.5, info.UpdateSize);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void BadReplyResetsOnlyTheFlags()
        {
            // IsUpdate becomes "1", and the only "False" in the reply, ForceUpdate, becomes
            // "true". The result still has both flags false and UpdateSize 0, while the string
            // fields keep their values.
            var numericFlag = FromUpdateValue(FullReply.Replace("<IsUpdate>true</IsUpdate>", "<IsUpdate>1</IsUpdate>").Replace("False", "true"));
            Assert.False(numericFlag.IsUpdate);
            Assert.False(numericFlag.ForceUpdate);
            Assert.Equal(0, numericFlag.UpdateSize);
            Assert.Equal("https://example.com/pkg.7z", numericFlag.UpdateUrl);
            Assert.Equal("2.0.1", numericFlag.TargetVersion);

            // Text that is not XML leaves the string fields empty rather than null.
            var notXml = new UpdateInfo("not xml");
            Assert.False(notXml.IsUpdate);
            Assert.Equal(string.Empty, notXml.UpdateUrl);
            Assert.Equal(string.Empty, notXml.MD5Value);
        }

        [Fact]
        public void CommandLineArgsSplitAtFirstEquals()
        {
            var args = new CommandLineArgs(new[] { "RunMode=RunUpdate", "UpdateValue=PD94bWw=", "UserBinDir=C:\\App\\bin", "SilentUpdate" });

            Assert.Equal("RunUpdate", args["RunMode"]);
            Assert.Equal("PD94bWw=", args["UpdateValue"]);
            Assert.Equal("C:\\App\\bin", args["UserBinDir"]);
            Assert.True(args.ContainsKey("SilentUpdate"));
            // A bare key reads as an empty string and an absent key as null, so a flag can be told
            // apart from a missing argument.
            Assert.Equal(string.Empty, args["SilentUpdate"]);
            Assert.False(args.ContainsKey("UserId"));
            Assert.Null(args["UserId"]);
            // The expected key order is the order in which the arguments were passed.
            Assert.Equal(new[] { "RunMode", "UpdateValue", "UserBinDir", "SilentUpdate" }, args.Keys);
        }

        [Fact]
        public void UpdateJsonFillsFileList()
        {
            // Each doubled backslash in the C# source is one escaped backslash in the JSON, so
            // each value holds a single backslash.
            const string json = "{\"FileList\":[" +
                "{\"FileName\":\"a.dll\",\"SourceFilePath\":\"bin\\\\new\\\\a.dll\",\"DestFilePath\":\"bin\\\\a.dll\",\"Md5Value\":\"AA11\"}," +
                "{\"FileName\":\"b.ini\",\"SourceFilePath\":\"bin\\\\new\\\\b.ini\",\"DestFilePath\":\"transaction\\\\b.ini\",\"Md5Value\":\"BB22\"}]}";

            // By default System.Text.Json matches property names case-sensitively, so the JSON
            // keys must match the property names exactly.
            var data = JsonSerializer.Deserialize<UpdateFileData>(json);

            Assert.Equal(2, data.FileList.Count);
            Assert.Equal("a.dll", data.FileList[0].FileName);
            Assert.Equal("bin\\new\\a.dll", data.FileList[0].SourceFilePath);
            Assert.Equal("bin\\a.dll", data.FileList[0].DestFilePath);
            Assert.Equal("AA11", data.FileList[0].Md5Value);
            Assert.Equal("transaction\\b.ini", data.FileList[1].DestFilePath);
            Assert.Equal("BB22", data.FileList[1].Md5Value);
        }
    }
}
