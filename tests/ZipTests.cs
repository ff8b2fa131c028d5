/*
 * Tests Utils.Zip by building zip archives in memory, extracting them into temporary folders and
 * checking the resulting files and directories, including an embedded resource and entries that
 * escape a relative target folder.
 */
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Utils
{
	public class ZipTests
	{
		/// <summary>
		/// Each file entry holds its own name as text; a name ending in "/" becomes a directory
		/// entry with no content.
		/// </summary>
		private static MemoryStream MakeZip(params string[] names)
		{
			var zipStream = new MemoryStream();
			// Passing true leaves zipStream open after the archive is disposed, which finishes
			// writing the zip.
			using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create, true))
				foreach (string name in names)
				{
					var entry = archive.CreateEntry(name);
					if (!name.EndsWith("/"))
						using (var writer = new StreamWriter(entry.Open()))
							writer.Write(name);
				}
			// Rewinds so extraction reads from the start.
			zipStream.Position = 0;
			return zipStream;
		}

		[Fact]
		public void ExtractZipStreamUnpacksFilesAndFolders()
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			// The longer old text checks that extraction overwrites the file completely, leaving
			// no trailing characters.
			File.WriteAllText(Path.Combine(folder, "a.txt"), "old, longer text");
			Zip.ExtractZipStream(MakeZip("a.txt", "sub/b.txt", "empty/"), folder);
			Assert.Equal("a.txt", File.ReadAllText(Path.Combine(folder, "a.txt")));
			Assert.Equal("sub/b.txt", File.ReadAllText(Path.Combine(folder, "sub", "b.txt")));
			Assert.True(Directory.Exists(Path.Combine(folder, "empty")));
		}

		[Fact]
		public void ExtractZipResourceUnpacksEmbeddedZip()
		{
			// "new" does not exist yet, so extraction must create the target folder.
			string folder = Path.Combine(Directory.CreateTempSubdirectory().FullName, "new");
			Zip.ExtractZipResource(folder, typeof(ZipTests), "sample.zip");
			Assert.Equal("Hello from Utils.Zip\n", File.ReadAllText(Path.Combine(folder, "hello.txt")));
			Assert.Equal("nested\n", File.ReadAllText(Path.Combine(folder, "docs", "note.txt")));
		}

		[Fact]
		public void ExtractZipStreamRefusesEntriesOutsideRelativeFolder()
		{
			// A relative target folder under the current folder.
			string outside = Path.GetRandomFileName();
			string folder = Path.Combine(outside, "out");
			foreach (string name in new[] { "../evil.txt", "../out2/x.txt" })
				Assert.Throws<InvalidDataException>(() => Zip.ExtractZipStream(MakeZip(name), folder));
			// A refused entry must create nothing, not even the target folder or its parent.
			Assert.False(Directory.Exists(outside));
		}
	}
}
