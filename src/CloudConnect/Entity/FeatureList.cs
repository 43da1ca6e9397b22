/*
 * Reads one feature switch, Create_Public_Share, from a package response document. It defaults to
 * true. It turns false only when the matching feature has enable="0", or when enable has another
 * value and its first property child has value="0".
 */
using System.Xml;
using log4net;

namespace CloudConnect.Entity
{
    public class FeatureList
    {
        public bool Create_Public_Share = true;

        /// <summary>
        /// Absolute path, so it matches only when the document root is aaa.
        /// </summary>
        private const string createPublicSharePath = "/aaa/package/featurelist/feature[@name='Create_Public_Share']";

        private static log4net.ILog log = LogManager.GetLogger("FeatureList");

        public FeatureList(XmlDocument xdoc) 
        {
            XmlNodeList featurelist = xdoc.SelectNodes(createPublicSharePath);
            if (featurelist != null && featurelist.Count > 0)
            {
                string _flag = null;
                try
                {
                    // A missing enable attribute throws into the outer catch, which leaves the
                    // flag true and skips the property check.
                    _flag = featurelist.Item(0).Attributes["enable"].Value;
                    if (_flag == "0") 
                        Create_Public_Share = false;
                    else {

                        try
                        {
                            // A missing property child or value attribute is caught, and the flag
                            // stays true.
                            _flag = featurelist.Item(0).SelectSingleNode("property").Attributes["value"].Value;
                            if (_flag == "0")
                                Create_Public_Share = false;
                        }
                        catch { }
                    }
                }
                catch { }
            }
        }
    }
}
