/*
 * Tests the two services directly: INIFileReader's parsing of settings text, and
 * BatchFileService's reading and rewriting of single variables in batch and properties files. Each
 * test writes its inputs into a TempFolder and checks exact values or file lines, which pins down
 * spacing, case and whole-name matching. The last test writes a machine-wide registry value for a
 * single call and removes it again in a finally block.
 */
using System;
using System.IO;
using Configure.Services;
using Microsoft.Win32;
using Xunit;

namespace Configure.Tests
{
	public class ServicesTests
	{
		[Fact]
		public void IniReaderKeepsSettingsInsideSectionsAndMergesRepeatedOnes()
		{
			using (var folder = new TempFolder())
			{
				// Only name=value lines under a closed header count: the line before any section,
				// the commented line, the lines without a separator or a name, and the unclosed
				// bracket are all ignored. Values are trimmed, and the second Groups header adds
				// to the first instead of replacing it.
				var reader = new INIFileReader(folder.Write("test.DAT",
					"outside=1\n" +
					"[Groups]\n" +
					"  first = One  \n" +
					"# hidden=2\n" +
					"no separator\n" +
					"=nameless\n" +
					"[Broken\n" +
					"[Other]\n" +
					"x=y\n" +
					"[Groups]\n" +
					"second=Two\n"));

				Assert.Equal(new[] { "One", "Two" }, reader.SectionValues("Groups"));
				Assert.Equal(new[] { "y" }, reader.SectionValues("Other"));
				Assert.Empty(reader.SectionValues("Broken"));
				Assert.Empty(reader.SectionValues("Missing"));
			}
		}

		[Fact]
		public void ReadVariableFindsSetTheoremAndCallLines()
		{
			using (var folder = new TempFolder())
			{
				// Set lines match regardless of case and leading spaces, but the whole name must
				// match, so TS_DATA_OLD and Theorem.UnitsX are skipped. The text after = is kept
				// untrimmed, which is why the first result keeps its leading space.
				var file = folder.Write("ts_env.bat",
					"call \"C:\\env.bat\"\n" +
					"set TS_DATA_OLD=old\n" +
					"  SET TS_DATA = C:\\data\n" +
					"Theorem.UnitsX=cm\n" +
					"Theorem.Units=mm\n" +
					"Theorem.Flag=TRUE\n");

				Assert.Equal(" C:\\data", BatchFileService.ReadVariable(file, "TS_DATA", "ConfigPathAppend"));
				Assert.Equal("mm", BatchFileService.ReadVariable(file, "Theorem.Units", "ComboBox"));
				// A CheckBox reads True when the stored text is true in any case, and False for
				// anything else, even for an existing non-boolean value such as mm.
				Assert.Equal("True", BatchFileService.ReadVariable(file, "Theorem.Flag", "CheckBox"));
				Assert.Equal("False", BatchFileService.ReadVariable(file, "Theorem.Units", "CheckBox"));
				// The CALL_ENV_BAT name returns the quoted path of the call line, without its
				// quotes.
				Assert.Equal("C:\\env.bat", BatchFileService.ReadVariable(file, "CALL_ENV_BAT", "ConfigFile"));
				// A variable with no line gives an empty string.
				Assert.Equal("", BatchFileService.ReadVariable(file, "TS_MISSING", "EnvVar"));
			}
		}

		// Under Mono the Windows ACL step after each rewrite fails, so contents are asserted, not
		// the result.
		[Fact]
		public void WriteVariableReplacesTheExactNameOrAppends()
		{
			using (var folder = new TempFolder())
			{
				var file = folder.Write("ts_env.bat", "set TS_DATA_OLD=old\n  set TS_DATA=C:\\data\ncall \"C:\\env.bat\"\nTheorem.UnitsX=cm\nTheorem.Units = cm\n");

				// Other lines keep their place. The exact-name set line is rewritten without its
				// leading spaces, the call line gets the new quoted path, the spaced property line
				// becomes name=value, and a property with no line is appended. The two missing
				// files are created holding one line each: a set line in new.bat and a name=value
				// line in new.txt.
				BatchFileService.WriteVariable(file, "TS_DATA", "D:\\data");
				BatchFileService.WriteVariable(file, "Theorem.Units", "mm");
				BatchFileService.WriteVariable(file, "CALL_ENV_BAT", "D:\\env.bat");
				BatchFileService.WriteVariable(file, "Theorem.Scale", "2");
				BatchFileService.WriteVariable(folder.Combine("new.bat"), "TS_NEW", "1");
				BatchFileService.WriteVariable(folder.Combine("new.txt"), "Theorem.Units", "mm");

				Assert.Equal(new[]
				{
					"set TS_DATA_OLD=old",
					"set TS_DATA=D:\\data",
					"call \"D:\\env.bat\"",
					"Theorem.UnitsX=cm",
					"Theorem.Units=mm",
					"Theorem.Scale=2"
				}, File.ReadAllLines(file));
				Assert.Equal(new[] { "set TS_NEW=1" }, File.ReadAllLines(folder.Combine("new.bat")));
				Assert.Equal(new[] { "Theorem.Units=mm" }, File.ReadAllLines(folder.Combine("new.txt")));
			}
		}

		[Fact]
		public void WriteVariableAlsoWritesThePropertiesOfInstallsListedInTheRegistry()
		{
			// Under Mono HKLM is a file store that root may write.
			const string keyName = @"SOFTWARE\PelmeRio\CADVerter";
			var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
			// Records whether the parent key existed, so cleanup removes only this test's value
			// from an existing key, or the whole parent key if the test created it.
			var existed = machine.OpenSubKey(@"SOFTWARE\PelmeRio") != null;
			// A unique value name keeps this test's entry apart from any other entries under the
			// key.
			var valueName = "PelmeRio " + Guid.NewGuid().ToString("N");
			using (var folder = new TempFolder())
			{
				var props = folder.Write("main\\bin\\TheoremProps.txt", "Theorem.Units=cm\n");
				var other = folder.Write("other\\bin\\TheoremProps.txt", "Theorem.Units=inch\n");
				using (var key = machine.CreateSubKey(keyName))
					key.SetValue(valueName, folder.Combine("other") + "\\");
				try
				{
					BatchFileService.WriteVariable(props, "Theorem.Units", "mm");
				}
				finally
				{
					if (existed)
					{
						using (var key = machine.OpenSubKey(keyName, true))
							key.DeleteValue(valueName);
					}
					else
						machine.DeleteSubKeyTree(@"SOFTWARE\PelmeRio");
				}

				// The assertions run only after the registry value has been removed, so a failure
				// here leaves no entry behind.
				Assert.Equal("Theorem.Units=mm\n", File.ReadAllText(props));
				Assert.Equal("Theorem.Units=mm\n", File.ReadAllText(other));
			}
		}
	}
}
