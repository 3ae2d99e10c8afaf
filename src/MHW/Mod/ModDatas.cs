/*
 * Loads two tab-separated lookup tables from the Data folder into memory and resolves model ids to
 * display names. LoadFiles must run before the lookups return anything; the constructor only
 * creates empty tables. Equipment of both sexes shares one flat id-to-name table. Weapon tables
 * are keyed first by the code that ModTypeEx.GetCode gives for a ModType, then by model id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common;
using WpfModBox;

namespace MHW.Mod {
    public class ModDatas {
        public Dictionary<string, string> Equips { get; private set; }
        /// <summary>
        /// Outer key is the first field of a weapon_id.txt line; the inner map is model id to name.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Weapons { get; private set; }

        public ModDatas() {
            Equips = new Dictionary<string, string>();
            Weapons = new Dictionary<string, Dictionary<string, string>>();
        }

        /// <summary>
        /// Both equipment types return the shared Equips table. Any other type goes through
        /// ModTypeEx.GetCode, and the result is null when there is no code or no table for it.
        /// </summary>
        public Dictionary<string, string> GetModels(ModType type) {
            if (type == ModType.FemanEquip || type == ModType.ManEquip) {
                return Equips;
            } else {
                var code = ModTypeEx.GetCode(type);
                if (code != null) {
                    if (Weapons.TryGetValue(code, out Dictionary<string, string> models)) {
                        return models;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Falls back step by step. An empty id gives a fixed label, and an id holding ';' (several
        /// ids joined) gives another. An id with no known name comes back unchanged, so an id such
        /// as "12" with no entry displays as "12".
        /// </summary>
        public string GetModelName(ModType type, string id) {
            if (String.IsNullOrEmpty(id)) {
                return "未知";
            }
            if (id.Contains(";")) {
                return "多个";
            }
            if (type == ModType.FemanEquip || type == ModType.ManEquip) {
                if (Equips.TryGetValue(id, out string name)) {
                    return name;
                }
            } else if (type != ModType.NULL) {
                var models = GetModels(type);
                if (models != null && models.TryGetValue(id, out string name)) {
                    return name;
                }
                return id;
            } else {
                return id;
            }
            return id;
        }

        /// <summary>
        /// Clearing first makes a second call replace the tables rather than merge into them. A
        /// missing file leaves its table empty.
        /// </summary>
        public void LoadFiles() {
            Equips.Clear();
            Weapons.Clear();
            var file = PathEx.GetFullPath("./Data/clothes_id.txt");
            if (File.Exists(file)) {
                string[] lines = File.ReadAllLines(file);
                if (lines != null) {
                    foreach (var line in lines) {
                        if (String.IsNullOrEmpty(line)) {
                            continue;
                        }
                        var segs = line.Split('\t');
                        // Lines with fewer than two fields are skipped. Extra fields are ignored,
                        // and for a repeated id the first line wins.
                        if (segs.Length > 1 && !Equips.ContainsKey(segs[0])) {
                            Equips.Add(segs[0], segs[1]);
                        }
                    }
                }
            }
            file = PathEx.GetFullPath("./Data/weapon_id.txt");
            if (File.Exists(file)) {
                string[] lines = File.ReadAllLines(file);
                if (lines != null) {
                    foreach (var line in lines) {
                        if (String.IsNullOrEmpty(line)) {
                            continue;
                        }
                        var segs = line.Split('\t');
                        // Needs three fields: code, id, name. For example "c\t12\tn" ends up as
                        // Weapons["c"]["12"] = "n". The inner table is created on first sight of a
                        // code, and a repeated id keeps its first name.
                        if (segs.Length > 2) {
                            if (!Weapons.TryGetValue(segs[0], out Dictionary<string, string> models)) {
                                models = new Dictionary<string, string>();
                                Weapons.Add(segs[0], models);
                            }
                            if (!models.ContainsKey(segs[1])) {
                                models.Add(segs[1], segs[2]);
                            }
                        }
                    }
                }
            }
        }
    }
}
