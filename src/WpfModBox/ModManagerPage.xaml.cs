/*
 * Code-behind for the local mod management page: it loads the installed mods into the list control
 * each time the page becomes visible and turns toolbar clicks, context-menu items, checkbox
 * toggles and arrow keys into background tasks from MHW.Mod.Tasks. Each task follows one pattern:
 * OnStart opens the host's progress dialog with a cancel callback, OnProgress forwards progress,
 * OnDone hides the dialog and reports any error, then Run starts it. Installing is a two-step
 * chain where preInstallMod parses a package, shows the install dialog and hands off to
 * InstallMod. The HostView property must be assigned before use, because it supplies both the
 * ModManager and the progress dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common;
using MHW.Mod;
using MHW.Mod.Tasks;
using Microsoft.Win32;

namespace WpfModBox
{
    /// <summary>
    /// ModManagerPage.xaml 的交互逻辑
    /// </summary>
    public partial class ModManagerView : UserControl
    {
        private HostView hostView;

        /// <summary>
        /// Setting the host also passes its ModManager to the list control, so the list and this
        /// page share one manager instance.
        /// </summary>
        public HostView HostView
        {
            get { return hostView; }
            set
            {
                hostView = value;
                modlist.modManager = hostView.GetModManager();
            }
        }

        public ModManagerView()
        {
            InitializeComponent();
            modlist.OnItemViewCheck += Modlist_OnItemViewCheck;
            modlist.OnItemViewClick += Modlist_OnItemViewClick;
            modlist.OnContextMenuClick += Modlist_OnContextMenuClick;
            modlist.OnSelectedChanged += Modlist_OnSelectedChanged;
            // Every time the page becomes visible the mod list is rebuilt, so changes made
            // elsewhere are picked up on return.
            this.IsVisibleChanged += ModManager_IsVisibleChanged;
            // Up and Down arrow keys reorder the selected mod rather than only moving the
            // selection (see Modlist_KeyUp).
            this.KeyUp += Modlist_KeyUp;
        }

        private void ModManager_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                OnCreate();
            }
        }

        /// <summary>
        /// Runs on every visibility change, not once, and replaces the whole list with the task
        /// result.
        /// </summary>
        private void OnCreate()
        {
            LoadModTask task = new LoadModTask(HostView?.GetModManager());
            task.OnStart(() =>
            {
                HostView?.ShowProgressDialog("", task.GetName(), v =>
                {
                    task.Cancel();
                    HostView.HideProgressDialog();
                });
            }).OnProgress((p, all, msg) =>
            {
                HostView?.UpdateProgress(p, all, msg);
            }).OnDone((list, error) =>
            {
                // A null result becomes an empty list, so modlist.Mods is never null afterwards;
                // InstallMod depends on this when it adds to it.
                if (list == null)
                {
                    list = new List<ModInfo>();
                }
                modlist.Mods = list;
                modlist.ScrollToTop();
                HostView?.HideProgressDialog();
                if (!string.IsNullOrEmpty(error))
                {
                    WPFCustomMessageBox.MessageBoxEx.Show("加载MOD失败:" + error);
                }
            });
            task.Run();
        }

        private void back_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (HostView != null)
            {
                HostView.OnPageChanged(PageIndex.Home, null);
            }
        }

        private void btn_addmod_OnClick(UIElement c)
        {
            AddMod();
        }

        private void btn_uninstall_OnClick(UIElement c)
        {
            UninstallSelected();
        }

        private void btn_reinstall_OnClick(UIElement c)
        {
            ReinstallSelected();
        }

        private void btn_checkall_OnClick(UIElement c)
        {
            CheckAllModEnable();
        }

        private void btn_backup_OnClick(UIElement c)
        {
            BackupSave();
        }

        private void btn_resotre_OnClick(UIElement c)
        {
            RestoreSave();
        }

        private void upMod_OnClick(UIElement c)
        {
            MoveUpSelected();
        }

        private void downMod_OnClick(UIElement c)
        {
            MoveDownSelected();
        }

        /// <summary>
        /// Zips the configured save directory into ./Saves. An empty "savepath" setting sends the
        /// user to the Settings page instead, and a path that does not exist only shows a message.
        /// </summary>
        private void BackupSave()
        {
            string savePath = IniHelper.Read("savepath", null, "config.ini");
            if (string.IsNullOrEmpty(savePath))
            {
                HostView?.OnPageChanged(PageIndex.Settings, null);
                return;
            }
            if (!Directory.Exists(savePath))
            {
                WPFCustomMessageBox.MessageBoxEx.Show("存档位置都没设置好，怎么备份？");
                return;
            }
            // The archive name comes from the current time in the full date/time ("F") pattern,
            // passed through PathEx.WrapperName with '-', so each backup gets its own time-stamped
            // file.
            string zipFile = PathEx.GetFullPath("./Saves/" + PathEx.WrapperName(DateTime.Now.ToString("F"), '-') + ".zip");
            if (SharpCompressHelper.Zip(savePath, zipFile))
            {
                WPFCustomMessageBox.MessageBoxEx.Show("备份成功！\n" + zipFile);
                return;
            }
            WPFCustomMessageBox.MessageBoxEx.Show("备份失败！");
        }

        /// <summary>
        /// Unlike BackupSave, this does not require the save directory to exist. It is created
        /// before extraction, and any exception from unZip is shown as a failure naming the chosen
        /// archive.
        /// </summary>
        private void RestoreSave()
        {
            string savePath = IniHelper.Read("savepath", null, "config.ini");
            if (string.IsNullOrEmpty(savePath))
            {
                HostView?.OnPageChanged(PageIndex.Settings, null);
                return;
            }
            SaveListDialog dialog = new SaveListDialog(savePath);
            if (dialog.ShowDialog() == true)
            {
                string file = dialog.SelectFile;
                PathEx.mkdirs(savePath);
                try
                {
                    SharpCompressHelper.unZip(file, savePath, true, null);
                    WPFCustomMessageBox.MessageBoxEx.Show("还原成功！");
                }
                catch
                {
                    WPFCustomMessageBox.MessageBoxEx.Show("还原失败！\n" + file);
                }
            }
        }

        /// <summary>
        /// Moving only counts when the list reports that it actually moved the item; the top or
        /// bottom item returns false and nothing further happens.
        /// </summary>
        private void MoveUpSelected()
        {
            if (modlist.MoveUpSelected())
            {
                // List order decides which conflicting mod wins (later overrides earlier, per the
                // warning in Modlist_OnItemViewCheck), so an enabled mod is run through
                // EnableModTask again after it moves.
                CheckModEnable(modlist.SelectedItem.Mod);
            }
        }

        private void MoveDownSelected()
        {
            if (modlist.MoveDownSelected())
            {
                CheckModEnable(modlist.SelectedItem.Mod);
            }
        }

        /// <summary>
        /// Does nothing for a disabled mod. For an enabled one it runs EnableModTask with enable =
        /// true, so the "check integrity" title is the one shown.
        /// </summary>
        private void CheckModEnable(ModInfo mod)
        {
            ModManager modManager = HostView?.GetModManager();
            bool enable = mod.Enable;
            if (!enable)
            {
                return;
            }
            EnableModTask task = new EnableModTask(modManager, mod, enable);
            task.OnStart(() =>
            {
                HostView?.ShowProgressDialog("", enable ? "检查[" + mod.ModuleName + "]完整性" : "停用MOD[" + mod.ModuleName + "]", v =>
                {
                    task.Cancel();
                    HostView.HideProgressDialog();
                });
            }).OnProgress((p, all, msg) =>
            {
                HostView?.UpdateProgress(p, all, msg);
            }).OnDone((count, error) =>
            {
                HostView?.HideProgressDialog();
                if (!string.IsNullOrEmpty(error))
                {
                    WPFCustomMessageBox.MessageBoxEx.Show(task.GetName() + "失败:" + error);
                }
            });
            task.Run();
        }

        private void CheckAllModEnable()
        {
            // Passes null as the mod with enable = true, so the task is not tied to one list item;
            // errors are reported but no item view is refreshed.
            EnableModTask task = new EnableModTask(HostView?.GetModManager(), null, true);
            task.OnStart(() =>
            {
                HostView?.ShowProgressDialog("检查MOD完整性", task.GetName(), v =>
                {
                    task.Cancel();
                    HostView.HideProgressDialog();
                });
            }).OnProgress((p, all, msg) =>
            {
                HostView?.UpdateProgress(p, all, msg);
            }).OnDone((count, error) =>
            {
                HostView?.HideProgressDialog();
                if (!string.IsNullOrEmpty(error))
                {
                    WPFCustomMessageBox.MessageBoxEx.Show("启用失败:" + error);
                }
            });
            task.Run();
        }

        /// <summary>
        /// Reinstall requires a selected, disabled mod whose recorded install package still exists
        /// on disk; each failed check stops with a message.
        /// </summary>
        private void ReinstallSelected()
        {
            ModManager modManager = HostView?.GetModManager();
            if (modlist.SelectedItem == null)
            {
                return;
            }
            ModInfo mod = modlist.SelectedItem.Mod;
            if (mod.Enable)
            {
                WPFCustomMessageBox.MessageBoxEx.Show("请先停用MOD");
                return;
            }
            string installFile = mod.InstallFile;
            if (!File.Exists(installFile))
            {
                WPFCustomMessageBox.MessageBoxEx.Show("MOD安装包不存在");
                return;
            }
            // Passing the manager's own ModInfo, which is non-null, makes preInstallMod treat this
            // as a reinstall, so InstallMod will not add a second list entry.
            preInstallMod(installFile, modManager.GetModById(mod.Id));
        }

        private void UninstallSelected()
        {
            ModItemView cur = modlist.SelectedItem;
            if (cur == null)
            {
                return;
            }
            // Only an explicit Cancel aborts; the task runs for any other result.
            if (MessageBoxResult.Cancel == WPFCustomMessageBox.MessageBoxEx.ShowOKCancel("是否卸载[" + cur.Mod.ModuleName + "]", "提示", "卸载MOD", "取消"))
            {
                return;
            }
            UninstallModTask task = new UninstallModTask(HostView?.GetModManager(), cur.Mod);
            task.OnStart(() =>
            {
                HostView?.ShowProgressDialog("开始卸载MOD", task.GetName(), v =>
                {
                    task.Cancel();
                    HostView.HideProgressDialog();
                });
            }).OnProgress((p, all, msg) =>
            {
                HostView?.UpdateProgress(p, all, msg);
            }).OnDone((count, error) =>
            {
                HostView?.HideProgressDialog();
                if (!string.IsNullOrEmpty(error))
                {
                    WPFCustomMessageBox.MessageBoxEx.Show("卸载失败\n" + error);
                }
                // The item is removed from the list in OnDone even when an error was reported, so
                // the list can drop a mod whose uninstall failed.
                modlist.Remove(cur);
            });
            task.Run();
        }

        private void AddMod()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "选择MOD文件";
            // Several files can be picked, but only the first is installed; with more than one, a
            // message says only one install is supported, then files[0] is used.
            dialog.Multiselect = true;
            dialog.Filter = "MOD文件|" + ModManager.MOD_EX + "|所有文件|*.*";
            if (dialog.ShowDialog() == true)
            {
                string[] files = dialog.FileNames;
                if (files == null || files.Length == 0)
                {
                    return;
                }
                if (files.Length == 1)
                {
                    preInstallMod(files[0], null);
                    return;
                }
                WPFCustomMessageBox.MessageBoxEx.Show("仅支持同时安装一个");
                preInstallMod(files[0], null);
            }
        }

        /// <summary>
        /// Parses the package in the background, then asks the user to confirm in InstallModDialog.
        /// A null modInfo means a fresh install and a new ModInfo is built from the parsed config;
        /// a non-null one means a reinstall over that record.
        /// </summary>
        private void preInstallMod(string file, ModInfo modInfo)
        {
            ModManager modManager = HostView?.GetModManager();
            ParseModTask task = new ParseModTask(modManager, file);
            task.OnStart(() =>
            {
                HostView?.ShowProgressDialog("开始解析", task.GetName(), v =>
                {
                    task.Cancel();
                    HostView.HideProgressDialog();
                });
            }).OnProgress((p, all, msg) =>
            {
                HostView?.UpdateProgress(p, all, msg);
            }).OnDone((mod, error) =>
            {
                HostView?.HideProgressDialog();
                // A null parse result is the only failure signal here; error is shown as given.
                if (mod == null)
                {
                    WPFCustomMessageBox.MessageBoxEx.Show("解析MOD出错\n" + error);
                    return;
                }
                InstallModDialog dialog = new InstallModDialog();
                bool reinstall = true;
                if (modInfo == null)
                {
                    reinstall = false;
                    modInfo = new ModInfo(mod);
                }
                dialog.Attach(modManager, mod, modInfo);
                if (dialog.ShowDialog() == true)
                {
                    InstallMod(mod, modInfo, reinstall);
                    return;
                }
                // If the install dialog is declined, the parsed package's temp directory is
                // deleted here. On accept, cleanup passes to InstallMod's OnDone, so the directory
                // is removed on both paths.
                PathEx.DeleteDir(mod.TempDir);
            });
            task.Run();
        }

        private void InstallMod(ModConfig mod, ModInfo info, bool reinstall)
        {
            InstallModTask task = new InstallModTask(HostView?.GetModManager(), mod, info, reinstall);
            task.OnStart(() =>
            {
                HostView?.ShowProgressDialog("准备安装", task.GetName(), v =>
                {
                    task.Cancel();
                    HostView.HideProgressDialog();
                });
            }).OnProgress((p, all, msg) =>
            {
                HostView?.UpdateProgress(p, all, msg);
            }).OnDone((install, error) =>
            {
                // The temp directory is deleted before checking the result, so it is cleaned up
                // after both success and failure.
                PathEx.DeleteDir(mod.TempDir);
                HostView?.HideProgressDialog();
                if (install)
                {
                    // Only a fresh install adds the ModInfo to the list and scrolls to the new
                    // last row. A reinstall only refreshes, because its entry is already present.
                    if (!reinstall)
                    {
                        modlist.Mods.Add(info);
                    }
                    modlist.NotiftyDataSetChanged(true);
                    if (!reinstall)
                    {
                        modlist.ScrollToBottom();
                    }
                }
                else
                {
                    WPFCustomMessageBox.MessageBoxEx.Show(mod.Name + " 安装失败\n" + error);
                }
            });
            task.Run();
        }

        private void Modlist_OnContextMenuClick(UIElement view, MenuItem item)
        {
            if (modlist.SelectedItem == null)
            {
                return;
            }
            ModManager modManager = HostView?.GetModManager();
            ModItemView selected = modlist.SelectedItem;
            // Menu items are told apart by reference against the list control's menu item fields;
            // an item matching none of them does nothing.
            if (item == modlist.MenuItemModDir)
            {
                // Opens the mod's install directory in Explorer only if it exists, quoting the
                // path so spaces survive. A start failure shows the path so the user can open it
                // by hand.
                string dir = HostView?.GetModManager().GetModInstallDir(selected.Mod.Id);
                try
                {
                    if (dir != null && Directory.Exists(dir))
                    {
                        Process.Start("C:\\Windows\\explorer.exe", "\"" + dir + "\"");
                    }
                }
                catch
                {
                    WPFCustomMessageBox.MessageBoxEx.Show("找不到文件管理器，自己查看" + dir);
                }
            }
            else if (item == modlist.MenuItemModName)
            {
                string newName = null;
                string oldName = selected.Mod.ModuleName;
                if (MessageBoxResult.OK == WPFCustomMessageBox.MessageBoxEx.Input("修改MOD名称", oldName, out newName) && !string.IsNullOrEmpty(newName))
                {
                    // ChangeTitle returning false is treated as a name clash. Nothing is saved and
                    // the item view is left as it was.
                    if (!modManager.ChangeTitle(selected.Mod, oldName, newName))
                    {
                        WPFCustomMessageBox.MessageBoxEx.Show("该MOD[" + newName + "]存在");
                        return;
                    }
                    modManager.Save(selected.Mod);
                    selected.UpdateUI();
                }
            }
            else if (item == modlist.MenuItemModType)
            {
                string category = null;
                // A cancelled or empty input leaves the category unchanged; otherwise the new
                // value is saved through the manager and shown.
                if (MessageBoxResult.OK == WPFCustomMessageBox.MessageBoxEx.Input("修改MOD分类", selected.Mod.Category, out category) && !string.IsNullOrEmpty(category))
                {
                    selected.Mod.Category = category;
                    modManager.Save(selected.Mod);
                    selected.UpdateUI();
                }
            }
            else if (item == modlist.MenuItemModModel)
            {
                ShowChangeDialog(modManager, selected.Mod);
            }
            else if (item == modlist.MenuItemModMerge)
            {
                ShowSameMod(modManager, selected.Mod);
            }
        }

        private void ShowSameMod(ModManager modManager, ModInfo mod)
        {
            WPFCustomMessageBox.MessageBoxEx.Show("暂时没实现");
        }

        /// <summary>
        /// Model changes are allowed only on a disabled mod. After the dialog is accepted,
        /// ChangeModelTask runs only if at least one ModModel has srcModel different from dstModel;
        /// the loop stops at the first difference.
        /// </summary>
        private void ShowChangeDialog(ModManager modManager, ModInfo mod)
        {
            if (mod.Enable)
            {
                WPFCustomMessageBox.MessageBoxEx.Show("请先禁用MOD");
                return;
            }
            ModChangeDialog dialog = new ModChangeDialog();
            dialog.Init(modManager, mod);
            if (dialog.ShowDialog() == true)
            {
                bool changed = false;
                foreach (ModModel model in mod.Models)
                {
                    if (model.srcModel != model.dstModel)
                    {
                        changed = true;
                        break;
                    }
                }
                if (changed)
                {
                    ChangeModelTask task = new ChangeModelTask(modManager, mod);
                    task.OnStart(() =>
                    {
                        HostView?.ShowProgressDialog("", "修改模型Id", v =>
                        {
                            task.Cancel();
                            HostView.HideProgressDialog();
                        });
                    }).OnProgress((p, all, msg) =>
                    {
                        HostView?.UpdateProgress(p, all, msg);
                    }).OnDone((ok, error) =>
                    {
                        HostView?.HideProgressDialog();
                        if (!string.IsNullOrEmpty(error))
                        {
                            WPFCustomMessageBox.MessageBoxEx.Show(task.GetName() + "失败:" + error);
                        }
                    });
                    task.Run();
                }
            }
        }

        private void Modlist_OnSelectedChanged(ModItemView item)
        {
        }

        /// <summary>
        /// Lists every mod except the given one (compared by reference) as "[Id]ModuleName", with
        /// the separator only between entries. Example: mods A(1), B(2), C(3) with mod = A and sp =
        /// ", " gives "[2]B, [3]C".
        /// </summary>
        private string ToModsString(List<ModInfo> mods, ModInfo mod, string sp = "\r\n")
        {
            StringBuilder builder = new StringBuilder();
            bool first = true;
            foreach (ModInfo other in mods)
            {
                if (other != mod)
                {
                    if (!first)
                    {
                        builder.Append(sp);
                    }
                    builder.Append("[" + other.Id + "]" + other.ModuleName);
                    first = false;
                }
            }
            return builder.ToString();
        }

        private void Modlist_OnItemViewCheck(UIElement parent, UIElement view)
        {
            ModItemView item = view as ModItemView;
            if (item == null)
            {
                return;
            }
            ModManager modManager = HostView?.GetModManager();
            ModInfo mod = item.Mod;
            // The checkbox toggles the mod: enable is the opposite of its current state, and
            // conflicts are checked only when enabling.
            bool enable = !mod.Enable;
            if (enable)
            {
                List<ModInfo> sameMods = modManager.FindSameMods(mod, false, true);
                if (sameMods != null && sameMods.Count > 0)
                {
                    // Yes means continue enabling and Cancel means abort. No shows the conflicting
                    // mods through ShowSameMod and then still falls through to enable, since only
                    // Cancel returns.
                    MessageBoxResult result = WPFCustomMessageBox.MessageBoxEx.ShowYesNoCancel("[" + mod.ModuleName + "]和另外" + sameMods.Count + "个MOD存在冲突，是否继续？\n排列在后面的MOD回覆盖前面。\r\n冲突列表:\r\n\t" + ToModsString(sameMods, mod, "\r\n\t"), "警告", "继续启用", "查看冲突", "取消");
                    if (MessageBoxResult.Cancel == result)
                    {
                        return;
                    }
                    if (MessageBoxResult.No == result)
                    {
                        ShowSameMod(modManager, mod);
                    }
                }
            }
            EnableModTask task = new EnableModTask(modManager, mod, enable);
            task.OnStart(() =>
            {
                HostView?.ShowProgressDialog(enable ? "启用MOD" : "停用MOD", task.GetName(), v =>
                {
                    task.Cancel();
                    HostView.HideProgressDialog();
                });
            }).OnProgress((p, all, msg) =>
            {
                HostView?.UpdateProgress(p, all, msg);
            }).OnDone((count, error) =>
            {
                HostView?.HideProgressDialog();
                if (!string.IsNullOrEmpty(error))
                {
                    WPFCustomMessageBox.MessageBoxEx.Show(task.GetName() + "失败:" + error);
                }
                // The item view is refreshed whether or not the task reported an error, so it
                // shows the mod's state as it is after the task.
                item.UpdateUI();
            });
            task.Run();
        }

        private void Modlist_OnItemViewClick(UIElement parent, UIElement c)
        {
        }

        /// <summary>
        /// Arrow keys act on key release and reorder the selected mod through the same methods as
        /// the up and down buttons.
        /// </summary>
        private void Modlist_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                MoveDownSelected();
                return;
            }
            if (e.Key == Key.Up)
            {
                MoveUpSelected();
            }
        }
    }
}
