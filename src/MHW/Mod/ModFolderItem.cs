/*
 * Moves a folder's files into the game data directory for one file-list entry. MoveTo skips
 * entries with no Source. Otherwise it picks the target from Destination, or, when Destination is
 * empty, from whether the source folder is itself named nativePC. It returns what
 * DirectoryInfo.MoveStubFilesTo reports. ResolveDestination keeps an explicit Destination inside
 * the data directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Common;

namespace MHW.Mod
{
    public class ModFolderItem : IFileItem
    {

        /// <summary>
        /// srcDir is the folder that is actually moved; Source is only checked for being non-empty
        /// here.
        /// </summary>
        public List<string> MoveTo(string srcDir, string dataDir)
        {

            List<string> moveList = new List<string>();
            if (!string.IsNullOrEmpty(Source))
            {
                DirectoryInfo srcDirInfo = new DirectoryInfo(srcDir);
                if (string.IsNullOrEmpty(Destination))
                {
                    // A source folder named nativePC, in any letter case, goes to dataDir\nativePC
                    // instead of being merged straight into dataDir.
                    if (srcDirInfo.Name.Equals("nativePC", StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.debug("move folder 1 " + srcDirInfo + "->" + System.IO.Path.Combine(dataDir, "nativePC"));

                        moveList.AddRange(srcDirInfo.MoveStubFilesTo(System.IO.Path.Combine(dataDir, "nativePC")));
                    }
                    else
                    {
                        Logger.debug("move folder 2 " + srcDirInfo.Name + "  " + srcDirInfo + "->" + dataDir);
                        moveList.AddRange(srcDirInfo.MoveStubFilesTo(dataDir));
                    }
                }
                else
                {
                    string destDir = ResolveDestination(dataDir, Destination);
                    Logger.debug("move folder 3 " + srcDirInfo + "->" + destDir);
                    moveList.AddRange(srcDirInfo.MoveStubFilesTo(destDir));
                }
            }
            
            return moveList;
        }

        private static string ResolveDestination(string dataDir, string destination)
        {
            // Leading slashes are trimmed because Path.Combine would otherwise treat the
            // destination as rooted and drop dataDir; a null dataDir becomes empty so that Combine
            // does not throw.
            string target = System.IO.Path.Combine(dataDir ?? "", destination.TrimStart('/', '\\'));
            char[] separators = { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar };
            // Both paths are made full and given one trailing separator. That way D:\game\ is not
            // a prefix of D:\gameX\, and a target equal to the base itself still passes.
            string fullBase = System.IO.Path.GetFullPath(string.IsNullOrEmpty(dataDir) ? "." : dataDir).TrimEnd(separators) + System.IO.Path.DirectorySeparatorChar;
            string fullTarget = System.IO.Path.GetFullPath(string.IsNullOrEmpty(target) ? "." : target).TrimEnd(separators) + System.IO.Path.DirectorySeparatorChar;
            // Example: dataDir D:\game with /nativePC/hair/1 passes. With /../x the full target is
            // D:\x\, and an IOException is thrown. The prefix test ignores case.
            if (!fullTarget.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Destination is outside of the data directory: " + destination);
            }
            return target;
        }
    }
}
