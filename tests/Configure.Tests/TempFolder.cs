using System;
using System.IO;
using Xunit;

// The ZipExtract tests share files beside the test assembly and the registry test a machine-wide
// key, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Configure.Tests
{
	/// <summary>
	/// A folder of its own under the temp path for one test, deleted with everything in it.
	/// </summary>
	internal sealed class TempFolder : IDisposable
	{
		public TempFolder()
		{
			Root = Path.Combine(Path.GetTempPath(), "ConfigureTests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Root);
		}

		public string Root { get; }

		public string Combine(string relativePath)
		{
			return Path.Combine(Root, relativePath);
		}

		public string Write(string relativePath, string text)
		{
			var path = Combine(relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		public string Read(string relativePath)
		{
			return File.ReadAllText(Combine(relativePath));
		}

		public void Dispose()
		{
			Directory.Delete(Root, true);
		}
	}
}
