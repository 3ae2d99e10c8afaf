/*
 * Drives a mod installation wizard. UpdateModConfig supplies the manager, config and install
 * record, then UpdateUI draws either an intro page (CurStep null) or one InstallStep's plugin
 * groups in p_right. Plugin clicks write their choices into InstallInfo right away and recompute
 * NextStep, because a step's Visible dependency is checked against those choices. The up and next
 * buttons walk the step list while skipping hidden steps. A manual mode swaps the wizard for a
 * file tree built from Config.Files, and the install step turns that tree into
 * InstallInfo.ChooseFiles before raising OnInstall.
 */
using MHW.Mod;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfModBox.Common;

namespace WpfModBox
{
    /// <summary>
    /// InstallStepView.xaml 的交互逻辑
    /// </summary>
    public partial class InstallStepView : UserControl
    {
        /// <summary>
        /// Step currently shown; null means the intro page with the mod's name, author, version and
        /// description.
        /// </summary>
        private InstallStep CurStep;
        private InstallStep NextStep;
        private InstallStep UpStep;
        /// <summary>
        /// When true, the next button installs instead of advancing; UpdateNextUI sets it from
        /// whether NextStep is null.
        /// </summary>
        private bool NeedCompleted;

        public event OnViewClick OnInstall;
        public event OnViewClick OnCancel;

        public MHW.Mod.ModInfo InstallInfo { get; private set; }
        public MHW.Mod.ModConfig Config { get; private set; }

        /// <summary>
        /// One context menu shared by the root and every directory node of the file tree; file
        /// nodes get no menu.
        /// </summary>
        ContextMenu fileItemMenu = new ContextMenu();
        ModManager modManager;
        /// <summary>
        /// NeedCompleted as it was before manual mode was entered, kept so the wizard state can be
        /// restored on the way out.
        /// </summary>
        bool LastCompleted;
        bool IsUserMode;
        /// <summary>
        /// Top-level children of the file tree root; Make starts from these, so the root node
        /// itself is never visited when files are collected.
        /// </summary>
        List<CommonTreeViewItemModel> Files;
        /// <summary>
        /// Set on the first UpdateTreeFiles call so the tree is built once and reused on later
        /// switches into manual mode.
        /// </summary>
        bool initFiles;
        /// <summary>
        /// Caption prefix that marks a directory as an install root; Make tests captions for it,
        /// and tree building also copies it into Id for marked directories and their descendants.
        /// </summary>
        string itemPiefix = "[MOD目录]";
        /// <summary>
        /// Directory nodes keyed by their '/'-separated relative path, with "" for the root, so
        /// each directory gets exactly one node.
        /// </summary>
        Dictionary<String, CommonTreeViewItemModel> TreeDirItems = new Dictionary<String, CommonTreeViewItemModel>();
        public InstallStepView()
        {
            InitializeComponent();
            MenuItem setItem = new MenuItem();
            setItem.Header = "设置为nativePC";
            setItem.Click += SetNaticePc_Click;
            fileItemMenu.Items.Add(setItem);
            MenuItem uns = new MenuItem();
            uns.Header = "取消设置为nativePC";
            uns.Click += UnsetNaticePc_Click;
            fileItemMenu.Items.Add(uns);
            MenuItem ep = new MenuItem();
            ep.Header = "展开/收起";
            ep.Click += ExportMenu_Click;
            fileItemMenu.Items.Add(ep);
        }

        /// <summary>
        /// Must be called before the view shows anything, since UpdateUI returns early while Config
        /// is null; it also resets navigation to the intro page.
        /// </summary>
        public void UpdateModConfig(ModManager modManager, ModConfig config, ModInfo installInfo)
        {
            this.modManager = modManager;
            InstallInfo = installInfo;
            Config = config;
            // Looks for a combo item whose text equals the stored category; index stays -1 when
            // none matches.
            int index = -1;
            int i = 0;
            foreach (ComboBoxItem p in cb_type.Items)
            {
                if (installInfo.Category == p.Content.ToString())
                {
                    index = i;
                    break;
                }
                ++i;
            }
            // Unknown or empty category: the first item is selected, and a non-empty category
            // string is then written into the combo text.
            if(index < 0)
            {
                cb_type.SelectedIndex = 0;
                if(!string.IsNullOrEmpty(installInfo.Category))
                {
                    cb_type.Text = installInfo.Category;
                }
            }
            else
            {
                cb_type.SelectedIndex = index;
            }

            CurStep = null;
            UpStep = null;
            UpdateUI();
        }

