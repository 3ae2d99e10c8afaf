/*
 * Prepares a mod archive for installation. The archive is extracted into a temp directory named
 * after the file, which is cleared first, and the extraction progress is mapped onto the 10 to 90
 * range. The task then loads ModuleConfig.xml, or builds a config with ModParser and saves it
 * there. The archive path and temp directory are attached to the config and the extracted files
 * are listed, ready for InstallModTask.
 */
using Common;
using System;
using System.IO;
using WpfModBox;
using WpfModBox.MHWMod;

namespace MHW.Mod.Tasks
{
    /// <summary>
    /// 解析MOD
    /// </summary>
    public class ParseModTask : ModTask<ModConfig>
    {
        private String file;
        public ParseModTask(ModManager mgr, String file) : base(mgr)
        {
            this.file = file;
        }

        public override string GetName()
        {
            return "解析MOD";
        }

        protected override ModConfig Work(OnTaskProgress OnProgress)
        {
            var all = 100;
            //解压到temp
            var tempname = Path.GetFileNameWithoutExtension(file);
            var tempdir = modManager.GetTempDir(tempname);
            PathEx.DeleteDir(tempdir);
            OnProgress(5, all, "读取MOD");
            PathEx.mkdirs(tempdir);
            OnProgress(10, all, "解压MOD");
            SharpCompressHelper.unCompress(file, tempdir, true, (long progressSize, long allSize, int progress) =>
            {
                // For example, a reported progress of 50 maps to 10 + 40 = 50, and 100 maps to 90.
                OnProgress(10 + (int)(Math.Round(progress * 0.8f)), all, "");
            });
            OnProgress(95, all, "解析MOD");
            ModConfig config = null;
            String module_config_xml = Path.Combine(tempdir, "ModuleConfig.xml");
            if (File.Exists(module_config_xml))
            {
                config = ModConfig.Read(module_config_xml);
            }
            else
            {
                //没有配置文件时，根据MOD内容生成配置
                ModMeta meta = ModParser.ParseMod(file, tempdir);
                meta.Init(file, tempdir, false);
                config = meta.ToModConfig();
                // An empty description falls back to the archive path, wrapped as CData.
                if (string.IsNullOrEmpty((string)config.Description))
                {
                    config.Description = (CData)file;
                }
                config.Save(Path.Combine(tempdir, "ModuleConfig.xml"));
            }
            if (config != null)
            {
                config.InstallFile = file;
                config.TempDir = tempdir;
                config.FindModFiles(tempdir);
                OnProgress(all, all, "解析MOD完成");
                return config;
            }
            else
            {
                //放这里表示错误
                LastError = "找不到ModuleConfig.xml";
                return null;
            }

        }
    }
}
