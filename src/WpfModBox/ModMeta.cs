/*
 * Mod metadata kept in an INI file and converted to the installer model. ModBase holds the fields
 * shared by a mod and its options, ModOption adds a group name, and ModMeta adds identity, type,
 * model and two group maps of options. At each level, Write and Read handle their own keys and
 * then call the base, all under one INI section. Parse reads section main and rejects a missing
 * file or a missing title, Write(iniFile) rewrites the file from scratch, and ToModConfig turns
 * the groups into installer plugin groups.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WpfModBox
{
    /// <summary>
    /// Fields common to a mod and to each of its options; ToModConfig uses ZipPath as the source
    /// and ToPath as the destination of a folder item.
    /// </summary>
    public class ModBase
    {
        public string Title
        {
            get;
            set;
        }

        public string Desc
        {
            get;
            set;
        }

        public string Preview
        {
            get;
            set;
        }

        public string ZipPath
        {
            get;
            set;
        }

        public string ToPath
        {
            get;
            set;
        }

        public bool Enable
        {
            get;
            set;
        }

        /// <summary>
        /// ZipPath starts empty, not null, which matches the empty default Read uses for the path
        /// key.
        /// </summary>
        public ModBase()
        {
            ZipPath = "";
        }

        public virtual void Write(string name, string iniFile)
        {
            IniHelper.Write(name, "title", Title, iniFile);
            IniHelper.Write(name, "desc", Desc, iniFile);
            IniHelper.Write(name, "preview", Preview, iniFile);
            IniHelper.Write(name, "path", ZipPath, iniFile);
            IniHelper.Write(name, "topath", ToPath, iniFile);
            // The enable key is written only when true, and Read treats a missing value as false,
            // so a true written earlier stays in the file unless the file is deleted first.
            if (Enable)
            {
                IniHelper.Write(name, "enable", "true", iniFile);
            }
        }

        public virtual void Read(string name, string iniFile)
        {
            Title = IniHelper.Read(name, "title", null, iniFile);
            Desc = IniHelper.Read(name, "desc", null, iniFile);
            Preview = IniHelper.Read(name, "preview", null, iniFile);
            ZipPath = IniHelper.Read(name, "path", "", iniFile);
            ToPath = IniHelper.Read(name, "topath", null, iniFile);
            // Only the exact lowercase string true enables; True or 1 read as false.
            Enable = "true" == IniHelper.Read(name, "enable", "", iniFile);
        }
    }

    /// <summary>
    /// One option inside a ModMeta; Group is the dictionary key it is filed under, and ModMeta.Read
    /// uses it to detect the end of the option sections.
    /// </summary>
    public class ModOption : ModBase
    {
        public string Group
        {
            get;
            set;
        }

        public ModOption()
        {
        }

        public override void Write(string name, string iniFile)
        {
            IniHelper.Write(name, "group", Group, iniFile);
            base.Write(name, iniFile);
        }

        public override void Read(string name, string iniFile)
        {
            // Read with a null default; ModMeta.Read treats a null Group as the end of the list.
            Group = IniHelper.Read(name, "group", null, iniFile);
            base.Read(name, iniFile);
        }
    }

    public class ModMeta : ModBase
    {
        public int Index
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public string Author
        {
            get;
            set;
        }

        /// <summary>
        /// Optional groups keyed by group name; ToModConfig turns each into a SelectAny group.
        /// </summary>
        public Dictionary<string, System.Collections.Generic.List<ModOption>> Options
        {
            get;
            set;
        }

        /// <summary>
        /// Required groups keyed by group name; ToModConfig turns each into a SelectExactlyOne
        /// group placed before the optional ones.
        /// </summary>
        public Dictionary<string, List<ModOption>> Requires
        {
            get;
            set;
        }

        public string InstallSource
        {
            get;
            set;
        }

        public string ModDir
        {
            get;
            set;
        }

        public bool isInstalled
        {
            get;
            set;
        }

        public string Model
        {
            get;
            set;
        }

        public string TargetModel
        {
            get;
            set;
        }

        /// <summary>
        /// 模组的唯一id，建议某个选择模型后id是固定的
        /// </summary>
        public int ModID
        {
            get;
            set;
        }

        /// <summary>
        /// meta/files.txt
        /// </summary>
        public List<string> Files
        {
            get;
            set;
        }

        /// <summary>
        /// mod类型
        /// </summary>
        public ModType Type
        {
            get;
            set;
        }
        /// <summary>
        /// 如果不为空优先使用它，一般用于自定义模组
        /// </summary>
        public string TypeName
        {
            get;
            set;
        }

        /// <summary>
        /// Starts with type NULL, version 1.0 and empty group maps, so Read can add to the maps
        /// directly.
        /// </summary>
        public ModMeta()
        {
            Type = ModType.NULL;
            Version = "1.0";
            Options = new Dictionary<string, List<ModOption>>();
            Requires = new Dictionary<string, List<ModOption>>();
        }

        /// <summary>
        /// Records where the mod was installed from and its folder; ToModConfig later puts
        /// InstallSource into InstallFile.
        /// </summary>
        public void Init(string installSource, string modDir, bool isInstalled)
        {
            InstallSource = installSource;
            ModDir = modDir;
            this.isInstalled = isInstalled;
        }

        /// <summary>
        /// A non-empty TypeName overrides the name looked up from Type.
        /// </summary>
        public string GetTypeName()
        {
            if (!string.IsNullOrEmpty(TypeName))
            {
                return TypeName;
            }
            return ModTypeEx.GetName(Type);
        }

        /// <summary>
        /// TargetModel wins if set, otherwise Model if it is set and has no semicolon, otherwise
        /// null. Example: with TargetModel empty, Model a;b gives null and Model a gives a.
        /// </summary>
        public string GetModel()
        {
            if (!string.IsNullOrEmpty(TargetModel))
            {
                return TargetModel;
            }
            if (!string.IsNullOrEmpty(Model) && !Model.Contains(";"))
            {
                return Model;
            }
            return null;
        }

        public override void Write(string name, string iniFile)
        {
            // Type is stored by its enum name so Read can parse it back with Enum.Parse.
            IniHelper.Write(name, "type", Type.ToString(), iniFile);
            IniHelper.Write(name, "id", ModID + "", iniFile);
            IniHelper.Write(name, "version", Version, iniFile);
            IniHelper.Write(name, "author", Author, iniFile);
            IniHelper.Write(name, "typeName", TypeName, iniFile);
            // Model and targetModel are skipped only when null; after a Read they default to empty
            // and are then written back as empty values.
            if (Model != null)
            {
                IniHelper.Write(name, "model", Model, iniFile);
            }
            if (TargetModel != null)
            {
                IniHelper.Write(name, "targetModel", TargetModel, iniFile);
            }
            base.Write(name, iniFile);
            // Options from all groups are numbered in one run, option1, option2 and on, in the
            // dictionary's enumeration order, and each option writes its own group so Read can
            // rebuild the grouping. Example: group A with two options and group B with one give
            // option1 and option2 in A and option3 in B.
            int index = 1;
            foreach (var group in Options.Keys)
            {
                var opts = Options[group];
                foreach (var opt in opts)
                {
                    string key = "option" + index;
                    opt.Write(key, iniFile);
                    index++;
                }
            }

            // Required options use their own counter and the required prefix, starting again at 1.
            index = 1;
            foreach (var key in Requires.Keys)
            {
                var opts = Requires[key];
                foreach (var opt in opts)
                {
                    string k = "required" + index;
                    opt.Write(k, iniFile);
                    index++;
                }
            }
        }

        public override void Read(string name, string iniFile)
        {
            // Defaults apply when a key is absent: version 1.0, author Unknown, and empty model
            // and target model.
            Version = IniHelper.Read(name, "version", "1.0", iniFile);
            Author = IniHelper.Read(name, "author", "Unknown", iniFile);
            Model = IniHelper.Read(name, "model", "", iniFile);
            TargetModel = IniHelper.Read(name, "targetModel", "", iniFile);
            TypeName = IniHelper.Read(name, "typeName", null, iniFile);
            string value = IniHelper.Read(name, "id", null, iniFile);
            if (value != null)
            {
                // An id that is present but not numeric becomes 0, because TryParse sets n to 0 on
                // failure; a missing id leaves ModID unchanged.
                int.TryParse(value, out var n);
                ModID = n;
            }
            value = IniHelper.Read(name, "type", null, iniFile);
            if (value != null)
            {
                try
                {
                    // A name outside the enum throws and falls back to NULL; Enum.Parse here is
                    // case-sensitive and also accepts numeric strings.
                    Type = (ModType)Enum.Parse(typeof(ModType), value);
                }
                catch
                {
                    Type = ModType.NULL;
                }
            }
            base.Read(name, iniFile);
            // Scans from option1 upward until a section has no group, stopping at option998 at
            // most, so a gap in the numbering ends the scan. The maps are not cleared first, so
            // reading into an object that already holds options adds to them.
            for (int i = 1; i < 999; i++)
            {
                string key = "option" + i;
                ModOption option = new ModOption();
                option.Read(key, iniFile);
                string g = option.Group;
                if (g == null)
                {
                    break;
                }
                if (!Options.TryGetValue(g, out var list))
                {
                    list = new List<ModOption>();
                    Options.Add(g, list);
                }
                list.Add(option);
            }

            // Same scan for the required sections; a gap or a missing group ends it.
            for (int i = 1; i < 999; i++)
            {
                string key = "required" + i;
                ModOption option = new ModOption();
                option.Read(key, iniFile);
                string g = option.Group;
                if (g == null)
                {
                    break;
                }
                if (!Requires.TryGetValue(g, out var list))
                {
                    list = new List<ModOption>();
                    Requires.Add(g, list);
                }
                list.Add(option);
            }
        }

        /// <summary>
        /// Counts groups, not individual options: two groups of three options each return 2.
        /// </summary>
        public int GetOptionCount()
        {
            return Options.Count;
        }

        /// <summary>
        /// Callers get either null or a fully read object; a file without a title in section main
        /// counts as not a mod.
        /// </summary>
        public static ModMeta Parse(string iniFile)
        {
            if (!System.IO.File.Exists(iniFile))
            {
                return null;
            }
            ModMeta state = new ModMeta();
            state.Read("main", iniFile);
            if (state.Title == null)
            {
                return null;
            }
            return state;
        }

        /// <summary>
        /// Deleting first drops sections from an earlier write, such as an option that has since
        /// been removed or an enable key that is now false; otherwise Read would pick them up
        /// again. File.Delete does not throw when the file is absent.
        /// </summary>
        public void Write(string iniFile)
        {
            System.IO.File.Delete(iniFile);
            Write("main", iniFile);
        }

        /// <summary>
        /// Builds an installer config whose required files copy ZipPath to ToPath, with one install
        /// step that holds the required groups and then the optional ones. Each option becomes a
        /// plugin that copies its own ZipPath to ToPath and is marked Recommended when Enable is
        /// set.
        /// </summary>
        public MHW.Mod.ModConfig ToModConfig()
        {
            MHW.Mod.ModConfig config = new MHW.Mod.ModConfig();
            config.Name = Title;
            config.Version = Version;
            config.Author = Author;
            config.Description = Desc;
            config.InstallFile = InstallSource;
            config.RequiredInstallFiles = new List<MHW.Mod.IFileItem>()
            {
                new MHW.Mod.ModFolderItem()
                {
                    Source = ZipPath,
                    Destination = ToPath
                }
            };
            config.ModuleImage = new MHW.Mod.PreviewImage(Preview);
            MHW.Mod.InstallStep step = new MHW.Mod.InstallStep();
            step.OptionalFileGroups = new List<MHW.Mod.PluginGroup>();
            config.InstallSteps = new MHW.Mod.InstallStepGruop()
            {
                Items = new List<MHW.Mod.InstallStep>()
                {
                   step
                }
            };
            if (Requires != null)
            {
                foreach (var key in Requires.Keys)
                {
                    var group = new MHW.Mod.PluginGroup();
                    group.Name = key;
                    group.Type = MHW.Mod.SelectType.SelectExactlyOne;
                    var options = Requires[key];
                    // A group whose list is null is left out entirely, not added as an empty
                    // group.
                    if (options != null)
                    {
                        group.Plugins = new MHW.Mod.ModPlugins();
                        group.Plugins.Items = new List<MHW.Mod.ModPlugin>();
                        foreach (var opt in options)
                        {
                            MHW.Mod.ModPlugin plugin = new MHW.Mod.ModPlugin();
                            plugin.Name = opt.Title;
                            plugin.Description = opt.Desc;
                            // Only options with a preview get an image, whereas the mod-level
                            // image is created even from a null or empty Preview.
                            if (!string.IsNullOrEmpty(opt.Preview))
                            {
                                plugin.Image = new MHW.Mod.PreviewImage(opt.Preview);
                            }                                                    
                            plugin.Files = new List<MHW.Mod.IFileItem>()
                            {
                                new MHW.Mod.ModFolderItem()
                                {
                                    Source = opt.ZipPath,
                                    Destination = opt.ToPath
                                }
                            }; 
                            if (opt.Enable)
                            {
                                plugin.TypeDescriptor = new List<MHW.Mod.TypeDescriptor>() { new MHW.Mod.TypeDescriptor(MHW.Mod.PluginType.Recommended) };
                            }

                            group.Plugins.Items.Add(plugin);
                        }
                        step.OptionalFileGroups.Add(group);
                    }
                }
            }
            if (Options != null)
            {
                foreach (var key in Options.Keys)
                {
                    var group = new MHW.Mod.PluginGroup();
                    group.Name = key;
                    group.Type = MHW.Mod.SelectType.SelectAny;
                    var options = Options[key];
                    if (options != null)
                    {
                        group.Plugins = new MHW.Mod.ModPlugins();
                        group.Plugins.Items = new List<MHW.Mod.ModPlugin>();
                        foreach (var opt in options)
                        {
                            MHW.Mod.ModPlugin plugin = new MHW.Mod.ModPlugin();
                            plugin.Name = opt.Title;
                            plugin.Description = opt.Desc;
                            if (!string.IsNullOrEmpty(opt.Preview))
                            {
                                plugin.Image = new MHW.Mod.PreviewImage(opt.Preview);
                            }
                            plugin.Files = new List<MHW.Mod.IFileItem>()
                            {
                                new MHW.Mod.ModFolderItem()
                                {
                                    Source = opt.ZipPath,
                                    Destination = opt.ToPath
                                }
                            };
                            if (opt.Enable)
                            {
                                plugin.TypeDescriptor = new List<MHW.Mod.TypeDescriptor>() { new MHW.Mod.TypeDescriptor(MHW.Mod.PluginType.Recommended) };
                            }
                            group.Plugins.Items.Add(plugin);
                        }
                        step.OptionalFileGroups.Add(group);
                    }
                }
            }
            // With no groups the step list is emptied, which leaves Items as an empty list, not
            // null.
            if (step.OptionalFileGroups.Count == 0)
            {
                config.InstallSteps.Items.Clear();
            }
            return config;
        }
    }
}
