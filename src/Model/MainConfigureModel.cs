/*
 * Loads option definitions from the install's settings folder into a ConfigurationData tree, then
 * writes changed values back, checks the license settings and unpacks configuration packages. The
 * constructor parses every .DAT file through INIFileReader and turns each option line into an
 * OptionEntry after expanding variables. SaveChanges later walks the same tree and calls Write on
 * changed entries. ValidHost inspects the PortHost and File entries and asks the user through
 * message boxes. ZipExtract unpacks a zip into TEMP, rewrites the file references inside it and
 * copies templates and configurations into place; it returns an empty string on success and an
 * error text otherwise.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Configure.Services;

namespace Configure.Model
{
    class MainConfigureModel
    {
        /// <summary>
        /// Relative to the install path; the constructor combines the two.
        /// </summary>
        private const string SettingsPath = "data\\settings";
        private readonly string _tsInst;
        /// <summary>
        /// A single tree, built once by the constructor and read by every later call.
        /// </summary>
        private readonly ConfigurationData _configurationData = new ConfigurationData();

        public MainConfigureModel(string tsInst)
        {
            _tsInst = tsInst;
            string settingsFolder = Path.Combine(tsInst, SettingsPath);
            // A missing settings folder throws instead of leaving an empty model, which matters
            // because FirstGroup reads the first group.
            if (!Directory.Exists(settingsFolder))
                throw new FileNotFoundException("The settings path does not exist: " + settingsFolder);

            // Options for the same group and subgroup that appear in several files accumulate in
            // one subgroup.
            foreach (var file in Directory.EnumerateFiles(settingsFolder, "*.DAT"))
                LoadSettings(file);
        }
        public string InstallPath { get { return _tsInst; } }
        public ConfigurationGroup FirstGroup { get { return _configurationData.FirstGroup; } }
        public IEnumerable<ConfigurationGroup> ConfigurationGroups { get { return _configurationData.ConfigurationGroups; } }
        public bool IsValid { get { return _configurationData.IsValid; } }

        /// <summary>
        /// Reads three levels of sections. The values of [Settings] name groups, each group
        /// section's values name subgroups, and each subgroup section's values are option lines;
        /// keys are ignored. A name with no matching section yields nothing, so it simply adds no
        /// options.
        /// </summary>
        private void LoadSettings(string file)
        {
            var reader = new INIFileReader(file);
            List<OptionEntry> options = new List<OptionEntry>();
            
            // Loop through the options in the order they are defined, such that the ConfigurationGroups created inherit the same order
            foreach (var group in reader.SectionValues("Settings"))
            {
                foreach(var subgroup in reader.SectionValues(group))
                {
                    // Read the options defined for this subgroup
                    foreach (var option in reader.SectionValues(subgroup))
                    {
                        // Variables are expanded before parsing, so the file path inside an option
                        // line can use environment variables or ?PATH?.
                        var entry = new OptionEntry(ExpandVariables(option));
                        // OptionEntry will set the type to invalid if we can't find the setting in the file
                        if (entry.Type != OptionType.Invalid)
                            options.Add(entry);
                    }
                    // Only create the ConfigurationSubGroup if at least 1 option is defined
                    if (options.Count > 0)
                    {
                        // The same list is passed each time. AddOptions copies its entries, so
                        // clearing the list next does not empty the subgroup; without the Clear,
                        // options would carry over into the next subgroup.
                        _configurationData.AddOptions(group, subgroup, options);
                        options.Clear();
                    }
                }
            }
        }

        /// <summary>Commits any changes to the install folder.</summary>
        /// <returns>True if all changes were written, false otherwise.</returns>
        public bool SaveChanges()
        {
            // Stays true unless a write fails; the walk continues after a failure so that the
            // other changed options are still written.
            bool result = true;
            // Set only when the walk reaches a non-blank PortHost option, so it affects only the
            // File options visited after that one.
            bool placeholderLic = false;  // We removes the placeholder license if the user sets a valid license path

            foreach (var group in _configurationData.ConfigurationGroups)
            {
                foreach (var subgroup in group.SubGroups)
                {
                    foreach (var option in subgroup.Options)
                    {
                        var skipWrite = false;

                        // A blank PortHost is never written. OptionEntry shows a variable that
                        // holds a file path as a blank PortHost that counts as changed, so writing
                        // it would clear that path.
                        if (option.Type == OptionType.PortHost && !String.IsNullOrWhiteSpace(option.Value))
                            placeholderLic = true;
                        // Skip writing "PortHost" setting if user set a file path instead
                        else if (option.Type == OptionType.PortHost)
                            skipWrite = true;

                        // CustomDataExtract entries have no value read from their file and are
                        // never written here.
                        if (option.HasChanged && option.Type != OptionType.CustomDataExtract && !skipWrite)
                        {
                            // Once a server address has been entered, a changed File option with
                            // this variable name is left unwritten, so the PortHost value stands.
                            if (option.Type == OptionType.File & placeholderLic == true && option.VariableName == "THEOREM_LICENSE_FILE")
                            { }
                            else
                            {
                                if (!option.Write())
                                    result = false;
                            }
                        }
                    }
                }
            }
            return result;
        }
        
        public bool ValidHost()
        {
            bool result = true;
            bool haveHost = false;
            bool haveFile = false;

            // Check Ports - They must not both be filled
            foreach (var licenses in _configurationData.ConfigurationGroups)
                if (licenses.Name == "License")
                {
                    // Check Ports
                    foreach (var ports in licenses.SubGroups)
                    {
                        foreach (var port in ports.Options)
                        {
                            // Matches on the enum member's name as text, so these checks depend on
                            // the OptionType member names.
                            if (port.Type.ToString() == "PortHost")
                            {
                                string LicPort = port.Value.ToString();
                                if (!String.IsNullOrWhiteSpace(LicPort)) { haveHost = true; }
                            }
                            if (port.Type.ToString() == "File")
                            {
                                string LicFile = port.Value.ToString();
                                if (!String.IsNullOrWhiteSpace(LicFile)) { haveFile = true; }
                            }
                         }
                    }
                }
            // Setting both a server and a license file is refused outright; the box offers only
            // OK, so the user cannot continue past it.
            if (haveHost & haveFile)
            {
                if (MessageBox.Show("You have specified a License Server and a Node locked license. Please specify only one.", "License Warning", MessageBoxButton.OK, MessageBoxImage.Warning).Equals(MessageBoxResult.OK))
                {
                    result = false;
                    return result;
                }
            }
             // No license server check is needed if a license file is specified.
            if (haveFile) { return result; }

            if (haveFile != true)
            {
                foreach (var group in _configurationData.ConfigurationGroups)
                {
                    foreach (var subgroup in group.SubGroups)
                    {
                        foreach (var option in subgroup.Options)
                        {
                            if (option.Type.ToString() == "PortHost")
                            {
                                var temp = option.Value.ToString();
                                // The port is the text before '@' and the host the text after it;
                                // each missing part gets its own prompt.
                                Int32 atFound = temp.IndexOf('@');
                                if (atFound < 0)
                                {
                                    // Answering Yes leaves result true, so the user can proceed
                                    // without a license server.
                                    if (MessageBox.Show("No license settings have been defined.\nDo you wish to continue?", "Exit Application", MessageBoxButton.YesNo, MessageBoxImage.Warning).Equals(MessageBoxResult.No))
                                    {
                                        result = false;
                                    }
                                }
                                else if (atFound == 0)
                                {

                                    if (MessageBox.Show("Your license server port number is not defined.\nDo you wish to continue?", "Exit Application", MessageBoxButton.YesNo, MessageBoxImage.Warning).Equals(MessageBoxResult.No))
                                    {
                                        result = false;
                                    }
                                }
                                else
                                {
                                    var License_Server = String.Empty;
                                    // Substring starts one past the '@'; when '@' is the last
                                    // character this yields an empty string instead of throwing.
                                    License_Server = temp.Substring(atFound + 1);
                                    if (String.IsNullOrWhiteSpace(License_Server))
                                    {
                                        if (MessageBox.Show("Your license server host name is not defined.\nDo you wish to continue?", "Exit Application", MessageBoxButton.YesNo, MessageBoxImage.Warning).Equals(MessageBoxResult.No))
                                        {
                                            result = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Works on a copy unpacked into a random folder under TEMP. The package may contain
        /// Templates and a Configurations or Configure folder, each handled if present. Templates
        /// are handled first because the .txt references are later looked up under the templates
        /// destination.
        /// </summary>
        public string ZipExtract(string zipPath)
        {
            var applyChanges = false;
            var tempPath = Path.GetTempPath();
            // A new random folder name keeps this extraction apart from anything else in TEMP.
            var zipTargetPath = Path.Combine(tempPath, Path.GetRandomFileName());
            var publishPath = Path.Combine(zipTargetPath, "Configurations");
            var configPath = Path.Combine(zipTargetPath, "Configure");
            var templatesPath = Path.Combine(zipTargetPath, "Templates");
            // These values are read from ts_env.bat and the properties file. interimPubDir stays
            // empty when the package has no Templates folder, and the .txt step depends on that.
            var installPath = "";
            var interimPubDir = "";
            var interimConfDir = "";
            var applyChngFlag = false;
            // Empty means success; each failure sets a message and returns at once.
            var message = "";

            // Unzip the temporary file to TEMP area
            try
            {
                Directory.CreateDirectory(zipTargetPath);
                // ExtractToDirectory fails if a target file already exists, so extracting into the
                // new, empty folder avoids such clashes.
                ZipFile.ExtractToDirectory(zipPath, zipTargetPath);
            }
            catch
            {
                message = "Unable to extract to temp area.";
                return message;
            }

            // Write the templates to the publish templates directory.
            if (Directory.Exists(templatesPath))
            {
                // ts_env.bat is looked for in the parent of the executable's folder.
                var tsEnvPath = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName, "ts_env.bat");

                if (File.Exists(tsEnvPath))
                {
                    string line;

                    using (var fs = new FileStream(tsEnvPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (var sr = new StreamReader(fs))
                        {
                            while ((line = sr.ReadLine()) != null)
                            {
                                if (line.TrimStart().StartsWith("set TS_INST="))
                                {
                                    // Takes the text after the last '='; for "set TS_INST=C:\App"
                                    // this gives "C:\App".
                                    installPath = line.Substring(line.LastIndexOf('=') + 1);
                                }
                                if (line.TrimStart().StartsWith("set TS_3DPDF_PUBLISH_DIR="))
                                {
                                    // %TS_INST% can only be replaced with a value already read, so
                                    // TS_INST must come earlier in the file than this line.
                                    // Example: with TS_INST read as C:\App, "%TS_INST%\pub"
                                    // becomes "C:\App\pub\templates".
                                    interimPubDir = Path.Combine(line.Substring(line.LastIndexOf('=') + 1), "templates");
                                    if (interimPubDir.Contains(@"%TS_INST%"))
                                    {
                                        interimPubDir = interimPubDir.Replace(@"%TS_INST%", installPath);
                                    }
                                }
                            }
                        }
                    }
                    if (String.IsNullOrWhiteSpace(interimPubDir))
                        interimPubDir = Path.Combine(installPath, @"data\publish_3dpdf\templates");

                    if (!Directory.Exists(interimPubDir))
                    {
                        try { Directory.CreateDirectory(interimPubDir); }
                        catch
                        {
                            message = "Error creating directory " + interimPubDir + ". Please contact TorvoVex";
                            return message;
                        }
                    }
                    try
                    {
                        // Mirrors the tree by swapping the source prefix for the destination, so
                        // Templates\a\b.tpl becomes interimPubDir\a\b.tpl; existing files are
                        // overwritten.
                        foreach (string dirPath in Directory.GetDirectories(templatesPath, "*", SearchOption.AllDirectories))
                            Directory.CreateDirectory(dirPath.Replace(templatesPath, interimPubDir));

                        foreach (string newPath in Directory.GetFiles(templatesPath, "*.*", SearchOption.AllDirectories))
                            File.Copy(newPath, newPath.Replace(templatesPath, interimPubDir), true);
                    }
                    catch
                    {
                        message = "Error copying Template files to designated area. Please contact TorvoVex";
                        return message;
                    }
                }
                else
                {
                    message = "Unable to access ts_env. Please contact TorvoVex";
                    return message;
                }
                // Records that something was extracted, so the final "no files" message is not
                // set.
                applyChanges = true;
            }

            // Write new configuration files to the configurations directory.
            if (Directory.Exists(publishPath) || Directory.Exists(configPath))
            {
                // A Configure folder takes precedence over Configurations when both exist.
                if (Directory.Exists(configPath))
                    publishPath = configPath;
                // The properties file is looked for beside the executable itself, not one folder
                // up like ts_env.bat.
                var propFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "TheoremProps.txt");

                if (File.Exists(propFilePath))
                {
                    string line;
                    using (var fs = new FileStream(propFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (var sr = new StreamReader(fs))
                        {
                            while ((line = sr.ReadLine()) != null)
                            {
                                // Requires text after "Theorem.CommonConfigurations=" before
                                // accepting it.
                                if (line.StartsWith("Theorem.CommonConfigurations=") && line.Length > "Theorem.CommonConfigurations=".Length)
                                {
                                    // As with the batch values, only the text after the last '='
                                    // is kept.
                                    interimConfDir = line.Substring(line.LastIndexOf('=') + 1);
                                }
                                // The flag line must match exactly, apart from letter case, with
                                // no surrounding spaces.
                                if (line.ToLowerInvariant() == "theorem.writetocommonconfigurations=true")
                                {
                                    applyChngFlag = true;
                                }
                            }
                        }
                    }
                    // Without the flag or a common directory, configurations go to the per-user
                    // application data folder.
                    if (!applyChngFlag || String.IsNullOrWhiteSpace(interimConfDir))
                        interimConfDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Theorem", "Configure");
                }
                else
                {
                    message = "TheoremProps.txt is missing from your install. Please contact TorvoVex";
                    return message;
                }

                // Each top-level xml in the unpacked copy is rewritten through a temp file before
                // the copy step below, so that the copied files carry the new references.
                foreach (string conFileName in Directory.EnumerateFiles(publishPath, "*.xml", SearchOption.TopDirectoryOnly))
                {
                    var fileCheck = false;
                    var changeMade = false;
                    var tempFile = Path.GetTempFileName();

                    using (var fs = new FileStream(conFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (var outfs = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            using (var sr = new StreamReader(fs))
                            {
                                using (var outsr = new StreamWriter(outfs))
                                {
                                    string line, referencedPath, baseName;
                                    while ((line = sr.ReadLine()) != null)
                                    {
                                        // Only publish commands that reference an .xml or .txt
                                        // file are rewritten; every other line passes through
                                        // unchanged.
                                        if (line.Contains("command=\"publish") && (line.Contains(@".xml""") || line.Contains(@".txt""")))
                                        {
                                            int pathLength;
                                            bool xmlFile = false;
                                            // Path start is after "command=\"publish" plus a tab
                                            // written as "&#x9;", a 21-character prefix.
                                            int pathStart = (line.LastIndexOf("command=\"publish") + ("command=\"publish&#x9;".Length));
                                            if (line.Contains(@".xml"""))
                                            {
                                                // The +4 keeps ".xml"/".txt" in the substring, so
                                                // referencedPath is the full path including the
                                                // extension.
                                                pathLength = line.IndexOf(@".xml""") - pathStart + 4;
                                                xmlFile = true;
                                            }
                                            else
                                                pathLength = line.IndexOf(@".txt""") - pathStart + 4;

                                            // Example: for a line holding
                                            // command="publish&#x9;C:\Old\a.xml", referencedPath
                                            // is C:\Old\a.xml and baseName is a.xml. Once a.xml is
                                            // confirmed to be in the package, the path becomes
                                            // interimConfDir\a.xml.
                                            referencedPath = line.Substring(pathStart, pathLength);
                                            baseName = Path.GetFileName(referencedPath);
                                            // An xml reference to a file that already exists is
                                            // left unchanged.
                                            if (File.Exists(referencedPath) && xmlFile)
                                            {
                                                outsr.WriteLine(line);
                                                continue;
                                            }
                                            // A .txt reference is redirected even when its old
                                            // path exists. The referenced file must be in the
                                            // package folder, or extraction stops here.
                                            if (!File.Exists(Path.Combine(publishPath, baseName)))
                                            {
                                                message = baseName + " is missing from the zip package. Please contact TorvoVex";
                                                return message;
                                            }
                                            string combinePath = Path.Combine(interimConfDir, baseName);
                                            // Replace swaps every occurrence of the old path on
                                            // the line.
                                            line = line.Replace(referencedPath, (combinePath));
                                            outsr.WriteLine(line);
                                            changeMade = true;
                                        }
                                        else
                                            outsr.WriteLine(line);
                                    }
                                }
                            }
                        }
                    }
                    if (changeMade)
                    {
                        // The original is kept as .bak until the new file is in place, and the
                        // backup is deleted afterwards. A leftover .bak from an earlier run is
                        // removed first so that the Move does not fail on it.
                        var backupName = Path.ChangeExtension(conFileName, "bak");
                        try
                        {
                            if (File.Exists(backupName)) File.Delete(backupName);
                            File.Move(conFileName, backupName);
                        }
                        catch
                        {
                            message = "Error modifying " + conFileName + ". Please contact TorvoVex";
                            return message;
                        }
                        try
                        {
                            if (File.Exists(conFileName)) File.Delete(conFileName);
                            File.Move(tempFile, conFileName);
                            var info = new DirectoryInfo(conFileName);
                            var security = info.GetAccessControl();
                            // Grants read and execute to the world SID (Everyone), inherited by
                            // contained folders and files.
                            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.ReadAndExecute, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                            info.SetAccessControl(security);
                            fileCheck = true;
                        }
                        catch
                        {
                            message = "Error modifying " + conFileName + ". Please contact TorvoVex";
                            return message;
                        }
                        if (fileCheck)
                        {
                            try { if (File.Exists(backupName)) File.Delete(backupName); }
                            catch
                            {
                                message = "Error modifying " + conFileName + ". Please contact TorvoVex";
                                return message;
                            }
                        }
                    }
                    else
                        File.Delete(tempFile);
                }

                // Write new .ctc publishing control files.
                foreach (string ctcFileName in Directory.EnumerateFiles(publishPath, "*.txt", SearchOption.TopDirectoryOnly))
                {
                    // Becomes true only when a line had to be resolved. A file whose lines all
                    // name existing files is left untouched, and its temp copy is deleted.
                    bool ctcCheck = false;
                    bool ctcChange = false;
                    var tempFile = Path.GetTempFileName();

                    using (var fs = new FileStream(ctcFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (var outfs = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            using (var sr = new StreamReader(fs))
                            {
                                using (var outsr = new StreamWriter(outfs))
                                {
                                    string line;
                                    while ((line = sr.ReadLine()) != null)
                                    {
                                        // Each line is treated as a file path; a path that already
                                        // exists is kept as is.
                                        if (File.Exists(line))
                                        {
                                            outsr.WriteLine(line);
                                            continue;
                                        }
                                        string linePath = Path.GetFileName(line);
                                        // interimPubDir is set only when the package had a
                                        // Templates folder; otherwise no file is found.
                                        var fileArray = String.IsNullOrWhiteSpace(interimPubDir) ? new string[0] : Directory.GetFiles(interimPubDir, linePath, SearchOption.AllDirectories);
                                        // Resolves the line by file name anywhere under the
                                        // templates destination. The first path returned replaces
                                        // the line, and a name that cannot be resolved stops
                                        // extraction.
                                        if (fileArray.Length > 0 && !String.IsNullOrWhiteSpace(fileArray[0]))
                                        {
                                            outsr.WriteLine(fileArray[0]);
                                            ctcCheck = true;
                                        }
                                        else
                                        {
                                            message = "Unable to locate file: " + linePath + ". Please contact TorvoVex";
                                            return message;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Same backup, swap, permission and cleanup sequence as for the xml files.
                    if (ctcCheck)
                    {
                        var backupCtcName = Path.ChangeExtension(ctcFileName, "bak");
                        try
                        {
                            if (File.Exists(backupCtcName))
                                File.Delete(backupCtcName);
                            File.Move(ctcFileName, backupCtcName);
                        }
                        catch
                        {
                            message = "Error modifying " + ctcFileName + ". Please contact TorvoVex";
                            return message;
                        }
                        try
                        {
                            if (File.Exists(ctcFileName)) File.Delete(ctcFileName);
                            File.Move(tempFile, ctcFileName);
                            var info = new DirectoryInfo(ctcFileName);
                            var security = info.GetAccessControl();
                            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.ReadAndExecute, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                            info.SetAccessControl(security);
                            ctcChange = true;
                        }
                        catch
                        {
                            message = "Error modifying " + ctcFileName + ". Please contact TorvoVex";
                            return message;
                        }
                        if (ctcChange)
                        {
                            try { if (File.Exists(backupCtcName)) File.Delete(backupCtcName); }
                            catch
                            {
                                message = "Error modifying " + ctcFileName + ". Please contact TorvoVex";
                                return message;
                            }
                        }
                    }
                    else
                        File.Delete(tempFile);
                }
                // Copy remaining published files to the configurations directory.
                if (applyChngFlag)
                {
                    try
                    {
                        // Copies the whole unpacked configuration tree, including the rewritten
                        // xml and txt files, into interimConfDir and overwrites files with the
                        // same name.
                        if (!Directory.Exists(interimConfDir)) Directory.CreateDirectory(interimConfDir);

                        foreach (string dirPath in Directory.GetDirectories(publishPath, "*", SearchOption.AllDirectories))
                            Directory.CreateDirectory(dirPath.Replace(publishPath, interimConfDir));

                        foreach (string newPath in Directory.GetFiles(publishPath, "*.*", SearchOption.AllDirectories))
                            File.Copy(newPath, newPath.Replace(publishPath, interimConfDir), true);
                    }
                    catch
                    {
                        message = "Error copying files to " + interimConfDir + ". Please contact TorvoVex";
                        return message;
                    }
                }
                else
                {
                    try
                    {
                        if (!Directory.Exists(interimConfDir)) Directory.CreateDirectory(interimConfDir);

                        foreach (string dirPath in Directory.GetDirectories(publishPath, "*", SearchOption.AllDirectories))
                            Directory.CreateDirectory(dirPath.Replace(publishPath, interimConfDir));

                        foreach (string newPath in Directory.GetFiles(publishPath, "*.*", SearchOption.AllDirectories))
                            File.Copy(newPath, newPath.Replace(publishPath, interimConfDir), true);
                    }
                    catch
                    {
                        message = "Error copying files to " + interimConfDir + ". Please contact TorvoVex";
                        return message;
                    }
                }
                applyChanges = true;
            }
            // Reached without applyChanges only when the package held none of the three folders.
            if (!applyChanges)
                message = "No files have been extracted. Please contact TorvoVex";

            // The unpacked copy in TEMP is no longer needed.
            try { Directory.Delete(zipTargetPath, true); }
            catch
            {
            }
            return message;
        }

        /// <summary>
        /// Example: "%USERPROFILE%\x" is expanded from the environment, and "?PATH?\data\env.bat"
        /// becomes the install path followed by \data\env.bat. An unset %NAME% stays as written.
        /// </summary>
        private string ExpandVariables(string data)
        {
            string path = Environment.ExpandEnvironmentVariables(data);
            if (path.Contains("?PATH?"))
                path = path.Replace("?PATH?", _tsInst);
            return path;
        }
    }
}
