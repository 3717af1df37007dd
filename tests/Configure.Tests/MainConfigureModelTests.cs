/*
 * Builds a throwaway install folder that holds two settings files and the batch, properties and
 * licence files their option definitions point at. It then loads MainConfigureModel from that root
 * and checks the groups, subgroups and option values it reads. Options are looked up by variable
 * name and by type, so the two licence options that share one variable stay apart. Later tests
 * change values, call SaveChanges or read IsValid, and then inspect the rewritten files on disk;
 * each test makes and disposes its own folder.
 */
using System.IO;
using System.Linq;
using Configure.Model;
using Xunit;

namespace Configure.Tests
{
	public class MainConfigureModelTests
	{
		/// <summary>
		/// Settings text in which the Settings section names the groups, each group names its
		/// subgroups, and each option line is keyword, variable, label, target file with a ?PATH?
		/// placeholder (the values show it resolves to the install root), and an optional extra
		/// such as a dialog filter. The Broken option has only two fields, one Folders option
		/// targets a file that is never created and another uses an unknown keyword, so the loading
		/// test can show these are dropped, along with the Broken subgroup that holds nothing else.
		/// </summary>
		private const string LicenseDat =
			"# licence settings\n" +
			"[Settings]\nGroup1=Paths\nGroup2=License\n" +
			"[License]\nSub1=Server\nSub2=Broken\n" +
			"[Server]\n" +
			"Opt1=ConfigPortHostAppend, THEOREM_LICENSE_FILE, License server, ?PATH?\\ts_env.bat\n" +
			"Opt2=ConfigFile, THEOREM_LICENSE_FILE, License file, ?PATH?\\ts_env.bat, License files|*.lic\n" +
			"[Broken]\nOpt1=ConfigFile, THEOREM_LICENSE_FILE\n" +
			"[Paths]\nSub1=Folders\n" +
			"[Folders]\n" +
			"Opt1=ConfigPathAppend, TS_DATA, Data folder, ?PATH?\\ts_env.bat\n" +
			"Opt2=ConfigNewPathAppend, TS_OUT, Output folder, ?PATH?\\missing.bat\n" +
			"Opt3=Unknown, TS_OUT, Output folder, ?PATH?\\ts_env.bat\n";

		/// <summary>
		/// Second settings file, loaded with the first; its Paths group merges with the Paths group
		/// of License.DAT. The ComboBox takes its choices from the semicolon list in the fifth
		/// field, and the archive option points at ts_env.bat, which has no TS_ARCHIVE line, so its
		/// value starts empty.
		/// </summary>
		private const string OptionsDat =
			"[Settings]\nGroup1=Options\nGroup2=Paths\n" +
			"[Options]\nSub1=General\n" +
			"[General]\n" +
			"Opt1=CheckBox, Theorem.WriteToCommonConfigurations, Write common, ?PATH?\\bin\\TheoremProps.txt\n" +
			"Opt2=ComboBox, Theorem.Units, Units, ?PATH?\\bin\\TheoremProps.txt, mm; inch\n" +
			"Opt3=EnvVar, TS_USER, User, ?PATH?\\user.bat\n" +
			"[Paths]\nSub1=Archive\n" +
			"[Archive]\nOpt1=ConfigNewPathAppend, TS_ARCHIVE, Archive folder, ?PATH?\\ts_env.bat\n";

