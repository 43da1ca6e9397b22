/*
 * Holds the subscription package details: limits and expiry from the token response, and used and
 * total space from a later info response. The constructor builds a FeatureList from the same
 * document. It then reads display, maxbackuppc, expire and sharegroup under the root's package
 * element, and throws if any of them is absent. updateInfo turns megabyte counts into readable
 * size strings through SizeStrFromLength and replaces expire.
 */
using System;
using System.Xml;
using log4net;

namespace CloudConnect.Entity
{
    public class PackageInfo
    {
        public string maxBackupPC = "0";
        public string maxFileSize = "512";
        public string packageDisplay = "";
        public string expire = "";
        public string sharegroup = "";
        public string totalSpace = "";
        public string spaceUsed = "";
        public FeatureList featureList = null;

        private static log4net.ILog log = LogManager.GetLogger("PackageInfo");

        public PackageInfo(XmlDocument xdoc)
        {
            featureList = new FeatureList(xdoc);
            XmlNode packageNode = xdoc.DocumentElement.SelectSingleNode("package");
            this.packageDisplay = packageNode.SelectNodes("display").Item(0).InnerText;
            this.maxBackupPC = packageNode.SelectNodes("maxbackuppc").Item(0).InnerText;
            this.expire = packageNode.SelectNodes("expire").Item(0).InnerText;
            this.sharegroup = packageNode.SelectNodes("sharegroup").Item(0).InnerText;
            log.Info("requesttoken response packageDisplay = " + this.packageDisplay);
            log.Info("requesttoken response maxBackupPC = " + this.maxBackupPC);
            log.Info("requesttoken response expire = " + this.expire);
            log.Info("requesttoken response sharegroup = " + this.sharegroup);
        }

        public void updateInfo(XmlDocument ydom)
        {
            // Selected from the document node, so the root must be getinfo. An empty node list
            // makes Item(0) return null, and the next member access throws.
            XmlNodeList inforesultNodeList = ydom.SelectNodes("getinfo");
            XmlNodeList packageNodeList = inforesultNodeList.Item(0).SelectNodes("package");
            // Both capacities arrive in megabytes and are multiplied by 1048576 to get bytes
            // before formatting.
            spaceUsed = SizeStrFromLength(System.Convert.ToInt64(inforesultNodeList.Item(0).SelectNodes("usedcapacity").Item(0).InnerText) * 1048576);
            totalSpace = SizeStrFromLength(System.Convert.ToInt64(packageNodeList.Item(0).SelectNodes("capacity").Item(0).InnerText) * 1048576);
            expire = packageNodeList.Item(0).SelectNodes("expire").Item(0).InnerText;
        }

        /// <summary>
        /// Each threshold is a strict greater-than, so exactly 1024 bytes gives "1024 Byte" and
        /// exactly 1048576 gives "1,024 KB". The format rounds to a whole number with culture group
        /// separators. For example, 3000 MB is 3145728000 bytes, which is above 1073741824, so it
        /// becomes 2.93 GB and prints "3 GB".
        /// </summary>
        private string SizeStrFromLength(Int64 length) {
            float freal = length;
            if (length > 1099511627776) { return String.Format("{0:#,0}", freal / 1099511627776) + " TB"; }
            else if (length > 1073741824) { return String.Format("{0:#,0}", freal / 1024 / 1024 / 1024) + " GB"; }
            else if (length > 1048576) { return String.Format("{0:#,0}", freal / 1024 / 1024) + " MB"; }
            else if (length > 1024) { return String.Format("{0:#,0}", freal / 1024) + " KB"; }
            else { return Convert.ToString(length) + " Byte"; }        
        }
    }

}
