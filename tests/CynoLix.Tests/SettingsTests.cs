/*
 * Checks that the product settings load from ProductInfo.json beside the test binaries and that
 * InstallConfig reads its optional file.
 */
using System;
using System.IO;
using CynoLix.Properties;
using Xunit;

namespace CynoLix.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ShippedProductInfoLoads()
        {
            // The first access reads and parses the file; a missing or invalid file surfaces as a
            // TypeInitializationException.
            var info = ProductInfo.Current;

            Assert.Equal("PrivotecB2C", info.ProductId);
            Assert.Equal("Privotec", info.ProductName);
            Assert.Equal("Privotec", info.DefaultInstallPath);
            Assert.Equal("SystemCore", info.SystemCoreFolderName);
            Assert.StartsWith("https://example.com/", info.InstallProtocolsUrl);
            Assert.StartsWith("https://example.com/", info.OfficialDownloadUrl);
        }

        [Fact]
        public void InstallConfigReadsInstallResourcesBesideTheExecutable()
        {
            // InstallConfig is read once, so the file must be there before its first use.
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallResources");
            Directory.CreateDirectory(dir);
            // InstallTitle is left out on purpose to test an absent key.
            File.WriteAllText(Path.Combine(dir, "InstallConfig.json"), "{\"AutoStartCheck\":\"False\",\"LinkName\":\"我的客户端\"}");
            try
            {
                Assert.True(InstallConfig.Current.TryGetValue("AutoStartCheck", out string autostart));
                Assert.Equal("False", autostart);
                Assert.True(InstallConfig.Current.TryGetValue("LinkName", out string linkName));
                Assert.Equal("我的客户端", linkName);
                // No defaults are filled in, so an absent key stays absent.
                Assert.False(InstallConfig.Current.TryGetValue("InstallTitle", out _));
            }
            finally
            {
                // Current keeps the dictionary it already loaded for the rest of the process.
                Directory.Delete(dir, true);
            }
        }
    }
}
