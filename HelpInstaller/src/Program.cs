/*
 * Entry point: reads the command-line settings, starts the background download and install
 * threads, then runs the progress window until it closes.
 */
using System;
using ComponentPro.Installer;
using System.Windows.Forms;

namespace ComponentPro {
	public class Program {
		[STAThread]
		public static void Main(string[] arguments) {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			var parameters = new InstallerParameters(arguments);

			var progress = new Progress();
			var mainProcess = new ComponentPro.Installer.MainProcess(progress, parameters);
			mainProcess.Start();
			Application.Run(progress);
		}
	}
}
