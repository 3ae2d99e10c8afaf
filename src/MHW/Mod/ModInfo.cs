/*
 * Keeps the persisted record of an installed mod: the XML-serialised fields saved as info.xml,
 * plus in-memory lists rebuilt from disk. Building it from a ModConfig creates a setting for every
 * optional group in the install steps. GetGroupSetting, UpdatePlugin, AddFlags and RemoveFlags
 * keep the ConditionalFlags table in step with which plugins are enabled. GetFiles then checks
 * that flag table against step visibility and the conditional install patterns to produce the
 * priority-sorted list of files to install. FindFiles scans an installed directory to list its
 * files and to detect equipment and weapon models from their paths.
 */
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using WpfModBox;

namespace MHW.Mod
{
    /// <summary>
    /// 已安装MOD的信息
    /// </summary>
    public class ModInfo
    {
        /// <summary>
        /// The tasks combine this name with a mod's install directory both to save and to read the
        /// record.
        /// </summary>
        public const string XML_NAME = "info.xml";

        /// <summary>
        /// mod的ID，quest_id - 80000，负数表示有错误发生
        /// </summary>
        [XmlElement("moduleId", Order = 0)]
        public int Id;

        /// <summary>
        /// mod的名称
        /// </summary>
        [XmlElement("moduleName", Order = 1)]
        public String ModuleName;

        /// <summary>
        /// mod的文件是否复制到了游戏目录
        /// </summary>
        [XmlElement("enable", Order = 2)]
        public bool Enable;


        /// <summary>
        /// Sort key. LoadModTask sets it from the line order of modlist.txt and sorts by it when it
        /// reads existing info.xml files.
        /// </summary>
        [XmlElement("index", Order = 3)]
        public int Index;

        [XmlElement("version", Order = 4)]
        public String Version;


        [XmlElement("versionCode", Order = 5)]
        public int VersionCode;

        /// <summary>
        /// mod的分类
        /// </summary>
        [XmlElement("modType", Order = 6)]
        public String Category;

        /// <summary>
        /// The constructor sets this to the current time. Deserialisation then overwrites it
        /// whenever the element is present in the XML.
        /// </summary>
        [XmlElement("installTime", Order = 7)]
        public DateTime InstallTime;

        /// <summary>
        /// Path of the archive the mod was installed from. It is stored under the element
        /// installSource.
        /// </summary>
        [XmlElement("installSource", Order = 8)]
        public String InstallFile;

        /// <summary>
        /// Mod的可选文件组（某选文件组中的选项可能又有条件显示）
        /// </summary>
        [XmlArray("groupSettings", Order = 9)]
        [XmlArrayItem("group")]
        public List<GroupSetting> GroupSettings;

        /// <summary>
        /// mod的条件标记，记录了mod的组件设置，可可以在条件安装规则中使用
        /// </summary>
        [XmlArray("conditionalFlags", Order = 10)]
        [XmlArrayItem("flag")]
        public List<ConditionalFlag> ConditionalFlags;

        /// <summary>
        /// Mod安装了需要复制到游戏目录中的文件
        /// </summary>
        [XmlArray("installFiles", Order = 11)]
        [XmlArrayItem("file")]
        public List<String> InstallFiles;

        //不保存
        [XmlIgnore]
        public List<IFileItem> ChooseFiles;

        /// <summary>
        /// mod中所有文件
        /// </summary>
        [XmlIgnore]
        public List<String> Files;

        /// <summary>
        /// mod中所有模型
        /// </summary>
        [XmlIgnore]
        public List<ModModel> Models;


