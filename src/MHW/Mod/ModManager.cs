/*
 * Keeps the in-memory registry of installed mods, keyed by Id and guarded by a private lock
 * object. It also works out install and temp paths and hands out new ids and indexes. It finds
 * mods that share files, and renames a mod's files so they point at a different model. The
 * constructor resolves both directories and loads the model name tables at once, so Data is ready
 * before any lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Common;
using WpfModBox;

namespace MHW.Mod {
    public class ModManager {
        private String gamePath;
        /// <summary>
        /// Archive extensions, checked in this order by GetModSourceFile. MOD_EX joins them into a
        /// file-dialog filter: "*.zip;*.7z;*.rar".
        /// </summary>
        public static String[] MOD_EXS = new String[] { "zip", "7z", "rar" };
        public static string MOD_EX {
            get {
                return "*." + String.Join(";*.", MOD_EXS);
            }
        }
        public string ModDir { get; private set; }
        public string TempDir { get; private set; }

        /// <summary>
        /// An empty array used only as the monitor for every locked access to ModMap.
        /// </summary>
        private byte[] LOCK = new byte[0];
        private readonly Dictionary<int, ModInfo> ModMap;
        public ModDatas Data { get; private set; }

        public ModManager(string moddir= "./Mods", string tempdir = "./Temp") {
            ModDir = PathEx.GetFullPath(moddir);
            TempDir = PathEx.GetFullPath(tempdir);
            
            ModMap = new Dictionary<int, ModInfo>();
            Data = new ModDatas();
            Data.LoadFiles();
        }

        public String GetTempDir(string name) {
            return Path.Combine(TempDir, name);
        }
        public void SetGamePath(String path) {
            this.gamePath = path;
        }

        public String GetGamePath() {
            return this.gamePath;
        }

        /// <summary>
        /// Scans the values rather than using the key, and returns the first mod whose Id matches.
        /// </summary>
        public ModInfo GetModById(int Id) {
            lock (LOCK) {
                foreach (ModInfo info in this.ModMap.Values) {
                    if (info.Id == Id) {
                        return info;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Name comparison is exact and case-sensitive. With duplicate names, whichever the
        /// dictionary yields first is returned.
        /// </summary>
        public ModInfo GetModByName(String name) {
            lock (LOCK) {
                foreach (ModInfo info in this.ModMap.Values) {
                    if (info.ModuleName == name) {
                        return info;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks for "src.zip", then "src.7z", then "src.rar" in the given folder. The first that
        /// exists wins, and null means none exists.
        /// </summary>
        public String GetModSourceFile(String modDir) {
            foreach (var item in MOD_EXS) {
                var src = Path.Combine(modDir, "src." + item);
                if (File.Exists(src)) {
                    return src;
                }
            }
            return null;
        }

        /// <summary>
        /// Each mod lives in a folder named after its Id, e.g. Id 80001 gives ModDir/80001.
        /// </summary>
        public String GetModInstallDir(int Id) {
            return Path.Combine(this.ModDir, "" + Id);
        }

        /// <summary>
        /// The rename is allowed when no mod holds newTitle or the holder is this same mod. The
        /// lookup and the assignment take the lock separately.
        /// </summary>
        public bool ChangeTitle(ModInfo mod, string oldTitle, string newTitle) {
            var info = GetModByName(newTitle);
            if (info == null || info.Id == mod.Id) {
                lock (LOCK) {
                    mod.ModuleName = newTitle;
                }
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Ids of zero or below are rejected with no write. Otherwise info.xml is written inside
        /// the mod's install folder.
        /// </summary>
        public bool Save(ModInfo mod) {
            if (mod.Id <= 0) {
                return false;
            }
            string ModInfoXmlFile = Path.Combine(this.GetModInstallDir(mod.Id), "info.xml");
            mod.Save(ModInfoXmlFile);
            return true;
        }

        /// <summary>
        /// Replaces the whole registry. If the list repeats an Id, the first entry is kept.
        /// </summary>
        public void UpdateMods(List<ModInfo> mods) {
            lock (LOCK) {
                this.ModMap.Clear();
                for (int x = 0; x < mods.Count; x++) {
                    OnAddModLocked(mods[x]);
                }
            }
        }

        /// <summary>
        /// The mod is marked disabled before it leaves the registry, so any caller still holding it
        /// sees it as off.
        /// </summary>
        public void OnRemoveMod(ModInfo mod) {
            mod.Enable = false;
            lock (LOCK) {
                this.ModMap.Remove(mod.Id);
            }
        }

        /// <summary>
        /// The caller must already hold LOCK. A second mod with an Id already present is dropped
        /// silently.
        /// </summary>
        private void OnAddModLocked(ModInfo mod) {
            if (!this.ModMap.ContainsKey(mod.Id)) {
                this.ModMap.Add(mod.Id, mod);
            }
        }

        /// <summary>
        /// Both maxima are read under one lock, so two concurrent calls cannot get the same Id.
        /// With ids {3, 80005} the new Id is 80006. On an empty registry Id is 80001 and Index is
        /// 1.
        /// </summary>
        public void MakeId(ModInfo mod) {
            lock (LOCK) {
                mod.Id = FindMaxIdLocked() + 1;
                mod.Index = FindMaxIndexLocked() + 1;
            }
        }

        private int FindMaxIdLocked() {
            int max = 0;
            foreach (ModInfo v in this.ModMap.Values) {
                if (v.Id > max) {
                    max = v.Id;
                }
            }
            // Floor so generated ids start at 80001 even when only small ids exist.
            if (max < 80000) {
                max = 80000;
            }
            return max;
        }

        private int FindMaxIndexLocked() {
            int max = 0;
            foreach (ModInfo v in this.ModMap.Values) {
                if (v.Index > max) {
                    max = v.Index;
                }
            }
            return max;
        }

        public void OnAddMod(ModInfo mod) {
            lock (LOCK) {
                OnAddModLocked(mod);
            }
        }

        public List<ModInfo> GetModInstallInfos() {
            lock (LOCK) {
                return new List<ModInfo>(this.ModMap.Values);
            }
        }

        public int GetModCount() {
            return this.ModMap.Count;
        }

        /// <summary>
        /// Collects other mods that share at least one file with mod, sorted by ascending Index.
        /// The mod itself is added only when hasOwn is set, and then regardless of its Enable flag.
        /// onlyEnable filters out disabled mods from the rest.
        /// </summary>
        public List<ModInfo> FindSameMods(ModInfo mod, bool hasOwn, bool onlyEnable = false) {
            List<ModInfo> mods = new List<ModInfo>();
            lock (LOCK) {
                foreach (var item in this.ModMap.Values) {
                    if (item == mod) {
                        if (hasOwn) {
                            mods.Add(item);
                        }
                        continue;
                    }
                    if (onlyEnable && !item.Enable) {
                        continue;
                    }
                    if (IsSameMod(mod, item)) {
                        mods.Add(item);
                    }
                }
                mods.Sort((o1, o2) => { return o1.Index - o2.Index; });
            }
            return mods;
        }

        /// <summary>
        /// A null first mod matches everything. A missing file list on either side never matches,
        /// and one shared entry is enough.
        /// </summary>
        public bool IsSameMod(ModInfo mod1, ModInfo mod2) {
            if (mod1 == null) {//允许匹配无效MOD
                return true;
            }
            if (mod1.Files == null || mod2.Files == null) {
                return false;
            }
            foreach (var item in mod1.Files) {
                if (mod2.Files.Contains(item)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Renames each listed file in dir by replacing srcModel with dstModel in its relative
        /// path. For example, with srcModel "a1" and dstModel "b2", "x/a1.mod3" moves to
        /// "x/b2.mod3". Files whose path does not change stay in place. For non-equipment types,
        /// .mrl3 files also have every string entry rewritten the same way.
        /// </summary>
        public void ChangeModel(ModModel model, List<String> files, String dir) {
            if (model.Type == ModType.FemanEquip || model.Type == ModType.ManEquip) {
                //exchange idx mrl3 mtbl4
                foreach (var file in files) {
                    var src = Path.Combine(dir, file);
                    var dst = Path.Combine(dir, file.Replace(model.srcModel, model.dstModel));
                    if (src != dst) {
                        PathEx.MoveFile(src, dst);
                    }
                }
            } else {
                foreach (var file in files) {
                    var src = Path.Combine(dir, file);
                    var dst = Path.Combine(dir, file.Replace(model.srcModel, model.dstModel));
                    if (src != dst) {
                        if(file.EndsWith(".mrl3")) {
                            ModMrl3 mrl3 = new ModMrl3();
                            // The file is moved first, so the read and the rewrite both happen at
                            // the new path.
                            PathEx.MoveFile(src, dst);
                            mrl3.Read(dst);
                            for (int i= 0; i< mrl3.Count;i++) {
                                var item = mrl3.Items[i];
                                mrl3.SetItem(i, item?.Replace(model.srcModel, model.dstModel));
                            }
                            mrl3.Save(dst);
                        } else {
                            PathEx.MoveFile(src, dst);
                        }
                    }
                }
            }
        }
    }
}
