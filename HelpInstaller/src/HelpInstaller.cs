/*
 * Registers or unregisters downloaded offline help content with the installed help viewers by
 * running their command-line content managers. The 2012/2013, 2015 and 2017 entry points pass a
 * viewer version and catalog name to one shared routine, while the 2010 entry point drives the
 * older library manager with its own arguments. Both routines do nothing when integration is None,
 * and log and return when the manager executable is missing. Otherwise they run an uninstall
 * before the optional install, so reinstalling replaces an earlier registration. Exceptions inside
 * the work are logged to the help directory rather than rethrown.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml.Linq;

namespace ComponentPro {
	class HelpInstaller {
		public static void InstallHelpViewer2015(IProgress progress, InstallerParameters parameters, string path) {
			// 2015 maps to the viewer folder v2.2 and the catalog "VisualStudio14". The version
			// selects the content manager path and the catalog selects the registration target.
			InstallHelpViewer(progress, parameters, "2.2", "VisualStudio14", path);
		}

		public static void InstallHelpViewer2017(IProgress progress, InstallerParameters parameters, string path) {
			InstallHelpViewer(progress, parameters, "2.3", "VisualStudio15", path);
		}

		public static void InstallHelpViewer20058(IProgress progress, InstallerParameters parameters, string path) {
		}

		/// <summary>
		/// Registers with both viewer 2.0 (2012's catalog) and 2.1 (2013's catalog), since either
		/// may be present.
		/// </summary>
		public static void InstallHelpViewer20122013(IProgress progress, InstallerParameters parameters, string path) {
			HelpInstaller.InstallHelpViewer(progress, parameters, "2.0", "VisualStudio11", path);
			HelpInstaller.InstallHelpViewer(progress, parameters, "2.1", "VisualStudio12", path);
		}

		private static void InstallHelpViewer(IProgress progress, InstallerParameters parameters, string helpViewerVersion, string vsCatalogName, string path) {
			if (parameters.IntegrateHelps == IntegrationStatus.None) {
				return;
			}

			// The viewer is looked up under the 32-bit Program Files folder, so for version "2.3"
			// the path ends in \Microsoft Help Viewer\v2.3\hlpctntmgr.exe.
			string hlpCntMgr = Util.ProgramFilesx86 + string.Format(@"\Microsoft Help Viewer\v{0}\hlpctntmgr.exe", helpViewerVersion);
			if (File.Exists(hlpCntMgr) == false) {
				Util.Log("ProductConfiguration", LogLevel.Info, "HelpViewer", string.Format("Failed to install help for '{0}' since '{1}' does not exist.", vsCatalogName, hlpCntMgr), parameters.HelpDir);
				return;
			}

			try {
				if (progress.Cancel) return;

				// The product name is the fixed prefix plus the last segment of path, which is the
				// extracted folder name, so each help package is registered separately.
				var product = "ComponentPro." + Path.GetFileName(path);
				string msg = (parameters.IntegrateHelps == IntegrationStatus.Install ? "Registering " : "Unregistering ") + product + " help for " + vsCatalogName;
				Util.Log("ProductConfiguration", LogLevel.Info, "HelpViewer", msg, parameters.HelpDir);
				progress.SetStatus(msg);

				// Uninstall runs in both modes so that an install replaces any earlier
				// registration. It identifies the content by vendor and product name rather than
				// by its source.
				if (!Util.Execute(hlpCntMgr, "/silent /operation uninstall /catalogName \"" + vsCatalogName + "\" /locale en-US /vendor \"ComponentPro\" /productName \"" + product + "\" /sourceUri \"" + path + "\\helpcontentsetup.msha\"")) {
					// just log info when uninstalling because first time user runs setup, it won't exist and we don't really care.
					if (parameters.IntegrateHelps == IntegrationStatus.Remove) {
						Util.Log("ProductConfiguration", LogLevel.Info, "HelpViewer", string.Format("Failed to uninstall '{0}' help for VS{1}.", product, vsCatalogName), parameters.HelpDir);
					}
				}
				if (parameters.IntegrateHelps == IntegrationStatus.Install) {
					// Install is addressed only by catalog and by the helpcontentsetup.msha
					// manifest in the extracted folder, not by vendor or product name.
					if (Util.Execute(hlpCntMgr, "/silent /operation install /catalogName \"" + vsCatalogName + "\" /locale en-US /sourceUri \"" + path + "\\helpcontentsetup.msha\"") == false) {
						Util.Log("ProductConfiguration", LogLevel.Info, "HelpViewer", string.Format("Failed to install '{0}' help for VS{1}.", product, vsCatalogName), parameters.HelpDir);
					} else {
						Util.Log("ProductConfiguration", LogLevel.Info, "HelpViewer", string.Format("'{0}' help for VS{1} installed successfully.", product, vsCatalogName), parameters.HelpDir);
					}
				}
			} catch (Exception ex) {
				// The exception is logged as an Error along with the manager path and is not
				// rethrown, so the remaining versions still run.
				Util.Log("ProductConfiguration", LogLevel.Error, "HelpViewer", "Error while integrating help for " + vsCatalogName + "\r\n HlpMgr path: " + hlpCntMgr + "\r\n Error: " + ex.ToString(), parameters.HelpDir);
			}
		}

		public static void InstallHelpViewer2010(IProgress progress, InstallerParameters parameters, string path) {
			if (parameters.IntegrateHelps == IntegrationStatus.None) {
				return;
			}

			// Version 1.0 is looked up under Util.ProgramFiles rather than the x86 folder, and it
			// uses a different executable that takes product VS and version 100.
			string hlpLibMgr = Util.ProgramFiles + @"\Microsoft Help Viewer\v1.0\helplibmanager.exe";
			if (File.Exists(hlpLibMgr) == false) {
				Util.Log("ProductConfiguration", LogLevel.Info, "HelpViewer", string.Format("Failed to install help for '{0}' since '{1}' does not exist.", "VS2010", hlpLibMgr), parameters.HelpDir);
				return;
			}

			try {
				if (progress.Cancel) return;

				var product = "ComponentPro." + Path.GetFileName(path);
				// The media book list name comes from the product name by swapping the dotted
				// prefix for a different label, with no separator left before the folder name.
				var mediaBookList = product.Replace("ComponentPro.", "ComponentPro Ultimate");
				string msg = (parameters.IntegrateHelps == IntegrationStatus.Install ? "Registering " : "Unregistering ") + product + " help for VS2010";
				Util.Log("ProductConfiguration", LogLevel.Info, "HelpViewer", msg, parameters.HelpDir);
				progress.SetStatus(msg);

				// The same uninstall-then-install order is used here, with the content identified
				// by vendor, product name and media book list.
				if (Util.Execute(hlpLibMgr, "/silent /product \"VS\" /version 100 /locale en-US /uninstall /vendor \"ComponentPro\" /productName \"" + product + "\" /mediaBookList \"" + mediaBookList + "\"") == false) {
					// just log info when uninstalling because first time user runs setup, it won't exist and we don't really care.
					if (parameters.IntegrateHelps == IntegrationStatus.Remove) {
						Util.Log("ProductConfiguration", LogLevel.Info, "HelpViewer", string.Format("Failed to uninstall '{0}' help for VS2010.", product), parameters.HelpDir);
					}
				}
				if (parameters.IntegrateHelps == IntegrationStatus.Install) {
					if (Util.Execute(hlpLibMgr, "/silent /product \"VS\" /version 100 /locale en-US /sourceMedia \"" + path + "\\helpcontentsetup.msha\"") == false) {
						Util.Log("ProductConfiguration", LogLevel.Info, "HelpViewer", string.Format("Failed to install '{0}' help for VS2010.", product), parameters.HelpDir);
					} else {
						Util.Log("ProductConfiguration", LogLevel.Info, "HelpViewer", string.Format("'{0}' help for VS2010 installed successfully.", product), parameters.HelpDir);
					}
				}
			} catch (Exception ex) {
				Util.Log("ProductConfiguration", LogLevel.Error, "HelpViewer", "Error while integrating help for VS2010\r\n HlpMgr path: " + hlpLibMgr + "\r\n Error: " + ex.ToString(), parameters.HelpDir);
			}
		}
	}
}