        /// <summary>
        /// 保存配置信息
        /// </summary>
        /// <param name="path"></param>
        public bool Save(string path)
        {
            // Any serialisation exception is reported as false instead of being thrown.
            // InstallModTask and LoadModTask ignore the returned value.
            try
            {
                XmlSerializeUtil.Serializer(this, path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 读取保存的配置
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static ModInfo Read(string path)
        {
            try
            {
                // Any failure, such as a missing file or malformed XML, yields null, and
                // LoadModTask skips that directory.
                return XmlSerializeUtil.DeserializeFormFile<ModInfo>(path);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// XmlSerializer also uses this constructor, so deserialised records start from these
        /// defaults before the stored values overwrite them.
        /// </summary>
        public ModInfo()
        {
            //前端界面可以看到，-1表示无效ID
            Id = -1;
            InstallTime = DateTime.Now;
        }

        /// <summary>
        /// Chaining to this() sets the -1 id and the install time before Init copies the values
        /// from the config.
        /// </summary>
        public ModInfo(ModConfig config) : this()
        {
            Init(config);
        }

        /// <summary>
        /// 堆组件设置
        /// MOD中，组件会有多种属性，比如单选多选，当选择某个Plugin组件时，会将组件设置为选中状态，并且更新组件的条件标记
        /// 在InstallStep中，会顺序的执行条件安装，选择ModPlugin中文件合并到安装抿。
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public GroupSetting GetGroupSetting(PluginGroup group, bool create = true)
        {
            // Looks the group up by name, and the first match wins. If no setting exists yet, one
            // is created, and the flag table is synced to the initial state of each plugin before
            // the setting is stored. An existing setting is returned as is, and the flags are not
            // touched.
            GroupSetting setting = null;
            if (GroupSettings == null)
            {
                GroupSettings = new List<GroupSetting>();
            }
            else
            {
                foreach (var equ in GroupSettings)
                {
                    if (equ.Name == group.Name)
                    {
                        setting = equ;
                        break;
                    }
                }
            }
            if (setting == null)
            {
                // Creating the setting has side effects: the first access to a group can add or
                // remove entries in ConditionalFlags.
                setting = new GroupSetting(group);
                if (group.Plugins != null && group.Plugins.Items != null)
                {
                    //init選擇狀態
                    foreach (var plugin in group.Plugins.Items)
                    {
                        // Plugins are processed in order. For example, if an enabled plugin A sets
                        // X=Activated and a later disabled plugin B declares X=Activated, B's
                        // removal deletes X.
                        if (setting.GetOrCreateState(plugin).IsEnable())
                        {
                            AddFlags(plugin);
                        }
                        else
                        {
                            RemoveFlags(plugin);
                        }
                    }
                }
                GroupSettings.Add(setting);
            }
            return setting;
        }
        /// <summary>
        /// 将mod的组件条件标记，加入到标记表中
        /// </summary>
        /// <param name="plugin"></param>
        void AddFlags(ModPlugin plugin)
        {
            // Each flag of the plugin overwrites any value another plugin stored under the same
            // name.
            if (ConditionalFlags == null)
            {
                ConditionalFlags = new List<ConditionalFlag>();
            }
            if (plugin.ConditionFlags != null)
            {
                foreach (var flag in plugin.ConditionFlags)
                {
                    UpdateOrCreateConditionalFlag(flag.Name, flag.Value);
                }
            }
        }

        /// <summary>
        /// 将mod的组件条件标记，从标记表中移除
        /// </summary>
        /// <param name="plugin"></param>
        void RemoveFlags(ModPlugin plugin)
        {
            // Does nothing when the table was never created or when the plugin declares no flags.
            if (ConditionalFlags != null && plugin.ConditionFlags != null)
            {
                foreach (var flag in plugin.ConditionFlags)
                {
                    //另一个组件设为别的值时保留
                    if (GetConditionalFlag(flag.Name)?.Value == flag.Value)
                    {
                        // RemoveConditionalFlag matches by name only, so the value check above is
                        // the only thing that keeps another plugin's value in place.
                        RemoveConditionalFlag(flag.Name);
                    }
                }
            }
        }


        /// <summary>
        /// 修改mod组件状态
        /// </summary>
        /// <param name="group">组件组</param>
        /// <param name="plugin">组件</param>
        /// <param name="enable">是否开启</param>
        /// <param name="check">如果组件组是多选的，需要设置选中状态</param>
        public void UpdatePlugin(PluginGroup group, ModPlugin plugin, bool enable, bool check)
        {
            // GetGroupSetting may create the group's setting and resync all of its flags before
            // this plugin's new state is applied.
            var gs = GetGroupSetting(group);
            var setting = gs.GetOrCreateState(plugin);
            setting.Enable = enable;
            setting.State = check ? FlagState.Activated : FlagState.Deactivated;
            // Flags are added only when the plugin is both enabled and checked. Any other
            // combination withdraws the values this plugin declares.
            if (enable && check)
            {
                AddFlags(plugin);
            }
            else
            {
                RemoveFlags(plugin);
            }
        }

        /// <summary>
        /// 移除条件标记
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool RemoveConditionalFlag(string name)
        {
            // Removes only the first entry with a matching name. Returns false when the table is
            // missing or has no such name.
            if (ConditionalFlags != null)
            {
                ConditionalFlag target = null;
                foreach (var flag in ConditionalFlags)
                {
                    if (flag.Name == name)
                    {
                        target = flag;
                        break;
                    }
                }
                if (target != null)
                {
                    ConditionalFlags.Remove(target);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 得到条件标记
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ConditionalFlag GetConditionalFlag(string name)
        {
            // Linear search by exact name. Returns null when the table is missing or no entry
            // matches.
            if (ConditionalFlags != null)
            {
                foreach (var flag in ConditionalFlags)
                {
                    if (flag.Name == name)
                    {
                        return flag;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Updates an existing entry in place, so entries added through this method keep one per
        /// name.
        /// </summary>
        public void UpdateOrCreateConditionalFlag(string name, FlagState state)
        {
            if (ConditionalFlags == null)
            {
                ConditionalFlags = new List<ConditionalFlag>();
            }
            var flag = GetConditionalFlag(name);
            if (flag == null)
            {
                flag = new ConditionalFlag()
                {
                    Name = name,
                };
                ConditionalFlags.Add(flag);
            }
            flag.Value = state;
        }


        /// <summary>
        /// 判断条件标记是否满足
        /// </summary>
        /// <param name="dependencies"></param>
        /// <param name="modOperator"></param>
        /// <returns></returns>
        public bool IsDependencyEnable(List<FlagDependency> dependencies, ModOperator modOperator = ModOperator.And)
        {
            //说明无限制条件
            if (dependencies == null || dependencies.Count == 0)
            {
                return true;
            }
            // With no table at all, any non-empty dependency list fails, whatever the operator.
            if (ConditionalFlags != null)
            {
                // A missing flag counts as a mismatch. With And, the first mismatch returns false.
                // For example, needing X=Activated and Y=Deactivated while Y is Activated fails at
                // Y. With Or, the first match returns true.
                foreach (var dep in dependencies)
                {
                    var flag = GetConditionalFlag(dep.Name);
                    if (flag == null)
                    {
                        if (modOperator == ModOperator.And)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (flag.Value != dep.Value)
                        {
                            if (modOperator == ModOperator.And)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (modOperator == ModOperator.Or)
                            {
                                return true;
                            }
                        }
                    }

                }
                // Reaching this point means And found no mismatch, or Or found no match.
                if (modOperator == ModOperator.And)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// The file is normalised with WrapperPathSep, the same form InstallModTask uses when it
        /// records InstallFiles. The comparison is exact and case-sensitive.
        /// </summary>
        public bool IsInstallFile(String file)
        {
            if (String.IsNullOrEmpty(file))
            {
                return false;
            }
            if (InstallFiles != null)
            {
                return InstallFiles.Contains(file.WrapperPathSep());
            }
            return false;
        }

        /// <summary>
        /// 复制文件的顺序是按照MOD的InstallSteps标签来确定的
        /// InstallSteps标签中，会根据组件的各种状态，以及条件标志，来决定复制什么文件
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public List<IFileItem> GetFiles(ModConfig config)
        {
            //单选组件
            if (ChooseFiles != null)
            {
                // A preset ChooseFiles list skips the whole evaluation and is returned unsorted.
                return ChooseFiles;
            }
            List<IFileItem> files = new List<IFileItem>();
            //合并一些必要文件（不属于步骤，但是存在的文件）
            if (config.RequiredInstallFiles != null)
            {
                // Required files are added before any step files, whatever the step state.
                files.AddRange(config.RequiredInstallFiles);
            }
            if (config.InstallSteps != null && config.InstallSteps.Items != null)
            {
                foreach (var step in config.InstallSteps.Items)
                {
                    // Step visibility uses the default And operator, so every listed flag must
                    // match.
                    if (IsDependencyEnable(step.Visible))
                    {
                        //OptionalFileGroups 表示可选安装步骤
                        if (step.OptionalFileGroups != null)
                        {
                            // GetGroupSetting can create settings and change flags during this
                            // walk, so groups in earlier steps can change whether later steps are
                            // visible.
                            foreach (var group in step.OptionalFileGroups)
                            {
                                //获取组件状态
                                var gs = GetGroupSetting(group);
                                if (group.Plugins != null && group.Plugins.Items != null)
                                {
                                    foreach (var plugin in group.Plugins.Items)
                                    {
                                        var settings = gs.GetOrCreateState(plugin);
                                        // Files are taken only from plugins whose state reports
                                        // enabled. Group settings are taken as they are stored,
                                        // not recomputed.
                                        if (plugin.Files != null && settings.IsEnable())
                                        {
                                            files.AddRange(plugin.Files);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Patterns are evaluated after all steps, against the final flag table. A pattern with
            // no Dependencies object is skipped. One with an empty flag list passes, because
            // IsDependencyEnable accepts an empty list.
            if (config.ConditionalFileInstalls != null && config.ConditionalFileInstalls.Patterns != null)
            {
                foreach (var pattern in config.ConditionalFileInstalls.Patterns)
                {
                    ModDependencies dep = pattern.Dependencies;
                    if (dep != null)
                    {
                        //判断条件符合
                        if (IsDependencyEnable(dep.FlagDependencies, dep.Operator))
                        {
                            files.AddRange(pattern.Files);
                        }
                    }
                }
            }
            // Sorts in ascending Priority: for example, priorities 5, 0 and 2 become 0, 2, 5, so
            // higher-priority files come later. List.Sort is unstable, so files with equal
            // priority may change order.
            files.Sort((IFileItem o1, IFileItem o2) =>
            {
                return o1.Priority - o2.Priority;
            });
            return files;
        }

        public void Init(ModConfig config)
        {
            // Only a positive config id replaces the default -1. Otherwise the id stays invalid
            // until InstallModTask calls MakeId.
            if (config.Id > 0)
            {
                Id = config.Id;
            }
            InstallFile = config.InstallFile;
            ModuleName = config.Name;
            Version = config.Version;
            VersionCode = config.VersionCode;
            if (config.InstallSteps != null && config.InstallSteps.Items != null)
            {
                foreach (var step in config.InstallSteps.Items)
                {
                    if (step.OptionalFileGroups != null)
                    {
                        //组件设置
                        foreach (var group in step.OptionalFileGroups)
                        {
                            // The result is unused. The call runs for its side effect of creating
                            // each group's setting and seeding the flag table.
                            var settings = GetGroupSetting(group);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds Files and Models from the directory contents every time, and always returns
        /// true.
        /// </summary>
        public bool FindFiles(String modDir)
        {
            if (Files == null)
            {
                Files = new List<String>();
            }
            else
            {
                Files.Clear();
            }
            // EnableModTask combines each entry with both the mod's files directory and the game
            // directory, so the entries are used as paths relative to modDir.
            PathEx.FindFiles(Files, modDir, "");

            String filePrefix = PathEx.WrapperPathSep("nativePC/pl/f_equip/pl");
            String mPrefix = PathEx.WrapperPathSep("nativePC/pl/m_equip/pl");
            String wPrefix = PathEx.WrapperPathSep("nativePC/wp/");

            // Keyed by model name, so each name yields one ModModel. The first path seen for a
            // name decides its type.
            Dictionary<string, ModModel> pathDict = new Dictionary<string, ModModel>();
            foreach (var path in Files)
            {
                if (path.StartsWith(filePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    //以@n结尾的
                    String name = path.GetFirstPart(filePrefix.Length, '/');
                    // The segment after the prefix, found by GetFirstPart, becomes the model key.
                    // A null result means the path yields no model.
                    if (name != null)
                    {
                        if (!pathDict.ContainsKey(name))
                        {
                            pathDict.Add(name, new ModModel() { srcModel = name, dstModel = name, Type = ModType.FemanEquip });
                        }
                    }
                }
                else if (path.StartsWith(mPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    // The female and male prefixes have the same length, so filePrefix.Length also
                    // marks the right offset in male paths.
                    String name = path.GetFirstPart(filePrefix.Length, '/');
                    if (name != null)
                    {
                        if (!pathDict.ContainsKey(name))
                        {
                            pathDict.Add(name, new ModModel() { srcModel = name, dstModel = name, Type = ModType.ManEquip });
                        }
                    }
                }
                else if (path.StartsWith(wPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    // Tries each weapon code in turn. The first code whose layout matches ends the
                    // loop through a break.
                    foreach (var code in ModTypeEx.GetWeaponCode())
                    {
                        //nativePC/wp/blt/bs_blt020
                        if (path.StartsWith(wPrefix + code + "/bs_" + code, StringComparison.OrdinalIgnoreCase))
                        {
                            ModType type = code.ToModType();
                            // If the code maps to no ModType, the search over the remaining codes
                            // stops for this path.
                            if (type == ModType.NULL)
                            {
                                break;
                            }
                            var name_no_ext = Path.GetFileNameWithoutExtension(path);
                            var name = name_no_ext.GetFirstPart(0, '_', 3, name_no_ext);
                            if (name != null && !pathDict.ContainsKey(name))
                            {
                                Logger.debug("find model " + name);
                                pathDict.Add(name, new ModModel() { srcModel = name, dstModel = name, Type = type });
                            }
                            break;
                        }
                        //nativePC/wp/blt/blt_051
                        if (path.StartsWith(wPrefix + code + "/" + code, StringComparison.OrdinalIgnoreCase))
                        {
                            ModType type = code.ToModType();
                            if (type == ModType.NULL)
                            {
                                break;
                            }
                            var name_no_ext = Path.GetFileNameWithoutExtension(path);
                            var name = name_no_ext.GetFirstPart(0, '_', 3, name_no_ext);
                            if (name != null && !pathDict.ContainsKey(name))
                            {
                                Logger.debug("find model " + name);
                                pathDict.Add(name, new ModModel() { srcModel = name, dstModel = name, Type = type });
                            }
                            break;
                        }
                    }
                }
            }
            if (Models == null)
            {
                Models = new List<ModModel>();
            }
            else
            {
                Models.Clear();
            }
            // Models is replaced wholesale by the detected models, in dictionary enumeration
            // order.
            Models.AddRange(pathDict.Values);
            return true;
        }
    }
}
