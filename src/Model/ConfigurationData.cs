/*
 * Holds the option tree as groups keyed by name, each holding named subgroups of option entries.
 * AddOptions builds the tree on demand, creating a group or subgroup the first time its name is
 * seen. FirstGroup picks the panel to show first, and IsValid reports whether every option in
 * every subgroup passes its check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Configure.Model
{
    class ConfigurationData
    {
        /// <summary>
        /// Enumerates in sorted key order, because the backing store is a SortedList, not in the
        /// order the groups were added.
        /// </summary>
        public IEnumerable<ConfigurationGroup> ConfigurationGroups { get { return _configurationGroups.Values; } }
        public ConfigurationGroup FirstGroup {
            get {
                var panelName = "";
                if (App.Current.Properties.Count > 0)
                {
                    panelName = Convert.ToString(App.Current.Properties["StartPanel"]);
                }

                // Example: a StartPanel of "Paths" returns the group named Paths, and with no
                // StartPanel the License group is chosen. A one-character name matches nothing, so
                // the first sorted group is returned, which requires at least one group to exist.
                for (int i = 0; i < _configurationGroups.Count; i++)
                {
                    if (panelName.Length > 1 && (_configurationGroups.Values[i]).Name == panelName) { return (_configurationGroups.Values[i]); }
                    if (_configurationGroups.Values[i].Name == "License" && String.IsNullOrEmpty(panelName)) { return (_configurationGroups.Values[i]); }
                }
                return _configurationGroups.Values[0];
            }
        }
        public bool IsValid
        {
            get
            {
                foreach (var group in ConfigurationGroups)
                {
                    if (!group.IsValid)
                        return false;
                }
                return true;
            }
        }

        public void AddOptions(string group, string subgroup, IEnumerable<OptionEntry> options)
        {
            if (!_configurationGroups.ContainsKey(group))
                _configurationGroups.Add(group, new ConfigurationGroup(group));
            if (!_configurationGroups[group].Contains(subgroup))
                _configurationGroups[group].Add(new ConfigurationSubGroup(subgroup));
            // AddRange copies the entries, so the caller may clear and reuse its list afterwards.
            _configurationGroups[group].SubGroup(subgroup).Add(options);
        }

        private readonly SortedList<string, ConfigurationGroup> _configurationGroups = new SortedList<string, ConfigurationGroup>();
    }
}
