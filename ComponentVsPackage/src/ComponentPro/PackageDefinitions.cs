/*
 * Declares one Visual Studio package per product plus several bundle packages, each a sealed
 * subclass of ComponentVsPackageBase. Each single-product class owns a static AssemblyToolboxItems
 * that names an assembly and the types to show under a toolbox category. Bundle classes return
 * lists built from other classes' static fields. The base class derives each package's registry
 * lookup from the class name. It installs whatever ToolboxItems returns when the shell raises its
 * toolbox events. All of these packages pass Net_2, so they read from the bin\Net2_0 folder.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;

namespace ComponentPro
{
	/// <summary>
	/// The attributes register the package with the shell, and each class carries its own Guid.
	/// ProvideToolboxItems(1) sets the toolbox version; raising it makes the shell raise
	/// ToolboxUpgraded, which triggers the base's remove-and-reinstall.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", UltimateVersionInfo.Version)]
    [Guid("e79bade7-6755-466f-9788-3d8243bd0004")]
    [ProvideToolboxItems(1)]
    [ProvideLoadKey("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
    public sealed class MailPackage : ComponentVsPackageBase
    {
        /// <summary>
        /// Shared by MailPackage, BounceInspectorPackage and MailExpertPackage, so an edit here
        /// changes all three installs. Three types share one category entry, which the base splits
        /// on commas.
        /// </summary>
        internal readonly static AssemblyToolboxItems MailToolboxItems = new AssemblyToolboxItems("ComponentPro.Mail", new Dictionary<string, string> {
			{ "ComponentPro Mail", "ComponentPro.Net.Mail.Imap,ComponentPro.Net.Mail.Pop3,ComponentPro.Net.Mail.Smtp" }
		});

        /// <summary>
        /// Net_2 is also the base default.
        /// </summary>
        public MailPackage() :base(TargetFramework.Net_2)
        {
        }

        /// <summary>
        /// Returns a new list on each call, but the AssemblyToolboxItems inside, dictionary
        /// included, is the same static object every time.
        /// </summary>
        protected override List<AssemblyToolboxItems> ToolboxItems
        {
            get { return new List<AssemblyToolboxItems> { MailToolboxItems }; }
        }
    }

	/// <summary>
	/// The base derives the registry short name TemplateEngine from this class name.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", UltimateVersionInfo.Version)]
    [Guid("e79bade7-6755-466f-9788-3d8243bd0003")]
    [ProvideToolboxItems(1)]
    [ProvideLoadKeyAttribute("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
    public sealed class TemplateEnginePackage : ComponentVsPackageBase
    {
		/// <summary>
		/// One type, listed under the same category name as the mail types so it lands on that
		/// toolbox tab; MailExpertPackage reuses this field.
		/// </summary>
		internal readonly static AssemblyToolboxItems TemplateEngineToolboxItems = new AssemblyToolboxItems("ComponentPro.TemplateEngine", new Dictionary<string, string> {
			{ "ComponentPro Mail", "ComponentPro.TemplateEngine" }
		});

        public TemplateEnginePackage() :base(TargetFramework.Net_2)
        {
        }

        protected override List<AssemblyToolboxItems> ToolboxItems
        {
            get { return new List<AssemblyToolboxItems> { TemplateEngineToolboxItems }; }
        }
    }

	/// <summary>
	/// Registry short name BounceInspector.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", UltimateVersionInfo.Version)]
    [Guid("e79bade7-6755-466f-9788-3d8243bd0005")]
    [ProvideToolboxItems(1)]
    [ProvideLoadKeyAttribute("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
    public sealed class BounceInspectorPackage : ComponentVsPackageBase
    {
		/// <summary>
		/// Also part of MailExpertPackage.
		/// </summary>
		internal readonly static AssemblyToolboxItems BounceInspectorToolboxItems = new AssemblyToolboxItems("ComponentPro.BounceInspector", new Dictionary<string, string> {
			{ "ComponentPro Mail", "ComponentPro.Net.Mail.BounceInspector" }
		});

        public BounceInspectorPackage() :base(TargetFramework.Net_2)
        {
        }

        protected override List<AssemblyToolboxItems> ToolboxItems
        {
            // Returns two assemblies, so this package also loads the mail assembly and adds the
            // mail types. If either DLL fails to load, no items from either assembly are added.
            get { return new List<AssemblyToolboxItems> { BounceInspectorToolboxItems, MailPackage.MailToolboxItems }; }
        }
    }

	/// <summary>
	/// Registry short name EmailValidator.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", UltimateVersionInfo.Version)]
    [Guid("e79bade7-6755-466f-9788-3d8243bd0007")]
    [ProvideToolboxItems(1)]
    [ProvideLoadKeyAttribute("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
    public sealed class EmailValidatorPackage : ComponentVsPackageBase
    {
		/// <summary>
		/// Reused by MailExpertPackage.
		/// </summary>
		internal readonly static AssemblyToolboxItems EmailValidatorToolboxItems = new AssemblyToolboxItems("ComponentPro.EmailValidator", new Dictionary<string, string> {
			{ "ComponentPro Mail", "ComponentPro.Net.EmailValidator" }
		});

        public EmailValidatorPackage() :base(TargetFramework.Net_2)
        {
        }

        protected override List<AssemblyToolboxItems> ToolboxItems
        {
            get { return new List<AssemblyToolboxItems> { EmailValidatorToolboxItems }; }
        }
    }

	/// <summary>
	/// Registry short name Ftp.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", UltimateVersionInfo.Version)]
    [Guid("e79bade7-6755-466f-9788-3d8243bd0001")]
    [ProvideToolboxItems(1)]
    [ProvideLoadKeyAttribute("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
    public sealed class FtpPackage : ComponentVsPackageBase
    {
		/// <summary>
		/// One type under the file-transfer category, which the Sftp entry also uses;
		/// FtpExpertPackage reuses this field.
		/// </summary>
		internal readonly static AssemblyToolboxItems FtpToolboxItems = new AssemblyToolboxItems("ComponentPro.Ftp", new Dictionary<string, string> {
			{ "ComponentPro File Transfer", "ComponentPro.Net.Ftp" }
		});

        public FtpPackage() :base(TargetFramework.Net_2)
        {
        }

        protected override List<AssemblyToolboxItems> ToolboxItems
        {
            get { return new List<AssemblyToolboxItems> { FtpToolboxItems }; }
        }
    }

	/// <summary>
	/// Registry short name Sftp.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", UltimateVersionInfo.Version)]
    [Guid("a79bade7-6755-466f-9788-3d8243bd0002")]
    [ProvideToolboxItems(1)]
    [ProvideLoadKeyAttribute("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
    public sealed class SftpPackage : ComponentVsPackageBase
    {
		/// <summary>
		/// Two types in one comma list; the base splits it into two GetType lookups.
		/// </summary>
		internal readonly static AssemblyToolboxItems SftpToolboxItems = new AssemblyToolboxItems("ComponentPro.Sftp", new Dictionary<string, string> {
			{ "ComponentPro File Transfer", "ComponentPro.Net.Sftp,ComponentPro.Net.Scp" }
		});

        public SftpPackage() :base(TargetFramework.Net_2)
        {
        }

        protected override List<AssemblyToolboxItems> ToolboxItems
        {
            get { return new List<AssemblyToolboxItems> { SftpToolboxItems }; }
        }
    }

	/// <summary>
	/// Registry short name Terminal.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", UltimateVersionInfo.Version)]
    [Guid("a79bade7-6755-466f-9788-3d8243bd000c")]
    [ProvideToolboxItems(1)]
    [ProvideLoadKeyAttribute("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
    public sealed class TerminalPackage : ComponentVsPackageBase
    {
		/// <summary>
		/// Two control types, also installed by FtpExpertPackage.
		/// </summary>
		internal readonly static AssemblyToolboxItems TerminalToolboxItems = new AssemblyToolboxItems("ComponentPro.Terminal", new Dictionary<string, string> {
			{ "ComponentPro Terminal", "ComponentPro.Net.Terminal.SshTerminalControl,ComponentPro.Net.Terminal.TelnetTerminalControl" }
		});

        public TerminalPackage() :base(TargetFramework.Net_2)
        {
        }

        protected override List<AssemblyToolboxItems> ToolboxItems
        {
            get { return new List<AssemblyToolboxItems> { TerminalToolboxItems }; }
        }
    }

	/// <summary>
	/// Registry short name Netkit; this package installs six separate assemblies.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", UltimateVersionInfo.Version)]
    [Guid("a79bade7-6755-466f-9788-3d8243bd0006")]
    [ProvideToolboxItems(1)]
    [ProvideLoadKeyAttribute("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
    public sealed class NetkitPackage : ComponentVsPackageBase
    {
		/// <summary>
		/// Each of the six fields names its own assembly, and each assembly is loaded from the bin
		/// folder; all six share the network category.
		/// </summary>
		internal readonly static AssemblyToolboxItems DnsToolboxItems = new AssemblyToolboxItems("ComponentPro.Dns", new Dictionary<string, string> {
			{ "ComponentPro Network", "ComponentPro.Net.DnsClient" }
		});

		/// <summary>
		/// Two types from one assembly.
		/// </summary>
		internal readonly static AssemblyToolboxItems TraceRouteToolboxItems = new AssemblyToolboxItems("ComponentPro.TraceRoute", new Dictionary<string, string> {
			{ "ComponentPro Network", "ComponentPro.Net.TraceRouteClient,ComponentPro.Net.IcmpClient" }
		});

		internal readonly static AssemblyToolboxItems WhoIsToolboxItems = new AssemblyToolboxItems("ComponentPro.WhoIs", new Dictionary<string, string> {
			{ "ComponentPro Network", "ComponentPro.Net.WhoIsClient" }
		});

		internal readonly static AssemblyToolboxItems IPLookupToolboxItems = new AssemblyToolboxItems("ComponentPro.IPLookup", new Dictionary<string, string> {
			{ "ComponentPro Network", "ComponentPro.Net.IPLookup" }
		});

		/// <summary>
		/// Three types checked one by one; a missing type is logged and the others still install.
		/// </summary>
		internal readonly static AssemblyToolboxItems TimeToolboxItems = new AssemblyToolboxItems("ComponentPro.Time", new Dictionary<string, string> {
			{ "ComponentPro Network", "ComponentPro.Net.NtpTimeClient,ComponentPro.Net.DaytimeClient,ComponentPro.Net.TimeClient" }
		});

		/// <summary>
		/// The assembly name here differs from the field name, and LoadAssembly uses this string.
		/// </summary>
		internal readonly static AssemblyToolboxItems ProxyToolboxItems = new AssemblyToolboxItems("ComponentPro.Network", new Dictionary<string, string> {
			{ "ComponentPro Network", "ComponentPro.Net.ProxyClient" }
		});

        public NetkitPackage() :base(TargetFramework.Net_2)
        {
        }

        /// <summary>
        /// This list sets the load and add order. A failure loading any one DLL leaves all six
        /// uninstalled, because enumeration finishes before anything is added.
        /// </summary>
        protected override List<AssemblyToolboxItems> ToolboxItems
        {
            get { return new List<AssemblyToolboxItems> { DnsToolboxItems, TraceRouteToolboxItems, WhoIsToolboxItems, IPLookupToolboxItems, TimeToolboxItems, ProxyToolboxItems }; }
        }
    }

	/// <summary>
	/// Registry short name Excel; DocExpertPackage reuses ExcelToolboxItems.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", UltimateVersionInfo.Version)]
    [Guid("e79bade7-6755-466f-9788-3d8243bd0008")]
    [ProvideToolboxItems(1)]
    [ProvideLoadKeyAttribute("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
    public sealed class ExcelPackage : ComponentVsPackageBase
    {
		internal readonly static AssemblyToolboxItems ExcelToolboxItems = new AssemblyToolboxItems("ComponentPro.Excel", new Dictionary<string, string> {
			{ "ComponentPro Document", "ComponentPro.Excel.ExcelControl" }
		});

        public ExcelPackage() :base(TargetFramework.Net_2)
        {
        }

        protected override List<AssemblyToolboxItems> ToolboxItems
        {
            get { return new List<AssemblyToolboxItems> { ExcelToolboxItems }; }
        }
    }

	/// <summary>
	/// Registry short name Pdf; also included in DocExpertPackage.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", UltimateVersionInfo.Version)]
    [Guid("e79bade7-6755-466f-9788-3d8243bd0009")]
    [ProvideToolboxItems(1)]
    [ProvideLoadKeyAttribute("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
    public sealed class PdfPackage : ComponentVsPackageBase
    {
		internal readonly static AssemblyToolboxItems PdfToolboxItems = new AssemblyToolboxItems("ComponentPro.Pdf", new Dictionary<string, string> {
			{ "ComponentPro Document", "ComponentPro.Pdf.PdfControl" }
		});

        public PdfPackage() :base(TargetFramework.Net_2)
        {
        }

        protected override List<AssemblyToolboxItems> ToolboxItems
        {
            get { return new List<AssemblyToolboxItems> { PdfToolboxItems }; }
        }
    }

	/// <summary>
	/// Registry short name PdfViewer; none of the bundles below include this entry.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", UltimateVersionInfo.Version)]
    [Guid("e79bade7-6755-466f-9788-3d8243bd000a")]
    [ProvideToolboxItems(1)]
    [ProvideLoadKeyAttribute("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
    public sealed class PdfViewerPackage : ComponentVsPackageBase
	{
		/// <summary>
		/// The viewer and navigator types both go under the document category.
		/// </summary>
		internal readonly static AssemblyToolboxItems PdfViewerToolboxItems = new AssemblyToolboxItems("ComponentPro.PdfViewer", new Dictionary<string, string> {
			{ "ComponentPro Document", "ComponentPro.Windows.UI.PdfViewer,ComponentPro.Windows.UI.PdfViewerNavigator" }
		});

		public PdfViewerPackage()
			:base(TargetFramework.Net_2)
		{            
		}

        protected override List<AssemblyToolboxItems> ToolboxItems
        {
            get { return new List<AssemblyToolboxItems> { PdfViewerToolboxItems }; }
        }
    }

	/// <summary>
	/// Registry short name Word; also included in DocExpertPackage.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", UltimateVersionInfo.Version)]
    [Guid("e79bade7-6755-466f-9788-3d8243bd000d")]
    [ProvideToolboxItems(1)]
    [ProvideLoadKeyAttribute("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
    public sealed class WordPackage : ComponentVsPackageBase
	{
		internal readonly static AssemblyToolboxItems WordToolboxItems = new AssemblyToolboxItems("ComponentPro.Word", new Dictionary<string, string> {
			{ "ComponentPro Document", "ComponentPro.Word.WordControl" }
		});

		public WordPackage() :base(TargetFramework.Net_2)
        {
        }

        protected override List<AssemblyToolboxItems> ToolboxItems
        {
            get { return new List<AssemblyToolboxItems> { WordToolboxItems }; }
        }
	}

	/// <summary>
	/// Registry short name Zip.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", UltimateVersionInfo.Version)]
    [Guid("a79bade7-6755-466f-9788-3d8243bd000e")]
    [ProvideToolboxItems(1)]
    [ProvideLoadKeyAttribute("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
    public sealed class ZipPackage : ComponentVsPackageBase
    {
		/// <summary>
		/// Five types from one assembly, each resolved and logged separately.
		/// </summary>
		internal readonly static AssemblyToolboxItems ZipToolboxItems = new AssemblyToolboxItems("ComponentPro.Zip", new Dictionary<string, string> {
			{ "ComponentPro Compression", "ComponentPro.Compression.Zip,ComponentPro.Compression.Gzip,ComponentPro.Compression.Tar,ComponentPro.Compression.Tgz,ComponentPro.Compression.RealTimeZip" }
		});

        public ZipPackage():base(TargetFramework.Net_2)
        {
        }

        protected override List<AssemblyToolboxItems> ToolboxItems
        {
            get { return new List<AssemblyToolboxItems> { ZipToolboxItems }; }
        }
    }

	/// <summary>
	/// The bundles register the literal version 1.0 rather than the shared constant. Registry short
	/// name FtpExpert.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", "1.0")]
	[Guid("e79bade7-6755-466f-9788-3d8243bd1001")]
	[ProvideToolboxItems(1)]
    [ProvideLoadKeyAttribute("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
	public sealed class FtpExpertPackage : ComponentVsPackageBase
	{
		public FtpExpertPackage() : base(TargetFramework.Net_2)
		{
		}

		protected override List<AssemblyToolboxItems> ToolboxItems
		{
			// Has no field of its own and combines the file-transfer and terminal entries, three
			// assemblies in all.
			get { return new List<AssemblyToolboxItems> { FtpPackage.FtpToolboxItems, SftpPackage.SftpToolboxItems, TerminalPackage.TerminalToolboxItems }; }
		}
	}

	/// <summary>
	/// Registry short name MailExpert.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", "1.0")]
	[Guid("e79bade7-6755-466f-9788-3d8243bd1005")]
	[ProvideToolboxItems(1)]
    [ProvideLoadKeyAttribute("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
	public sealed class MailExpertPackage : ComponentVsPackageBase
	{
		public MailExpertPackage()
			: base(TargetFramework.Net_2)
		{
		}

		protected override List<AssemblyToolboxItems> ToolboxItems
		{
			// Four assemblies; edits to any of those four classes' fields show up here.
			get { return new List<AssemblyToolboxItems> { MailPackage.MailToolboxItems, BounceInspectorPackage.BounceInspectorToolboxItems, EmailValidatorPackage.EmailValidatorToolboxItems, TemplateEnginePackage.TemplateEngineToolboxItems }; }
		}
	}

	/// <summary>
	/// Registry short name DocExpert.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", "1.0")]
	[Guid("e79bade7-6755-466f-9788-3d8243bd1002")]
	[ProvideToolboxItems(1)]
    [ProvideLoadKeyAttribute("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
	public sealed class DocExpertPackage : ComponentVsPackageBase
	{
		public DocExpertPackage()
			: base(TargetFramework.Net_2)
		{
		}

		protected override List<AssemblyToolboxItems> ToolboxItems
		{
			// Excel, Pdf and Word entries; the PdfViewer entry is not included.
			get { return new List<AssemblyToolboxItems> { ExcelPackage.ExcelToolboxItems, PdfPackage.PdfToolboxItems, WordPackage.WordToolboxItems }; }
		}
	}

}
