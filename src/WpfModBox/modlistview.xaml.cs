/*
 * Shows a list of ModInfo entries as ModItemView rows in the list panel inside the scoller viewer,
 * keeping _Mods sorted by each mod's Index key. NotiftyDataSetChanged maps _Mods onto the rows by
 * position, reusing existing views where it can, and wires each row's click and check callbacks
 * back into selection and the public events. Selection lives in SelectedItem and changes through
 * SetSelectItem, CleanSelected and Remove. Moving a row swaps the mods between two fixed views,
 * exchanges their Index keys and saves both through modManager, while Remove renumbers later rows
 * without saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using MHW.Mod;
namespace WpfModBox {
    public delegate void OnSelectedChanged(ModItemView item);
    public delegate void OnContextMenuClick(System.Windows.UIElement view, MenuItem item);
    public delegate void OnItemViewClick(System.Windows.UIElement parent, System.Windows.UIElement view);

    public partial class ModListView : UserControl {
        /// <summary>
        /// Passed to every newly created row and used by the move methods to call Save, so it needs
        /// to be set before those run.
        /// </summary>
        public ModManager modManager;
        private List<ModInfo> _Mods = new List<ModInfo>();
        public event OnSelectedChanged OnSelectedChanged;
        public ModListView() {
            InitializeComponent();
        }
        public event OnContextMenuClick OnContextMenuClick;
        public event OnItemViewClick OnItemViewClick;
        public event OnItemViewClick OnItemViewCheck;
        public ModItemView SelectedItem { get; private set; }
        /// <summary>
        /// Position of the selected row in the panel, or -1 when nothing is selected.
        /// </summary>
        public int SeelctedIndex {
            get {
                if (SelectedItem != null) {
                    return SelectedItem.Index;
                }
                return -1;
            }
        }
        public List<ModInfo> Mods {
            get {
                return _Mods;
            }
            set {
                this._Mods = value;
                NotiftyDataSetChanged(true);
            }
        }

        /// <summary>
        /// Counts panel children rather than _Mods, so it reflects the last refresh.
        /// </summary>
        public int ItemCount {
            get { return list.Children.Count; }
        }

        private void MenuItemModName_Click(object sender, System.Windows.RoutedEventArgs e) {
            OnContextMenuClick?.Invoke(this, MenuItemModName);
        }
        private void MenuItemModType_Click(object sender, System.Windows.RoutedEventArgs e) {
            OnContextMenuClick?.Invoke(this, MenuItemModType);
        }
        private void MenuItemModDir_Click(object sender, System.Windows.RoutedEventArgs e) {
            OnContextMenuClick?.Invoke(this, MenuItemModDir);
        }
        private void MenuItemModMerge_Click(object sender, System.Windows.RoutedEventArgs e) {
            OnContextMenuClick?.Invoke(this, MenuItemModMerge);
        }

        private void MenuItemModModel_Click(object sender, System.Windows.RoutedEventArgs e) {
            OnContextMenuClick?.Invoke(this, MenuItemModModel);
        }

        /// <summary>
        /// Sorts _Mods in place by Index ascending, then matches rows to mods by position; a null
        /// _Mods leaves the panel empty.
        /// </summary>
        public void NotiftyDataSetChanged(bool cleanSelected = false) {
            int newCount = _Mods == null ? 0 : _Mods.Count;
            if (_Mods != null) {
                _Mods.Sort((ModInfo o1, ModInfo o2) => { return o1.Index - o2.Index; });
            }
            int oldCnt = list.Children.Count;
            // If the list shrank, every row is removed and rebuilt, so five rows for three mods
            // gives three new views; if it grew or stayed the same, rows are reused and extras
            // appended, so three rows for five mods reuses three and adds two.
            if (newCount < oldCnt) {
                for (int i = oldCnt - 1; i >= 0; i--) {
                    list.Children.RemoveAt(i);
                }
                oldCnt = 0;
            }
            for (int i = 0; i < newCount; i++) {
                ModItemView item = null;
                if (i < oldCnt) {
                    item = list.Children[i] as ModItemView;
                }
                if (item == null) {
                    item = new ModItemView(modManager);
                    list.Children.Add(item);
                }
                item.Mod = _Mods[i];
                // Callbacks are assigned with =, so a refresh replaces rather than stacks
                // handlers; item is declared inside the loop, so each lambda captures its own row.
                item.OnCheck = e => {
                    OnItemViewCheck?.Invoke(this, item);
                };
                item.OnClick = c => {
                    SetSelectItem(item);
                    OnItemViewClick?.Invoke(this, item);
                };
                // The view Index is the 0-based panel position, which the move and remove methods
                // use to find neighbours.
                item.Index = i;
            }
            // Without cleanSelected, SelectedItem keeps pointing at the same view even though that
            // view may now show a different mod.
            if (cleanSelected) {
                CleanSelected();
            }
        }

        /// <summary>
        /// Raises OnSelectedChanged(null) even when nothing was selected.
        /// </summary>
        public void CleanSelected() {
            if (SelectedItem != null) {
                SelectedItem.IsSelcted = false;
            }
            SelectedItem = null;
            OnSelectedChanged?.Invoke(null);
        }

        /// <summary>
        /// Out-of-range indices return null and leave the selection as it is; a child that is not a
        /// ModItemView clears the selection through SetSelectItem(null).
        /// </summary>
        public ModItemView SetSelectIndex(int index) {
            if (index >= 0 && index < list.Children.Count) {
                var item = list.Children[index] as ModItemView;
                SetSelectItem(item);
                return item;
            }
            return null;
        }
        /// <summary>
        /// Remove drops SelectedItem without an event; CleanSelected then raises the change.
        /// </summary>
        public bool RemoveSelected() {
            if (Remove(SelectedItem)) {
                CleanSelected();
                return true;
            } else {
                return false;
            }
        }
        public bool MoveUpSelected() {
            if (SelectedItem == null) {
                return false;
            }
            int index = SelectedItem.Index;
            if (index == 0) {
                return false;
            }
            ModItemView topItem = list.Children[index - 1] as ModItemView;
            if (topItem == null) {
                return false;
            }
            ModItemView curItem = list.Children[index] as ModItemView;
            if (curItem == null) {
                return false;
            }
            // The rows stay put and the mods move: the keys are exchanged, for example 4 and 3
            // become 3 and 4, then the mods are swapped between the two views and both are saved.
            curItem.Mod.Index--;
            topItem.Mod.Index++;
            ModInfo tempMod = curItem.Mod;
            curItem.Mod = topItem.Mod;
            topItem.Mod = tempMod;
            modManager.Save(curItem.Mod);
            modManager.Save(topItem.Mod);
            _Mods.Sort((ModInfo o1, ModInfo o2) => { return o1.Index - o2.Index; });
            // The target row's offset is index times 40; when it lies above the current scroll
            // offset, the viewer jumps to 192 less than that. Index 10 gives 360, so from offset
            // 400 it scrolls to 168.
            int top = 40 * (index - 1);
            if (top < scoller.VerticalOffset) {
                scoller.ScrollToVerticalOffset(top - 192);
            }
            // Selection follows the moved mod, which now sits in the upper view.
            SetSelectItem(topItem);
            return true;
        }
        public bool MoveDownSelected() {
            if (SelectedItem == null) {
                return false;
            }
            int index = SelectedItem.Index;
            if (index == list.Children.Count - 1) {
                return false;
            }
            ModItemView downItem = list.Children[index + 1] as ModItemView;
            if (downItem == null) {
                return false;
            }
            ModItemView curItem = list.Children[index] as ModItemView;
            if (curItem == null) {
                return false;
            }
            curItem.Mod.Index++;
            downItem.Mod.Index--;
            ModInfo tempMod = curItem.Mod;
            curItem.Mod = downItem.Mod;
            downItem.Mod = tempMod;
            modManager.Save(curItem.Mod);
            modManager.Save(downItem.Mod);
            _Mods.Sort((ModInfo o1, ModInfo o2) => { return o1.Index - o2.Index; });
            // Same scrolling rule as moving up, but it triggers whenever the row lies below the
            // current offset: index 8 gives 360, so from offset 0 it scrolls to 168.
            int top = 40 * (index + 1);
            if (top > scoller.VerticalOffset) {
                scoller.ScrollToVerticalOffset(top - 192);
            }
            SetSelectItem(downItem);
            return true;
        }
        public void ScrollToTop() {
            scoller.ScrollToVerticalOffset(0);
        }
        public void ScrollToBottom() {
            // Targets one row past the end: 20 rows gives 40 * 21 = 840, scrolled to 648.
            int val = list.Children.Count;
            int top = 40 * (val + 1);
            if (top > scoller.VerticalOffset) {
                scoller.ScrollToVerticalOffset(top - 192);
            }
        }
        public bool Remove(ModItemView _item) {
            // Index -1 marks a view as already removed, so removing it again returns false.
            if (_item != null && _item.Index >= 0) {
                // Cleared here without raising OnSelectedChanged.
                if (_item == SelectedItem) {
                    SelectedItem = null;
                }
                _Mods.Remove(_item.Mod);
                int index = _item.Index;
                _item.Index = -1;
                list.Children.Remove(_item);
                // Later rows shift up by one, and their mod key is set to the new position plus
                // one: removing index 2 of five turns rows 3 and 4 into 2 and 3, with keys 3 and
                // 4. Earlier rows keep their keys, and nothing is saved.
                foreach (var obj in list.Children) {
                    ModItemView item = obj as ModItemView;
                    if (item != null) {
                        if (item.Index > index) {
                            item.Index--;
                            item.Mod.Index = item.Index + 1;
                            item.UpdateUI();
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts any element, and null or a non-ModItemView clears the selection. It marks the
        /// new row, unmarks all others, and raises OnSelectedChanged even when the same row is
        /// picked again.
        /// </summary>
        public void SetSelectItem(System.Windows.UIElement c) {
            var item = c as ModItemView;
            if (item != null) {
                item.IsSelcted = true;
            }
            SelectedItem = item;
            foreach (var obj in list.Children) {
                ModItemView itemView = obj as ModItemView;
                if (itemView != null) {
                    if (itemView != SelectedItem) {
                        itemView.IsSelcted = false;
                    }
                }
            }
            OnSelectedChanged?.Invoke(item);
        }
    }
}
