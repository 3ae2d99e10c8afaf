/*
 * Dialog for retargeting each model of a mod. Init builds one ModelChangeView for each model whose
 * type has a model list, labels it with the type name and the current source model, fills it with
 * every candidate, and preselects the current destination. Choosing an entry writes the chosen key
 * straight into that model's dstModel, so the mod object changes whether OK or Cancel later closes
 * the dialog.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MHW.Mod;

namespace WpfModBox
{
    /// <summary>
    /// ModChangeDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ModChangeDialog : System.Windows.Window
    {
        ModInfo Mod;

        public ModChangeDialog()
        {
            InitializeComponent();
            // Owned by the main window so it stays on top of it.
            this.Owner = System.Windows.Application.Current.MainWindow;
        }



        public void Init(ModManager modManager, ModInfo mod)
        {
            this.Mod = mod;
            this.list.Children.Clear();
            foreach(var model in mod.Models)
            {
                var map = modManager.Data.GetModels(model.Type);
                // Types with no model list get no row; each row lists every key of the map and
                // shows the key itself when its stored name is empty.
                if (map != null)
                {
                    ModelChangeView view = new ModelChangeView();
                    view.ModModelName = ModTypeEx.GetName(model.Type) + "  - " + GetName(model.srcModel, map);
                    Logger.debug(model.srcModel + " model name = " + view.ModModelName);
                    List<ChangeModel> models = new List<ChangeModel>();
                    foreach (string key in map.Keys)
                    {
                        var name = map[key];
                        if (string.IsNullOrEmpty(name))
                        {
                            name = key;
                        }
                        models.Add(new ChangeModel { Model = key, ModelName = name });
                    }
                    view.Items = models;
                    view.Choose(model.dstModel);
                    // Subscribed after Choose, so the preselection does not run the handler; a
                    // null or non-ChangeModel selection leaves dstModel unchanged.
                    view.items.SelectionChanged += (object sender, SelectionChangedEventArgs e) =>
                    {
                        ChangeModel changeModel = view.items.SelectedItem as ChangeModel;
                        if (changeModel != null)
                        {
                            model.dstModel = changeModel.Model;
                        }
                    };
                    this.list.Children.Add(view);
                }
            }
        }

        private string GetName(string model, Dictionary<string, string> map)
        {
           
            // Falls back to the raw model key when the map has no entry; an empty stored name is
            // returned as it is.
            if (map.TryGetValue(model, out var name))
            {
                return name;
            }
            return model;
        }


        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = false;
        }
    }
}
