/*
 * Unpacks a zip archive, from an assembly's embedded resource or from a stream, into a folder.
 * ExtractZipResource creates the folder and passes the resource stream to ExtractZipStream. For
 * each entry, ExtractZipStream checks that the resolved path stays under the folder, then creates
 * a directory or copies the file's bytes in 4 KB chunks.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Utils
{
	public class Zip
	{
		private const int BUF_SIZE = 0x1000;

		private Zip() { }

		private static void EnsureInsideFolder(string parentPath, string entryFilePath)
		{
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(parentPath) ? "." : parentPath)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			string fullPath = Path.GetFullPath(Path.Combine(string.IsNullOrEmpty(parentPath) ? "." : parentPath, entryFilePath))
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			// Case is ignored, and appending the separator stops a sibling such as "out2" from
			// counting as inside "out". For example, base C:\out with entry ..\x resolves to C:\x,
			// so it throws.
			if (!string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase) &&
				!fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
				throw new InvalidDataException("Zip entry is outside of the target folder: " + entryFilePath);
		}

		public static void ExtractZipResource(string destinationPath, Type type, string resourceName)
		{
			Directory.CreateDirectory(destinationPath);
			Stream zipStream = type.Assembly.GetManifestResourceStream(resourceName);
			ExtractZipStream(zipStream, destinationPath);
		}

		public static void ExtractZipStream(Stream zipStream, string parentPath)
		{
			using var zf = new ZipFile(zipStream);
			foreach (ZipEntry zipEntry in zf)
			{
				string entryFilePath = Path.Combine(parentPath, zipEntry.Name);
				// The check runs before anything is written for this entry, so an escaping entry
				// throws after earlier entries are already extracted.
				EnsureInsideFolder(parentPath, zipEntry.Name);
				if (zipEntry.IsDirectory)
				{
					Directory.CreateDirectory(entryFilePath);
				}
				else
				{
					string parent = Path.GetDirectoryName(entryFilePath);
					if (!Directory.Exists(parent))
						Directory.CreateDirectory(parent);
					using Stream inputStream = zf.GetInputStream(zipEntry);
					using (FileStream fsOut = new FileStream(entryFilePath, FileMode.Create))
					{
						var buf = new byte[BUF_SIZE];
						int size = 0;

						do
						{
							// Read returns 0 only at the end of the stream, which ends the loop.
							size = inputStream.Read(buf, 0, BUF_SIZE);
							if (size > 0)
							{
								fsOut.Write(buf, 0, size);
							}
						} while (size > 0);
					}
				}
			}
		}
	}
}
