/*
 * A named, ordered list of option entries that is valid only while every entry reports IsValid; an
 * empty subgroup counts as valid.
 */
using System.Collections.Generic;

namespace Configure.Model
{
    class ConfigurationSubGroup
    {
        private readonly string _name;
        private readonly List<OptionEntry> _options = new List<OptionEntry>();

        public ConfigurationSubGroup(string name) { _name = name; }
        public string Name { get { return _name; } }
        public IEnumerable<OptionEntry> Options { get { return _options; } }

        public bool IsValid
        {
            get
            {
                foreach (var option in _options)
                {
                    if (!option.IsValid)
                        return false;
                }
                return true;
            }
        }
        internal void Add(IEnumerable<OptionEntry> options)
        {
            // Entries from several calls accumulate in call order, and later changes to the
            // caller's list do not affect this one.
            _options.AddRange(options);
        }
    }
}
