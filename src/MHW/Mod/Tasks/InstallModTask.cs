/*
 * Installs a parsed mod into its own install directory. The task refuses a mod that is enabled.
 * Otherwise it computes the file list from the config and the current selections with
 * Info.GetFiles, and assigns an id if needed. It then clears the files directory and moves each
 * selected file or folder out of the extracted temp directory, recording their relative paths in
 * InstallFiles. Finally it rescans the installed files, saves info.xml and registers first
 * installs with ModManager.
 */
using Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace MHW.Mod.Tasks
{
    public class InstallModTask : ModTask<bool>
    {
        private ModConfig Mod;

        private ModInfo Info;

        private bool IsReInstall;

        public InstallModTask(ModManager mgr, ModConfig mod, ModInfo info, bool reinstall) : base(mgr)
        {
            Mod = mod;
            Info = info;
            IsReInstall = reinstall;
        }

        public override string GetName()
        {
            return "安装MOD";
        }

        protected override bool Work(OnTaskProgress OnProgress)
        {
            //先检查是否启用，再启用的话需要先禁用
            if (Info.Enable)
            {
                LastError = "请先禁用MOD";
                return false;
            }
            var progress = 10;
            var all = 100;
            OnProgress(progress, all, "解析需要复制文件");
            var files = Info.GetFiles(Mod);
            OnProgress(progress += 10, all, "复制文件中");
            var source_dir = Mod.TempDir;

            // A reinstall keeps its existing id. A first install with a non-positive id gets one
            // from MakeId, which must happen before GetModInstallDir because the directory depends
            // on the id.
            if (!IsReInstall && Info.Id <= 0)
            {
                modManager.MakeId(Info);
                Logger.debug("make id = " + Info.Id);
            }
            //当前MOD的安装目录
            string modInstallDir = modManager.GetModInstallDir(Info.Id);
            string dest_dir = Path.Combine(modInstallDir, "files");
            //清空原来的文件
            PathEx.DeleteDir(dest_dir);
            PathEx.mkdirs(dest_dir);
            OnProgress(progress += 10, all, "清理文件夹");
            Info.InstallFiles = new List<String>();
            foreach (var file in files)
            {
                //移动文件
                if (file is ModFolderItem)
                {
                    var folder = (ModFolderItem)file;
                    var source_path = Path.Combine(source_dir, folder.Source);
                    //源目录须在解压目录内
                    if (!ModFileItem.IsInsideDir(source_dir, source_path + Path.DirectorySeparatorChar))
                    {
                        continue;
                    }
                    foreach (var file_path in folder.MoveTo(source_path, dest_dir))
                    {
                        if (file_path.Length >= source_dir.Length)
                        {
                            Logger.debug("move file " + file_path + "->" + dest_dir);
                            // The source directory and the separator after it are stripped. For
                            // example, C:\t\m\nativePC\a.x under C:\t\m becomes nativePC\a.x
                            // before WrapperPathSep normalises it, the form IsInstallFile compares
                            // against.
                            Info.InstallFiles.Add(file_path.Substring(source_dir.Length + 1).WrapperPathSep());
                        }
                    }
                }
                else if (file is ModFileItem)
                {
                    var foldfer = (ModFileItem)file;
                    var path = Path.Combine(source_dir, foldfer.Source);
                    // A file is recorded only if its source is inside the extracted directory and
                    // MoveTo reports success.
                    if (ModFileItem.IsInsideDir(source_dir, path) && foldfer.MoveTo(path, dest_dir))
                    {
                        Info.InstallFiles.Add(path.Substring(source_dir.Length + 1).WrapperPathSep());
                    }
                }
                else
                {
                    Logger.debug("no things");
                }
            }
            OnProgress(90, all, "复制完成");
            //找出MOD文件
            Info.FindFiles(dest_dir);
            Info.InstallFile = Mod.InstallFile;
            //保存Mod配置
            String info_xml = Path.Combine(modInstallDir, ModInfo.XML_NAME);
            Info.Save(info_xml);
            // OnAddMod is called only for first installs. A reinstall only rewrites the files and
            // info.xml.
            if (!IsReInstall)
            {
                modManager.OnAddMod(Info);
            }
            OnProgress(100, all, "安装完成完成");
            return true;
        }
    }
}
