/*
 * Extracts zip, 7z and rar archives into a directory with progress reporting, and packs a
 * directory into a new zip file. unCompress checks that the file exists, creates the target
 * folder, tests the format in the order zip, 7z, rar, and hands off to the first matching method.
 * Each extract method opens the archive with the shared ReadOptions and checks every entry path
 * against the destination before anything is written. It then streams all entries out, adding up
 * bytes across entries for the progress callback. Zip turns any failure into false; the extract
 * methods return true when done and let exceptions propagate.
 */
using SharpCompress.Archives;
using SharpCompress.Archives.Rar;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Common.Rar;
using SharpCompress.Common.SevenZip;
using SharpCompress.Common.Zip;
using SharpCompress.Readers;
using SharpCompress.Writers;
using SharpCompress.Writers.Tar;
using SharpCompress.Writers.Zip;
using System;
using System.Text;
using System.IO;
using SharpCompress.Common.Tar;
using SharpCompress.Archives.Tar;

namespace Common
{
    /// <summary>
    /// progressSize is bytes written so far across all entries, allSize the total unpacked size,
    /// and progress the rounded percentage of the two.
    /// </summary>
    public delegate void OnSharpCompressExtract(long progressSize, long allSize, int progress);

    public class SharpCompressHelper
    {
        /// <summary>
        /// Shared by the three extract methods: entry names are decoded with Encoding.Default and
        /// passwords with UTF-8.
        /// </summary>
        static ReaderOptions ReadOptions = new ReaderOptions() { ArchiveEncoding = new ArchiveEncoding() { Default = Encoding.Default, Password = Encoding.UTF8 } };
        /// <summary>
        /// Throws before extraction if any entry would land outside dir, so a bad entry aborts the
        /// whole archive with no files written. For example, dir "C:\out" gives root "C:\out\", and
        /// entry "..\x.txt" resolves to "C:\x.txt", which fails the prefix test. The comparison
        /// ignores case.
        /// </summary>
        private static void CheckEntryPaths(IArchive archive, string dir)
        {
            // A null or empty dir means the current directory.
            string root = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
            // The trailing separator keeps a sibling such as "C:\out2" from passing the prefix
            // test for "C:\out".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            foreach (var entry in archive.Entries)
            {
                // Entries with no key are skipped, not rejected.
                if (string.IsNullOrEmpty(entry.Key))
                {
                    continue;
                }
                // GetFullPath collapses ".." segments, and Path.Combine returns a rooted key as it
                // stands, so both relative escapes and absolute keys reach the prefix test.
                string target = Path.GetFullPath(Path.Combine(root, entry.Key));
                if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                {
                    throw new IOException("Entry path is outside of the destination directory: " + entry.Key);
                }
            }
        }
        /// <summary>
        /// 快捷压缩工具
        /// </summary>
        /// <param name="srcDir"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool Zip(string srcDir, string file)
        {
            // The folder of the output file is created first so the FileStream can be opened in
            // it.
            string dirName = Path.GetDirectoryName(file);
            PathEx.mkdirs(dirName);
            try
            {
                using (var archiveZ = ZipArchive.Create())
                {
                    // The whole of srcDir is read before anything is written.
                    archiveZ.AddAllFromDirectory(srcDir);
                    // CreateNew throws if the file already exists; the catch turns that into false
                    // rather than overwriting.
                    using (var fileStream = new FileStream(file, FileMode.CreateNew, FileAccess.Write))
                    {
                        archiveZ.SaveTo(fileStream);
                    }
                }
                return true;
            }
            catch
            {
                // Any failure, including a missing srcDir, ends here as false.
                return false;
            }
        }
        /// <summary>
        /// Opens the file as rar, validates entry paths, then writes every entry under dir keeping
        /// full paths and file times.
        /// </summary>
        public static bool unRar(string file, string dir, bool overwrite = true, OnSharpCompressExtract extract = null)
        {
            var options = new SharpCompress.Common.ExtractionOptions()
            {
                ExtractFullPath = true,
                PreserveFileTime = true,
                Overwrite = overwrite,
            };
            using (var archive = RarArchive.Open(file, ReadOptions))
            {
                // Must run before ExtractAllEntries so that nothing is written when an entry
                // escapes dir.
                CheckEntryPaths(archive, dir);
                long all = 0;
                if (extract != null)
                {
                    // The total is the unpacked size of all entries, e.g. 512 bytes written of
                    // 1024 reports 50.
                    all = archive.TotalUncompressSize;
                }
                // Captured by the progress handler: the bytes of the entries before the current
                // one, and of all entries so far.
                long done = 0, current = 0;
                // The last item seen by the handler; a change of item marks the start of the next
                // entry.
                IEntry entry = null;
                using (var reader = archive.ExtractAllEntries())
                {
                    if (extract != null)
                    {
                        reader.EntryExtractionProgress += (sender, e) =>
                        {
                            // BytesTransferred counts from the start of each entry.
                            if (e.Item != entry)
                            {
                                entry = e.Item;
                                // Keeps the bytes of finished entries. With entries of 300 and 700
                                // bytes, the first ends at current 300 (30); when the second
                                // reports 200, done is 300 and current is 500 (50).
                                done = current;
                            }
                            current = done + e.ReaderProgress.BytesTransferred;
                            extract(current, all, (int)Math.Round(current * 100f / all));
                        };
                    }
                    // The progress handler fires during this call, on the same thread.
                    reader.WriteAllToDirectory(dir, options);
                }
            }
            return true;
        }
        /// <summary>
        /// Same flow as unRar, with the file opened as a zip archive.
        /// </summary>
        public static bool unZip(string file, string dir, bool overwrite = true, OnSharpCompressExtract extract = null)
        {
            var options = new SharpCompress.Common.ExtractionOptions()
            {
                ExtractFullPath = true,
                PreserveFileTime = true,
                Overwrite = overwrite,
            };
            using (var archive = ZipArchive.Open(file, ReadOptions))
            {
                // Runs before ExtractAllEntries, so no file is written if an entry escapes dir.
                CheckEntryPaths(archive, dir);

                long all = 0;
                if (extract != null)
                {
                    all = archive.TotalUncompressSize;
                }
                long done = 0, current = 0;
                IEntry entry = null;
                using (var reader = archive.ExtractAllEntries())
                {
                    if (extract != null)
                    {
                        reader.EntryExtractionProgress += (sender, e) =>
                        {
                            if (e.Item != entry)
                            {
                                entry = e.Item;
                                done = current;
                            }
                            current = done + e.ReaderProgress.BytesTransferred;
                            // The percentage is computed in float and rounded, e.g. 333 of 1000
                            // gives 33.
                            extract(current, all, (int)Math.Round(current * 100f / all));
                        };
                    }
                    reader.WriteAllToDirectory(dir, options);
                }
            }
            return true;
        }
        /// <summary>
        /// Same flow as unRar, with the file opened as a 7z archive.
        /// </summary>
        public static bool un7z(string file, string dir, bool overwrite = true, OnSharpCompressExtract extract = null)
        {
            var options = new SharpCompress.Common.ExtractionOptions()
            {
                ExtractFullPath = true,
                PreserveFileTime = true,
                Overwrite = overwrite,
            };
            using (var archive = SevenZipArchive.Open(file, ReadOptions))
            {
                CheckEntryPaths(archive, dir);

                long all = 0;
                if (extract != null)
                {
                    all = archive.TotalUncompressSize;
                }
                long done = 0, current = 0;
                IEntry entry = null;
                // Entries are read in archive order, which is the order in which the handler sees
                // items change.
                using (var reader = archive.ExtractAllEntries())
                {
                    if (extract != null)
                    {
                        reader.EntryExtractionProgress += (sender, e) =>
                        {
                            if (e.Item != entry)
                            {
                                entry = e.Item;
                                done = current;
                            }
                            current = done + e.ReaderProgress.BytesTransferred;
                            extract(current, all, (int)Math.Round(current * 100f / all));
                        };
                    }
                    reader.WriteAllToDirectory(dir, options);
                }
            }
            return true;
        }
        /// <summary>
        /// 自动化解压
        /// </summary>
        /// <param name="file"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static bool unCompress(string file, string dir, bool overwrite = true, OnSharpCompressExtract extract = null)
        {
            // A missing file gives false, while the extract methods below throw on their own
            // failures.
            if (!File.Exists(file))
            {
                return false;
            }
            // The extract methods and CheckEntryPaths work on this resolved dir.
            dir = Common.PathEx.GetFullPath(dir);
            PathEx.mkdirs(dir);
            // The first format that matches wins; a file matching none gives false without
            // extracting anything.
            if (ZipArchive.IsZipFile(file))
            {
                if (unZip(file, dir, overwrite, extract))
                {
                    return true;
                }
                return false;
            }
            if (SevenZipArchive.IsSevenZipFile(file))
            {
                if (un7z(file, dir, overwrite, extract))
                {
                    return true;
                }
                return false;
            }
            if (RarArchive.IsRarFile(file))
            {
                if (unRar(file, dir, overwrite, extract))
                {
                    return true;

                }
                return false;
            }
            return false;
        }
    }
}
