/*
 * Parses the command-line switches into install settings, and derives the help folder and the help
 * download URLs from the directories around the working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ComponentPro {
	public class InstallerParameters {
		/// <summary>
		/// Supported: 2005, 2008, 2010, 2012, 2013, 2015, 2017
		/// </summary>
		private string[] _vshelp;
		private IntegrationStatus _integrateHelps;
		private List<string> _allComponentHelpFiles;
		private string _installDir;

		/// <summary>
		/// "/vshelps" takes the next argument as a comma list. If both /install and /uninstall
		/// appear, the later one wins; with neither, the mode becomes Install, so it is never None
		/// after construction.
		/// </summary>
		public InstallerParameters(string[] args) {
			for (int i = 0; i < args.Length; i++) {
				switch (args[i]) {
					case "/vshelps":
						_vshelp = args[i + 1].Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
						break;
					case "/install":
						_integrateHelps = IntegrationStatus.Install;
						break;
					case "/uninstall":
						_integrateHelps = IntegrationStatus.Remove;
						break;
				}
			}

			if (_vshelp == null) {
				_vshelp = new string[] { "2005", "2008", "2010", "2012", "2013", "2015", "2017" };
			}

			if (_integrateHelps == IntegrationStatus.None) {
				_integrateHelps = IntegrationStatus.Install;
			}

			// The install root is the parent of the current directory: for example, C:\Pkg\bin
			// gives C:\Pkg and a help folder of C:\Pkg\Help.
			_installDir = Path.GetDirectoryName(Directory.GetCurrentDirectory());
		}

		public string[] HelpVersions {
			get { return _vshelp; }
		}

		public IntegrationStatus IntegrateHelps {
			get { return _integrateHelps; }
		}

		public string HelpDir {
			get { return Path.Combine(_installDir, "Help"); }
		}

		public List<string> AllComponentHelpFileUrls {
			get {
				if (_allComponentHelpFiles == null) {
					List<string> files = new List<string>();

					// The list is built once and cached. Each matching page contributes the text
					// between its first two single quotes, which is taken as a download URL.
					string[] helpFiles = Directory.GetFiles(this.HelpDir, "Download * Offline Help.htm");
					foreach (string helpFile in helpFiles) {
						string text = File.ReadAllText(helpFile);
						int pos = text.IndexOf('\'') + 1;
						int pos2 = text.IndexOf('\'', pos);
						files.Add(text.Substring(pos, pos2 - pos));
					}

					_allComponentHelpFiles = files;
				}

				return _allComponentHelpFiles;
			}
		}

		public string PackageName {
			get {
				string name = Path.GetFileName(_installDir);
				int pos = name.IndexOf(' ');
				// Takes the install folder name up to its first space, so "Abc-Pro 1.0" gives
				// "Abc-Pro"; PackageBaseName then cuts at the first hyphen to give "Abc".
				return name.Substring(0, pos);
			}
		}

		public string PackageBaseName {
			get {
				string name = PackageName;
				int pos = name.IndexOf('-');
				return name.Substring(0, pos);
			}
		}

		public string InstallDir {
			get { return _installDir; }
		}
	}
}
