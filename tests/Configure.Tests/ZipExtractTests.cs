/*
 * Runs MainConfigureModel.ZipExtract on small zip packages built for each test and checks where
 * templates and configuration files land and how the references inside them are rewritten. The
 * constructor writes ts_env.bat and TheoremProps.txt at the fixed places ZipExtract reads, beside
 * the test assembly, so every test overwrites these shared files and Dispose deletes them. Each
 * package carries a random marker entry, which is used to find the folder under the temp path it
 * was unpacked to, both for reading rewritten files and for deleting the copies. The theory checks
 * the message returned for each kind of failure.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Configure.Model;
using Xunit;

namespace Configure.Tests
{
	public class ZipExtractTests : IDisposable
	{
		private readonly TempFolder _temp = new TempFolder();
		/// <summary>
		/// Random entry name written into each package, so its unpacked folder can be told apart
		/// from everything else in the temp path.
		/// </summary>
		private readonly string _marker = Guid.NewGuid().ToString("N");
		private readonly string _tsEnv;
		private readonly string _props;
		private readonly MainConfigureModel _model;

		public ZipExtractTests()
		{
			// ZipExtract reads ts_env.bat from the parent of the folder holding Configure.exe and
			// TheoremProps.txt from beside it: here the test's own output folder.
			var exeFolder = Path.GetDirectoryName(typeof(MainConfigureModel).Assembly.Location);
			_tsEnv = Path.Combine(Directory.GetParent(exeFolder).FullName, "ts_env.bat");
			_props = Path.Combine(exeFolder, "TheoremProps.txt");
			// TS_INST points into the test folder, and the indented publish line uses %TS_INST%,
			// which extraction must expand: templates end up under inst/publish/templates.
			File.WriteAllText(_tsEnv, "set TS_INST=" + _temp.Combine("inst") + "\n  set TS_3DPDF_PUBLISH_DIR=%TS_INST%/publish\n");
			// The common configurations folder inside the test folder receives the Configurations
			// entries.
			File.WriteAllText(_props, "Theorem.CommonConfigurations=" + _temp.Combine("common") + "\nTheorem.WriteToCommonConfigurations=true\n");
			// The settings folder must exist or the model constructor throws; it stays empty, so
			// no options load.
			Directory.CreateDirectory(_temp.Combine("data/settings"));
			_model = new MainConfigureModel(_temp.Root);
		}

		public void Dispose()
		{
			File.Delete(_tsEnv);
			File.Delete(_props);
			// Removes every unpacked copy that carries this instance's marker; ZipExtract leaves
			// them in the temp path, where ExtractedLines reads them.
			foreach (var folder in ExtractedFolders())
				Directory.Delete(folder, true);
			_temp.Dispose();
		}

		/// <summary>
		/// Builds a package from name and text pairs, with a marker entry that finds where it was
		/// unpacked.
		/// </summary>
		private string Zip(params string[] namesAndTexts)
		{
			var path = _temp.Combine(Guid.NewGuid().ToString("N") + ".zip");
			using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				zip.CreateEntry(_marker);
				// Arguments come in name and text pairs, so the array must have an even length.
				for (int i = 0; i < namesAndTexts.Length; i += 2)
				{
					using (var writer = new StreamWriter(zip.CreateEntry(namesAndTexts[i]).Open()))
						writer.Write(namesAndTexts[i + 1]);
				}
			}
			return path;
		}

		private string[] ExtractedFolders()
		{
			// Only direct subfolders of the temp path are searched, so the package must unpack
			// into one of them.
			return Directory.GetDirectories(Path.GetTempPath()).Where(d => File.Exists(Path.Combine(d, _marker))).ToArray();
		}

		private string[] ExtractedLines(string relativePath)
		{
			// Single fails the test unless exactly one unpacked folder carries the marker.
			return File.ReadAllLines(Path.Combine(ExtractedFolders().Single(), relativePath));
		}

		[Fact]
		public void CopiesTemplatesAndConfigurationsToTheirFolders()
		{
			var message = _model.ZipExtract(Zip("Templates/sub/a.tpl", "template", "Configurations/plain.xml", "<config />"));

			Assert.Equal("", message);
			// The folder structure below Templates is kept under the templates folder of the
			// expanded publish dir.
			Assert.Equal("template", File.ReadAllText(_temp.Combine("inst/publish/templates/sub/a.tpl")));
			Assert.Equal("<config />", File.ReadAllText(_temp.Combine("common/plain.xml")));
		}

		[Fact]
		public void TakesAShortCommonFolderWhateverTheOrderOfItsLines()
		{
			// A short relative name, placed after the other line, shows the common folder is found
			// whatever the line order. The name resolves against the current directory, which is
			// why the folder is deleted in finally.
			var common = "c" + Guid.NewGuid().ToString("N").Substring(0, 5);
			File.WriteAllText(_props, "Theorem.WriteToCommonConfigurations=true\nTheorem.CommonConfigurations=" + common + "\n");
			try
			{
				_model.ZipExtract(Zip("Configurations/plain.xml", "<config />"));

				Assert.Equal("<config />", File.ReadAllText(Path.Combine(common, "plain.xml")));
			}
			finally
			{
				if (Directory.Exists(common))
					Directory.Delete(common, true);
			}
		}

		// Under Mono the Windows ACL step after a rewrite fails and ends the extraction there, so
		// the tests below read the rewritten file where the package was unpacked.
		[Fact]
		public void PointsXmlPublishReferencesAtTheConfigurationsFolder()
		{
			// The publish reference names a control file that exists only in the package, so it is
			// repointed at the common folder.
			_model.ZipExtract(Zip("Configurations/job.xml", "<step command=\"publish&#x9;C:\\old\\control.txt\" />",
				"Configurations/control.txt", "a.tpl"));

			Assert.Equal(new[] { "<step command=\"publish&#x9;" + Path.Combine(_temp.Combine("common"), "control.txt") + "\" />" },
				ExtractedLines("Configurations/job.xml"));
		}

		[Fact]
		public void KeepsOnlyTheXmlReferenceThatAlreadyExists()
		{
			// Of the two publish references, the one whose file already exists on disk is kept as
			// it is, and the control file reference is repointed at the common folder.
			var oldXml = _temp.Write("old/job.xml", "<config />");
			var oldTxt = _temp.Write("old/control.txt", "a.tpl");
			_model.ZipExtract(Zip("Configurations/pub.xml",
				"<step command=\"publish&#x9;" + oldXml + "\" />\n<step command=\"publish&#x9;" + oldTxt + "\" />",
				"Configurations/control.txt", "a.tpl"));

			Assert.Equal(new[]
			{
				"<step command=\"publish&#x9;" + oldXml + "\" />",
				"<step command=\"publish&#x9;" + Path.Combine(_temp.Combine("common"), "control.txt") + "\" />"
			}, ExtractedLines("Configurations/pub.xml"));
		}

		[Fact]
		public void ResolvesControlFileLinesUnderTheTemplates()
		{
			// A control file line holding an old absolute template path is replaced by the path
			// where a template of that name was extracted.
			_model.ZipExtract(Zip("Templates/sub/a.tpl", "template", "Configurations/control.txt", "C:\\old\\a.tpl"));

			Assert.Equal(new[] { _temp.Combine("inst/publish/templates/sub/a.tpl") }, ExtractedLines("Configurations/control.txt"));
		}

		/// <summary>
		/// Each row gives a package entry, a shared file to delete and the expected message prefix:
		/// an unreadable package, no Templates or Configurations entries, a missing ts_env.bat, a
		/// control line naming a template the package lacks, a missing properties file, and a
		/// publish reference whose file the package lacks.
		/// </summary>
		[Theory]
		[InlineData(null, null, null, "Unable to extract to temp area.")]
		[InlineData("notes/readme.txt", "text", null, "No files have been extracted.")]
		[InlineData("Templates/a.tpl", "template", "ts_env.bat", "Unable to access ts_env.")]
		[InlineData("Configurations/control.txt", "a.tpl", null, "Unable to locate file: a.tpl.")]
		[InlineData("Configurations/plain.xml", "<config />", "TheoremProps.txt", "TheoremProps.txt is missing from your install.")]
		[InlineData("Configure/job.xml", "<step command=\"publish&#x9;C:\\old\\missing.txt\" />", null, "missing.txt is missing from the zip package.")]
		public void ReportsTheFirstFailure(string entry, string text, string removedFile, string message)
		{
			// The deleted shared file is written again by the next test's constructor, since each
			// test gets a new instance.
			if (removedFile != null)
				File.Delete(removedFile == "ts_env.bat" ? _tsEnv : _props);
			// With no entry, the package is plain text under a zip name, so it cannot be opened as
			// a zip.
			var package = entry == null ? _temp.Write("package.zip", "not a zip") : Zip(entry, text);

			// StartsWith fixes only the start of the returned message.
			Assert.StartsWith(message, _model.ZipExtract(package));
		}
	}
}
