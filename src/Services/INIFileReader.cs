/*
 * Parses an INI-style file once, in the constructor, into named sections of key-value pairs and
 * returns a section's values on request. Lines are trimmed. Blank lines, lines starting with '#',
 * lines before the first section header and lines with no key before '=' are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Configure.Services
{
    class INIFileReader
    {
        private readonly Dictionary<string, Dictionary<string, string>> _contents = new Dictionary<string, Dictionary<string, string>>();
        public INIFileReader(string iniFile)
        {
            string line, section = string.Empty;
            int sep;
            using (var fs = new FileStream(iniFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var sr = new StreamReader(fs))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (!string.IsNullOrWhiteSpace(line) && !line.StartsWith("#"))  // ignore comments
                        {
                            if (line.StartsWith("[") && line.EndsWith("]"))  // new section
                            {
                                section = line.Substring(1, line.Length - 2).Trim(); // strip section markers
                                // A repeated header reopens the existing section, so the settings
                                // under both headers merge.
                                if (!_contents.ContainsKey(section))
                                    _contents.Add(section, new Dictionary<string, string>());
                            }
                            else if (section != string.Empty)  // ignore anything outside a section
                            {
                                sep = line.IndexOf('=');
                                if( sep > 0)  // ignore anything that's not a setting
                                {
                                    // Splits at the first '=', so "a=b=c" stores key a with value
                                    // b=c. A key repeated within one section makes Dictionary.Add
                                    // throw.
                                    _contents[section].Add(line.Substring(0, sep).Trim(), line.Substring(sep + 1).Trim());
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An unknown section yields an empty sequence instead of an error, so callers can look up
        /// any name.
        /// </summary>
        public IEnumerable<string> SectionValues(string name)
        {
            if (_contents.ContainsKey(name))
                return _contents[name].Values;
            return new string[0];
        }
    }
}