		/// <summary>
		/// An install folder with two settings files and the files their options point at.
		/// </summary>
		private static TempFolder NewInstall(string license)
		{
			var install = new TempFolder();
			install.Write("data\\settings\\License.DAT", LicenseDat);
			install.Write("data\\settings\\Options.DAT", OptionsDat);
			// Both folders must exist because an ExistingPath option whose folder is missing makes
			// the model invalid, and the save test moves TS_DATA from one folder to the other.
			Directory.CreateDirectory(install.Combine("data1"));
			Directory.CreateDirectory(install.Combine("data2"));
			// The licence value is a parameter so that one test can start with a port@host value
			// and another with a file path; TS_ARCHIVE is left out so that saving has to append
			// it.
			install.Write("ts_env.bat", "@echo off\nset THEOREM_LICENSE_FILE=" + license + "\nset TS_DATA=" + install.Combine("data1") + "\n");
			install.Write("bin\\TheoremProps.txt", "Theorem.WriteToCommonConfigurations=true\nTheorem.Units=inch\n");
			install.Write("user.bat", "set TS_USER=alice\n");
			install.Write("node.lic", "licence");
			return install;
		}

		/// <summary>
		/// Flattens every group and subgroup and uses Single, so a test fails outright if the name
		/// and type pair matches no option or several.
		/// </summary>
		private static OptionEntry Option(MainConfigureModel model, string variableName, OptionType type)
		{
			return model.ConfigurationGroups.SelectMany(g => g.SubGroups).SelectMany(s => s.Options)
				.Single(o => o.VariableName == variableName && o.Type == type);
		}

		[Fact]
		public void LoadsGroupsSubgroupsAndValuesFromEverySettingsFile()
		{
			using (var install = NewInstall("27000@lic01"))
			{
				var model = new MainConfigureModel(install.Root);

				// Groups come out in name order across both files, and the Paths sections of both
				// files form one group whose subgroups come from each file.
				Assert.Equal(new[] { "License", "Options", "Paths" }, model.ConfigurationGroups.Select(g => g.Name));
				var groups = model.ConfigurationGroups.ToDictionary(g => g.Name);
				Assert.Equal(new[] { "Server" }, groups["License"].SubGroups.Select(s => s.Name));
				Assert.Equal(new[] { "Archive", "Folders" }, groups["Paths"].SubGroups.Select(s => s.Name));
				// The definitions with a missing target file, too few fields or an unknown keyword are dropped.
				Assert.Equal(new[] { "TS_DATA" }, groups["Paths"].SubGroups.Last().Options.Select(o => o.VariableName));

				Assert.Equal(install.Combine("data1"), Option(model, "TS_DATA", OptionType.ExistingPath).Value);
				Assert.Equal("", Option(model, "TS_ARCHIVE", OptionType.Path).Value);
				// The port@host text in ts_env.bat fills only the PortHost option and leaves the
				// File option on the same variable empty; the next test reverses this with a file
				// path.
				Assert.Equal("27000@lic01", Option(model, "THEOREM_LICENSE_FILE", OptionType.PortHost).Value);
				Assert.Equal("", Option(model, "THEOREM_LICENSE_FILE", OptionType.File).Value);
				// The properties file stores lowercase true, but the CheckBox value reads back as
				// True.
				Assert.Equal("True", Option(model, "Theorem.WriteToCommonConfigurations", OptionType.CheckBox).Value);
				var units = Option(model, "Theorem.Units", OptionType.ComboBox);
				Assert.Equal("inch", units.Value);
				Assert.Equal(new[] { "mm", "inch" }, units.ComboOptions);
				Assert.Equal("alice", Option(model, "TS_USER", OptionType.EnvVar).Value);
			}
		}

		[Fact]
		public void LicenceFileValueGoesToTheFileOption()
		{
			using (var install = NewInstall("C:\\licences\\node.lic"))
			{
				var model = new MainConfigureModel(install.Root);

				Assert.Equal("", Option(model, "THEOREM_LICENSE_FILE", OptionType.PortHost).Value);
				Assert.Equal("C:\\licences\\node.lic", Option(model, "THEOREM_LICENSE_FILE", OptionType.File).Value);
			}
		}

		[Fact]
		public void MissingSettingsFolderThrows()
		{
			using (var install = new TempFolder())
			{
				// With no data\settings folder, construction throws FileNotFoundException instead
				// of giving an empty model.
				Assert.Throws<FileNotFoundException>(() => new MainConfigureModel(install.Root));
			}
		}

