using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace CynoLix.Properties
{
    /// <summary>
    /// Optional install settings (AutoStartCheck, InstallTitle, LinkName), read once from
    /// InstallResources\InstallConfig.json beside the executable; without that file it is empty.
    /// </summary>
    public static class InstallConfig
    {
        public static Dictionary<string, string> Current { get; } = Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallResources", "InstallConfig.json"));

        private static Dictionary<string, string> Load(string path)
        {
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
        }
    }
}
