/*
 * Exercises the mod engine from archive to game folder on a per-test root. ParseModTask turns a
 * zip into a ModConfig, and InstallModTask copies the chosen files into a ModInfo's install
 * folder. EnableModTask, UninstallModTask, ChangeModelTask and LoadModTask then act on what
 * Manager holds. The base class's Run returns each task's result paired with an error text, and
 * Install does parse and install in one step. Every test depends on the order of its own calls: a
 * mod must be parsed before it is installed and installed before it is enabled. The last tests
 * cover the archive helper, the ini settings helper and model-name lookup.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common;
using MHW.Mod;
using MHW.Mod.Tasks;
using WpfModBox;
using Xunit;

namespace MHW.Tests
{
    /// <summary>
    /// Files are checked in two places: under a mod's own install folder, reached through ModFile,
    /// and under GameDir, where enabled mods are copied.
    /// </summary>
    public class ModJobTests : EngineTestBase
    {
        [Fact]
        public void InstallsArchiveWithModuleConfigByItsDefaultChoices()
        {
            // The sample config is saved and its text is packed into the zip as ModuleConfig.xml,
            // so parsing follows the configured steps instead of searching for a nativePC folder.
            string xml = Path.Combine(Root, "ModuleConfig.xml");
            Assert.True(ModConfigTest.Create().Save(xml));
            string zip = MakeZip("configured.zip",
                "ModuleConfig.xml", File.ReadAllText(xml),
                "1.text", "one",
                "wp/1/a.dat", "wp",
                "hair/11/b.dat", "hair11",
                "hair/222/c.dat", "hair222");

            ModInfo info = Install(zip);

            // With no mods yet in Manager, the first installed mod receives id 80001.
            Assert.Equal(80001, info.Id);
            Assert.Equal("美化整>>合", info.ModuleName);
            Assert.Same(info, Manager.GetModById(80001));
            // Required folder, the recommended plugin of the exactly-one group and the required
            // and recommended plugin of the last group.
            Assert.Equal("wp", File.ReadAllText(ModFile(info, "nativePC/wp/1/a.dat")));
            // The destination comes from the config and not from the archive path, so
            // hair/222/c.dat lands in nativePC/hair/2.
            Assert.Equal("hair222", File.ReadAllText(ModFile(info, "nativePC/hair/2/c.dat")));
            Assert.Equal("hair11", File.ReadAllText(ModFile(info, "nativePC/hair/1/b.dat")));
            // InstallFiles records archive-side source paths, not the nativePC destinations.
            Assert.Contains("wp/1/a.dat", info.InstallFiles);
            // The ModInfo XML beside the installed files is what lets the mod be found again after
            // a reload.
            Assert.True(File.Exists(Path.Combine(Manager.GetModInstallDir(info.Id), ModInfo.XML_NAME)));
        }

        [Fact]
        public void InstallsFileItemWhoseDestinationStartsWithSlash()
        {
            // This folder plays the unpacked archive; other.text is written one level above it,
            // outside the archive.
            string temp = Path.Combine(Root, "temp", "single");
            Directory.CreateDirectory(temp);
            File.WriteAllText(Path.Combine(temp, "1.text"), "text");
            Directory.CreateDirectory(Path.Combine(temp, "nativePC", "em"));
            File.WriteAllText(Path.Combine(temp, "nativePC", "em", "3.text"), "same place");
            File.WriteAllText(Path.Combine(Root, "temp", "other.text"), "other");
            var config = new ModConfig()
            {
                TempDir = temp,
                RequiredInstallFiles = new List<IFileItem>() {
                    new ModFileItem() { Source = "1.text", Destination = "/nativePC/wp/1/2.text" },
                    new ModFileItem() { Source = "nativePC/em/3.text" },
                    new ModFileItem() { Source = "../other.text", Destination = "nativePC/other.text" } }
            };
            var info = new ModInfo(config);

            // The last argument is false for a fresh install; the reinstall test passes true.
            var (installed, error) = Run(new InstallModTask(Manager, config, info, false));

            Assert.True(installed, error);
            Assert.Equal("text", File.ReadAllText(ModFile(info, "nativePC/wp/1/2.text")));
            // With no destination a file keeps the place it has in the archive.
            Assert.Equal("same place", File.ReadAllText(ModFile(info, "nativePC/em/3.text")));
            // A source outside the unpacked archive is not taken.
            Assert.Equal("other", File.ReadAllText(Path.Combine(Root, "temp", "other.text")));
            // The item whose source climbs out with ../ is absent, so only the two taken sources
            // are recorded.
            Assert.Equal(new List<string>() { "1.text", "nativePC/em/3.text" }, info.InstallFiles);
        }

        [Fact]
        public void InstallsArchiveWithoutModuleConfigFromItsShallowestNativePC()
        {
            // There is no ModuleConfig.xml, so the parser searches for a nativePC folder.
            // Plain/NativePC sits two levels deep and extra/deeper/nativePC three, and the
            // shallower one wins even though its case differs.
            string zip = MakeZip("Plain Mod.zip",
                "readme.txt", "read me",
                "extra/deeper/nativePC/z.dat", "deep",
                "Plain/NativePC/pl/f_equip/pl001/mod/a.mod3", "model");

            var (config, error) = Run(new ParseModTask(Manager, zip));

            Assert.True(config != null, error);
            // The mod name is the zip file name without its extension.
            Assert.Equal("Plain Mod", (string)config.Name);
            Assert.Equal("Plain/NativePC", config.RequiredInstallFiles[0].Source);
            // Parsing writes a generated config into TempDir but leaves it out of the file list.
            Assert.True(File.Exists(Path.Combine(config.TempDir, ModConfig.XML_NAME)));
            Assert.DoesNotContain(ModConfig.XML_NAME, config.Files);

            var info = new ModInfo(config);
            var (installed, installError) = Run(new InstallModTask(Manager, config, info, false));

            Assert.True(installed, installError);
            // The differently cased NativePC is installed under nativePC, and the deeper z.dat is
            // not taken.
            Assert.Equal("model", File.ReadAllText(ModFile(info, "nativePC/pl/f_equip/pl001/mod/a.mod3")));
            Assert.False(File.Exists(ModFile(info, "nativePC/z.dat")));
            // Models are detected from the installed path: pl/f_equip/pl001 yields FemanEquip with
            // "001", without the pl prefix.
            var model = Assert.Single(info.Models);
            Assert.Equal(ModType.FemanEquip, model.Type);
            Assert.Equal("001", model.srcModel);
        }

        [Fact]
        public void ManualInstallInstallsOnlyTheCheckedFilesUnderTheMarkedDataRoot()
        {
            string zip = MakeZip("manual.zip",
                "Pack/readme.txt", "read me",
                "Pack/nativePC/em/a.dat", "A",
                "Pack/nativePC/em/b.dat", "B");
            var (config, parseError) = Run(new ParseModTask(Manager, zip));
            Assert.True(config != null, parseError);
            var info = new ModInfo(config);
            // What InstallStepView.Make builds when only a.dat is checked under the marked
            // "Pack/nativePC": the root "Pack" is stripped from the destination.
            info.ChooseFiles = new List<IFileItem>() { new ModFileItem() { Source = "Pack/nativePC/em/a.dat", Destination = "nativePC/em/a.dat" } };

            var (installed, error) = Run(new InstallModTask(Manager, config, info, false));

            Assert.True(installed, error);
            Assert.Equal("A", File.ReadAllText(ModFile(info, "nativePC/em/a.dat")));
            // Files lists install-folder paths and InstallFiles lists archive paths for the same
            // single item.
            Assert.Equal(new List<string>() { "nativePC/em/a.dat" }, info.Files);
            Assert.Equal(new List<string>() { "Pack/nativePC/em/a.dat" }, info.InstallFiles);
        }

        [Fact]
        public void ReinstallKeepsTheModAndReplacesItsFiles()
        {
            string zip = MakeZip("r.zip", "nativePC/new.dat", "new");
            ModInfo mod = Install(zip);
            // The extra file was not in the archive, so a reinstall should remove it.
            File.WriteAllText(ModFile(mod, "nativePC/stale.dat"), "stale");
            // The archive is parsed again from the path the installed mod remembers.
            var (config, _) = Run(new ParseModTask(Manager, mod.InstallFile));

            var (installed, error) = Run(new InstallModTask(Manager, config, Manager.GetModById(mod.Id), true));

            Assert.True(installed, error);
            // Reinstalling keeps the id and the Manager entry instead of adding a second mod.
            Assert.Equal(80001, mod.Id);
            Assert.Equal(1, Manager.GetModCount());
            Assert.True(File.Exists(ModFile(mod, "nativePC/new.dat")));
            Assert.False(File.Exists(ModFile(mod, "nativePC/stale.dat")));
        }

        [Fact]
        public void LoadsInstalledModsInTheirOrder()
        {
            // The ids run opposite to Index, and the mods are saved in reverse, so only Index can
            // explain the loaded order.
            var second = new ModInfo() { Id = 80002, ModuleName = "second", Index = 2 };
            var first = new ModInfo() { Id = 80007, ModuleName = "first", Index = 1 };
            foreach (var mod in new[] { second, first })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ModFile(mod, "nativePC/a.dat")));
                File.WriteAllText(ModFile(mod, "nativePC/a.dat"), mod.ModuleName);
                Assert.True(Manager.Save(mod));
            }

            var (mods, error) = Run(new LoadModTask(Manager));

            Assert.Null(error);
            // The mods load sorted by Index ascending, whatever their ids or the order in which
            // they were saved.
            Assert.Equal(new[] { "first", "second" }, mods.Select(m => m.ModuleName));
            // Files is rebuilt from what lies in the mod's folder.
            Assert.Equal(new List<string>() { "nativePC/a.dat" }, mods[0].Files);
            Assert.Equal(2, Manager.GetModCount());
        }

        [Fact]
        public void LoadsOldModListWithMetaIni()
        {
            // This is the legacy layout: one folder per mod under ModDir with a meta.ini, listed
            // by folder name in modlist.txt. One listed name has no folder.
            string oldDir = Path.Combine(Manager.ModDir, "Old Mod");
            Directory.CreateDirectory(Path.Combine(oldDir, "nativePC"));
            File.WriteAllText(Path.Combine(oldDir, "nativePC", "x.dat"), "old");
            new ModMeta() { Title = "Old Mod", ZipPath = "nativePC", Version = "2.0" }.Write(Path.Combine(oldDir, "meta.ini"));
            string source = Path.Combine(oldDir, "src.zip");
            // The .zip beside meta.ini is only a text file; the loader takes it as the mod's
            // InstallFile by its place and name.
            File.WriteAllText(source, "archive");
            File.WriteAllLines(Path.Combine(Manager.ModDir, "modlist.txt"), new[] { "Old Mod", "Missing Mod" }, Encoding.UTF8);

            var (mods, error) = Run(new LoadModTask(Manager));

            Assert.Null(error);
            var mod = Assert.Single(mods);
            // The migrated mod gets a fresh id and is saved with a ModInfo XML like a normally
            // installed one.
            Assert.Equal(80001, mod.Id);
            Assert.Equal("Old Mod", mod.ModuleName);
            Assert.Equal("2.0", mod.Version);
            Assert.Equal(source, mod.InstallFile);
            Assert.Equal("old", File.ReadAllText(ModFile(mod, "nativePC/x.dat")));
            Assert.Equal("Old Mod", ModInfo.Read(Path.Combine(Manager.GetModInstallDir(80001), ModInfo.XML_NAME)).ModuleName);
            // The old list is kept as a .bak copy after migration.
            Assert.True(File.Exists(Path.Combine(Manager.ModDir, "modlist.txt.bak")));
            // Names that could not be loaded are written, one per line, to load_error.txt at the
            // root.
            Assert.Equal(new[] { "Missing Mod" }, File.ReadAllLines(Path.Combine(Root, "load_error.txt")));
        }

        [Fact]
        public void EnablingAndDisablingModsThatShareAFileKeepsTheLaterEnabledOne()
        {
            ModInfo a = Install(MakeZip("a.zip", "nativePC/common.dat", "A", "nativePC/a.dat", "A only"));
            ModInfo b = Install(MakeZip("b.zip", "nativePC/common.dat", "B"));
            string common = Path.Combine(GameDir, "nativePC", "common.dat");

            // Enabling this one mod returns a count of 1.
            var (count, _) = Run(new EnableModTask(Manager, a, true));
            Assert.Equal(1, count);
            Assert.Equal("A", File.ReadAllText(common));
            Run(new EnableModTask(Manager, b, true));
            Assert.Equal("B", File.ReadAllText(common));
            // FindSameMods reports a as sharing a file with b.
            Assert.Equal(new[] { a }, Manager.FindSameMods(b, false, true));

            var (_, error) = Run(new EnableModTask(Manager, b, false));

            Assert.Null(error);
            // Disabling b puts A's copy of the shared file back instead of deleting it, and b's
            // disabled state is saved.
            Assert.Equal("A", File.ReadAllText(common));
            Assert.False(ModInfo.Read(Path.Combine(Manager.GetModInstallDir(b.Id), ModInfo.XML_NAME)).Enable);

            Run(new EnableModTask(Manager, a, false));
            Assert.False(File.Exists(common));
            // Once nothing is enabled, the shared file is gone and nativePC is left with no files
            // or subfolders at all.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(GameDir, "nativePC")));
        }

        [Fact]
        public void CheckAllCopiesBackTheFilesOfEnabledModsOnly()
        {
            ModInfo on = Install(MakeZip("on.zip", "nativePC/on.dat", "on"));
            Install(MakeZip("off.zip", "nativePC/off.dat", "off"));
            Run(new EnableModTask(Manager, on, true));
            string onFile = Path.Combine(GameDir, "nativePC", "on.dat");
            File.Delete(onFile);

            // A null mod with true checks all mods: files of enabled mods are copied back to the
            // game, and disabled mods' files are not.
            var (_, error) = Run(new EnableModTask(Manager, null, true));

            Assert.Null(error);
            Assert.Equal("on", File.ReadAllText(onFile));
            Assert.False(File.Exists(Path.Combine(GameDir, "nativePC", "off.dat")));
        }

        [Fact]
        public void UninstallRemovesTheModAndItsGameFiles()
        {
            ModInfo mod = Install(MakeZip("u.zip", "nativePC/em/u.dat", "U"));
            Run(new EnableModTask(Manager, mod, true));
            Assert.True(File.Exists(Path.Combine(GameDir, "nativePC", "em", "u.dat")));

            var (_, error) = Run(new UninstallModTask(Manager, mod));

            Assert.Null(error);
            Assert.False(File.Exists(Path.Combine(GameDir, "nativePC", "em", "u.dat")));
            // Uninstalling also deletes the mod's install folder and drops it from Manager.
            Assert.False(Directory.Exists(Manager.GetModInstallDir(mod.Id)));
            Assert.Equal(0, Manager.GetModCount());
        }

        [Fact]
        public void ChangingAWeaponModelMovesItsFilesAndRewritesTheMrl3()
        {
            // The material file refers to the old model name inside a path, and that reference
            // must follow the rename.
            string mrl3Text = "wp/two/two000/mod/two000_BML";
            ModInfo mod = Install(MakeZip("w.zip",
                "nativePC/wp/two/two000/two000_0000.mod3", "mesh",
                "nativePC/wp/two/two000/mat/two000.mrl3", "placeholder"));
            // The placeholder is overwritten with a binary mrl3 that ModMrl3 can read.
            WriteMrl3(ModFile(mod, "nativePC/wp/two/two000/mat/two000.mrl3"), mrl3Text);
            var model = Assert.Single(mod.Models);
            Assert.Equal(ModType.GreatSword, model.Type);
            Assert.Equal("two000", model.srcModel);
            // dstModel is the requested new name; srcModel still holds the current one.
            model.dstModel = "two001";

            var (changed, error) = Run(new ChangeModelTask(Manager, mod));

            Assert.True(changed, error);
            // Both the model folder and the file-name prefix are renamed.
            Assert.Equal("mesh", File.ReadAllText(ModFile(mod, "nativePC/wp/two/two001/two001_0000.mod3")));
            var mrl3 = new ModMrl3();
            mrl3.Read(ModFile(mod, "nativePC/wp/two/two001/mat/two001.mrl3"));
            Assert.Equal("wp/two/two001/mod/two001_BML", mrl3.Items[0]);
            // The old model folder is removed.
            Assert.False(Directory.Exists(ModFile(mod, "nativePC/wp/two/two000")));
            // After the change srcModel takes the new name, so a later change starts from two001.
            Assert.Equal("two001", Assert.Single(mod.Models).srcModel);
        }

        [Fact]
        public void ChangingAModelIsRefusedWhileTheModIsEnabled()
        {
            ModInfo mod = Install(MakeZip("e.zip", "nativePC/pl/f_equip/pl001/a.mod3", "mesh"));
            // Only the flag is set, without running EnableModTask; the refusal reads this flag.
            mod.Enable = true;
            mod.Models[0].dstModel = "002";

            var (changed, error) = Run(new ChangeModelTask(Manager, mod));

            Assert.False(changed);
            Assert.Equal("请先禁用MOD", error);
            // The refused change leaves the files where they were.
            Assert.True(File.Exists(ModFile(mod, "nativePC/pl/f_equip/pl001/a.mod3")));
        }

        [Fact]
        public void RenameRefusesANameThatAnotherModHas()
        {
            ModInfo a = Install(MakeZip("first.zip", "nativePC/a.dat", "A"));
            ModInfo b = Install(MakeZip("second.zip", "nativePC/b.dat", "B"));

            // ChangeTitle takes the mod, its current name and the new one. It fails when the new
            // name belongs to another mod and leaves the name unchanged.
            Assert.False(Manager.ChangeTitle(b, "second", "first"));
            Assert.Equal("second", b.ModuleName);
            Assert.True(Manager.ChangeTitle(b, "second", "renamed"));
            // The new title reaches disk only after Save.
            Assert.True(Manager.Save(b));
            Assert.Equal("renamed", ModInfo.Read(Path.Combine(Manager.GetModInstallDir(b.Id), ModInfo.XML_NAME)).ModuleName);
        }

        [Fact]
        public void BacksUpAndRestoresASaveFolder()
        {
            string saves = Path.Combine(Root, "steam", "remote");
            Directory.CreateDirectory(Path.Combine(saves, "sub"));
            // A 300000-character file is large enough to report progress several times.
            File.WriteAllText(Path.Combine(saves, "SAVEDATA1000"), new string('s', 300000));
            File.WriteAllText(Path.Combine(saves, "sub", "other"), "other");
            // The path resolves under the test root; WrapperName turns the slashes and colons of
            // the timestamp into dashes.
            string zip = PathEx.GetFullPath("./Saves/" + PathEx.WrapperName("2026/12/13 17:00:00", '-') + ".zip");

            Assert.True(SharpCompressHelper.Zip(saves, zip));
            Assert.Equal(Path.Combine(Root, "Saves", "2026-12-13 17-00-00.zip"), zip);
            Directory.Delete(saves, true);
            // An empty target folder is recreated so the restore fills it from nothing.
            PathEx.mkdirs(saves);

            var progress = new List<int>();
            // The callback receives done, all and a percentage; only the percentage is kept.
            Assert.True(SharpCompressHelper.unZip(zip, saves, true, (done, all, percent) => progress.Add(percent)));
            Assert.Equal(300000, File.ReadAllText(Path.Combine(saves, "SAVEDATA1000")).Length);
            // The large file reports several times; the percentage climbs to 100 and no further.
            Assert.Equal(100, progress.Last());
            // The percentages must never go down: sorting leaves the list unchanged.
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Equal("other", File.ReadAllText(Path.Combine(saves, "sub", "other")));
        }

        [Fact]
        public void RefusesAnArchiveEntryThatPointsOutsideTheTarget()
        {
            // The second entry's ../ path would land beside the target rather than inside it.
            string zip = MakeZip("evil.zip", "good.txt", "good", "../evil.txt", "evil");
            string target = Path.Combine(Root, "target");

            Assert.Throws<IOException>(() => SharpCompressHelper.unZip(zip, target, true, null));
            Assert.False(File.Exists(Path.Combine(Root, "evil.txt")));
            // good.txt comes first in the archive and is still not written, so the bad entry is
            // caught before any file is extracted.
            Assert.False(File.Exists(Path.Combine(target, "good.txt")));
        }

        [Fact]
        public void SettingsAreWrittenAndReadBackFromConfigIni()
        {
            // The three-argument Write uses a default section; the four-argument form names the
            // section, here main, so the gamepath key there is separate.
            IniHelper.Write("gamepath", "D:/Game", "config.ini");
            IniHelper.Write("savepath", "D:/Saves", "config.ini");
            IniHelper.Write("main", "gamepath", "other", "config.ini");
            // Writing the same key again replaces its value.
            IniHelper.Write("gamepath", "E:/Game", "config.ini");

            Assert.Equal("E:/Game", IniHelper.Read("gamepath", null, "config.ini"));
            Assert.Equal("D:/Saves", IniHelper.Read("savepath", null, "config.ini"));
            Assert.Equal("other", IniHelper.Read("main", "gamepath", null, "config.ini"));
            // A bare file name resolves under the test root.
            Assert.True(File.Exists(Path.Combine(Root, "config.ini")));

            // Writing null removes the key, so the given default comes back; a missing file also
            // yields the default.
            IniHelper.Write("savepath", null, "config.ini");
            Assert.Equal("none", IniHelper.Read("savepath", "none", "config.ini"));
            Assert.Equal("none", IniHelper.Read("onlineurl", "none", "missing.ini"));
        }

        [Fact]
        public void ModelNamesComeFromTheDataFilesBesideTheProgram()
        {
            // The root is moved to the test's binary folder so that the data files copied there
            // are loaded.
            PathEx.SetRoot(System.AppContext.BaseDirectory);
            var data = new ModDatas();
            data.LoadFiles();

            Assert.Equal("装备模型001", data.GetModelName(ModType.FemanEquip, "001"));
            Assert.Equal("大剑模型000", data.GetModelName(ModType.GreatSword, "two000"));
            // A model with no entry in the data files keeps its raw id as its name.
            Assert.Equal("two999", data.GetModelName(ModType.GreatSword, "two999"));
        }

        /// <summary>
        /// Writes the smallest mrl3 the change test needs. The layout is 20 zero bytes, the int 1,
        /// 16 zero bytes, four fixed bytes, 12 zero bytes, a 256-byte slot holding the UTF-8 text
        /// padded with zeros, and three trailing bytes. Text longer than 256 bytes would make
        /// CopyTo throw.
        /// </summary>
        private static void WriteMrl3(string path, string item)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(new byte[20]);
                writer.Write(1);
                writer.Write(new byte[16]);
                writer.Write(new byte[] { 0xEB, 0x5D, 0x1F, 0x24 });
                writer.Write(new byte[12]);
                var value = new byte[256];
                Encoding.UTF8.GetBytes(item).CopyTo(value, 0);
                writer.Write(value);
                writer.Write(new byte[] { 1, 2, 3 });
            }
        }
    }
}
