/*
 * Drives the help installer end to end against a fresh temporary install folder per test. Each
 * test writes a help page per name, serves zips from a sibling site folder through an HttpListener
 * on a loopback port, and runs MainProcess in one of three ways: in the Progress window on an STA
 * thread, against AnsweringProgress, or as a separate process. Registration is checked through the
 * .log files found in the viewer version folders under a temporary %programfiles%, which one
 * static initializer builds for the whole class. The server thread records each requested name in
 * _requests and asks _serve, so a test can refuse downloads before the run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ComponentPro;
using ComponentPro.Installer;
using Xunit;

namespace Installer {
	/// <summary>
	/// Runs the help installer's MainProcess on a sample install folder, its zips served over HTTP
	/// on 127.0.0.1, with the help viewer stand-in (stubs/help-viewer.sh) under %programfiles%.
	/// </summary>
	public class InstallerTests : IDisposable {
		// Util caches %programfiles% for the process, so all tests share one set of viewers.
		static readonly string Viewers = MakeViewers();
		/// <summary>
		/// Each test instance gets its own root, so install and site folders never collide between
		/// tests; Dispose deletes the root whole.
		/// </summary>
		readonly string _dir = Path.Combine(Path.GetTempPath(), "helpinstaller-" + Guid.NewGuid().ToString("N"));
		readonly string _install, _site;
		readonly HttpListener _server = new HttpListener();
		readonly string _url;
		/// <summary>
		/// Names the server was asked for, in arrival order and without the leading slash; it is
		/// locked because the server thread appends while tests poll.
		/// </summary>
		readonly List<string> _requests = new List<string>();
		// Returns false to hold or refuse a request: set per test before the run.
		Func<string, bool> _serve = name => true;

		/// <summary>
		/// Makes one folder per viewer version and copies the script into it, as helplibmanager.exe
		/// for v1.0 and hlpctntmgr.exe for the other four.
		/// </summary>
		static string MakeViewers() {
			var pf = Path.Combine(Path.GetTempPath(), "helpinstaller-pf-" + Guid.NewGuid().ToString("N"));
			foreach (var v in new[] { "v1.0", "v2.0", "v2.1", "v2.2", "v2.3" }) {
				var dir = Directory.CreateDirectory(Path.Combine(pf, "Microsoft Help Viewer", v)).FullName;
				var exe = Path.Combine(dir, v == "v1.0" ? "helplibmanager.exe" : "hlpctntmgr.exe");
				File.Copy(Path.Combine(TestSupport.Root, "stubs", "help-viewer.sh"), exe);
				// Waiting for chmod makes each copy executable before any test can launch it.
				Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
			}
			Environment.SetEnvironmentVariable("programfiles", pf);
			return pf;
		}

		public InstallerTests() {
			// The viewer folders are shared, so logs from earlier tests are cleared; otherwise
			// ViewerLog would return old arguments and the exact-equality checks in the uninstall
			// test would fail.
			foreach (var log in Directory.GetFiles(Viewers, "*.log", SearchOption.AllDirectories)) File.Delete(log);
			// The folder name feeds the package names that ParametersReadTheSwitches expects:
			// Sample-Help Pack gives PackageName Sample-Help and PackageBaseName Sample.
			_install = Path.Combine(_dir, "Sample-Help Pack");
			_site = Directory.CreateDirectory(Path.Combine(_dir, "site")).FullName;
			Directory.CreateDirectory(Path.Combine(_install, "Setup"));
			Directory.CreateDirectory(Path.Combine(_install, "Help"));
			// Binding to port 0 lets the OS pick a free port; the listener is stopped at once so
			// the HttpListener can take that port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			_url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
			listener.Stop();
			_server.Prefixes.Add(_url);
			_server.Start();
			// Serves one request at a time until Dispose closes _server; GetContext then throws,
			// the outer catch ends the loop, and IsBackground keeps the thread from holding the
			// process open.
			new Thread(() => {
				try {
					while (true) {
						var context = _server.GetContext();
						var name = context.Request.Url.AbsolutePath.TrimStart('/');
						var file = Path.Combine(_site, name);
						// The name is recorded before _serve is asked, so a _serve that counts
						// requests already sees this one: the first request makes the count 1.
						lock (_requests) _requests.Add(name);
						try {
							// A refused request and a missing file both get a 404 with an empty
							// body.
							if (_serve(name) && File.Exists(file)) {
								using (var stream = File.OpenRead(file)) {
									context.Response.ContentLength64 = stream.Length;
									stream.CopyTo(context.Response.OutputStream);
								}
							} else {
								context.Response.StatusCode = 404;
							}
							context.Response.Close();
						} catch (Exception) {
							// The client stopped its download.
						}
					}
				} catch (Exception) { }
			}) { IsBackground = true }.Start();
		}

		public void Dispose() {
			_server.Close();
			// Only this test's folders go; the shared viewer tree stays for later tests.
			Directory.Delete(_dir, true);
		}

		string Help(string path) => Path.Combine(_install, "Help", path);

		/// <summary>
		/// Returns the single .log in that version's folder, or an empty string when the viewer
		/// never ran, so comparing with "" shows a version was untouched; SingleOrDefault throws if
		/// two logs exist.
		/// </summary>
		static string ViewerLog(string version) {
			var log = Directory.GetFiles(Path.Combine(Viewers, "Microsoft Help Viewer", version), "*.log").SingleOrDefault();
			return log == null ? "" : File.ReadAllText(log);
		}

		/// <summary>
		/// Each entry's text carries the name, so the install test can tell which zip an unpacked
		/// file came from.
		/// </summary>
		void Zip(string name) {
			using (var zip = ZipFile.Open(Path.Combine(_site, name + ".zip"), ZipArchiveMode.Create)) {
				zip.CreateEntry("content/");
				using (var w = new StreamWriter(zip.CreateEntry("helpcontentsetup.msha").Open())) w.Write("<html>" + name + "</html>");
				using (var w = new StreamWriter(zip.CreateEntry("content/" + name + ".mshc").Open())) w.Write(name + " help");
			}
		}

		/// <summary>
		/// The current directory is process-wide, so this lock keeps two tests from changing it at
		/// once while parameters are read.
		/// </summary>
		static readonly object CurrentDirectory = new object();

		/// <summary>Lays out a help page per name and reads the arguments from the Setup folder.</summary>
		InstallerParameters Parameters(string args, params string[] pages) {
			foreach (var page in pages) {
				// For the page Alpha the link is the server URL plus Alpha.zip; these links are
				// what AllComponentHelpFileUrls is expected to collect.
				File.WriteAllText(Help("Download " + page + " Offline Help.htm"), "<a href='" + _url + page + ".zip'>'" + page + "'</a>");
			}
			lock (CurrentDirectory) {
				var old = Directory.GetCurrentDirectory();
				// With Setup as the current directory, the tests expect InstallDir to come out as
				// the install folder above it.
				Directory.SetCurrentDirectory(Path.Combine(_install, "Setup"));
				try {
					return new InstallerParameters(args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
				} finally {
					Directory.SetCurrentDirectory(old);
				}
			}
		}

		/// <summary>Runs MainProcess in the real Progress window and closes it once closeWhen holds.</summary>
		void RunWindow(InstallerParameters parameters, Func<Progress, bool> closeWhen) {
			Progress progress = null;
			// The form, the start of MainProcess and the message loop all run on this one STA
			// thread, because WinForms controls belong to the thread that made them.
			var ui = new Thread(() => {
				progress = new Progress();
				new MainProcess(progress, parameters).Start();
				Application.Run(progress);
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			// closeWhen runs through Invoke on the UI thread so it can read controls; the null
			// check waits until the thread has created the form.
			WaitFor(() => progress != null && (bool)progress.Invoke(new Func<bool>(() => closeWhen(progress))));
			// Closing the main form ends Application.Run and with it the thread, which Join then
			// waits up to 10 s for.
			progress.Invoke(new MethodInvoker(progress.Close));
			Assert.True(ui.Join(10000), "the window did not close");
		}

		/// <summary>
		/// Polls every 100 ms and fails the test through Assert once 60 s pass without the
		/// condition holding.
		/// </summary>
		static void WaitFor(Func<bool> condition) {
			var timeout = DateTime.Now.AddSeconds(60);
			while (!condition()) {
				Assert.True(DateTime.Now < timeout, "timed out");
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Searches nested controls too; Single throws if the name is missing or repeated.
		/// </summary>
		static Control Find(Progress progress, string name) => progress.Controls.Find(name, true).Single();

		[Fact]
		public void InstallUnpacksAndRegistersEachZipThroughTheProgressWindow() {
			Zip("Alpha");
			Zip("Beta");
			int overall = 0;
			string status = null;
			// Years 2010 and 2017 are expected in viewers v1.0 and v2.3; the lambda copies the bar
			// and label values while the window is still open.
			RunWindow(Parameters("/vshelps 2010,2017", "Alpha", "Beta"), p => {
				overall = ((ProgressBar)Find(p, "overallProgress")).Value;
				status = Find(p, "statusLabel").Text;
				return Find(p, "button").Text == "Close";
			});

			Assert.Equal(100, overall);
			Assert.Equal("Completed.", status);
			foreach (var name in new[] { "Alpha", "Beta" }) {
				Assert.Equal("<html>" + name + "</html>", File.ReadAllText(Help(name + "/helpcontentsetup.msha")));
				Assert.True(File.Exists(Help(name + "/" + name + ".mshc")));
				Assert.False(File.Exists(Help(name + ".zip")));
				var msha = Help("") + "\\" + name + "\\helpcontentsetup.msha";
				Assert.Contains("/silent /product VS /version 100 /locale en-US /sourceMedia " + msha, ViewerLog("v1.0"));
				Assert.Contains("/silent /operation install /catalogName VisualStudio15 /locale en-US /sourceUri " + msha, ViewerLog("v2.3"));
			}
			// The three unrequested viewers must all have empty logs.
			Assert.Equal("", ViewerLog("v2.0") + ViewerLog("v2.1") + ViewerLog("v2.2"));
			Assert.Contains("'ComponentPro.Beta' help for VS2010 installed successfully.", File.ReadAllText(Help("HelpInstaller.log")));
		}

		[Fact]
		public void ClosingTheWindowMidDownloadStopsBothWorkersAndEndsTheProgram() {
			// A large help, its download still running when the window's close button is pressed.
			using (var big = File.Create(Path.Combine(_site, "Big.zip"))) big.SetLength(4L << 30);
			// Only the help page matters here; the parameters object is unused because the
			// separate process reads its own arguments.
			Parameters("/vshelps 2017", "Big");
			var exe = Path.Combine(TestSupport.OutputDir("HelpInstaller"), "HelpInstaller.exe");
			using (var installer = Process.Start(TestSupport.MonoStart(exe, "/vshelps 2017", Path.Combine(_install, "Setup")))) {
				try {
					// Waits for the Big.zip request, then a second more so the download is under
					// way before the close.
					WaitFor(() => { lock (_requests) return _requests.Contains("Big.zip"); });
					Thread.Sleep(1000);
					// Exactly one window with this title must get the close message.
					Assert.Equal(1, X11.Close("Help Installer"));
					Assert.True(installer.WaitForExit(5000), "the installer still runs 5 s after its window closed");
				} finally {
					// Killing in finally keeps an installer that did not exit from outliving the
					// test.
					if (!installer.HasExited) installer.Kill();
				}
			}

			// No Big folder and an empty v2.3 log show that nothing was unpacked or registered
			// after the close.
			Assert.False(Directory.Exists(Help("Big")));
			Assert.Equal("", ViewerLog("v2.3"));
		}

		/// <summary>Does what a window manager does for a window's close button: sends it WM_DELETE_WINDOW.</summary>
		static class X11 {
			[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
			[DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
			[DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
			[DllImport("libX11.so.6")] static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
			[DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
			[DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref ClientMessage message);
			[DllImport("libX11.so.6")] static extern int XFree(IntPtr data);
			[DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);

			// XClientMessageEvent, padded to the size of an XEvent.
			[StructLayout(LayoutKind.Sequential, Size = 192)]
			struct ClientMessage {
				/// <summary>
				/// Fields follow XClientMessageEvent in order, with IntPtr for the C long and XID
				/// fields; Protocol takes the first long of the data union.
				/// </summary>
				public int Type;
				public IntPtr Serial;
				public int SendEvent;
				public IntPtr Display, Window, MessageType;
				public int Format;
				public IntPtr Protocol;
			}

			/// <summary>Closes each top-level window of the title; returns how many there were.</summary>
			public static int Close(string title) {
				var display = XOpenDisplay(IntPtr.Zero);
				// Only direct children of the root window are searched.
				XQueryTree(display, XDefaultRootWindow(display), out _, out _, out var children, out var count);
				int closed = 0;
				for (int i = 0; i < count; i++) {
					var window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
					// XFetchName returns 0 when the window has no name and nothing was allocated,
					// so the loop skips XFree then.
					if (XFetchName(display, window, out var name) == 0) continue;
					if (Marshal.PtrToStringAnsi(name) == title) {
						// With format 32 the data is read as longs: the first slot holds the
						// WM_DELETE_WINDOW atom under the WM_PROTOCOLS message type.
						var message = new ClientMessage { Type = 33, Window = window, MessageType = XInternAtom(display, "WM_PROTOCOLS", false), Format = 32, Protocol = XInternAtom(display, "WM_DELETE_WINDOW", false) };
						// A zero event mask sends the event to the client that created the window.
						XSendEvent(display, window, false, IntPtr.Zero, ref message);
						closed++;
					}
					XFree(name);
				}
				// The children array and each name come from Xlib and are released with XFree
				// before the display closes.
				XFree(children);
				XCloseDisplay(display);
				return closed;
			}
		}

		[Fact]
		public void Edition2013RegistersWithViewer21UnderItsOwnCatalog() {
			Zip("Alpha");
			var progress = new AnsweringProgress();
			new MainProcess(progress, Parameters("/vshelps 2013", "Alpha")).Start();
			Assert.True(progress.Completed.WaitOne(30000));

			var msha = Help("") + "\\Alpha\\helpcontentsetup.msha";
			// Edition 2013 must be registered twice: with v2.0 under VisualStudio11 and with v2.1
			// under VisualStudio12.
			Assert.Contains("/operation install /catalogName VisualStudio11 /locale en-US /sourceUri " + msha, ViewerLog("v2.0"));
			Assert.Contains("/operation install /catalogName VisualStudio12 /locale en-US /sourceUri " + msha, ViewerLog("v2.1"));
		}

		// A help viewer that writes more than a pipe holds before it exits.
		[Fact]
		public void ExecuteReadsALongOutputWithoutHanging() {
			string output = null;
			int exitCode = 0;
			bool succeeded = true;
			// head stops yes after exactly 100000 bytes, and exit 3 gives a known failing code;
			// running Execute on its own thread turns a hang into a failed Join after 30 s.
			var run = new Thread(() => succeeded = Util.Execute("sh", "-c \"yes help | head -c 100000; exit 3\"", out output, out exitCode)) { IsBackground = true };
			run.Start();
			Assert.True(run.Join(30000), "Execute hung on a full output pipe");
			// A non-zero exit makes Execute return false while still handing back the output and
			// the code.
			Assert.False(succeeded);
			Assert.Equal(3, exitCode);
			Assert.Equal(100000, output.Length);
		}

		[Fact]
		public void UninstallDownloadsNothingAndUnregisters() {
			var progress = new AnsweringProgress();
			// The page supplies the name Alpha, yet uninstall must request no zip.
			new MainProcess(progress, Parameters("/uninstall /vshelps 2010,2017", "Alpha")).Start();
			Assert.True(progress.Completed.WaitOne(30000));

			Assert.Empty(_requests);
			Assert.Equal(100, progress.Progress);
			// The exact match includes the single trailing newline, so each viewer ran once.
			Assert.Equal("/silent /product VS /version 100 /locale en-US /uninstall /vendor ComponentPro /productName ComponentPro.Alpha /mediaBookList ComponentPro UltimateAlpha\n", ViewerLog("v1.0"));
			Assert.Equal("/silent /operation uninstall /catalogName VisualStudio15 /locale en-US /vendor ComponentPro /productName ComponentPro.Alpha /sourceUri " + Help("") + "\\Alpha\\helpcontentsetup.msha\n", ViewerLog("v2.3"));
		}

		/// <summary>
		/// With no switches, every version from 2005 to 2017 is selected in Install mode; the empty
		/// entry in 2010,,2017 is dropped, and /uninstall together with /install gives Install.
		/// </summary>
		[Theory]
		[InlineData("", new[] { "2005", "2008", "2010", "2012", "2013", "2015", "2017" }, IntegrationStatus.Install)]
		[InlineData("/vshelps 2010,,2017", new[] { "2010", "2017" }, IntegrationStatus.Install)]
		[InlineData("/uninstall /vshelps 2015", new[] { "2015" }, IntegrationStatus.Remove)]
		[InlineData("/uninstall /install", new[] { "2005", "2008", "2010", "2012", "2013", "2015", "2017" }, IntegrationStatus.Install)]
		public void ParametersReadTheSwitches(string args, string[] versions, IntegrationStatus status) {
			var parameters = Parameters(args, "Alpha", "Beta");

			Assert.Equal(versions, parameters.HelpVersions);
			Assert.Equal(status, parameters.IntegrateHelps);
			Assert.Equal(_install, parameters.InstallDir);
			// Sorting makes the check independent of the order in which pages are read.
			Assert.Equal(new[] { _url + "Alpha.zip", _url + "Beta.zip" }, parameters.AllComponentHelpFileUrls.OrderBy(u => u));
			Assert.Equal("Sample-Help", parameters.PackageName);
			Assert.Equal("Sample", parameters.PackageBaseName);
		}

		// The first download fails (404) whichever task it is; the second is served.
		[Theory]
		[InlineData(DownloadFailureAction.Retry, 2, 100)]
		[InlineData(DownloadFailureAction.Skip, 1, 100)]
		[InlineData(DownloadFailureAction.Cancel, 0, -1)]
		public void AFailedDownloadGoesOnAsAnswered(DownloadFailureAction answer, int registered, int progressed) {
			Zip("Alpha");
			Zip("Beta");
			// The first request counts 1 and gets a 404; every later one is served. Retry requests
			// the zip again and registers both (2), Skip registers one, and Cancel registers none
			// and leaves progress at -1.
			_serve = name => { lock (_requests) return _requests.Count > 1; };
			var progress = new AnsweringProgress { Answer = answer };
			new MainProcess(progress, Parameters("/vshelps 2017", "Alpha", "Beta")).Start();
			Assert.True(progress.Completed.WaitOne(30000));

			Assert.Equal(new[] { _url + _requests[0] }, progress.Failed);
			Assert.Equal(registered, ViewerLog("v2.3").Split('\n').Count(l => l.Contains("/operation install")));
			Assert.Equal(progressed, progress.Progress);
			Assert.Equal(answer == DownloadFailureAction.Cancel, progress.Cancel);
		}

		/// <summary>Answers a failed download at once, without a dialog.</summary>
		class AnsweringProgress : IProgress {
			public DownloadFailureAction Answer;
			public List<string> Failed = new List<string>();
			/// <summary>
			/// -1 shows that OnProgress was never called.
			/// </summary>
			public int Progress = -1;
			public ManualResetEvent Completed = new ManualResetEvent(false);
			public bool Cancel { get; set; }
			/// <summary>
			/// The closing event is ignored, so only the run itself can end it.
			/// </summary>
			public event EventHandler ProcessClosing { add { } remove { } }
			public void SetStatus(string str) { }
			public void SetDownloadStatus(string str) { }
			public void OnDownloadProgress(int progress) { }
			public void OnProgress(int progress) { Progress = progress; }
			public void OnComplete() { Completed.Set(); }
			public DownloadFailureAction OnDownloadFailure(string url, InstallerParameters parameters) {
				Failed.Add(url);
				return Answer;
			}
		}
	}
}