		[Fact]
		public void SaveChangesWritesChangedOptionsOnly()
		{
			using (var install = NewInstall("27000@lic01"))
			{
				var model = new MainConfigureModel(install.Root);
				Option(model, "THEOREM_LICENSE_FILE", OptionType.PortHost).Value = "27001@lic02";
				Option(model, "THEOREM_LICENSE_FILE", OptionType.File).Value = install.Combine("node.lic");
				Option(model, "TS_DATA", OptionType.ExistingPath).Value = install.Combine("data2");
				// TS_ARCHIVE has no line in ts_env.bat, so saving must append one at the end, as
				// the expected last line shows.
				Option(model, "TS_ARCHIVE", OptionType.Path).Value = install.Combine("data1");
				Option(model, "Theorem.WriteToCommonConfigurations", OptionType.CheckBox).Value = "False";
				Option(model, "TS_USER", OptionType.EnvVar).Value = "bob";
				// The batch file is deleted, so the save must create it again holding only the new
				// set line.
				File.Delete(install.Combine("user.bat"));

				// The result is not asserted: under Mono the Windows ACL step after each rewrite fails.
				model.SaveChanges();

				// The port@host value keeps the licence file option from being written.
				Assert.Equal(new[]
				{
					"@echo off",
					"set THEOREM_LICENSE_FILE=27001@lic02",
					"set TS_DATA=" + install.Combine("data2"),
					"set TS_ARCHIVE=" + install.Combine("data1")
				}, File.ReadAllLines(install.Combine("ts_env.bat")));
				// Only the changed line is rewritten: the units line keeps its value and place,
				// and the checkbox is written as False with a capital.
				Assert.Equal(new[] { "Theorem.WriteToCommonConfigurations=False", "Theorem.Units=inch" },
					File.ReadAllLines(install.Combine("bin\\TheoremProps.txt")));
				Assert.Equal("set TS_USER=bob\n", install.Read("user.bat"));
			}
		}

		[Fact]
		public void EmptyPortHostIsNotWrittenAndTheLicenceFileIs()
		{
			using (var install = NewInstall("27000@lic01"))
			{
				var model = new MainConfigureModel(install.Root);
				// Empty port and host boxes give "@", which the option stores as empty.
				Option(model, "THEOREM_LICENSE_FILE", OptionType.PortHost).Value = "@";
				Option(model, "THEOREM_LICENSE_FILE", OptionType.File).Value = install.Combine("node.lic");

				model.SaveChanges();

				// The second line is the licence line; with the port@host option empty, the file
				// option's value is the one written there.
				Assert.Equal("set THEOREM_LICENSE_FILE=" + install.Combine("node.lic"),
					File.ReadAllLines(install.Combine("ts_env.bat"))[1]);
			}
		}

		[Fact]
		public void MissingFolderOrFileMakesTheModelInvalid()
		{
			using (var install = NewInstall("27000@lic01"))
			{
				var model = new MainConfigureModel(install.Root);
				var folder = Option(model, "TS_DATA", OptionType.ExistingPath);
				var file = Option(model, "THEOREM_LICENSE_FILE", OptionType.File);

				folder.Value = install.Combine("nowhere");
				Assert.False(model.IsValid);
				// An empty folder value counts as valid; only a non-empty path to a missing folder
				// fails.
				folder.Value = "";
				Assert.True(model.IsValid);
				// A folder given to the File option also fails, so the check needs an existing
				// file, not just any existing path.
				file.Value = install.Combine("data1");
				Assert.False(model.IsValid);
				file.Value = install.Combine("node.lic");
				Assert.True(model.IsValid);
				// A dialog filter is not a path to check.
				file.Filter = "All files|*.*";
				Assert.Equal("All files|*.*", file.Filter);
				Assert.True(model.IsValid);
			}
		}
	}
}
