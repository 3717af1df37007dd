/*
 * Describes one editable setting, read from a comma-separated option line and stored as a variable
 * in a batch-style file. The constructor picks the kind from the first field and takes the
 * variable name, description and file from the next fields. It then reads the current value
 * through BatchFileService; an entry whose file is missing is marked Invalid, and the loader drops
 * it. Value changes are checked by IsDataValid, which stores the error text that IsValid and the
 * IDataErrorInfo indexer report. Write saves the shown value back through BatchFileService.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using Configure.MVVM;
using Configure.Services;

namespace Configure.Model
{
    /// <summary>
    /// Invalid marks a line that was malformed or whose file does not exist; the loader discards
    /// such entries.
    /// </summary>
    enum OptionType
    {
        Invalid,
        Path,
        ExistingPath,
        PortHost,
        File,
        CheckBox,
        ComboBox,
        CustomDataExtract,
        EnvVar
    }

    class OptionEntry : PropertyNotifyBase, IDataErrorInfo
    {
        private readonly OptionType _type;
        private readonly string _description;
        private readonly string _variableName;
        private readonly string _fileName;
        private readonly string _initialValue;
        private string _filter;
        /// <summary>
        /// Set only for ComboBox entries; null otherwise.
        /// </summary>
        private readonly List<string> _comboOptions;
        private string _value;
        private string _error = string.Empty;

        public OptionEntry(string optionData)
        {
            // Fields are trimmed and a field cannot contain a comma. Example: "ConfigFile, LIC,
            // License file, C:\App\env.bat" gives the File kind, variable LIC, description
            // "License file" and file C:\App\env.bat.
            string[] splitData = Array.ConvertAll(optionData.Split(','), (string a) => a.Trim());

            switch (splitData[0])
            {
                // ConfigPathAppend lines become ExistingPath and ConfigNewPathAppend lines become
                // Path; IsDataValid checks both kinds as folders.
                case OptionEntry.Option.PathAppend:
                {   
                    if (splitData.Length == 4)
                    {
                        _type = OptionType.ExistingPath;
                        _variableName = splitData[1];
                        _description = splitData[2];
                        _fileName = splitData[3];
                        break;
                    }
                    _type = OptionType.Invalid;
                    break;
                }
                case OptionEntry.Option.NewPath:
                {   
                    if (splitData.Length == 4)
                    {
                        _type = OptionType.Path;
                        _variableName = splitData[1];
                        _description = splitData[2];
                        _fileName = splitData[3];
                        break;
                    }
                    _type = OptionType.Invalid;
                    break;
                }
                case OptionEntry.Option.PortHost:
                {
                    if (splitData.Length == 4)
                    {
                        _type = OptionType.PortHost;
                        _variableName = splitData[1];
                        _description = splitData[2];
                        _fileName = splitData[3];
                        break;
                    }
                    _type = OptionType.Invalid;
                    break;
                }
                case OptionEntry.Option.File:
                {
                    if (splitData.Length == 4)
                    {
                        _type = OptionType.File;
                        _variableName = splitData[1];
                        _description = splitData[2];
                        _fileName = splitData[3];
                        break;
                    }
                    // An optional fifth field supplies the file dialog filter.
                    if (splitData.Length == 5)
                    {
                        _type = OptionType.File;
                        _variableName = splitData[1];
                        _description = splitData[2];
                        _fileName = splitData[3];
                        _filter = splitData[4];
                        break;
                    }
                    _type = OptionType.Invalid;
                    break;
                }
                case OptionEntry.Option.CheckBox:
                {
                    if (splitData.Length == 4)
                    {
                        _type = OptionType.CheckBox;
                        _variableName = splitData[1];
                        _description = splitData[2];
                        _fileName = splitData[3];
                        break;
                    }
                    _type = OptionType.Invalid;
                    break;
                }
                case OptionEntry.Option.ComboBox:
                {
                    if (splitData.Length == 5)
                    {
                        _type = OptionType.ComboBox;
                        _variableName = splitData[1];
                        _description = splitData[2];
                        _fileName = splitData[3];
                        // The fifth field lists the choices separated by ';', so "Low; High" gives
                        // Low and High.
                        string[] namesArray = Array.ConvertAll(splitData[4].Split(';'), (string a) => a.Trim());
                        _comboOptions = new List<string>(namesArray);
                        break;
                    }
                    _type = OptionType.Invalid;
                    break;
                }
                case OptionEntry.Option.CustomDataExtract:
                {
                    // The fifth field is kept as the filter; this kind never has its value read
                    // from its file.
                    if (splitData.Length == 5)
                    {
                        _type = OptionType.CustomDataExtract;
                        _variableName = splitData[1];
                        _description = splitData[2];
                        _fileName = splitData[3];
                        _filter = splitData[4];
                        break;
                    }
                    _type = OptionType.Invalid;
                    break;
                }
                case OptionEntry.Option.EnvVar:
                {
                    if (splitData.Length == 4)
                    {
                        _type = OptionType.EnvVar;
                        _variableName = splitData[1];
                        _description = splitData[2];
                        _fileName = splitData[3];
                        break;
                    }
                    _type = OptionType.Invalid;
                    break;
                }
                default:
                {
                    _type = OptionType.Invalid;
                    break;
                }
            }
            // Overrides any kind chosen above, so even a well-formed line is Invalid when its file
            // is absent. Lines with a wrong field count leave _fileName null and end up here too.
            if (String.IsNullOrEmpty(_fileName) || !File.Exists(_fileName))
                _type = OptionType.Invalid;
            else
            {
                // CustomDataExtract entries keep a null initial value and a null shown value.
                if (splitData[0] != OptionEntry.Option.CustomDataExtract)
                    _initialValue = BatchFileService.ReadVariable(_fileName, _variableName, splitData[0]);

                // Set the value that's shown in the text box in case the
                // variable is defined for Port@Host
                if (splitData[0] == OptionEntry.Option.PortHost)
                {
                    // The same variable can hold either a port@host or a file path. The PortHost
                    // entry shows it only when it starts with a digit: "27000@srv" is shown, but
                    // "C:\lic.dat" appears blank. The File entry below does the reverse.
                    if (!String.IsNullOrWhiteSpace(_initialValue) && Char.IsNumber(_initialValue[0]))
                        _value = _initialValue;
                    else
                        _value = "";
                }
                else if (splitData[0] == OptionEntry.Option.File)
                {
                    if (!String.IsNullOrWhiteSpace(_initialValue) && !Char.IsNumber(_initialValue[0]))
                        _value = _initialValue;
                    else
                        _value = "";
                }
                else
                    _value = _initialValue;
            }
        }

        /// <summary>
        /// Errors are reported per property through the indexer, never for the whole object.
        /// </summary>
        public string Error { get { return string.Empty; } }

        public string this[string columnName]
        {
            // Only Value is validated, so any other column never shows an error.
            get { return (columnName == "Value") ? _error : string.Empty; }
        }

        public OptionType Type { get { return _type; } }
        public string Description { get { return _description; } }
        /// <summary>
        /// A shown value that differs from the one read counts as changed. This includes a PortHost
        /// or File entry blanked at load because the variable held the other form.
        /// </summary>
        public bool HasChanged { get { return _value != _initialValue; } }
        /// <summary>
        /// Reflects the last value checked by the Value setter; a freshly loaded entry is valid
        /// until an invalid value is set.
        /// </summary>
        public bool IsValid { get { return _error == string.Empty; } }

        public string VariableName { get { return _variableName; } }
        
        public List<string> ComboOptions { get { return _comboOptions; } }
        
        public string Value  // Displayed value
        {
            get { return _value; }
            set
            {
                // Rejected values are still stored, so HasChanged turns true and IsValid false,
                // but no PropertyChanged is raised for them.
                if (_value != value)
                {
                    if (IsDataValid(value))
                    {
                        // Convert a value of "@" into an empty string as "@" is really light and license can't be read
                        if (value == "@") _value = ""; else _value = value;
                        OnPropertyChanged("Value");
                    }
                    else
                        _value = value;
                }
            }
        }

        public string Filter
        {
            get { return _filter; }
            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    OnPropertyChanged("Filter");
                }
            }
        }

        /// <summary>
        /// Returns BatchFileService's result; no validity check is made here, so the shown value is
        /// written as it stands.
        /// </summary>
        public bool Write()
        {
            return BatchFileService.WriteVariable(_fileName, _variableName, _value);
        }

        /// <summary>
        /// Sets _error as a side effect, and that is what IsValid and the indexer report. Example:
        /// for a File entry, "" passes, while a missing "C:\x.lic" fails with the file message; a
        /// Path entry given an existing folder passes. Kinds other than Path, ExistingPath and File
        /// always pass.
        /// </summary>
        private bool IsDataValid(string value)
        {
            // Only paths and files are checked
            if (_type == OptionType.Path || _type == OptionType.ExistingPath || _type == OptionType.File)
            {
                if (string.IsNullOrWhiteSpace(value)) // No error if value is blank
                {
                    _error = String.Empty;
                    return true;
                }
                if (_type == OptionType.File)
                {
                    if (!File.Exists(value))  // Test whether value is a file path
                    {
                        _error = "The file does not exist";
                        return false;
                    }
                }
                // Test whether the folder path exists
                else if (!Directory.Exists(value))
                {
                    _error = "The folder does not exist";
                    return false;
                }
            }
            _error = String.Empty;
            return true;
        }
        /// <summary>
        /// Keyword strings matched against the first field of an option line; File, NewPath,
        /// PathAppend and PortHost map to Config-prefixed keywords.
        /// </summary>
        private struct Option
        {
            // ReSharper disable InconsistentNaming
            public const string CheckBox = "CheckBox";
            public const string ComboBox = "ComboBox";
            public const string CustomDataExtract = "CustomDataExtract";
            public const string EnvVar = "EnvVar";
            public const string File = "ConfigFile";
            public const string NewPath = "ConfigNewPathAppend";
            public const string PathAppend = "ConfigPathAppend";
            public const string PortHost = "ConfigPortHostAppend";
            // ReSharper restore InconsistentNaming
        }
    }
}
