/*
 * Creates a .lnk shortcut through the late-bound WScript.Shell COM object and reports success by
 * checking that the file exists.
 */
using System;
using System.IO;

namespace CynoLix
{
    public static class Shortcut
    {
        /// <summary>
        /// 通过 WScript.Shell 创建快捷方式，返回 .lnk 文件是否存在
        /// </summary>
        public static bool CreateDesktopShortcut(string linkPath, string targetPath, string workingDirectory, string description, string iconLocation)
        {
            // If the ProgID is not registered, GetTypeFromProgID returns null and CreateInstance
            // throws.
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            dynamic link = shell.CreateShortcut(linkPath);
            link.TargetPath = targetPath;
            link.WorkingDirectory = workingDirectory;
            link.Description = description;
            link.IconLocation = iconLocation;
            link.Save();
            // A stale .lnk already at this path also yields true.
            return File.Exists(linkPath);
        }
    }
}
