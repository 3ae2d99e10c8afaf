/*
 * Looks up and edits key=value lines of an INI file by scanning it line by line and tracking the
 * current section as header lines pass. Read and Write both resolve the file through PathEx, start
 * in the unnamed section "", and match headers and keys case-insensitively through IsSection,
 * IsKey and Same. Read returns the first matching value. Write loads every line, finds the first
 * matching key or the point to insert a new one, edits the list and rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Common
{
    /// <summary>
    /// Reads and writes plain INI text in UTF-8. Keys without a section stand before the first
    /// [section] line. Relative file names resolve through PathEx.
    /// </summary>
    public class IniHelper
    {
        public static string Read(string key, string def, string file)
        {
            return Read("", key, def, file);
        }

        /// <summary>
        /// A missing file, section or key gives def.
        /// </summary>
        public static string Read(string section, string key, string def, string file)
        {
            file = PathEx.GetFullPath(file);
            if (!File.Exists(file))
            {
                return def;
            }
            // Lines before the first header belong to section "", which the overloads without a
            // section ask for.
            string current = "";
            foreach (var line in File.ReadAllLines(file, Encoding.UTF8))
            {
                if (IsSection(line, ref current))
                {
                    continue;
                }
                if (Same(current, section) && IsKey(line, key, out string value))
                {
                    // The first matching line wins, and later duplicates are ignored.
                    return value;
                }
            }
            return def;
        }

        public static void Write(string key, string value, string file)
        {
            Write("", key, value, file);
        }

        /// <summary>
        /// Replaces the key's line, or adds it at the end of its section; a null value removes it.
        /// </summary>
        public static void Write(string section, string key, string value, string file)
        {
            file = PathEx.GetFullPath(file);
            List<string> lines = File.Exists(file) ? new List<string>(File.ReadAllLines(file, Encoding.UTF8)) : new List<string>();
            string current = "";
            // end is where a new key would go: just after the target section's header or its last
            // non-blank line. It starts at 0 for the unnamed section, which means the top of the
            // file, and at -1 for a named section that has not been seen yet.
            int end = Same(section, "") ? 0 : -1;
            int found = -1;
            // The scan stops at the first matching key, so only that line is replaced or removed.
            for (int i = 0; i < lines.Count && found < 0; i++)
            {
                if (IsSection(lines[i], ref current))
                {
                    end = Same(current, section) ? i + 1 : end;
                }
                else if (Same(current, section))
                {
                    found = IsKey(lines[i], key, out _) ? i : -1;
                    // For the lines [a], x=1, a blank line and [b], writing y into a leaves end at
                    // 2, so y goes after x=1 and before the blank line.
                    end = lines[i].Trim().Length > 0 ? i + 1 : end;
                }
            }
            if (found >= 0)
            {
                if (value == null)
                {
                    lines.RemoveAt(found);
                }
                else
                {
                    lines[found] = key + "=" + value;
                }
            }
            else if (value != null)
            {
                if (end < 0)
                {
                    lines.Add("[" + section + "]");
                    end = lines.Count;
                }
                lines.Insert(end, key + "=" + value);
            }
            else
            {
                // Removing a key that is not there leaves the file alone, and a missing file is
                // not created.
                return;
            }
            PathEx.mkdirs(Path.GetDirectoryName(file));
            // The file is written as UTF-8 without a byte order mark.
            File.WriteAllLines(file, lines, new UTF8Encoding(false));
        }

        private static bool IsSection(string line, ref string section)
        {
            line = line.Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                section = line.Substring(1, line.Length - 2).Trim();
                return true;
            }
            return false;
        }

        private static bool IsKey(string line, string key, out string value)
        {
            int index = line.IndexOf('=');
            value = index > 0 ? line.Substring(index + 1).Trim() : null;
            // The value is the text after the first '=', trimmed, so it may itself contain '='. A
            // line that starts with '=' has index 0 and never matches.
            return index > 0 && Same(line.Substring(0, index).Trim(), key);
        }

        private static bool Same(string a, string b)
        {
            // A null b counts as "".
            return string.Equals(a, b ?? "", StringComparison.OrdinalIgnoreCase);
        }
    }
}
