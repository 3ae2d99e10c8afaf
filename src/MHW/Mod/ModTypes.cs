/*
 * XML-serializable descriptions of mod file entries, each carrying source, destination and
 * priority attributes. ModFileItem moves one extracted file into place under a data folder. It
 * refuses any destination that resolves outside that folder. IOrder holds a single order
 * attribute.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace MHW.Mod {
    public class IFileItem {
        /// <summary>
        /// 源文件相对于 MOD 文件位置
        /// 如果是文件夹，将自动加上*号，相当于 * .*
        /// 比如 archve mod中文件 abc/123.txt 
        /// source 填写 abc*  希望覆盖原文件 需要指定 destination="abc/123.txt"
        /// 如果需要*.xx 需要填写 abc/*.xx
        /// 如果复制整个archive下所有文件需要填写 source="*.*"
        /// </summary>
        [XmlAttribute("source")]
        public String Source {
            get;
            set;
        }

        /// <summary>
        /// 源文件目标位置
        /// 空时表明目标位置与源文件相同
        /// 如果是文件夹，将自动加上*号 表示覆盖所有文件
        /// </summary>
        [XmlAttribute("destination")]
        public String Destination {
            get;
            set;
        }

        /// <summary>
        /// 冲突等级 优先级从 0- Interger.MAX_VALUE 越高之越容易覆盖其它mod 推荐使用 0-30之间的数字
        /// source 中如果带了*则覆盖优先级无效
        /// </summary>
        [XmlAttribute("priority")]
        public Int32 Priority {
            get;
            set;
        }
    }

    public class ModFileItem : IFileItem {
        /// <summary>
        /// The target is dataDir plus Destination, or plus Source when Destination is empty. Source
        /// must be non-empty either way. Leading slashes are trimmed so Path.Combine does not treat
        /// the path as rooted and discard dataDir. For example, Source "/abc/1.txt" with dataDir
        /// "D" gives "D/abc/1.txt".
        /// </summary>
        public bool MoveTo(String src, String dataDir) {
            if (String.IsNullOrEmpty(this.Source)) {
                return false;
            }
            String dstFile;
            if (String.IsNullOrEmpty(this.Destination)) {
                dstFile = Path.Combine(dataDir, this.Source.TrimStart('/', '\\'));
            } else {
                dstFile = Path.Combine(dataDir, this.Destination.TrimStart('/', '\\'));
            }
            // Paths that climb out with ".." segments are rejected here, before any folder is
            // created.
            if (!IsInsideDir(dataDir, dstFile)) {
                return false;
            }
            Common.PathEx.mkdirs(Path.GetDirectoryName(dstFile));
            Common.Logger.debug("move file " + src + "->" + dstFile);
            return Common.PathEx.MoveFile(src, dstFile);
        }

        /// <summary>
        /// A separator is appended so "C:\data2" does not pass as inside "C:\data". The comparison
        /// ignores case, and an empty base means the current directory.
        /// </summary>
        internal static bool IsInsideDir(String baseDir, String path) {
            String root = Path.GetFullPath(String.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                root += Path.DirectorySeparatorChar;
            }
            String full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class IOrder {
        [XmlAttribute("order")]
        public ModOrder Order {
            get;
            set;
        }
    }
}
