/*
 * Declares the installer's shared types: log severities, progress and download callback
 * interfaces, the choice returned after a failed download, the signature of an installer task, and
 * per-item download and integration states.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace ComponentPro
{
	using TableOfContentsEntry = KeyValuePair<string, string>;

	internal enum LogLevel
	{
		Info,
		Warning,
		Error,
	}

	public interface IProgress : IDownloadProgress
	{
		void SetStatus(string str);
		event EventHandler ProcessClosing;
		bool Cancel { get; set; }
		void OnComplete();
		void OnProgress(int progress);
	}

	public interface IDownloadProgress
	{
		void SetDownloadStatus(string str);
		void OnDownloadProgress(int progress);
		/// <summary>
		/// Implementations choose whether the failed url is retried, the whole run canceled, or
		/// that item skipped.
		/// </summary>
		DownloadFailureAction OnDownloadFailure(string url, InstallerParameters parameters);
	}

	public enum DownloadFailureAction
	{
		Retry, Cancel, Skip
	}

	internal delegate void InstallerTaskDelegate(IProgress progress, InstallerParameters parameters);

	internal enum DownloadStatus
	{
		Waiting, Downloaded, Canceled, Skipped
	}

	public enum IntegrationStatus
	{
		None, Install, Remove
	}

	internal delegate void Action();
	
}
