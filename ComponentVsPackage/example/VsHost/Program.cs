using System;
using System.Drawing;
using System.Drawing.Design;
using System.Resources;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace ComponentPro.VsHost
{
    /// <summary>
    /// Does Visual Studio's part for one package and no more: sites it, raises the toolbox events
    /// and asks its About box answers, then reads the About box resources as Visual Studio would.
    /// Usage: VsHost &lt;PackageClassName&gt; [--root &lt;productRoot&gt;] [--upgrade]
    /// Under mono: MONO_IOMAP=all (the package joins paths with backslashes) and MONO_REGISTRY_PATH
    /// set to a writable folder, which holds HKLM.
    /// </summary>
    static class Program
    {
        const uint PKGRF_TOOLBOXITEMS = 1, PKGRF_TOOLBOXSETUP = 2;

        static int Main(string[] args)
        {
            var type = args.Length == 0 ? null : typeof(ComponentVsPackageBase).Assembly.GetType("ComponentPro." + args[0]);
            if (type == null || type.IsAbstract || !type.IsSubclassOf(typeof(ComponentVsPackageBase)))
            {
                Console.WriteLine("Usage: VsHost <PackageClassName> [--root <productRoot>] [--upgrade]");
                return 1;
            }
            var name = args[0];
            var rootAt = Array.IndexOf(args, "--root");
            if (rootAt > 0 && rootAt + 1 < args.Length)
                RegisterProduct(name, args[rootAt + 1]);

            var package = (IVsPackage)Activator.CreateInstance(type);
            var services = new ServiceProvider();
            ErrorHandler.ThrowOnFailure(package.SetSite(services));
            ErrorHandler.ThrowOnFailure(package.ResetDefaults(PKGRF_TOOLBOXITEMS));
            if (Array.IndexOf(args, "--upgrade") > 0)
            {
                Console.WriteLine("Upgrading the toolbox");
                ErrorHandler.ThrowOnFailure(package.ResetDefaults(PKGRF_TOOLBOXSETUP));
            }

            var product = (IVsInstalledProduct)package;
            string text;
            uint id;
            product.OfficialName(out text);
            Console.WriteLine("OfficialName: " + text);
            product.ProductDetails(out text);
            Console.WriteLine("ProductDetails: " + text);
            product.ProductID(out text);
            Console.WriteLine("ProductID: " + text);
            product.IdIcoLogoForAboutbox(out id);
            Console.WriteLine("IdIcoLogoForAboutbox: " + id);
            PrintAboutBoxResources(type, id);
            package.Close();
            return 0;
        }

        /// <summary>
        /// As Visual Studio does for a package with managed resources only: resolves the
        /// InstalledProductRegistration values that begin with '#' from its "VSPackage" resources
        /// and loads the About box icon by the id the package gave.
        /// </summary>
        static void PrintAboutBoxResources(Type type, uint iconId)
        {
            var registration = (InstalledProductRegistrationAttribute)Attribute.GetCustomAttribute(type, typeof(InstalledProductRegistrationAttribute));
            var resources = new ResourceManager("VSPackage", type.Assembly);
            foreach (var value in new[] { registration.ProductName, registration.ProductDetails })
                if (value.StartsWith("#"))
                    Console.WriteLine("Resource {0}: {1}", value, resources.GetString(value.Substring(1)));
            var icon = (Icon)resources.GetObject(iconId.ToString());
            Console.WriteLine("Resource {0}: icon {1}x{2}", iconId, icon.Width, icon.Height);
        }

        /// <summary>
        /// Writes what the product's installer would: the assembly folder of Ultimate&lt;Name&gt;Net,
        /// with the name derived from the class name as the package does.
        /// </summary>
        static void RegisterProduct(string packageName, string root)
        {
            var keyName = @"SOFTWARE\Wow6432Node\Microsoft\.NETFramework\AssemblyFolders\Ultimate" + packageName.Replace("Package", "") + "Net";
            using (var key = Registry.LocalMachine.CreateSubKey(keyName))
                key.SetValue("", System.IO.Path.GetFullPath(root) + @"\bin\Net2_0");
        }

        /// <summary>
        /// The host's OLE service provider: a toolbox and the activity log; any other service is
        /// refused with E_NOINTERFACE.
        /// </summary>
        sealed class ServiceProvider : IOleServiceProvider
        {
            readonly Toolbox _toolbox = new Toolbox();
            readonly ActivityLog _activityLog = new ActivityLog();

            public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
            {
                object service = null;
                if (guidService == typeof(IToolboxService).GUID)
                    service = _toolbox;
                else if (guidService == typeof(SVsActivityLog).GUID)
                    service = _activityLog;
                ppvObject = service == null ? IntPtr.Zero : Marshal.GetIUnknownForObject(service);
                return service == null ? VSConstants.E_NOINTERFACE : VSConstants.S_OK;
            }
        }

        sealed class ActivityLog : IVsActivityLog
        {
            public int LogEntry(uint actType, string pszSource, string pszDescription)
            {
                Console.WriteLine("Activity log: {0}: {1}", pszSource, pszDescription);
                return VSConstants.S_OK;
            }

            public int LogEntryGuid(uint actType, string pszSource, string pszDescription, Guid guid) { return LogEntry(actType, pszSource, pszDescription + " " + guid); }
            public int LogEntryHr(uint actType, string pszSource, string pszDescription, int hr) { return LogEntry(actType, pszSource, pszDescription + " hr=" + hr); }
            public int LogEntryGuidHr(uint actType, string pszSource, string pszDescription, Guid guid, int hr) { return LogEntry(actType, pszSource, pszDescription + " " + guid + " hr=" + hr); }
            public int LogEntryPath(uint actType, string pszSource, string pszDescription, string pszPath) { return LogEntry(actType, pszSource, pszDescription + " " + pszPath); }
            public int LogEntryGuidPath(uint actType, string pszSource, string pszDescription, Guid guid, string pszPath) { return LogEntry(actType, pszSource, pszDescription + " " + guid + " " + pszPath); }
            public int LogEntryHrPath(uint actType, string pszSource, string pszDescription, int hr, string pszPath) { return LogEntry(actType, pszSource, pszDescription + " hr=" + hr + " " + pszPath); }
            public int LogEntryGuidHrPath(uint actType, string pszSource, string pszDescription, Guid guid, int hr, string pszPath) { return LogEntry(actType, pszSource, pszDescription + " " + guid + " hr=" + hr + " " + pszPath); }
        }
    }
}
