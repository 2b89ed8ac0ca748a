/*
 * Parses an update server's XML reply into public fields describing an available update: download
 * address, description, checksum, target version, size, and whether it is present or forced. The
 * constructor reads each value from a PrivotecUpdate child of the root, then parses the flags and
 * size; any failure is logged and both flags are set to false.
 */
using System;
using System.Xml.Linq;

namespace CynoLix
{
    public class UpdateInfo
    {
        public bool IsUpdate;

        public bool ForceUpdate;

        public double UpdateSize;

        /// <summary>
        /// 更新包下载地址
        /// </summary>
        public string UpdateUrl = string.Empty;

        /// <summary>
        /// 更新描述
        /// </summary>
        public string UpdateDescription = string.Empty;

        /// <summary>
        /// 更新包校验码
        /// </summary>
        public string MD5Value = string.Empty;

        /// <summary>
        /// 目标版本
        /// </summary>
        public string TargetVersion = string.Empty;


        /// <summary>
        /// History Info
        /// </summary>
        public string HistoryReplyXml = string.Empty;

        /// <summary>
        /// A missing element makes Element return null, so reading Value throws and control goes to
        /// the catch.
        /// </summary>
        public UpdateInfo(string replyxml)
        {
            try
            {
                var xelement = XElement.Parse(replyxml);

                UpdateUrl = xelement.Element("PrivotecUpdate").Element("UpdateUrl").Value;
                UpdateDescription = xelement.Element("PrivotecUpdate").Element("UpdateDescription").Value;

                var isup = xelement.Element("PrivotecUpdate").Element("IsUpdate").Value;
                var forceup = xelement.Element("PrivotecUpdate").Element("ForceUpdate").Value;
                var size = xelement.Element("PrivotecUpdate").Element("UpdateSize").Value;
                MD5Value = xelement.Element("PrivotecUpdate").Element("MD5Value").Value;
                TargetVersion = xelement.Element("PrivotecUpdate").Element("TargetVersion").Value;

                // bool.Parse accepts only "true" or "false" in any letter case; a value such as
                // "1" throws.
                IsUpdate = bool.Parse(isup);
                ForceUpdate = bool.Parse(forceup);
                // Parsed with "." as the decimal separator, whatever the machine's culture.
                UpdateSize = double.Parse(size, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                Helps.OutPut(ex.ToString());
                // Fields assigned before the failure, such as UpdateUrl, keep their values; only
                // the two flags are reset.
                IsUpdate = false;
                ForceUpdate = false;
            }
        }
    }
}
