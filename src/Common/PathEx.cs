using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Common
{
    /// <summary>
    /// Path and file helpers. Relative paths resolve against the root set with SetRoot, or the
    /// current folder before that.
    /// </summary>
    public static class PathEx
    {
        private static string root;

        private static readonly char[] InvalidNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        public static void SetRoot(string dir)
        {
            root = dir;
        }

        public static string GetFullPath(string path)
        {
            return Path.GetFullPath(path, root ?? Directory.GetCurrentDirectory());
        }

        public static bool mkdirs(string dir)
        {
            if (string.IsNullOrEmpty(dir))
            {
                return false;
            }
            Directory.CreateDirectory(dir);
            return true;
        }

        /// <summary>
        /// Adds every file under dir to list, relative to dir, with '/' between folders and prefix
        /// in front.
        /// </summary>
        public static void FindFiles(List<string> list, string dir, string prefix)
        {
            if (!Directory.Exists(dir))
            {
                return;
            }
            foreach (var file in Directory.GetFiles(dir))
            {
                list.Add(prefix + Path.GetFileName(file));
            }
            foreach (var sub in Directory.GetDirectories(dir))
            {
                FindFiles(list, sub, prefix + Path.GetFileName(sub) + "/");
            }
        }

        public static string WrapperPathSep(this string path)
        {
            return path?.Replace('\\', '/');
        }

        /// <summary>
        /// The text from start up to the next sep, or null when there is none.
        /// </summary>
        public static string GetFirstPart(this string text, int start, char sep)
        {
            int index = text.IndexOf(sep, start);
            return index < 0 ? null : text.Substring(start, index - start);
        }

        /// <summary>
        /// The text from start up to the first sep that lies more than min characters past start,
        /// or def when there is none: "bs_blt020_0000" with min 3 gives "bs_blt020".
        /// </summary>
        public static string GetFirstPart(this string text, int start, char sep, int min, string def)
        {
            if (start + min + 1 >= text.Length)
            {
                return def;
            }
            int index = text.IndexOf(sep, start + min + 1);
            return index < 0 ? def : text.Substring(start, index - start);
        }

        /// <summary>
        /// Moves every file under src to the same relative place under dst, replacing, and returns
        /// the full paths of the files moved.
        /// </summary>
        public static List<string> MoveStubFilesTo(this DirectoryInfo src, string dst)
        {
            List<string> moved = new List<string>();
            if (!src.Exists)
            {
                return moved;
            }
            foreach (var file in src.GetFiles("*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(dst, Path.GetRelativePath(src.FullName, file.FullName));
                if (MoveFile(file.FullName, target))
                {
                    moved.Add(file.FullName);
                }
            }
            return moved;
        }

        public static List<string> MoveStubFilesTo(string src, string dst)
        {
            return new DirectoryInfo(src).MoveStubFilesTo(dst);
        }

        /// <summary>
        /// Each character not allowed in a Windows file name becomes c.
        /// </summary>
        public static string WrapperName(string name, char c)
        {
            StringBuilder builder = new StringBuilder(name);
            for (int i = 0; i < builder.Length; i++)
            {
                if (builder[i] < 32 || Array.IndexOf(InvalidNameChars, builder[i]) >= 0)
                {
                    builder[i] = c;
                }
            }
            return builder.ToString();
        }

        public static bool DeleteFile(string file)
        {
            if (!File.Exists(file))
            {
                return false;
            }
            File.Delete(file);
            return true;
        }

        public static bool DeleteDir(string dir)
        {
            if (!Directory.Exists(dir))
            {
                return false;
            }
            Directory.Delete(dir, true);
            return true;
        }

        /// <summary>
        /// Removes the empty folders under dir; dir itself stays.
        /// </summary>
        public static void DeleteEmptyDir(string dir)
        {
            if (!Directory.Exists(dir))
            {
                return;
            }
            foreach (var sub in Directory.GetDirectories(dir))
            {
                DeleteEmptyDir(sub);
                if (Directory.GetFileSystemEntries(sub).Length == 0)
                {
                    Directory.Delete(sub);
                }
            }
        }

        public static bool MoveFile(string src, string dst)
        {
            if (!File.Exists(src))
            {
                return false;
            }
            mkdirs(Path.GetDirectoryName(dst));
            File.Move(src, dst, true);
            return true;
        }
    }
}