        /// <summary>
        /// Rebuilds the right panel for the current state and always ends by recomputing NextStep
        /// and the next button through UpdateNextUI.
        /// </summary>
        public void UpdateUI()
        {
            if (Config == null) return;
            if (CurStep == null)
            {
                tv_name.Text = Config.Name;
                tv_author.Text = Config.Author;
                tv_version.Text = Config.Version;
                tv_desc.Text = Config.Description;
                ShowImage(Config.ModuleImage);
            }
            else
            {
                tv_desc.Text = "";
                ShowImage(null);
            }
            // Old checkbox groups are removed first so each call replaces, rather than appends to,
            // the panel.
            p_right.Children.Clear();
            const int h = 28;
            if (CurStep != null)
            {
                InitStep(CurStep, h);
                NextStep = FindNext();
                UpdateNextUI();
                return;
            }
            // Intro page: one group fills the scroller, e.g. a scroller height of 400 gives a
            // group of 380 and an item of 360.
            int th = (int)scoller.Height - 20;
            CheckBoxGroup ck = new CheckBoxGroup();
            p_group.Header = (Config.Name);
            ck.Title = ("");
            // The main-body entry is passed true for both flags; in InitStep the second flag is
            // the inverse of a plugin's Enable state.
            ck.Add("主体", true, true, th - 20);
            ck.Margin = new Thickness(5, 5, 5, 5);
            ck.Height = th;
            ck.Width = p_right.Width - 20;
            p_right.Height = scoller.Height;
            p_right.Children.Add(ck);
            
            NextStep = FindNext();
            UpdateNextUI();
        }

        /// <summary>
        /// Marks the selected node as an install root by prefixing its caption; a caption that
        /// already has the prefix is left alone.
        /// </summary>
        private void SetNaticePc_Click(object sender, RoutedEventArgs e)
        {
            if (fileTree.innerTree.SelectedItem != null)
            {
                CommonTreeViewItemModel tm = fileTree.innerTree.SelectedItem as CommonTreeViewItemModel;
                // Only the caption changes, not Id, and Make reads the caption.
                if (tm != null && !tm.Caption.StartsWith(itemPiefix))
                {
                    tm.Caption = itemPiefix + tm.Caption;
                }
            }
        }

        /// <summary>
        /// Toggles expansion of the tree's selected node.
        /// </summary>
        private void ExportMenu_Click(object sender, RoutedEventArgs e)
        {
            if (fileTree.innerTree.SelectedItem != null)
            {
                CommonTreeViewItemModel tm = fileTree.innerTree.SelectedItem as CommonTreeViewItemModel;
                if (tm != null)
                {
                    tm.IsExpanded = !tm.IsExpanded;
                }
            }
        }

