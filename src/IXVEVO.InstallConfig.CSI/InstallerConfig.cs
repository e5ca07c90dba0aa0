/*
 * Builds every configuration section in the constructor from one XML document. Read and ReadAll
 * map attributes onto same-named properties, child lists are attached afterwards, condition
 * references are resolved against SystemConditionItems, PDUs are assembled with their actions,
 * listed files are checked by MD5, and localized names are filled in. Absent sections still give
 * lists, because Children turns a missing parent into an empty sequence. Order matters:
 * SystemConditionItems must exist before Conditions runs. Any load, parse or conversion failure
 * throws out of the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Linq;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.PDUObjects.CSI;

namespace IXVEVO.InstallConfig.CSI
{
    /// <summary>
    /// The installer's configuration, read from InstallerConfig.xml: attributes are named like the properties.
    /// </summary>
    public class InstallerConfig : IInstallerConfig
    {
        private readonly ILogger m_logger;
        private readonly IStringLookup m_stringLookup;

        public InstallerConfig(ILogger logger, IStringLookup stringLookup, string configFile)
        {
            m_logger = logger;
            m_stringLookup = stringLookup;
            // Logged before loading, so a file that fails to load still leaves its path in the
            // log.
            m_logger.LogInfo("Reading " + configFile, LogCat.InstallManager);
            // XDocument.Load throws on a missing or malformed file, and nothing here catches it.
            XElement root = XDocument.Load(configFile).Root;

            // Read maps attributes only, so Models is attached in the next step; an absent
            // ProductInfo element still yields a default object rather than null.
            ProductInfo = Read<ProductInformationData>(root.Element("ProductInfo"));
            ProductInfo.Models = ReadAll<ModelItem>(root.Element("ProductInfo"), "Model");
            InstallationInfo = Read<InstallationInfoData>(root.Element("InstallationInfo"));
            InstallationInfo.HelpLaunchItems = ReadAll<LaunchActionItem>(root.Element("InstallationInfo"), "HelpLaunchItem");
            NavPageItems = ReadAll<NavigationPageItem>(root.Element("NavigationPages"), "NavigationPageItem");
            ConnectionItems = ReadAll<ConnectionItem>(root.Element("Connections"), "ConnectionItem");
            PDUEngineItems = ReadAll<PDUEngineItem>(root.Element("PDUEngines"), "PDUEngineItem");
            // Read before SystemCheckConditions below, because Conditions looks names up in this
            // list.
            SystemConditionItems = ReadAll<SystemConditionItem>(root.Element("SystemConditions"), "SystemConditionItem");

            // When this element is absent, all three condition lists come out empty.
            XElement checks = root.Element("SystemCheckConditions");
            SystemCheckConditions = new SystemCheckConditions
            {
                BlockCondtions = Conditions(checks, "BlockCondition"),
                SupportedConditions = Conditions(checks, "SupportedCondition"),
                MinimumOnlyConditions = Conditions(checks, "MinimumOnlyCondition")
            };

            PDUItems = new List<InstallablePDU>();
            foreach (XElement element in Children(root.Element("PDUs"), "InstallablePDU"))
            {
                InstallablePDU pdu = Read<InstallablePDU>(element);
                // Dependency names come from the Name attribute of each DependentUponPDU child; a
                // child without that attribute adds a null entry.
                pdu.DependentUponPDU = Children(element, "DependentUponPDU").Select(d => (string)d.Attribute("Name")).ToList();
                // Each action stays null when its element is absent.
                pdu.InstallAction = ReadAction(element.Element("InstallAction"));
                pdu.CleanupAction = ReadAction(element.Element("CleanupAction"));
                pdu.UninstallAction = ReadAction(element.Element("UninstallAction"));
                pdu.UninstallPrintQueueAction = ReadAction(element.Element("UninstallPrintQueueAction"));
                pdu.PostInstallActions = ReadAll<PDUEngineActionItem>(element, "PostInstallAction");
                // Set once, with the locale current at construction; UpdateLocStrings relabels
                // only pages and help items, so PDU names keep this locale.
                pdu.LocalizedName = Localize(pdu.LocalizationKey);
                PDUItems.Add(pdu);
            }

            // Listed files are named relative to the configuration file's folder; GetFullPath
            // first resolves a relative configFile against the current directory.
            ValidationErrorMessage = Validate(root.Element("ValidatedFiles"), Path.GetDirectoryName(Path.GetFullPath(configFile)));
            // Runs last, once NavPageItems and HelpLaunchItems exist; ReadAll makes both lists,
            // even when empty.
            UpdateLocStrings();
        }

        public ProductInformationData ProductInfo { get; private set; }
        public InstallationInfoData InstallationInfo { get; private set; }
        public List<NavigationPageItem> NavPageItems { get; private set; }
        public List<PDUEngineItem> PDUEngineItems { get; private set; }
        public List<InstallablePDU> PDUItems { get; private set; }
        public List<ConnectionItem> ConnectionItems { get; private set; }
        public List<SystemConditionItem> SystemConditionItems { get; private set; }
        public SystemCheckConditions SystemCheckConditions { get; private set; }
        public string ValidationErrorMessage { get; private set; }

        /// <summary>
        /// Set the LocalizedName of the navigation pages and help items from their keys, in the current locale.
        /// </summary>
        public void UpdateLocStrings()
        {
            // Uses whatever locale the string lookup holds at call time, so set NewLocale first to
            // relabel; a key found in neither locale sets null.
            foreach (NavigationPageItem page in NavPageItems)
            {
                page.LocalizedName = Localize(page.LocalizationKey);
            }
            foreach (LaunchActionItem help in InstallationInfo.HelpLaunchItems)
            {
                help.LocalizedName = Localize(help.LocalizationKey);
            }
        }

        private string Localize(string key)
        {
            // A null key is skipped because the lookup's dictionaries throw ArgumentNullException
            // on a null key.
            return key == null ? null : m_stringLookup.GetString(key);
        }

        /// <summary>
        /// The conditions the elements name, looked up among the SystemConditionItems.
        /// </summary>
        private List<SystemConditionItem> Conditions(XElement parent, string name)
        {
            // References keep element order and point at the same objects held in
            // SystemConditionItems; names compare case-sensitively, the first item with a name
            // wins, and an unknown name is dropped silently, so a BlockCondition named "X" with no
            // such item adds nothing.
            return Children(parent, name)
                .Select(e => SystemConditionItems.FirstOrDefault(c => c.Name == (string)e.Attribute("Name")))
                .Where(c => c != null)
                .ToList();
        }

        /// <summary>
        /// A message naming each listed file that is missing or whose MD5 differs; null when all match.
        /// </summary>
        private string Validate(XElement validatedFiles, string folder)
        {
            var problems = new List<string>();
            // Without a ValidatedFiles element nothing is checked and the result is null.
            foreach (XElement file in Children(validatedFiles, "File"))
            {
                string name = (string)file.Attribute("Name");
                string path = Path.Combine(folder, name);
                if (!File.Exists(path))
                {
                    problems.Add("The file " + name + " is missing.");
                }
                else if (!string.Equals(Md5(path), (string)file.Attribute("MD5"), StringComparison.OrdinalIgnoreCase))
                {
                    // Md5 yields uppercase hex, so the comparison ignores case; an absent MD5
                    // attribute reads as null, never matches, and marks that file as damaged.
                    problems.Add("The file " + name + " is damaged (its MD5 differs).");
                }
            }
            foreach (string problem in problems)
            {
                m_logger.LogWarning(problem, LogCat.InstallManager);
            }
            // Problems are joined by spaces, so two give "The file a.dll is missing. The file
            // b.dll is damaged (its MD5 differs)."; each was also logged as a warning above.
            return problems.Count == 0 ? null : string.Join(" ", problems);
        }

        private static string Md5(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                // The 16 hash bytes print as "0A-FF-..." and lose their dashes, giving 32
                // uppercase hex characters; the using blocks dispose the hash object and close the
                // file.
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }

        private static PDUEngineActionItem ReadAction(XElement element)
        {
            // Returns null for an absent element, where Read would return a default object.
            return element == null ? null : Read<PDUEngineActionItem>(element);
        }

        private static IEnumerable<XElement> Children(XElement parent, string name)
        {
            // A null parent gives an empty sequence, which is why missing sections read as empty
            // lists instead of throwing.
            return parent == null ? Enumerable.Empty<XElement>() : parent.Elements(name);
        }

        private static List<T> ReadAll<T>(XElement parent, string name) where T : new()
        {
            // Keeps document order and takes only children with the given name; other children are
            // ignored.
            return Children(parent, name).Select(Read<T>).ToList();
        }

        /// <summary>
        /// A new T with each property set from the attribute of the same name (string, bool, int or enum).
        /// </summary>
        private static T Read<T>(XElement element) where T : new()
        {
            var item = new T();
            // A null element yields a default-constructed T, so an absent single section still
            // produces an object.
            if (element == null)
            {
                return item;
            }
            foreach (XAttribute attribute in element.Attributes())
            {
                // GetProperty matches the public property name case-sensitively; an attribute with
                // no such property is skipped.
                PropertyInfo property = typeof(T).GetProperty(attribute.Name.LocalName);
                if (property == null)
                {
                    continue;
                }
                Type type = property.PropertyType;
                // Enums parse by member name, case-sensitively, and also accept a numeric string;
                // other types go through Convert.ChangeType with the invariant culture, so "30"
                // becomes 30 for an int. A value that cannot convert throws and aborts the whole
                // constructor.
                object value = type.IsEnum
                    ? Enum.Parse(type, attribute.Value)
                    : Convert.ChangeType(attribute.Value, type, CultureInfo.InvariantCulture);
                property.SetValue(item, value);
            }
            return item;
        }
    }
}
