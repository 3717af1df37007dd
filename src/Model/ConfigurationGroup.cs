/*
 * A named group whose subgroups are kept sorted by name; it is valid only when every subgroup is
 * valid. ConfigurationData fills it through Contains, Add and SubGroup.
 */
using System.Collections;
using System.Collections.Generic;

namespace Configure.Model
{
    class ConfigurationGroup
    {
        private readonly string _name;
        private readonly SortedList<string, ConfigurationSubGroup> _subGroups = new SortedList<string, ConfigurationSubGroup>();
        public ConfigurationGroup(string name) { _name = name; }
        public string Name { get { return _name; } }

        public IEnumerable<ConfigurationSubGroup> SubGroups { get { return _subGroups.Values; } }
        public bool IsValid
        {
            get
            {
                foreach (var option in _subGroups.Values)
                {
                    if (!option.IsValid)
                        return false;
                }
                return true;
            }
        }

        public bool Contains(string name) { return _subGroups.ContainsKey(name); }
        public void Add(ConfigurationSubGroup subgroup)
        {
            // Keyed by the subgroup's own name, so adding a second subgroup with the same name
            // throws; callers check Contains first.
            _subGroups.Add(subgroup.Name, subgroup);
        }
        /// <summary>
        /// Throws KeyNotFoundException for an unknown name.
        /// </summary>
        internal ConfigurationSubGroup SubGroup(string subgroup) { return _subGroups[subgroup]; }
    }
}