        /// <summary>
        /// Removes the install-root prefix from the selected node's caption, if it has one.
        /// </summary>
        private void UnsetNaticePc_Click(object sender, RoutedEventArgs e)
        {
            if (fileTree.innerTree.SelectedItem != null)
            {
                CommonTreeViewItemModel tm = fileTree.innerTree.SelectedItem as CommonTreeViewItemModel;
                if (tm != null && tm.Caption.StartsWith(itemPiefix))
                {
                    tm.Caption = tm.Caption.Substring(itemPiefix.Length);
                }
            }
        }
        /// <summary>
        /// Searches backwards from the step before CurStep for the nearest step whose Visible
        /// dependency holds.
        /// </summary>
        private InstallStep FindUp()
        {
            if (Config.InstallSteps == null || Config.InstallSteps.Count <= 0) return null;
            // With CurStep null the start index is -1 and the loop does not run, so the intro page
            // has no previous step.
            for (int i = (CurStep == null ? 0 : Config.InstallSteps.Items.IndexOf(CurStep)) - 1; i >= 0; --i)
            {
                InstallStep step = Config.InstallSteps[i];
                if (InstallInfo.IsDependencyEnable(step.Visible, ModOperator.And))
                {
                    return step;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches forwards from the step after CurStep for the first step whose Visible
        /// dependency holds; null means the next action is install.
        /// </summary>
        private InstallStep FindNext()
        {
            if (Config.InstallSteps == null || Config.InstallSteps.Count <= 0) return null;
            // With CurStep null the search starts at index 0, so the intro page leads to the first
            // visible step.
            for (int i = (CurStep == null ? -1 : Config.InstallSteps.Items.IndexOf(CurStep)) + 1; i < Config.InstallSteps.Count; ++i)
            {
                InstallStep step = Config.InstallSteps[i];
                if ( InstallInfo.IsDependencyEnable( step.Visible, ModOperator.And))
                {
                    return step;
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps Config.Name in step with the name box; completedInstall and UpdateNextUI read it.
        /// </summary>
        private void tv_name_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Config != null)
            {
                Config.Name = tv_name.Text;
            }
        }

        /// <summary>
        /// Image paths are relative to Config.TempDir; a missing entry or missing file clears the
        /// preview.
        /// </summary>
        private void ShowImage(PreviewImage img)
        {
            if (img == null || string.IsNullOrEmpty(img.Path))
            {
                img_pre.Stretch = System.Windows.Media.Stretch.None;
                img_pre.Source = null;
                return;
            }

            string path = Path.Combine(Config.TempDir, img.Path);
            if (File.Exists(path))
            {
                // ShowFade images are stretched to fill the box, others are scaled uniformly and
                // cropped to fill it.
                if (img.ShowFade)
                {
                    img_pre.Stretch = System.Windows.Media.Stretch.Fill;
                }
                else
                {
                    img_pre.Stretch = System.Windows.Media.Stretch.UniformToFill;
                }
                img_pre.Source = BitmapHelper.FileToBitmapImage(path);
            }
            else
            {
                img_pre.Stretch = System.Windows.Media.Stretch.None;
                img_pre.Source = null;
            }
            

        }

        /// <summary>
        /// Adds one CheckBoxGroup per plugin group of the step; groups with no plugin list are
        /// skipped. The panel height is summed so the scroller can reach every group.
        /// </summary>
        private void InitStep(InstallStep step, int h)
        {
            p_group.Header = (step.Name);
            if (step.OptionalFileGroups == null) return;
            int height = 0;
            foreach (PluginGroup ginfo in step.OptionalFileGroups)
            {
                {
                    if (ginfo.Plugins == null || ginfo.Plugins.Items == null) continue;
                    CheckBoxGroup group = new CheckBoxGroup();
                    // SelectExactlyOne groups behave as radio buttons.
                    group.RadioMode = ginfo.Type == SelectType.SelectExactlyOne;
                    group.Title = ginfo.Name;
                    // One extra row is reserved for the title, e.g. 3 plugins with h = 28 give (3
                    // + 1) * 33 = 132.
                    group.Height = (ginfo.Plugins.Items.Count + 1) * (h + 5);

                    // 12 is added per group on top of its 5 + 5 margin.
                    height += (int)group.Height + 12;
                    group.Margin = new Thickness(5, 5, 5, 5);
                    group.Width = p_right.Width - 20;
                    // The handlers capture ginfo and group, which are declared anew on each
                    // iteration, so each handler updates its own plugin group.
                    group.OnGroupCheck += (CheckBoxGroup thiz, int index, System.Windows.Controls.Primitives.ToggleButton view) =>
                    {

                        bool ck = view.IsChecked ?? false;
                        ModPlugin plugin = view.Tag as ModPlugin;
                        InstallInfo.UpdatePlugin(ginfo, plugin, true, ck);
                        // For plugins of the Required type, the checked state is also passed to
                        // the group's SetEnable for that button.
                        if(plugin.IsPluginType( PluginType.Required))
                        {
                            group.SetEnable(ck, view);
                        }
                        // A changed choice can make later steps visible or hidden, so the next
                        // step and button text are recomputed.
                        NextStep = FindNext();
                        UpdateNextUI();
                    };
                    // A click only previews the plugin's description and image; it changes no
                    // selection.
                    group.OnGroupClick += (CheckBoxGroup thiz, int index, System.Windows.Controls.Primitives.ToggleButton view) =>
                    {
                        ModPlugin plugin = view.Tag as ModPlugin;
                        tv_desc.Text = plugin.Description;
                        ShowImage(plugin.Image);
                    };
                    // Enable changes are written to InstallInfo with the current checked state,
                    // then the next step is recomputed.
                    group.OnGroupEnableChanged += (CheckBoxGroup thiz, int index, System.Windows.Controls.Primitives.ToggleButton view) =>
                    {
                        ModPlugin plugin = view.Tag as ModPlugin;
                        InstallInfo.UpdatePlugin(ginfo, plugin, view.IsEnabled, view.IsChecked ?? false);
                        NextStep = FindNext();
                        UpdateNextUI();
                    };
                    // Initial checked and enabled states come from the saved group settings,
                    // created when absent.
                    var gconfig = InstallInfo.GetGroupSetting(ginfo, true);
                    foreach (ModPlugin info in ginfo.Plugins.Items)
                    {
                        var minfo = gconfig.GetOrCreateState(info, true);
                        group.Add(info, minfo.State == FlagState.On, !minfo.Enable, h).Tag = info;
                    }
                    p_right.Children.Add(group);
                }
            }
            // The panel is at least as tall as the scroller.
            int cheight = (int)scoller.Height;
            if (height < cheight)
            {
                height = cheight;
            }
            p_right.Height = height;
        }

        /// <summary>
        /// The last visible step turns the next button into install and copies the current name
        /// into InstallInfo.ModuleName.
        /// </summary>
        private void UpdateNextUI()
        {
            if (NextStep != null)
            {
                NeedCompleted = false;
                nextStep.Content = ("下一步");
            }
            else
            {
                InstallInfo.ModuleName = Config.Name;
                nextStep.Content = ("安装");
                NeedCompleted = true;
            }
        }

        /// <summary>
        /// Walks the tree recursively, adding each checked file as a source-to-destination pair. A
        /// node counts as a directory when its Tag path exists as a directory under temp.
        /// </summary>
        private void Make(List<CommonTreeViewItemModel> models, string temp, List<IFileItem> files, string root, string toPath)
        {
            if( models == null)
            {
                return;
            }

            foreach (var one in models)
            {
                string key = one.Tag as string;
                if (key == null) continue;

                // Directory checkboxes are ignored; only their children are examined.
                if (Directory.Exists(Path.Combine(temp, key)))
                {
                    global::Common.Logger.debug("add dir " + key);
                    // Install-root directory: destinations below it become relative to its parent,
                    // e.g. marked "a/nativePC" gives root "a", so "a/nativePC/x.dat" goes to
                    // "nativePC/x.dat".
                    if (one.Caption.StartsWith(itemPiefix))
                    {
                        Make(one.Children, Config.TempDir, InstallInfo.ChooseFiles, key.Length > 0?Path.GetDirectoryName(key):"",  "");
                    }
                    else
                    {
                        // Unmarked directories pass the current root and target path unchanged.
                        Make(one.Children, Config.TempDir, InstallInfo.ChooseFiles, root, toPath);
                    }
                }
                else if (one.IsChecked)
                {
                    // The +1 skips the separator after root; with an empty root the whole relative
                    // path is kept.
                    string destpath = root.Length > 0 ? key.Substring(root.Length + 1) : key;
                    string pp = Path.Combine(toPath, destpath);
                    global::Common.Logger.debug("add file " + key + "->" + pp);
                    files.Add(new ModFileItem() { Source = key, Destination = pp });
                }
            }
        }

        /// <summary>
        /// Applies a name change through the manager, stores category, name and time, fills
        /// ChooseFiles in manual mode and raises OnInstall.
        /// </summary>
        private void completedInstall()
        {
            // 修改MOD名称
            string name = Config.Name;
            // A name differing from ModuleName is a rename; when the manager refuses it, a message
            // says the mod exists and OnInstall is not raised.
            if(InstallInfo.ModuleName != name)
            {
                if (!modManager.ChangeTitle(InstallInfo, InstallInfo.ModuleName, name))
                {
                    WPFCustomMessageBox.MessageBoxEx.Show("该MOD["+name+"]存在");
                    return;
                }
            }
            InstallInfo.Category = cb_type.Text;
            InstallInfo.ModuleName = name;
            InstallInfo.InstallTime = DateTime.Now;
            if (IsUserMode)
            {
                InstallInfo.ChooseFiles = new List<IFileItem>();
                // Manual mode: the file list is rebuilt from the tree's checked files.
                Make(Files, Config.TempDir, InstallInfo.ChooseFiles, "", "");
                
            }
            else
            {
                // Wizard mode leaves ChooseFiles null.
                InstallInfo.ChooseFiles = null;
            }
            
            OnInstall?.Invoke(this);
        }

        /// <summary>
        /// Moves back one step; with no UpStep it returns to the intro page.
        /// </summary>
        private void UpStep_Click(object sender, RoutedEventArgs e)
        {
            if (UpStep != null)
            {
                // UpStep may have been hidden by later choices, so a visible earlier step is
                // searched; if none exists the intro page is shown.
                if(!InstallInfo.IsDependencyEnable(UpStep.Visible, ModOperator.And))
                {
                    UpStep = FindUp();
                    if (UpStep == null)
                    {
                        UpStep = null;
                        CurStep = null;
                        UpdateUI();
                        return;
                    }
                }
                scoller.ScrollToVerticalOffset(0);
                // UpdateUI recomputes NextStep anyway; UpStep is found again relative to the new
                // CurStep.
                NextStep = CurStep;
                CurStep = UpStep;
                UpStep = FindUp();
                UpdateUI();
            }
            else
            {
                scoller.ScrollToVerticalOffset(0);
                CurStep = null;
                UpdateUI();
            }
        }

        /// <summary>
        /// Installs when NeedCompleted is set, otherwise advances to NextStep.
        /// </summary>
        private void NextStep_Click(object sender, RoutedEventArgs e)
        {
            if (NeedCompleted)
            {
                completedInstall();
            }
            else if (NextStep != null)
            {
                // NextStep may have become hidden; a fresh search is made, and if nothing follows,
                // UpdateUI redraws the current step and the button turns to install.
                if (!InstallInfo.IsDependencyEnable(NextStep.Visible, ModOperator.And))
                {
                    NextStep = FindNext();
                    if (NextStep == null)
                    {
                        NextStep = null;
                        UpdateUI();
                        return;
                    }
                }
                scoller.ScrollToVerticalOffset(0);
                UpStep = CurStep;
                CurStep = NextStep;
                UpdateUI();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            OnCancel?.Invoke(this);
        }

        /// <summary>
        /// Toggles between the step wizard and manual file selection.
        /// </summary>
        private void UserInstall_Click(object sender, RoutedEventArgs e)
        {
            if (IsUserMode)
            {
                userInstall.Content = ("手动安装");
                IsUserMode = false;
                fileTree.Visibility = Visibility.Collapsed;
                // Leaving manual mode restores the button and the NeedCompleted state saved on
                // entry, then UpdateUI redraws the intro page, because all steps were reset on
                // entry.
                nextStep.Content = LastCompleted ? "安装" : "下一步";
                NeedCompleted = LastCompleted;
                upStep.Visibility = Visibility.Visible;
                UpdateUI();
            }
            else
            {
                userInstall.Content = ("安装向导");
                fileTree.Visibility = Visibility.Visible;
                IsUserMode = true;
                // Saves the wizard state before the reset below overwrites it.
                LastCompleted = NeedCompleted;
                NextStep = null;
                CurStep = null;
                UpStep = null;
                UpdateUI();
                upStep.Visibility = Visibility.Hidden;
                // These settings come after UpdateUI because its UpdateNextUI call would otherwise
                // leave "next" on the button when steps exist.
                nextStep.Content = "安装";
                this.UpdateTreeFiles();
                NeedCompleted = true;
            }
        }

        /// <summary>
        /// Builds the file tree from Config.Files once, creating one node per directory level and a
        /// checked or unchecked leaf per file.
        /// </summary>
        private void UpdateTreeFiles()
        {
            if (initFiles) return;
            initFiles = true;
            CommonTreeViewItemModel root = new CommonTreeViewItemModel();
            
            root.Tag = "";
            root.Caption = (Config.Name);
            root.IsExpanded = true;
            root.Menu = fileItemMenu;
            TreeDirItems.Clear();
            TreeDirItems.Add("", root);
            // 添加文件
            if (Config.Files != null)
            {
                // Paths are split on '/'; a file without a '/' after its first character is not
                // added to the tree.
                foreach (string fg in Config.Files)
                {
                    var index = fg.LastIndexOf("/");
                    if (index > 0)
                    {
                        string dir = fg.Substring(0, index);
                        string file = fg.Substring(index + 1);
                        CommonTreeViewItemModel dirModel;
                        if (!TreeDirItems.TryGetValue(dir, out dirModel))
                        {
                            CommonTreeViewItemModel parentIterm = root;
                            // Creates any missing ancestors, e.g. "a/b/c.txt" has dir "a/b", so
                            // the loop adds "a" under root and then "a/b" is created below it.
                            var next = dir.IndexOf("/");
                            while(next > 0)
                            {
                                string key = dir.Substring(0, next);
                                if (!TreeDirItems.TryGetValue(key, out var dm))
                                {
                                    dm = new CommonTreeViewItemModel();
                                    dm.Tag = key;
                                    dm.Caption = Path.GetFileName(key);
                                    // Directories named nativePC, in any case, start out marked as
                                    // install roots.
                                    if ("nativePC".Equals(dm.Caption, StringComparison.OrdinalIgnoreCase))
                                    {
                                        dm.Caption = itemPiefix + dm.Caption;
                                        dm.Id = itemPiefix;
                                    }
                                    dm.IsExpanded = true;
                                    dm.Menu = fileItemMenu;
                                    dm.Parent = parentIterm;
                                    // A node under a marked directory inherits the marker in its
                                    // Id.
                                    if (itemPiefix.Equals(parentIterm.Id))
                                    {
                                        dm.Id = itemPiefix;
                                    }
                                    parentIterm.Children.Add(dm);
                                    TreeDirItems.Add(key, dm);
                                }
                                parentIterm = dm;
                                next = dir.IndexOf("/", next + 1);
                            }
                            // The innermost directory is created the same way as its ancestors.
                            dirModel = new CommonTreeViewItemModel();
                            dirModel.Tag = dir;
                            dirModel.Menu = fileItemMenu;
                            dirModel.Caption = Path.GetFileName(dir);
                            dirModel.IsExpanded = true;
                            dirModel.Parent = parentIterm;
                            if ("nativePC".Equals(dirModel.Caption, StringComparison.OrdinalIgnoreCase))
                            {
                                dirModel.Caption = itemPiefix + dirModel.Caption;
                                dirModel.Id = itemPiefix;
                            }
                            if (itemPiefix.Equals(parentIterm.Id))
                            {
                                dirModel.Id = itemPiefix;
                            }
                            parentIterm.Children.Add(dirModel);
                            TreeDirItems.Add(dir, dirModel);
                        }

                        CommonTreeViewItemModel model = new CommonTreeViewItemModel();
                        model.Tag = (fg);
                        model.Caption = (file);
                        model.Parent = dirModel;
                        // Files start checked when InstallInfo already has them as install files.
                        model.IsChecked = InstallInfo.IsInstallFile(fg);
                        if (itemPiefix.Equals(dirModel.Id))
                        {
                            model.Id = itemPiefix;
                        }
                        dirModel.Children.Add(model);
                    }
                }
            }
            

            // Only the root's children are bound, so the root node is not shown in the tree.
            Files = root.Children;
            fileTree.ItemsSource = Files;
            
        }
    }
}
