using System;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentPro {
	/// <summary>
	/// The installer's main window. MainProcess calls it from its download and install threads,
	/// so every call is marshalled to the UI thread.
	/// </summary>
	public class Progress : Form, IProgress {
		private Label _statusLabel;
		private Label _downloadStatusLabel;
		private ProgressBar _downloadProgress;
		private ProgressBar _overallProgress;
		private Button _button;
		private volatile bool _cancel;
		private bool _completed;

		public event EventHandler ProcessClosing;

		public Progress() {
			this.Text = "Help Installer";
			this.ClientSize = new Size(440, 170);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;

			_statusLabel = new Label { Name = "statusLabel", Location = new Point(12, 12), Size = new Size(416, 20), Text = "Starting..." };
			_overallProgress = new ProgressBar { Name = "overallProgress", Location = new Point(12, 34), Size = new Size(416, 20) };
			_downloadStatusLabel = new Label { Name = "downloadStatusLabel", Location = new Point(12, 68), Size = new Size(416, 20) };
			_downloadProgress = new ProgressBar { Name = "downloadProgress", Location = new Point(12, 90), Size = new Size(416, 20) };
			_button = new Button { Name = "button", Location = new Point(353, 130), Size = new Size(75, 26), Text = "Cancel" };
			_button.Click += (s, e) => {
				if (_completed) {
					Close();
				} else {
					Cancel = true;
					_button.Enabled = false;
					_statusLabel.Text = "Canceling...";
				}
			};

			this.Controls.AddRange(new Control[] { _statusLabel, _overallProgress, _downloadStatusLabel, _downloadProgress, _button });

			// The workers start before the message loop runs; with the handle made here their
			// calls wait in the queue until it does.
			CreateHandle();
		}

		public bool Cancel {
			get { return _cancel; }
			set { _cancel = value; }
		}

		private void Run(Action action) {
			// A call that comes after the window closed has nowhere to go.
			if (IsDisposed) return;
			if (InvokeRequired) {
				Invoke(action);
			} else {
				action();
			}
		}

		public void SetStatus(string str) {
			Run(() => _statusLabel.Text = str);
		}

		public void SetDownloadStatus(string str) {
			Run(() => _downloadStatusLabel.Text = str);
		}

		public void OnDownloadProgress(int progress) {
			Run(() => _downloadProgress.Value = progress);
		}

		public void OnProgress(int progress) {
			Run(() => _overallProgress.Value = progress);
		}

		public DownloadFailureAction OnDownloadFailure(string url, InstallerParameters parameters) {
			DialogResult answer = DialogResult.Abort;
			Run(() => answer = MessageBox.Show(this, "Could not download " + url + "\n\nAbort cancels the installation, Retry tries the download again and Ignore skips this help.", "Download failed", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning));
			switch (answer) {
				case DialogResult.Retry:
					return DownloadFailureAction.Retry;
				case DialogResult.Ignore:
					return DownloadFailureAction.Skip;
				default:
					return DownloadFailureAction.Cancel;
			}
		}

		public void OnComplete() {
			Run(() => {
				_completed = true;
				_statusLabel.Text = _cancel ? "Canceled." : "Completed.";
				_button.Text = "Close";
				_button.Enabled = true;
			});
		}

		protected override void OnFormClosing(FormClosingEventArgs e) {
			base.OnFormClosing(e);
			// The download's progress handler then cancels its WebClient, which would otherwise
			// keep the process from ending.
			Cancel = true;
			if (ProcessClosing != null) {
				ProcessClosing(this, EventArgs.Empty);
			}
		}
	}
}
