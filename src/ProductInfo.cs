using System;
using System.IO;
using System.Text.Json;

namespace CynoLix
{
    /// <summary>
    /// The product this setup installs, read once from ProductInfo.json beside the executable.
    /// </summary>
    public class ProductInfo
    {
        public static ProductInfo Current { get; } = JsonSerializer.Deserialize<ProductInfo>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProductInfo.json")));

        public string ProductId { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// 相对于系统盘的默认安装目录
        /// </summary>
        public string DefaultInstallPath { get; set; }

        /// <summary>
        /// 核心包名，压缩包为 &lt;SystemCoreFolderName&gt;.7z
        /// </summary>
        public string SystemCoreFolderName { get; set; }

        /// <summary>
        /// 软件许可协议地址，为空时不显示协议
        /// </summary>
        public string InstallProtocolsUrl { get; set; }

        public string OfficialDownloadUrl { get; set; }
    }
}
