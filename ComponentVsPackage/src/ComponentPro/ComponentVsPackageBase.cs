/*
 * Base for Visual Studio packages that put component types on the toolbox. Initialize finds an
 * install root from a registry default value, then waits for the shell's toolbox events: first
 * setup installs items, and an upgrade removes and reinstalls them. A subclass supplies
 * ToolboxItems. EnumerateToolboxItems loads each named assembly from root\bin\<BinFolderName> and
 * turns the listed types into ToolboxItem objects, which are added through the lazily fetched
 * IToolboxService. Steps are appended to Install.log in the root folder, or in the temp folder
 * when no root was found.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

namespace ComponentPro
{
    public abstract class ComponentVsPackageBase : Package, IVsInstalledProduct
    {
        /// <summary>
        /// Cached by VsToolboxService; it stays null while the service is unavailable, so the next
        /// access asks again.
        /// </summary>
        IToolboxService _toolboxService;
        readonly TargetFramework _framework;
        /// <summary>
        /// Install root, two folders above the registry value. It is null when no key was found,
        /// which sends Log output to the temp folder.
        /// </summary>
        string _rootFolderPath;

        /// <summary>
        /// Read afresh on each install or removal; each entry is loaded as one assembly.
        /// </summary>
        protected abstract List<AssemblyToolboxItems> ToolboxItems { get; }

        public ComponentVsPackageBase(TargetFramework framework = TargetFramework.Net_2)
        {
            _framework = framework;
        }

        /// <summary>
        /// DetermineRootPath runs before the first Log so that the first message already lands in
        /// the root folder's log. The toolbox handlers are attached after base.Initialize and act
        /// only when the shell raises those events.
        /// </summary>
        protected override void Initialize()
        {
            DetermineRootPath();
            Log(LogLevel.Info, "Toolbox", "Initializing...");
            base.Initialize();
            ToolboxInitialized += (s, e) =>
            {
                Log(LogLevel.Info, "Toolbox", "Toolbox initialized");
                InstallToolboxItems();
            };
            ToolboxUpgraded += (s, e) =>
            {
                Log(LogLevel.Info, "Toolbox", "Toolbox upgraded.");
                // Removal runs before installing so an upgrade rebuilds the entries from the
                // current ToolboxItems lists.
                RemoveToolboxItems();
                InstallToolboxItems();
            };
        }

        /// <summary>
        /// The exception text is passed as an argument to a "{0}" format, so braces inside the
        /// message or stack trace are not parsed as format items.
        /// </summary>
        protected void Log(string category, Exception error)
        {
            Log(LogLevel.Error, category, "{0}", error.ToString());
        }

        /// <summary>
        /// Appends one timestamped line per call, opening and closing the file each time. The
        /// message goes through String.Format, so literal braces in it must be doubled. Any I/O or
        /// format error is swallowed, so logging never throws into toolbox code.
        /// </summary>
        protected void Log(LogLevel level, string category, string message, params object[] args)
        {
            try
            {
                using (var writer = new StreamWriter((_rootFolderPath?? Path.GetTempPath())+"\\Install.log", true))
                {
                    writer.WriteLine("[{0:MM/dd/yy H:mm:ss zzz} - {1}] {2}", DateTime.Now, category, String.Format(message, args));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Names the subfolder of root\bin that LoadAssembly reads from: Net_2 gives Net2_0, Net_4
        /// gives Net, and Net_5 gives Net5. Any other value throws, and InstallToolboxItems and
        /// RemoveToolboxItems catch and log that.
        /// </summary>
        public virtual string BinFolderName
        {
            get
            {
                switch (_framework)
                {
                    case TargetFramework.Net_2:
                        return "Net2_0";
                    case TargetFramework.Net_4:
                        return "Net";
                    case TargetFramework.Net_5:
                        return "Net5";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }


        private void DetermineRootPath()
        {
            // Every occurrence of Package is removed from the runtime type name, so MailPackage
            // gives Mail and FtpExpertPackage gives FtpExpert; renaming a subclass changes the key
            // looked up.
            var shortName = GetType().Name.Replace("Package", "");
            var productName = "Ultimate" + shortName;
            // Reads from the 32-bit registry view under AssemblyFolders. The key name is the
            // prefixed product name followed by Net.
            var subKeyName = String.Format(@"SOFTWARE\Wow6432Node\Microsoft\.NETFramework\AssemblyFolders\{0}Net", productName);
            var subKey = Registry.LocalMachine.OpenSubKey(subKeyName, false);
            if (subKey == null)
            {
                // Fallback: the same name with -Pro inserted before the Net suffix.
                subKeyName = String.Format(@"SOFTWARE\Wow6432Node\Microsoft\.NETFramework\AssemblyFolders\{0}Net", productName + "-Pro");
                subKey = Registry.LocalMachine.OpenSubKey(subKeyName, false);
                if (subKey == null)
                {
                    Log(LogLevel.Error, "Toolbox",
                        "Neither '{0}' or '{1}' found.",
                        (String.Format(@"SOFTWARE\Wow6432Node\Microsoft\.NETFramework\AssemblyFolders\{0}Net", productName)),
                        String.Format(@"SOFTWARE\Wow6432Node\Microsoft\.NETFramework\AssemblyFolders\{0}Net", (productName + "-Pro")));
                    // Leaves _rootFolderPath null, so later logs go to the temp folder.
                    return;
                }
            }
            _rootFolderPath = (string)subKey.GetValue(null);
            subKey.Close();
            if (!String.IsNullOrEmpty(_rootFolderPath))
            {
                // Takes two parent steps: a value of C:\Lib\bin\Net2_0 yields C:\Lib, the folder
                // that LoadAssembly extends with bin and BinFolderName. With a trailing backslash
                // on the value, the first step drops only that separator.
                _rootFolderPath = Path.GetDirectoryName(Path.GetDirectoryName(_rootFolderPath));
                if (!Directory.Exists(_rootFolderPath))
                {
                    // The path is kept even when it is missing, so later assembly loads fail and
                    // their callers log the error.
                    Log(LogLevel.Error, "Toolbox", "Root folder path '{0}' not found.", _rootFolderPath);
                }
            }
            else
            {
                Log(LogLevel.Error, "Toolbox", "Key 'LocalMachine\\{0}' does not contain an assembly folder.", subKeyName);
            }
        }

 
        /// <summary>
        /// Fetched from the package's service provider on first use. A null result is not cached,
        /// so each access retries and logs again until the service appears.
        /// </summary>
        public IToolboxService VsToolboxService
        {
            get
            {
                if (_toolboxService == null)
                {
                    _toolboxService = (IToolboxService)GetService(typeof(IToolboxService));

                    if (_toolboxService == null)
                    {
                        Log(LogLevel.Error, "Toolbox", "No ToolboxService found");
                    }
                }

                return _toolboxService;
            }
        }

 
        /// <summary>
        /// Returns the folder of the assembly that defines this base class, not the folder of a
        /// subclass or of the component assemblies.
        /// </summary>
        protected static string GetCurrentAssemblyPath()
        {
            var uri = new Uri(typeof(ComponentVsPackageBase).Assembly.CodeBase);

            // Remove any escaping from the original URI
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.AbsolutePath));
        }

        Assembly LoadAssembly(string assemblyName)
        {
            // For example, root C:\Lib, BinFolderName Net2_0 and name X give
            // C:\Lib\bin\Net2_0\X.dll. Assembly.LoadFrom throws when the file cannot be loaded,
            // and the caller's catch ends the whole run.
            var assemblyPath = _rootFolderPath + "\\bin\\" + BinFolderName + "\\" + assemblyName+".dll";
            Log(LogLevel.Info, "Toolbox", "Loading {0}", assemblyPath);

            return Assembly.LoadFrom(assemblyPath);
        }


        /// <summary>
        /// Builds the full list before anything touches the toolbox, so a load failure in any
        /// assembly means no items are added at all. Each result pairs the category key with one
        /// ToolboxItem, in assembly and list order.
        /// </summary>
        List<KeyValuePair<string, ToolboxItem>> EnumerateToolboxItems(List<AssemblyToolboxItems> toolboxItems)
        {
            var items = new List<KeyValuePair<string, ToolboxItem>>();
            foreach (var item in toolboxItems)
            {
                var assemblyName = item.Assembly;

                var toolboxAssembly = LoadAssembly(assemblyName);
                Log(LogLevel.Info, "Toolbox", " Found assembly {0}", assemblyName);
                foreach (var kvp in item.ToolboxItems)
                {
                    var category = kvp.Key;
                    // Splits on commas with no trimming, so names must be full type names without
                    // spaces; "A,B" yields two lookups.
                    var classNames = kvp.Value.Split(',');

                    foreach (var className in classNames)
                    {
                        // Assembly.GetType returns null for a name it cannot find; that case is
                        // logged and skipped rather than thrown.
                        var type = toolboxAssembly.GetType(className);
                        if (type == null)
                        {
                            Log(LogLevel.Info, "Toolbox", "  Toolbox item type {0} not found in {1}", className, assemblyName);
                            continue;
                        }

                        // A null item from ToolboxService.GetToolboxItem is only logged, and the
                        // type is left off the toolbox.
                        var toolboxItem = ToolboxService.GetToolboxItem(type);
                        if (toolboxItem != null)
                        {
                            Log(LogLevel.Info, "Toolbox", "  Found toolbox item {0}", className);
                            items.Add(new KeyValuePair<string, ToolboxItem>(category, toolboxItem));
                        }
                        else
                        {
                            Log(LogLevel.Info, "Toolbox", "  Toolbox item {0} not found in {1}", className, assemblyName);
                        }
                    }
                }
            }
            return items;
        }

 
        public virtual void InstallToolboxItems()
        {
            try
            {
                var toolboxItems = ToolboxItems;
                Log(LogLevel.Info, "Toolbox", "Begin installing {0} VS toolbox items. {1} assemblie(s) found.",
                    GetType().Name, toolboxItems.Count);

                foreach (var item in EnumerateToolboxItems(toolboxItems))
                {
                    Log(LogLevel.Info, "Toolbox", "   Installing toolbox item {0} to {1}", item.Value.DisplayName, item.Key);
                    // Checked per item. Without a service the loop only logs, and the completion
                    // message is still written.
                    if (VsToolboxService != null)
                    {
                        try
                        {
                            // Removing first keeps a reinstall from duplicating an existing entry.
                            // A failure here, for example when the item is not present, is
                            // ignored.
                            VsToolboxService.RemoveToolboxItem(item.Value);
                        }
                        catch { }

                        // The category key becomes the toolbox tab. An exception here ends the
                        // loop, and items already added stay.
                        VsToolboxService.AddToolboxItem(item.Value, item.Key);
                    }
                }

                Log(LogLevel.Info, "Toolbox", "Installation completed successfully.");
            }
            catch (Exception ex)
            {
                Log("Toolbox", ex);
            }
        }

 
        /// <summary>
        /// Unlike install, a failing RemoveToolboxItem call is not caught per item, so it stops the
        /// remaining removals.
        /// </summary>
        public virtual void RemoveToolboxItems()
        {
            Log(LogLevel.Info, "Toolbox", "Begin removing {0} VS toolbox items", GetType().Name);
            try
            {
                foreach (var item in EnumerateToolboxItems(ToolboxItems))
                {
                    Log(LogLevel.Info, "Toolbox", "   Removing toolbox item {0} from {1}", item.Value.DisplayName, item.Key);
                    if (VsToolboxService != null)
                    {
                        VsToolboxService.RemoveToolboxItem(item.Value);
                    }
                }
                Log(LogLevel.Info, "Toolbox", "Removal completed successfully.");
            }
            catch (Exception ex)
            {
                Log("Toolbox", ex);
            }
        }

        #region IVsInstalledProduct

        /// <summary>
        /// These IVsInstalledProduct members feed the shell's product information, and each one
        /// returns S_OK.
        /// </summary>
        int IVsInstalledProduct.IdBmpSplash(out uint pIdBmp)
        {
            pIdBmp = 0;
            return VSConstants.S_OK;
        }

        int IVsInstalledProduct.IdIcoLogoForAboutbox(out uint pIdIco)
        {
            pIdIco = 400;
            return VSConstants.S_OK;
        }
        int IVsInstalledProduct.OfficialName(out string pbstrName)
        {
            pbstrName = "ComponentPro Controls";
            return VSConstants.S_OK;
        }

        int IVsInstalledProduct.ProductDetails(out string pbstrProductDetails)
        {
            pbstrProductDetails = "ComponentPro Controls.\r\nFor more information see http://www.componentpro.example";
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Reports the shared version constant, so the product ID changes only when
        /// UltimateVersionInfo.Version does.
        /// </summary>
        int IVsInstalledProduct.ProductID(out string pbstrPID)
        {
            pbstrPID = UltimateVersionInfo.Version;
            return VSConstants.S_OK;
        }

        #endregion
    }
}
