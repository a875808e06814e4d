// Stand-in for WixSharp, written for this project: WixSharp is served by no registry here.
// The packages of a bundle's chain, with only the members that Program sets.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace WixSharp.Bootstrapper
{
    public abstract class Package
    {
        /// <summary>
        /// The Id is the file name, with '-' replaced by '_', unless another is given.
        /// </summary>
        protected Package(string sourceFile)
        {
            SourceFile = sourceFile;
            Id = sourceFile.Split('\\', '/').Last().Replace('-', '_');
        }

        public string SourceFile { get; set; }
        public string Id { get; set; }
        public bool? Compressed { get; set; }

        internal abstract XElement ToXml();

        protected XElement Element(string name, params object[] content)
        {
            return new XElement(Bundle.Wix + name,
                new XAttribute("Id", Id), new XAttribute("SourceFile", SourceFile), YesNo("Compressed", Compressed), content);
        }

        protected static XAttribute YesNo(string name, bool? value)
        {
            return value == null ? null : new XAttribute(name, value.Value ? "yes" : "no");
        }

        protected static XAttribute Optional(string name, string value)
        {
            return value == null ? null : new XAttribute(name, value);
        }

        /// <summary>
        /// Splits "A=B;C=D" into pairs at each ';' and at the first '=' of each.
        /// </summary>
        internal static IEnumerable<string[]> Pairs(string definitions)
        {
            return (definitions ?? "").Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(d => d.Split(new[] { '=' }, 2))
                .Select(p => new[] { p[0].Trim(), p.Length > 1 ? p[1].Trim() : "" });
        }
    }

    public class ExePackage : Package
    {
        public ExePackage(string sourceFile) : base(sourceFile)
        {
        }

        public string InstallCommand { get; set; }
        public string RepairCommand { get; set; }
        public string UninstallCommand { get; set; }
        public string DetectCondition { get; set; }

        internal override XElement ToXml()
        {
            return Element("ExePackage", Optional("InstallCommand", InstallCommand), Optional("RepairCommand", RepairCommand),
                Optional("UninstallCommand", UninstallCommand), Optional("DetectCondition", DetectCondition));
        }
    }

    public class MsiPackage : Package
    {
        public MsiPackage(string sourceFile) : base(sourceFile)
        {
        }

        public bool? Permanent { get; set; }
        public bool? Vital { get; set; }
        public bool? DisplayInternalUI { get; set; }
        /// <summary>"Attribute=value;..." written as attributes of the MsiPackage element.</summary>
        public string AttributesDefinition { get; set; }
        /// <summary>"Property=value;..." written as MsiProperty elements.</summary>
        public string MsiProperties { get; set; }

        internal override XElement ToXml()
        {
            return Element("MsiPackage", YesNo("Permanent", Permanent), YesNo("Vital", Vital),
                YesNo("DisplayInternalUI", DisplayInternalUI),
                Pairs(AttributesDefinition).Select(p => new XAttribute(p[0], p[1])),
                Pairs(MsiProperties).Select(p => new XElement(Bundle.Wix + "MsiProperty",
                    new XAttribute("Name", p[0]), new XAttribute("Value", p[1]))));
        }
    }
}
