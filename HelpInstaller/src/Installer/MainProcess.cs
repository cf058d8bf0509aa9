/*
 * Downloads each help archive and installs it into the help viewers, running the two phases on
 * separate threads so they overlap. Start builds one task per help URL. A download thread then
 * sets each task's DownloadStatus in order, while an install thread polls that status, extracts
 * the archive and registers it for every requested version. Both threads share the progress
 * window: its Cancel flag stops work, and closing it aborts both threads. In Remove mode nothing
 * is downloaded, and tasks are marked Downloaded at once.
 */
using ComponentPro;
using System.IO;
using System.Collections.Generic;
using System;
using System.Net;
using System.IO.Compression;
using System.Threading;
using ComponentPro.Installer;

namespace ComponentPro.Installer {
	internal class MainProcess {
		private IProgress _progress;
		private InstallerParameters _parameters;

		public MainProcess(IProgress progress, InstallerParameters parameters) {
			this._progress = progress;
			this._parameters = parameters;
		}

		/// <summary>
		/// Blocks the download thread until the asynchronous download finishes, is cancelled, or
		/// the user gives up after a failure. The outcome is recorded in task.DownloadStatus for
		/// InstallHelpFile to read.
		/// </summary>
		private void DownloadHelpFile(InstallerTaskInfo task) {
			Exception err = null;
			ManualResetEvent downloadDone = new ManualResetEvent(false);
			string fileName = task.Name;

			WebClient client = new WebClient();
			client.DownloadProgressChanged +=
				(s, e) => {
					if (_progress.Cancel) {
						// Setting Canceled before the event keeps the Waiting check below from
						// marking the task Downloaded.
						task.DownloadStatus = DownloadStatus.Canceled;
						client.CancelAsync();
						downloadDone.Set();
					} else {
						_progress.SetDownloadStatus(string.Format("Downloading {0} help...", fileName));
						_progress.OnDownloadProgress(e.ProgressPercentage);
					}
				};

			client.DownloadFileCompleted +=
				(s, e) => {
					if (e.Error != null) {
						err = e.Error;
					};
					downloadDone.Set();
				};

			downloadDone.Reset();

			var url = task.FileUrl;

			// The local name is the last URL segment, so filePath matches the task.FilePath built
			// by AddInstallHelpTasks. The progress handler also shows this name because it
			// captures the same variable.
			int begin = url.LastIndexOf('/');
			fileName = url.Substring(begin + 1);
			string filePath = _parameters.HelpDir + "\\" + fileName;

			while (true) {
				try {
					client.DownloadFileAsync(new Uri(url), filePath);
					downloadDone.WaitOne();

					// The completed handler only stores the error; rethrowing it here routes it
					// into the failure handling below.
					if (err != null) {
						throw err;
					}

					if (task.DownloadStatus == DownloadStatus.Waiting) {
						task.DownloadStatus = DownloadStatus.Downloaded;
						_progress.SetDownloadStatus(string.Format("Downloaded {0} help", fileName));
						_progress.OnDownloadProgress(0);
					}
				} catch (ThreadAbortException) {
				} catch (Exception) {
					// The partial file is removed before the user is asked whether to retry, skip
					// or cancel.
					Util.DeleteFile(filePath);

					DownloadFailureAction action = _progress.OnDownloadFailure(url, _parameters);
					switch (action) {
						case DownloadFailureAction.Retry:
							// Retry clears the stored error and resets the event so that the next
							// WaitOne blocks for the new attempt.
							err = null;
							downloadDone.Reset();
							continue;
						case DownloadFailureAction.Skip:
							task.DownloadStatus = DownloadStatus.Skipped;
							break;
						case DownloadFailureAction.Cancel:
						default:
							task.DownloadStatus = DownloadStatus.Canceled;
							break;
					}
				}
				break;
			}
		}

