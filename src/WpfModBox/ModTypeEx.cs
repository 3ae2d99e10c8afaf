/*
 * Maps ModType values to display names and short codes by using the enum's integer value as an
 * index into two parallel arrays, and maps a code back to a type. ChangedName rewrites file and
 * folder names when retargeting equipment mods.
 */
using System;

namespace WpfModBox
{
    public static class ModTypeEx
    {
        static string[] Names = new string[]
        {
            "未知",
            "大剑",
            "片手",
            "双剑",
            "太刀",
            "锤",
            "狩猎笛",
            "长枪",
            "铳枪",
            "斩斧",
            "盾斧",
            "操虫棍",
            "弓",
            "重弩",
            "轻弩",
            "男装",
            "女装"
        };

        /// <summary>
        /// Index 0 and the last two entries are empty, so those types have no code.
        /// </summary>
        static string[] PreNames = new string[]
        {
            "",           //NULL = 0,
            "two",
            "one",
            "sou",
            "swo",
            "ham",
            "hue",
            "lan",
            "gun",
            "saxe",
            "caxe",
            "rod",
            "bow",
            "hbg",
            "lbg",
            "",
            "",
        };

        public static string[] GetWeaponCode()
        {
            return PreNames;
        }

        public static ModType ToModType(this string weaponCode)
        {
            // Case-insensitive match where the first hit wins: an empty code returns the type at
            // index 0, and null or an unknown code returns NULL.
            for (int i = 0; i < PreNames.Length; i++)
            {
                if (PreNames[i].Equals(weaponCode, StringComparison.OrdinalIgnoreCase))
                {
                    return (ModType)i;
                }
            }
            return ModType.NULL;
        }

        public static string GetCode(this ModType type)
        {
            // A type whose value lies past the end of the array throws IndexOutOfRangeException.
            return PreNames[(int)type];
        }

        public static string GetName(this ModType type)
        {
            return Names[(int)type];
        }

        /// <summary>
        /// Only equipment types with both src and dst set are changed. For a file whose path
        /// contains pl plus src, every src in the name becomes dst; a folder named exactly pl plus
        /// src becomes pl plus dst. Example: src 001 and dst 002 turn folder pl001 into pl002.
        /// </summary>
        public static string ChangedName(this ModType type, string path, string name, bool file, string src, string dst)
        {
            if (type == ModType.NULL)
            {
                return name;
            }
            if (src == null || dst == null)
            {
                return name;
            }
            if (type == ModType.ManEquip || type == ModType.FemanEquip)
            {
                if (file)
                {
                    if (path.Contains("pl" + src))
                    {
                        return name.Replace(src, dst);
                    }
                }
                else
                {
                    if (name == "pl" + src)
                    {
                        return "pl" + dst;
                    }
                }
                return name;
            }
            return name;
        }
    }
}
