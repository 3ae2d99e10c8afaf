/*
 * Renames the models of an installed mod that is not enabled. For each ModModel whose target name
 * differs from its source, ModManager.ChangeModel is called with the mod's file list and its files
 * directory. Empty directories are then removed, and FindFiles rescans the directory so that Files
 * and Models reflect the new layout. An enabled mod is refused, with the reason set in LastError.
 */
using System;
using System.IO;

namespace MHW.Mod.Tasks
{
    public class ChangeModelTask : ModTask<bool>
    {
        private ModInfo Mod;
        public ChangeModelTask(ModManager mgr, ModInfo info) : base(mgr)
        {
            Mod = info;
        }

        public override string GetName()
        {
            return "修改模型Id";
        }

        protected override bool Work(OnTaskProgress OnProgress)
        {
            //是否启用
            if (Mod.Enable)
            {
                LastError = "请先禁用MOD";
                return false;
            }
            var progress = 0;
            // The progress total is the number of models. With no models, the task just reports
            // completion as 1 of 1.
            var all = Mod.Models == null ? 0 : Mod.Models.Count;
            if (all > 0)
            {
                //获取 安装目录/file 目录
                String modfiles = Path.Combine(modManager.GetModInstallDir(Mod.Id), "files");
                foreach (var model in Mod.Models)
                {
                    if (OnProgress != null)
                    {
                        OnProgress(progress++, all, "检查:" + model.srcModel);
                    }
                    // Models whose source and target names are equal are skipped, but they still
                    // advance the progress.
                    if (model.srcModel != model.dstModel)
                    {
                        modManager.ChangeModel(model, Mod.Files, modfiles);
                    }
                }
                //清空原来的文件。需要统一重排
                Common.PathEx.DeleteEmptyDir(modfiles);
                //重新查找文件
                Mod.FindFiles(modfiles);

                if (OnProgress != null)
                {
                    OnProgress(all, all, "修改完成");
                }
            }
            else
            {
                if (OnProgress != null)
                {
                    OnProgress(1, 1, "修改完成");
                }
            }
            return true;
        }
    }

}