		private void InstallHelpFile(InstallerTaskInfo task) {
			// Polls every 40 ms until the download thread moves this task out of Waiting, so
			// installation never starts on an unfinished archive.
			while (task.DownloadStatus == DownloadStatus.Waiting) {
				System.Threading.Thread.Sleep(40);
			}

			switch (task.DownloadStatus) {
				case DownloadStatus.Canceled:
					// Cancellation is copied to the shared progress flag, which the download
					// handler and the help registration calls check before doing more work.
					_progress.Cancel = true;
					return;
			}

			// This is the folder an Install run extracts to; in Remove mode it is the path passed
			// to the uninstall commands.
			string extractPath = _parameters.HelpDir + "\\" + task.Name;

			if (_parameters.IntegrateHelps == IntegrationStatus.Install) {
				try {
					using (var zip = ZipStorer.Open(task.FilePath, FileAccess.Read)) {
						var dir = zip.ReadCentralDir();

						Directory.CreateDirectory(extractPath);
						foreach (ZipStorer.ZipFileEntry file in dir) {
							// Entries of size zero, such as directory entries, are skipped. All
							// other entries are flattened into extractPath by file name, dropping
							// their folders.
							if (file.FileSize == 0) continue;
							zip.ExtractFile(file, extractPath + "\\" + Path.GetFileName(file.FilenameInZip));
						}
					}
				} catch (ThreadAbortException) {
				} catch (Exception ex) {
					Util.Log("ProductConfiguration", LogLevel.Info, "HelpViewer", string.Format("Failed to extract {0}. Error: {1}", task.FilePath, ex), _parameters.HelpDir);
					return;
				}

				try {
					Util.DeleteFile(task.FilePath);
				} catch { }
			}

			// 2012 and 2013 share one call that covers both catalogs; version strings not listed
			// here are ignored.
			foreach (var version in _parameters.HelpVersions) {
				switch (version) {
					case "2005":
					case "2008":
						HelpInstaller.InstallHelpViewer20058(_progress, _parameters, extractPath);
						break;
					case "2010":
						HelpInstaller.InstallHelpViewer2010(_progress, _parameters, extractPath);
						break;
					case "2012":
					case "2013":
						HelpInstaller.InstallHelpViewer20122013(_progress, _parameters, extractPath);
						break;
					case "2015":
						HelpInstaller.InstallHelpViewer2015(_progress, _parameters, extractPath);
						break;
					case "2017":
						HelpInstaller.InstallHelpViewer2017(_progress, _parameters, extractPath);
						break;
				}
			}

			_progress.SetStatus(task.Name + " completed");
		}

		private List<InstallerTaskInfo> AddInstallHelpTasks() {
			List<InstallerTaskInfo> tasks = new List<InstallerTaskInfo>();

			foreach (string url in _parameters.AllComponentHelpFileUrls) {
				InstallerTaskInfo task = new InstallerTaskInfo();
				task.FileUrl = url;

				// extract the file name.
				int pos = url.LastIndexOf('/');
				task.FilePath = _parameters.HelpDir + "\\" + url.Substring(pos + 1);

				task.Name = Path.GetFileNameWithoutExtension(task.FilePath);

				tasks.Add(task);
			}

			return tasks;
		}

		public void Start() {
			IList<InstallerTaskInfo> tasks = AddInstallHelpTasks();

			Util.Log("ProductConfiguration", LogLevel.Info, "HelpViewer", string.Format("Starting installation process..."), _parameters.HelpDir);

			int task_count = tasks.Count;
			Thread downloadThread = new Thread(
				p => {
					for (int i = 0; i < task_count; i++) {
						if (_parameters.IntegrateHelps == IntegrationStatus.Install) {
							DownloadHelpFile(tasks[i]);
						} else {
							tasks[i].DownloadStatus = DownloadStatus.Downloaded;
						}
					}
				}
			);
			downloadThread.Start();

			Thread installThread = new Thread(
				p => {
					for (int i = 0; i < task_count; i++) {
						InstallHelpFile(tasks[i]);

						if (_progress.Cancel == false) {
							// Progress is the share of tasks processed, so with 3 tasks it reports
							// 33, 66, then 100. With no tasks the loops never run and OnComplete
							// fires at once.
							_progress.OnProgress((i + 1) * 100 / task_count);
						}
					}

					_progress.OnComplete();
				}
			);
			installThread.Start();

			// Closing the window aborts both threads. The ThreadAbortException catches let the
			// download and extraction steps stop without prompting or logging.
			_progress.ProcessClosing += (sender, e) => {
				downloadThread.Abort();
				installThread.Abort();
			};
		}
	}
}
