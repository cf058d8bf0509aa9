/*
 * Per-archive state shared between the download and install threads.
 */
namespace ComponentPro {
	internal class InstallerTaskInfo {
		public string FileUrl;
		public string FilePath;
		public DownloadStatus DownloadStatus;
		public string Name;
		public bool Done;
	}
}
