/*
 * Builds the list of installed mods in one of two ways. If modlist.txt exists in the mod
 * directory, it is read and renamed to .bak. Each line names a mod folder, whose stub files under
 * nativePC are moved into a new install directory keyed by a sequential id. The folder's meta.ini
 * is turned into a saved ModInfo, and the lines that fail are written to load_error.txt. Otherwise
 * every subdirectory with an info.xml is read back, its files are rescanned, and the list is
 * sorted by Index. In both cases the result is passed to ModManager.UpdateMods and returned.
 */
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WpfModBox;

namespace MHW.Mod.Tasks
{
    /// <summary>
    /// 加载安装的MOD
    /// </summary>
    public class LoadModTask : ModTask<List<ModInfo>>
    {
        public LoadModTask(ModManager mgr) : base(mgr)
        {
        }

        public override string GetName()
        {
            return "加载MOD列表";
        }

        protected override List<ModInfo> Work(OnTaskProgress OnProgress)
        {
            Logger.debug("start load mods");
            List<ModInfo> mods;
            String modlist = Path.Combine(modManager.ModDir, "modlist.txt");
            if (File.Exists(modlist))
            {
                mods = new List<ModInfo>();
                List<String> errors = new List<string>();
                // The lines are read before the rename. Any older .bak is deleted first because
                // File.Move throws if the destination exists, and the rename means a later load
                // takes the scan branch.
                var lines = File.ReadAllLines(modlist, Encoding.UTF8);
                //备份一下文件
                PathEx.DeleteFile(modlist + ".bak");
                File.Move(modlist, modlist + ".bak");
                if (lines != null && lines.Length > 0)
                {
                    Logger.debug("start load mods in mod list");
                    var progress = 0;
                    int all = lines.Length;
                    // Both counters are pre-incremented, so the first line gets id 80001 and Index
                    // 1, and the third gets 80003 and 3. A failed line still uses up its id.
                    int index = 80000;
                    int sort = 0;
                    OnProgress(progress, all, "加载MOD列表");
                    foreach (var line in lines)
                    {
                        progress++;
                        index++;
                        sort++;
                        // The folder name comes from the line after WrapperName processing with
                        // '_'.
                        String mod_dir = Path.Combine(modManager.ModDir, PathEx.WrapperName(line, '_'));
                        Logger.debug("start load mod " + mod_dir);
                        string modInstallDir = modManager.GetModInstallDir(index);
                        string dest_dir = Path.Combine(modInstallDir, "files");
                        // This runs before the meta.ini check, so a line that later fails has
                        // still had this step applied.
                        PathEx.MoveStubFilesTo(Path.Combine(mod_dir, "nativePC"), Path.Combine(dest_dir, "nativePC"));
                        String meta_ini = Path.Combine(mod_dir, "meta.ini");
                        if (File.Exists(meta_ini))
                        {
                            var meta = ModMeta.Parse(meta_ini);
                            if (meta != null)
                            {
                                meta.Init(modManager.GetModSourceFile(mod_dir), mod_dir, true);
                                var info = new ModInfo(meta.ToModConfig());
                                String info_xml = Path.Combine(modInstallDir, ModInfo.XML_NAME);
                                // Overrides whatever id the constructor took from the meta, so the
                                // id always matches the install directory used above.
                                info.Id = index;
                                info.Index = sort;
                                info.FindFiles(dest_dir);
                                info.Save(info_xml);
                                mods.Add(info);
                            }
                            else
                            {
                                Logger.error("start load mod fail " + line);
                                errors.Add(line);
                            }
                        }
                        else
                        {
                            Logger.error("start load mod fail " + line);
                            errors.Add(line);
                        }
                    }
                    OnProgress(all, all, "加载完成");
                }
                if (errors != null && errors.Count > 0)
                {
                    // Overwritten on every import that has failures. Nothing is written when all
                    // lines load.
                    File.WriteAllLines(PathEx.GetFullPath("./load_error.txt"), errors, Encoding.UTF8);
                }
            }
            else
            {
                mods = new List<ModInfo>();
                DirectoryInfo modDir = new DirectoryInfo(modManager.ModDir);
                if (modDir.Exists)
                {
                    DirectoryInfo[] dirs = modDir.GetDirectories();
                    if (dirs != null)
                    {
                        foreach (DirectoryInfo dir in dirs)
                        {
                            String full = dir.FullName;
                            //读取安装信息
                            String info_xml = Path.Combine(full, ModInfo.XML_NAME);
                            // Subdirectories without info.xml, or whose file fails to deserialise,
                            // are skipped without logging.
                            if (File.Exists(info_xml))
                            {
                                var info = ModInfo.Read(info_xml);
                                if (info != null)
                                {
                                    //列出mod中的文件
                                    var dest_dir = Path.Combine(full, "files");
                                    info.FindFiles(dest_dir);
                                    mods.Add(info);
                                }
                            }
                        }
                    }
                }
                else
                {
                    PathEx.mkdirs(modManager.ModDir);
                }
                // Sorts by the stored Index. List.Sort is unstable, so mods with equal Index may
                // change order.
                mods.Sort((ModInfo o1, ModInfo o2) =>
                {
                    return o1.Index - o2.Index;
                });
            }
            modManager.UpdateMods(mods);
            Logger.info("start load mods: " + mods.Count);
            return mods;
        }
    }
}
