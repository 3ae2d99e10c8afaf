/*
 * Defines the XML shape of a mod installer config, and loads, saves and orders it. ModConfig is
 * the root. Read deserializes a file through XmlSerializeUtil and hands the result to
 * ModConfigEx.Sort, which sorts install steps and each group's plugins by name unless their Order
 * is Explicit. Save writes the config back with the xsi prefix declared. The nested classes map
 * elements and attributes: steps hold plugin groups, groups hold plugins, plugins list files and
 * carry condition flags, and steps and conditional patterns refer to those flags by name through
 * flag dependencies. FindModFiles separately gathers the files of a mod directory and leaves the
 * config file out.
 */
using System;
using System.Collections.Generic;
using Common;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace MHW.Mod
{
    /// <summary>
    /// A named flag: the name is an attribute and the FlagState is the element's text content
    /// rather than a second attribute.
    /// </summary>
    public class ConditionalFlag
    {

        /// <summary>
        /// XmlSerializer needs a parameterless constructor; it starts from a null name and Off, and
        /// the XML then overwrites both.
        /// </summary>
        public ConditionalFlag()
            : this(null, FlagState.Off)
        {
        }

        public ConditionalFlag(string name,FlagState value) {
            this.Name = name;
            this.Value = value;
        }

        [XmlAttribute("name")]
        public String Name { get; set; }

        [XmlText]
        public FlagState Value { get; set; }

    }

    /// <summary>
    /// A name/value test on a flag, with both parts written as attributes; InstallStep.Visible and
    /// ModDependencies hold lists of these.
    /// </summary>
    public class FlagDependency
    {

        public FlagDependency()
            : this(null, FlagState.Off)
        {
        }

        public FlagDependency(string name, FlagState value)
        {
            this.Name = name;
            this.Value = value;

        }

        [XmlAttribute("name")]
        public String Name { get; set; }

        [XmlAttribute("value")]
        public FlagState Value { get; set; }


    }

    public class FileDependency
    {
        [XmlAttribute("state")]
        public ModState State { get; set; }

        [XmlAttribute("file")]
        public String File { get; set; }
    }

    /// <summary>
    /// Wraps the installStep elements; its Order value decides whether ModConfigEx.Sort reorders
    /// them.
    /// </summary>
    public class InstallStepGruop:IOrder
    {
        public InstallStepGruop() {
            // Explicit is the starting value, so Sort keeps steps in file order unless Order is
            // changed after construction.
            this.Order = ModOrder.Explicit;
        }

        /// <summary>
        /// Zero when Items is null, so callers can loop with Count and the indexer without checking
        /// the list first.
        /// </summary>
        public int Count
        {
            get
            {
                if (Items != null) {
                    return Items.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Null when Items is null; with a list, an index outside 0..Count-1 throws
        /// ArgumentOutOfRangeException as List does.
        /// </summary>
        public InstallStep this[int index] {
            get {
                if (Items != null)
                {
                    return Items[index];
                }
                return null;
            }
        }

        

        /// <summary>
        /// No wrapper element: each installStep element sits directly inside installSteps.
        /// </summary>
        [XmlElement(ElementName = "installStep", Type = typeof(InstallStep))]
        public List<InstallStep> Items { get; set; }

    }

    public class InstallStep
    {

        [XmlAttribute("name")]
        public String Name { get; set; }

        /// <summary>
        /// Order 2 here and Order 1 on Visible mean the visible element is written before
        /// optionalFileGroups; Name stays an attribute.
        /// </summary>
        [XmlArray("optionalFileGroups", Order = 2)]
        [XmlArrayItem(ElementName = "group", Type = typeof(PluginGroup))]
        public List<PluginGroup> OptionalFileGroups { get; set; }

        [XmlArray("visible",Order=1)]
        [XmlArrayItem("flagDependency")]
        public List<FlagDependency> Visible { get; set; }
    }

    /// <summary>
    /// Wraps one PluginType as a name attribute so a plugin can carry several type tags; the
    /// parameterless constructor picks Optional.
    /// </summary>
    public class TypeDescriptor {

        public TypeDescriptor()
            : this(PluginType.Optional)
        {
        }

        public TypeDescriptor(PluginType name) {
            this.Name = name;
        }

        [XmlAttribute("name")]
        public PluginType Name { get; set; }
    }

    public class ModPlugins : IOrder {


        public ModPlugins() {
            // Explicit by default, so ModConfigEx.Sort leaves plugins in their listed order.
            this.Order = ModOrder.Explicit;
        }

        public int Count
        {
            get
            {
                if (Items != null)
                {
                    return Items.Count;
                }
                return 0;
            }
        }

        public ModPlugin this[int index]
        {
            get
            {
                if (Items != null)
                {
                    return Items[index];
                }
                return null;
            }
        }

        [XmlElement(ElementName = "plugin", Type = typeof(ModPlugin))]
        public List<ModPlugin> Items { get; set; }
    }

    public class ModPlugin
    {

        /// <summary>
        /// Returns Name, so a plugin shows up by name wherever ToString is used.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        [XmlAttribute("name")]
        public String Name { get; set; }

        [XmlElement("description", Order = 1)]
        public CData Description { get; set; }

        [XmlElement("image", Order = 2)]
        public PreviewImage Image { get; set; }

        /// <summary>
        /// The element name picks the concrete class: file becomes ModFileItem and folder becomes
        /// ModFolderItem.
        /// </summary>
        [XmlArray("files", Order = 3)]
        [XmlArrayItem(ElementName = "file", Type = typeof(ModFileItem))]
        [XmlArrayItem(ElementName = "folder", Type = typeof(ModFolderItem))]
        public List<IFileItem> Files;

        [XmlArray("conditionFlags", Order = 4)]
        [XmlArrayItem("flag")]
        public List<ConditionalFlag> ConditionFlags { get; set; }

        [XmlArray("typeDescriptor", Order = 5)]
        [XmlArrayItem("type")]
        public List<TypeDescriptor> TypeDescriptor { get; set; }

        /// <summary>
        /// With no typeDescriptor element a plugin counts only as Optional. With a list, any entry
        /// equal to type gives true, so an empty list matches nothing, not even Optional. Example:
        /// entries Required and Recommended give true for both and false for Optional.
        /// </summary>
        public bool IsPluginType(PluginType type) {
            if (TypeDescriptor == null) {
                return type == PluginType.Optional;
            }
            foreach (var item in TypeDescriptor)
            {
                if(item.Name == type){
                    return true;
                }
            }
            return false;
        }
    }




    /// <summary>
    /// One selectable group, holding its SelectType and its plugins; GroupSetting turns these into
    /// per-plugin states.
    /// </summary>
    public class PluginGroup
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("type")]
        public SelectType Type { get; set; }

        [XmlElement("plugins")]
        public ModPlugins Plugins { get; set; }




    }


    /// <summary>
    /// Root element config. XmlSerializer builds it through the parameterless constructor, so the
    /// constructor's defaults remain for any element the file leaves out.
    /// </summary>
    [XmlRoot("config")]
    public class ModConfig
    { 

        /// <summary>
        /// Name of the config file inside a mod folder; FindModFiles removes it from the collected
        /// list.
        /// </summary>
        public const string XML_NAME = "ModuleConfig.xml";

        /// <summary>
        /// Any exception during writing is caught and reported as false; nothing is thrown to the
        /// caller.
        /// </summary>
        public bool Save(String path) {
            try
            {

                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                // Declaring this prefix makes the schema location attribute come out as
                // xsi:noNamespaceSchemaLocation.
                namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");

                XmlSerializeUtil.Serializer(this, path, namespaces);
                return true;
            }
            catch { 
                return false;
            }
        }

        /// <summary>
        /// Deserializes, then sorts. An exception from either step makes the result null, so
        /// callers check for null instead of catching.
        /// </summary>
        public static ModConfig Read(string path) {
            try
            {
                var config = XmlSerializeUtil.DeserializeFormFile<ModConfig>(path);
                ModConfigEx.Sort(config);
                return config;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Defaults for a fresh config: a placeholder name, version 1.0 with code 1, an empty
        /// author and the schema location.
        /// </summary>
        public ModConfig()
        {
            Name = "未命名";
            Version = "1.0";
            VersionCode = 1;
            Author = "";
            _namespace = "http://qconsulting.ca/fo3/ModConfig5.0.xsd";
        }
        /// <summary>
        /// Schema location attribute in the XML Schema instance namespace, written with the xsi
        /// prefix that Save declares.
        /// </summary>
        [XmlAttribute("noNamespaceSchemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public String _namespace { get; set; }

        /// <summary>
        /// Order values 0 to 10 fix the sequence of child elements, both when the config is written
        /// and when it is read.
        /// </summary>
        [XmlElement("moduleId", Order = 0)]
        public int Id { get; set; }

        [XmlElement("moduleName", Order = 1)]
        public CData Name { get; set; }

        [XmlElement("Version", Order = 2)]
        public String Version { get; set; }

        [XmlElement("VersionCode", Order = 3)]
        public int VersionCode { get; set; }

        [XmlElement("Author", Order = 4)]
        public CData Author { get; set; }

        [XmlElement("description", Order = 5)]
        public CData Description { get; set; }

        [XmlElement("moduleImage", Order = 6)]
        public PreviewImage ModuleImage { get; set; }

        [XmlArray("moduleDependencies", Order = 7)]
        [XmlArrayItem(ElementName = "fileDependency", Type = typeof(FileDependency))]
        public List<FileDependency> MoudleDependencies { get; set; }

        /// <summary>
        /// As in ModPlugin.Files, file and folder elements map to ModFileItem and ModFolderItem.
        /// </summary>
        [XmlArray("requiredInstallFiles", Order = 8)]
        [XmlArrayItem(ElementName = "file", Type = typeof(ModFileItem))]
        [XmlArrayItem(ElementName = "folder", Type = typeof(ModFolderItem))]
        public List<IFileItem> RequiredInstallFiles { get; set; }

        [XmlElement("installSteps", Order = 9)]
        public InstallStepGruop InstallSteps { get; set; }

        [XmlElement("conditionalFileInstalls", Order = 10)]
        public ConditionalFileInstall ConditionalFileInstalls { get; set; }


        //不参与序列化
        [XmlIgnore]
        public List<string> Files { get; set; }
        [XmlIgnore]
        public string InstallFile { get; set; }
        [XmlIgnore]
        public string TempDir { get; set; }

        /// <summary>
        /// Fills Files with what PathEx.FindFiles finds under dir, reusing any existing list, so an
        /// earlier result is replaced rather than appended to.
        /// </summary>
        public void FindModFiles(string dir)
        {
            if (Files == null)
            {
                Files = new List<string>();
            }
            else
            {
                Files.Clear();
            }
            
            PathEx.FindFiles(Files, dir, "");

            // List.Remove drops only the first entry equal to XML_NAME by exact string match, so
            // the config file is excluded only when FindFiles lists it under exactly that string.
            Files.Remove(XML_NAME);

        }
    


    }


    class ModConfigEx
    {

        /// <summary>
        /// Sorts install steps, then the plugins of each group, by name with a case-insensitive
        /// culture comparison; anything whose Order is Explicit keeps its order. Example: names b,
        /// A, c become A, b, c. List.Sort is unstable, so names that differ only in case may end up
        /// in either order.
        /// </summary>
        public static void Sort(ModConfig config)
        {

            if (config.InstallSteps != null &&config.InstallSteps.Order != ModOrder.Explicit) {
                if (config.InstallSteps.Items != null)
                {

                    config.InstallSteps.Items.Sort((InstallStep o1, InstallStep o2) =>
                    {
                        return string.Compare(o1.Name, o2.Name, true);
                    });
                }
            }
            if (config.InstallSteps != null)
            {
                foreach (var step in config.InstallSteps.Items)
                {
                    if (step.OptionalFileGroups != null)
                    {
                        foreach (var item in step.OptionalFileGroups)
                        {
                            // Each group is judged by its own Plugins.Order, independently of
                            // whether the steps above were sorted.
                            if (item.Plugins != null && item.Plugins.Order != ModOrder.Explicit)
                            {
                                item.Plugins.Items.Sort(
                                    (ModPlugin o1, ModPlugin o2) =>
                                    {
                                        return string.Compare(o1.Name, o2.Name, true);
                                    }
                                    );
                            }
                        }
                    }
                }
            }
           
            

        }
    }

    /// <summary>
    /// Holds the patterns list; each pattern pairs flag dependencies with the files attached to
    /// them.
    /// </summary>
    public class ConditionalFileInstall
    {
        [XmlArray("patterns")]
        [XmlArrayItem("pattern")]
        public List<ConditionalPattern> Patterns;
    }

    public class ModDependencies
    {
        public ModDependencies()
        {
            // And is used when the XML has no operator attribute, because the serializer keeps the
            // constructor's value.
            this.Operator = ModOperator.And;
        }

        [XmlAttribute("operator")]
        public ModOperator Operator;

        /// <summary>
        /// flagDependency elements sit directly inside dependencies, with no wrapper element.
        /// </summary>
        [XmlElement(ElementName = "flagDependency", Type = typeof(FlagDependency))]
        public List<FlagDependency> FlagDependencies;
    }

    public class ConditionalPattern
    {
        /// <summary>
        /// dependencies is written before files.
        /// </summary>
        [XmlElement("dependencies", Order = 1)]
        public ModDependencies Dependencies;

        [XmlArray("files", Order = 2)]
        [XmlArrayItem(ElementName = "file", Type = typeof(ModFileItem))]
        [XmlArrayItem(ElementName = "folder", Type = typeof(ModFolderItem))]
        public List<IFileItem> Files;
    }

}
