/*
 * Enables or disables a mod by copying files from its install directory into the game directory,
 * or by deleting them from it. The constructor sets and saves the Enable flag before Work runs.
 * Work asks ModManager for the mods whose files overlap this one and processes them in order. When
 * disabling, this mod goes first, so its files are deleted before the overlapping mods copy theirs
 * back. Empty directories are then removed, the run is padded to about one second, and the number
 * of mods processed is returned.
 */
using Common;
using System;
using System.IO;

namespace MHW.Mod.Tasks
{
    /// <summary>
    /// 启用或者禁用MOD
    /// </summary>
    public class EnableModTask : ModTask<int>
    {
        protected ModInfo Mod;

        private bool EnableMod;

        /// <summary>
        /// </summary>
        /// <param name="mod">当前被启用的MOD</param>
        /// <param name="enable">否启用mod</param>
        public EnableModTask(ModManager mgr, ModInfo mod, bool enable) : base(mgr)
        {
            // The new state is saved at construction, so the stored flag changes even if the task
            // never runs or later fails.
            EnableMod = enable;
            if (mod != null)
            {
                mod.Enable = enable;
                mgr.Save(mod);
                Mod = mod;
            }
        }
        public override string GetName()
        {
            return EnableMod ? "启用MOD" : "停用MOD";
        }

        protected override int Work(OnTaskProgress OnProgress)
        {
            long start_time = DateTime.Now.Ticks / 10000;
            var progress = 0;
            //找到和mod文件交叉的MOD（覆盖文件）
            //同启用MOD的话，先将交叉的禁用再启用
            //同禁用MOD的话，先禁用本MOD，再启用交叉的MOD
            var mods = modManager.FindSameMods(Mod, true, true);
            // Remove returns true only when the list contains the mod. When disabling, the mod is
            // moved to the front. When enabling, the order from FindSameMods is kept.
            if (!EnableMod && mods.Remove(Mod))
            {
                mods.Insert(0, Mod);
            }
            // For example, 3 mods give a total of 5: the progress reports 1 to 3, then the final 4
            // of 5.
            var all = mods.Count + 2;
            var gamedir = modManager.GetGamePath();
            foreach (var mod in mods)
            {
                progress++;
                OnProgress(progress, all, "检查MOD:" + mod.ModuleName);
                var modInstallDir = modManager.GetModInstallDir(mod.Id);
                var moduleDir = Path.Combine(modInstallDir, "files");
                foreach (var file in mod.Files)
                {
                    string from_file = Path.Combine(moduleDir, file);
                    string to_file = Path.Combine(gamedir, file);
                    // Only the target mod's files are deleted, and only when disabling. Every
                    // other listed mod, and the target itself when enabling, has its files copied
                    // over, overwriting what is already there.
                    if (Mod != null && mod.Id == Mod.Id && !EnableMod)
                    {
                        //移除文件
                        bool ret = PathEx.DeleteFile(to_file);
                        Logger.debug("delete file " + ret +"  " + to_file);
                    }
                    else
                    {
                        try
                        {
                            var parent = Path.GetDirectoryName(to_file);
                            if (!Directory.Exists(parent))
                            {
                                Directory.CreateDirectory(parent);
                            }
                            //記得這裡是覆蓋MOD，forch啥的都不管了
                            File.Copy(from_file, to_file, true);
                            Logger.debug("copy ok " + from_file + " -> " + to_file);
                        }
                        catch
                        {
                            Logger.debug("copy fail " + from_file + " -> " + to_file);
                            // Any failed copy aborts the whole task, and the files already copied
                            // stay in place.
                            throw new Exception("复制文件失败:" + from_file + "=>" + to_file);
                        }
                    }
                }
            }
            //安装/禁用完毕之后移除空目录
            PathEx.DeleteEmptyDir(Path.Combine(gamedir, "nativePC"));
            // Ticks divided by 10000 gives milliseconds. The remainder of 1000 ms since the start
            // is slept, so the task lasts at least about one second.
            long sleeptime = 1000 - (DateTime.Now.Ticks / 10000 - start_time);
            if (sleeptime > 0)
            {
                global::System.Threading.Thread.Sleep((int)sleeptime);
            }
            OnProgress(all - 1, all, EnableMod ? "启用MOD完成" : "禁用MOD完成");
            return mods.Count;
        }
    }

}
