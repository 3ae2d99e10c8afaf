/*
 * Uninstalls a mod: EnableModTask, built with enable set to false, first removes the mod's files
 * from the game directory and copies the overlapping mods back. The manager then drops the mod,
 * and its install directory is deleted.
 */
using Common;
using System;

namespace MHW.Mod.Tasks
{
    public class UninstallModTask : EnableModTask
    {
        public UninstallModTask(ModManager mgr, ModInfo mod) : base(mgr, mod, false)
        {
        }
        public override string GetName()
        {
            return "卸载MOD";
        }

        protected override int Work(OnTaskProgress OnProgress)
        {
            long start_time = DateTime.Now.Ticks / 10000;
            // The install directory is deleted only after the base disable has finished its
            // deletes and copies.
            int ret = base.Work(OnProgress);
            //移除已安装grf
            modManager.OnRemoveMod(Mod);
            //删除安装文件
            PathEx.DeleteDir(modManager.GetModInstallDir(Mod.Id));
            //过快有时候会导致操作失败
            long sleeptime = 1000 - (DateTime.Now.Ticks / 10000 - start_time);
            if (sleeptime > 0)
            {
                global::System.Threading.Thread.Sleep((int)sleeptime);
            }
            return ret;
        }
    }
}
