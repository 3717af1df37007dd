using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Configure.Services
{
	/// <summary>
	/// Reads and rewrites "set NAME=value" lines in batch files and "Theorem.NAME=value" lines in
	/// properties files.
	/// </summary>
	internal static class BatchFileService
	{
		/// <summary>
		/// Read a variable in a batch file.
		/// </summary>
		/// <param name="fileName">RaldaVo Convert enviroment batch file.</param>
		/// <param name="variableName">Name of variable to read.</param>
		/// <param name="type">Variable type.</param>
		/// <returns>Variable value, or string.Empty if not found.</returns>
		public static string ReadVariable(string fileName, string variableName, string type)
		{
			// Returns the first matching line, with environment variables expanded. A "call" line
			// is read only for CALL_ENV_BAT.
			using (var fileReader = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (var streamReader = new StreamReader(fileReader))
			{
				string aLine;
				while ((aLine = streamReader.ReadLine()) != null)
				{
					aLine = aLine.TrimStart();
					if (aLine.Trim().StartsWith("set ", StringComparison.OrdinalIgnoreCase))
					{
						int splitterIndex = aLine.IndexOf('=');
						if (splitterIndex > 3 + variableName.Length && aLine.Substring(4, splitterIndex - 4).Trim() == variableName)
						{
							return Environment.ExpandEnvironmentVariables(aLine.Substring(splitterIndex + 1));
						}
					}
					// A "call" line longer than five characters returns the path after "call",
					// without its leading space and quotes.
					if (variableName == "CALL_ENV_BAT" && aLine.Trim().StartsWith("call", StringComparison.OrdinalIgnoreCase))
					{
						int splitterIndex = 4;
						if (aLine.Length > 5 && !string.IsNullOrEmpty(aLine.Substring(splitterIndex)))
						{
							return Environment.ExpandEnvironmentVariables(aLine.Substring(splitterIndex).Trim().Trim('"'));
						}
					}
					// A line whose text before '=' is the name itself. For CheckBox, any "true" after
					// '=', in any case, gives "True"; otherwise it gives "False", even when the line
					// has no '='.
					if (aLine.Split('=')[0].Trim().Equals(variableName, StringComparison.OrdinalIgnoreCase))
					{
						int splitterIndex = aLine.IndexOf('=');
						if (type == "CheckBox")
						{
							if (splitterIndex > 0 && aLine.IndexOf("true", splitterIndex, StringComparison.CurrentCultureIgnoreCase) != -1)
								return "True";
							return "False";
						}
						if (splitterIndex > 0 && !string.IsNullOrEmpty(aLine.Substring(splitterIndex)))
						{
							return Environment.ExpandEnvironmentVariables(aLine.Substring(splitterIndex + 1));
						}
					}
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Writes fileName and, for TheoremProps files, bin\TheoremProps.txt under each registry
		/// install path whose value name contains "PelmeRio". Returns true if any file was written.
		/// </summary>
		public static bool WriteVariable(string fileName, string variableName, string value)
		{
			bool success = false;
			// The line for a variable that is not in the file yet: the call line for CALL_ENV_BAT,
			// NAME=value for a Theorem. property, else a set line.
			string newLine = variableName == "CALL_ENV_BAT" ? "call \"" + value + "\"" : variableName.StartsWith("Theorem.", StringComparison.OrdinalIgnoreCase) ? variableName + "=" + value : "set " + variableName + "=" + value;

			string [] files;
			// The 64-bit registry view is read even from a 32-bit process.
			var regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
			var subKey = regKey.OpenSubKey(@"SOFTWARE\PelmeRio\CADVerter", false);
			regKey.Close();
			if (subKey != null)
			{
				var names = subKey.GetValueNames();
				string propsFile;
				var fileList = new List<string>(subKey.ValueCount + 1);
				fileList.Add(fileName);
				if (fileName.Contains("TheoremProps"))
				{
					foreach (string key in names)
					{
						if (key.Contains("PelmeRio"))
						{
							bool exists = false;
							propsFile = (string)subKey.GetValue(key);
							// The registry value is joined directly, e.g. "C:\Prod\" gives
							// "C:\Prod\bin\TheoremProps.txt".
							propsFile += @"bin\TheoremProps.txt";
							foreach (string item in fileList)
							{
								// Skips a path that contains one already listed, so the same file
								// is not written twice.
								if (propsFile.Contains(item))
									exists = true;
							}
							if (!exists)
								fileList.Add(propsFile);
						}
					}
				}
				subKey.Close();
				files = fileList.ToArray();
			}
			else
			{
				files = new[] { fileName };
			}

			foreach (var file in files)
			{
				if (File.Exists(file))
				{
					string tempFile = Path.GetTempFileName();
					bool written = false;

					try
					{
						using (var batchWriter = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
						using (var batchReader = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
						using (var streamReader = new StreamReader(batchReader))
						using (var streamWriter = new StreamWriter(batchWriter))
						{
							string aLine;
							while ((aLine = streamReader.ReadLine()) != null)
							{
								if (aLine.Trim().StartsWith("set ", StringComparison.OrdinalIgnoreCase))
								{
									int splitterIndex = aLine.TrimStart().IndexOf('=');
									if (splitterIndex > 3 + variableName.Length && aLine.TrimStart().Substring(4, splitterIndex - 4).Trim() == variableName)
									{
										written = true;
										aLine = "set " + variableName + "=" + value;
									}
								}
								else if (aLine.Trim().StartsWith("Theorem.", StringComparison.OrdinalIgnoreCase))
								{
									int splitterIndex = aLine.IndexOf('=');
									// Matches the name before '=', e.g. "Theorem.X=1" or "Theorem.X = 1"
									// for the name "Theorem.X".
									if (splitterIndex >= variableName.Length && aLine.Substring(0, splitterIndex).Trim() == variableName)
									{
										written = true;
										aLine = variableName + "=" + value;
									}
								}
								else if (variableName == "CALL_ENV_BAT" && !written && aLine.Trim().StartsWith("call", StringComparison.OrdinalIgnoreCase))
								{
									written = true;
									aLine = newLine;
								}

								streamWriter.WriteLine(aLine);
							}
							// An unmatched variable is appended at the end of the file.
							if (!written)
								streamWriter.WriteLine(newLine);
						}

						// The original moves to .bak and the temp file takes its place. The .bak
						// is removed only after that succeeds.
						var backupFile = Path.ChangeExtension(file, "bak");

						try
						{
							if (File.Exists(backupFile))
								File.Delete(backupFile);
							File.Move(file, backupFile);
						}
						catch
						{

						}
						try
						{
							if (File.Exists(file))
								File.Delete(file);
							File.Move(tempFile, file);
							var fileDir = new DirectoryInfo(file);
							var accessRule = new FileSystemAccessRule(
								new SecurityIdentifier(WellKnownSidType.WorldSid, null),
								FileSystemRights.ReadAndExecute,
								InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
								PropagationFlags.NoPropagateInherit,
								AccessControlType.Allow);
							var directorySecurity = fileDir.GetAccessControl();
							directorySecurity.AddAccessRule(accessRule);
							fileDir.SetAccessControl(directorySecurity);
							success = true;
						}
						catch
						{

						}

						if (success)
						{
							try
							{
								if (File.Exists(backupFile))
									File.Delete(backupFile);
							}
							catch
							{

							}
						}

					}
					catch
					{

					}
					// A temp file that did not take the original's place is removed.
					File.Delete(tempFile);
				}
				else
				{
					// File doesn't exist, create a new one.
					try
					{
						// A missing file is created holding just that variable's line.
						using (var fileWriter = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
						using (var streamWriter = new StreamWriter(fileWriter))
						{
							streamWriter.WriteLine(newLine);
						}
						success = true;
					}
					catch
					{

					}
				}
			}
			 
			return success;
		}

	}
}
