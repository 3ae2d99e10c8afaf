/*
 * Checks the rule side of mod configuration. ModuleConfig XML must survive a save-and-read round
 * trip, with ascending order applied to steps and plugins on read, and a meta.ini round-trips and
 * converts into an equivalent ModConfig. ModInfo turns group and plugin types into per-plugin
 * states. Changes made through UpdatePlugin set flags, and those flags decide which steps are
 * visible and which conditional files GetFiles returns. Merely asking for a group's settings with
 * GetGroupSetting brings that group's default choices and their flags into effect.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MHW.Mod;
using WpfModBox;
using Xunit;

namespace MHW.Tests
{
    public class ModRuleTests : EngineTestBase
    {
        [Fact]
        public void ModuleConfigReadsBackWhatWasSaved()
        {
            string path = Path.Combine(Root, ModConfig.XML_NAME);
            Assert.True(ModConfigTest.Create().Save(path));
            string xml = File.ReadAllText(path);
            // The module name contains >> characters, so it is written as CDATA; flags are written
            // as elements with a name attribute.
            Assert.Contains("<moduleName><![CDATA[美化整>>合]]></moduleName>", xml);
            Assert.Contains("<flag name=\"A\">On</flag>", xml);

            ModConfig config = ModConfig.Read(path);

            Assert.Equal("美化整>>合", (string)config.Name);
            Assert.Equal("<<描述>>", config.Description.ToString());
            Assert.Equal("作者", (string)config.Author);
            Assert.Equal(ModState.Active, config.MoudleDependencies[0].State);
            Assert.IsType<ModFileItem>(config.RequiredInstallFiles[0]);
            Assert.IsType<ModFolderItem>(config.RequiredInstallFiles[1]);
            Assert.Equal(new[] { "发型", "脸部" }, config.InstallSteps.Items.Select(s => s.Name));
            var groups = config.InstallSteps[0].OptionalFileGroups;
            Assert.Equal(SelectType.SelectExactlyOne, groups[0].Type);
            // One plugin can carry both the Required and the Recommended type.
            Assert.True(groups[3].Plugins[0].IsPluginType(PluginType.Required));
            Assert.True(groups[3].Plugins[0].IsPluginType(PluginType.Recommended));
            Assert.Equal("测", (string)groups[0].Plugins[0].Description);
            Assert.Equal(FlagState.On, config.InstallSteps[1].Visible[0].Value);
            Assert.Equal(ModOperator.And, config.ConditionalFileInstalls.Patterns[1].Dependencies.Operator);
            // A missing file yields null rather than an exception.
            Assert.Null(ModConfig.Read(Path.Combine(Root, "missing.xml")));
        }

        [Fact]
        public void AscendingOrderSortsStepsAndPluginsByName()
        {
            ModConfig config = ModConfigTest.Create();
            // The names are set so that ascending order is the reverse of the saved order, for the
            // steps and for the first group's plugins.
            config.InstallSteps.Order = ModOrder.Ascending;
            config.InstallSteps[0].Name = "b";
            config.InstallSteps[1].Name = "A";
            ModPlugins plugins = config.InstallSteps[0].OptionalFileGroups[0].Plugins;
            plugins.Order = ModOrder.Ascending;
            plugins[0].Name = "y";
            plugins[1].Name = "X";
            config.InstallSteps[0].OptionalFileGroups[1].Plugins[0].Name = "z";
            string path = Path.Combine(Root, ModConfig.XML_NAME);
            config.Save(path);

            ModConfig read = ModConfig.Read(path);

            // The step named b was first when saved and is read back second.
            Assert.Equal(new[] { "A", "b" }, read.InstallSteps.Items.Select(s => s.Name));
            Assert.Equal(new[] { "X", "y" }, read.InstallSteps[1].OptionalFileGroups[0].Plugins.Items.Select(p => p.Name));
            // A group moves with its step; z, saved under the first step, is read under the
            // second.
            Assert.Equal("z", read.InstallSteps[1].OptionalFileGroups[1].Plugins[0].Name);
        }

        [Fact]
        public void ModMetaReadsBackWhatWasWrittenAndMakesAConfig()
        {
            var meta = new ModMeta() { Title = "Meta", Author = "me", Type = ModType.FemanEquip, Model = "001", ZipPath = "nativePC" };
            // Requires groups become exactly-one groups and Options groups become any-of groups;
            // the enabled option becomes a recommended plugin.
            meta.Requires.Add("body", new List<ModOption>() {
                new ModOption() { Group = "body", Title = "slim", ZipPath = "slim" },
                new ModOption() { Group = "body", Title = "wide", ZipPath = "wide", Enable = true } });
            meta.Options.Add("extra", new List<ModOption>() { new ModOption() { Group = "extra", Title = "hat", ZipPath = "hat" } });
            string ini = Path.Combine(Root, "meta.ini");
            meta.Write(ini);

            ModMeta read = ModMeta.Parse(ini);

            Assert.Equal("Meta", read.Title);
            Assert.Equal(ModType.FemanEquip, read.Type);
            Assert.Equal("001", read.GetModel());
            Assert.Equal(new[] { "slim", "wide" }, read.Requires["body"].Select(o => o.Title));
            Assert.True(read.Requires["body"][1].Enable);
            Assert.Equal("hat", read.Options["extra"][0].Title);
            // A meta without a type reads back as ModType.NULL, and a missing ini parses to null.
            Assert.Equal(ModType.NULL, ModMeta.Parse(WriteMeta(new ModMeta() { Title = "plain" })).Type);
            Assert.Null(ModMeta.Parse(Path.Combine(Root, "none.ini")));

            ModConfig config = read.ToModConfig();
            var groups = config.InstallSteps[0].OptionalFileGroups;
            Assert.Equal(SelectType.SelectExactlyOne, groups[0].Type);
            Assert.Equal(SelectType.SelectAny, groups[1].Type);
            Assert.True(groups[0].Plugins[1].IsPluginType(PluginType.Recommended));
            Assert.Equal("nativePC", config.RequiredInstallFiles[0].Source);
            // A meta with no option groups produces no install steps.
            Assert.Empty(new ModMeta() { Title = "plain" }.ToModConfig().InstallSteps.Items);
        }

        [Fact]
        public void GroupSettingsFollowTheGroupAndPluginTypes()
        {
            ModConfig config = ModConfigTest.Create();
            var info = new ModInfo(config);
            var hair = config.InstallSteps[0].OptionalFileGroups;

            // Exactly one: the recommended plugin is on, and with none recommended the first one.
            Assert.Equal(new[] { FlagState.Off, FlagState.On }, State(info, hair[0]));
            Assert.Equal(new[] { FlagState.On, FlagState.Off }, State(info, config.InstallSteps[1].OptionalFileGroups[0]));
            // A required plugin that is off disables the plugins after it.
            GroupSetting required = info.GetGroupSetting(hair[1]);
            Assert.Equal("551到肩(前置)", required.Required);
            Assert.False(required.IsRequiredEnable());
            Assert.False(required.GetOrCreateState(hair[1].Plugins[1]).Enable);
            Assert.True(info.GetGroupSetting(hair[3]).GetOrCreateState(hair[3].Plugins[1]).Enable);
            // The same holds for the plugins listed before the required one.
            var late = new PluginGroup() { Name = "late", Type = SelectType.SelectAny, Plugins = new ModPlugins() { Items = new List<ModPlugin>() { hair[1].Plugins[1], hair[1].Plugins[0] } } };
            Assert.Equal(new[] { false, true }, info.GetGroupSetting(late).Plugins.Select(p => p.Enable));
            // Select all: every plugin on and fixed.
            var all = new PluginGroup() { Name = "all", Type = SelectType.SelectAll, Plugins = hair[2].Plugins };
            // In a select-all group every plugin is On and none can be changed.
            Assert.All(info.GetGroupSetting(all).Plugins, p => Assert.True(p.State == FlagState.On && !p.Enable));
        }

        [Fact]
        public void ChoicesDecideVisibleStepsAndConditionalFiles()
        {
            ModConfig config = ModConfigTest.Create();
            var info = new ModInfo(config);
            var tail = config.InstallSteps[0].OptionalFileGroups[3];
            var faceStep = config.InstallSteps[1];
            // The face step starts hidden, and the count of files from the default choices is kept
            // for comparison.
            Assert.False(info.IsDependencyEnable(faceStep.Visible));
            int before = info.GetFiles(config).Count;

            // The last argument turns the plugin on here and off later in this test.
            info.UpdatePlugin(tail, tail.Plugins[2], true, true);

            Assert.True(info.GetGroupSetting(tail).GetOrCreateState(tail.Plugins[2]).IsEnable());
            Assert.True(info.IsDependencyEnable(faceStep.Visible));
            List<IFileItem> files = info.GetFiles(config);
            // Showing the face step adds four files, among them one from its first group's default
            // plugin.
            Assert.Equal(before + 4, files.Count);
            Assert.Contains(faceStep.OptionalFileGroups[0].Plugins[0].Files[1], files);
            var pattern = config.ConditionalFileInstalls.Patterns[0];
            // The first conditional pattern's second file needs more than this one plugin.
            Assert.DoesNotContain(pattern.Files[1], files);

            info.UpdatePlugin(tail, tail.Plugins[1], true, true);

            // Turning on a second plugin in the tail group satisfies the pattern.
            Assert.Contains(pattern.Files[1], info.GetFiles(config));
            var aOrC = new List<FlagDependency>() { new FlagDependency("A", FlagState.On), new FlagDependency("C", FlagState.On) };
            // After these choices A is On and C is not, so Or holds and And fails.
            Assert.True(info.IsDependencyEnable(aOrC, ModOperator.Or));
            Assert.False(info.IsDependencyEnable(aOrC, ModOperator.And));

            info.UpdatePlugin(tail, tail.Plugins[2], true, false);

            // Turning the plugin off hides the face step again and drops the conditional file.
            Assert.False(info.IsDependencyEnable(faceStep.Visible));
            Assert.DoesNotContain(pattern.Files[1], info.GetFiles(config));

            // A plugin that is off keeps the value that a chosen plugin gave the same flag.
            var on = new ModPlugin() { Name = "on", ConditionFlags = new List<ConditionalFlag>() { new ConditionalFlag("F", FlagState.On) }, TypeDescriptor = new List<TypeDescriptor>() { new TypeDescriptor(PluginType.Recommended) } };
            var off = new ModPlugin() { Name = "off", ConditionFlags = new List<ConditionalFlag>() { new ConditionalFlag("F", FlagState.Off) } };
            // The group is only looked up, which is enough to apply its defaults: the recommended
            // plugin sets F On, and the unchosen plugin does not override it.
            info.GetGroupSetting(new PluginGroup() { Name = "flags", Type = SelectType.SelectAny, Plugins = new ModPlugins() { Items = new List<ModPlugin>() { on, off } } });
            Assert.True(info.IsDependencyEnable(new List<FlagDependency>() { new FlagDependency("F", FlagState.On) }));
        }

        /// <summary>
        /// Lists the starting state of each plugin in a group, in plugin order.
        /// </summary>
        private static FlagState[] State(ModInfo info, PluginGroup group)
        {
            return info.GetGroupSetting(group).Plugins.Select(p => p.State).ToArray();
        }

        /// <summary>
        /// Writes the meta to the same plain.ini each time, replacing any earlier one, and returns
        /// its path.
        /// </summary>
        private string WriteMeta(ModMeta meta)
        {
            string ini = Path.Combine(Root, "plain.ini");
            meta.Write(ini);
            return ini;
        }
    }
}
