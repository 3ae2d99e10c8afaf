using System;
using System.Collections.Generic;
using System.IO;
using Common;

namespace WpfModBox.MHWMod
{
    /// <summary>
    /// Describes an archive that has no ModuleConfig.xml from what it holds.
    /// </summary>
    public class ModParser
    {
        /// <summary>
        /// Title is the archive's name; ZipPath is the shallowest folder named nativePC under dir,
        /// relative to dir with '/', or "" when there is none.
        /// </summary>
        public static ModMeta ParseMod(string file, string dir)
        {
            ModMeta meta = new ModMeta();
            meta.Title = Path.GetFileNameWithoutExtension(file);
            string root = Path.GetFullPath(dir);
            Queue<DirectoryInfo> dirs = new Queue<DirectoryInfo>();
            dirs.Enqueue(new DirectoryInfo(root));
            while (dirs.Count > 0)
            {
                DirectoryInfo current = dirs.Dequeue();
                if (!current.Exists)
                {
                    continue;
                }
                foreach (DirectoryInfo sub in current.GetDirectories())
                {
                    if (sub.Name.Equals(Constants.MOD_DIR, StringComparison.OrdinalIgnoreCase))
                    {
                        meta.ZipPath = Path.GetRelativePath(root, sub.FullName).WrapperPathSep();
                        return meta;
                    }
                    dirs.Enqueue(sub);
                }
            }
            return meta;
        }
    }
}
