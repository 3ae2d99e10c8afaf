/*
 * Keeps the selection state of one plugin group. A GroupSetting is built from a PluginGroup:
 * GetOrCreateState makes one PluginState per plugin with default Enable and State values, the
 * constructor records the Required plugin and then applies the group rules, and IsRequiredEnable
 * reports whether that plugin is on. Everything maps to attributes plus a plugins list, so a saved
 * selection can be read back.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MHW.Mod
{
    public class PluginState
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("state")]
        public FlagState State { get; set; }

        [XmlAttribute("enable")]
        public bool Enable { get; set; }

        /// <summary>
        /// True only when Enable is true and State is On; a state that is On but not enabled counts
        /// as off.
        /// </summary>
        public bool IsEnable() {
            return Enable && State == FlagState.On;
        }

    }

    public class GroupSetting
    {
        public GroupSetting() { }

        /// <summary>
        /// States are created in plugin order; if several plugins are Required, the last one
        /// becomes Required.
        /// </summary>
        public GroupSetting(PluginGroup group) {
            Name = group.Name;;
            SelectType = group.Type;
            if (group.Plugins != null && group.Plugins.Items !=null)
            {
                foreach (var item in group.Plugins.Items)
                {
                    var state= this.GetOrCreateState(item);
                    if (item.IsPluginType(PluginType.Required)) {
                        Required = state.Name;
                    }
                }

                //强制选择一个
                if (SelectType == SelectType.SelectExactlyOne)
                {
                    // For SelectExactlyOne, if no plugin came out On, the first one is switched
                    // on; if several are On, they stay as they are.
                    bool hasOne=false;
                    foreach (var item in this.Plugins)
                    {
                        if (item.State == FlagState.On) {
                            hasOne = true;
                            break;
                        }
                    }
                    if(!hasOne && Plugins.Count>0)
                    Plugins[0].State = FlagState.On;
                }

                // Plugins listed before the Required one were created before it was known.
                if (Required != null && !this.IsRequiredEnable())
                {
                    // Disables every plugin except the Required one while it is off; the Required
                    // plugin itself keeps its Enable value.
                    foreach (var state in Plugins)
                    {
                        if (state.Name != Required)
                        {
                            state.Enable = false;
                        }
                    }
                }
            }
        }

        [XmlAttribute("type")]
        public SelectType SelectType { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlArray("plugins")]
        [XmlArrayItem("plugin")]
        public List<PluginState> Plugins { get; set; }

        [XmlAttribute("required")]
        public string Required { get; set; }

        /// <summary>
        /// Looks only at the first plugin whose name equals Required, and only at its State, not
        /// Enable; returns false when there are no plugins or no match.
        /// </summary>
        public bool IsRequiredEnable() {
            
            if(Plugins != null){
                foreach (var item in Plugins)
                {
                    if(item.Name == Required){
                        return item.State == FlagState.On;
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// An existing state for the plugin's name is returned untouched; only a new state gets
        /// defaults. With create false, an unknown plugin gives null.
        /// </summary>
        public PluginState GetOrCreateState(ModPlugin plugin, bool create = true)
        {
            PluginState state = null;
            if (this.Plugins == null)
            {
                this.Plugins = new List<PluginState>();
            }
            else
            {
                state = FindState(plugin);
            }

            if (state == null & create)
            {
                state = new PluginState()
                {
                    Name = plugin.Name
                };

                // A new state is disabled in a SelectAll group, or when a Required plugin is
                // already known and is not On.
                state.Enable = !(SelectType == SelectType.SelectAll|| (Required != null && !this.IsRequiredEnable()));

                // On by default in a SelectAll group or for a Recommended plugin, and Off
                // otherwise.
                state.State = (SelectType == SelectType.SelectAll || plugin.IsPluginType(PluginType.Recommended))? FlagState.On : FlagState.Off;
                Plugins.Add(state);
            }
            return state;
        }

        /// <summary>
        /// Matches on exact, case-sensitive name; the first match wins.
        /// </summary>
        private PluginState FindState(ModPlugin plugin) {
            if (Plugins != null)
            {
                foreach (var item in Plugins)
                {
                    if (item.Name == plugin.Name)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

    }
}
