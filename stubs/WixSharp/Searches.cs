// Stand-in for WixSharp, written for this project: WixSharp is served by no registry here.
// WiX util searches, which set bundle variables before Burn evaluates DetectCondition.
using System.Linq;
using System.Xml.Linq;

namespace WixSharp.Bootstrapper
{
    public abstract class UtilSearch
    {
        internal static readonly XNamespace Util = "http://schemas.microsoft.com/wix/UtilExtension";

        public string Variable { get; set; }
        /// <summary>"exists" or "value" (WiX's default)</summary>
        public string Result { get; set; }

        /// <summary>
        /// The element is named after the class without "Util", and each property that is set is
        /// written as the attribute of the same name.
        /// </summary>
        internal XElement ToXml()
        {
            return new XElement(Util + GetType().Name.Substring("Util".Length),
                GetType().GetProperties().Select(p => p.GetValue(this) == null ? null : new XAttribute(p.Name, p.GetValue(this))));
        }
    }

    public class UtilRegistrySearch : UtilSearch
    {
        /// <summary>HKLM, HKCU, HKCR or HKU</summary>
        public string Root { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        /// <summary>"yes" reads the 64-bit registry view.</summary>
        public string Win64 { get; set; }
    }

    public class UtilFileSearch : UtilSearch
    {
        public string Path { get; set; }
    }

    public class UtilDirectorySearch : UtilSearch
    {
        public string Path { get; set; }
    }
}
