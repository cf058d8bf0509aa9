// Stands in for ZipStorer, the small zip reader the help installer calls (MainProcess):
// only the members it uses, handing the work on to the framework's ZipArchive.
using System.Collections.Generic;

namespace System.IO.Compression {
	internal class ZipStorer : IDisposable {
		public struct ZipFileEntry {
			public string FilenameInZip;
			public long FileSize;
			internal ZipArchiveEntry Entry;
		}

		private ZipArchive _archive;

		public static ZipStorer Open(string filename, FileAccess access) {
			var stream = new FileStream(filename, FileMode.Open, access);
			var zip = new ZipStorer();
			zip._archive = new ZipArchive(stream, access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update);
			return zip;
		}

		public List<ZipFileEntry> ReadCentralDir() {
			var dir = new List<ZipFileEntry>();
			foreach (var entry in _archive.Entries) {
				dir.Add(new ZipFileEntry { FilenameInZip = entry.FullName, FileSize = entry.Length, Entry = entry });
			}
			return dir;
		}

		public bool ExtractFile(ZipFileEntry entry, string filename) {
			using (var input = entry.Entry.Open())
			using (var output = new FileStream(filename, FileMode.Create, FileAccess.Write)) {
				input.CopyTo(output);
			}
			return true;
		}

		public void Dispose() {
			_archive.Dispose();
		}
	}
}
