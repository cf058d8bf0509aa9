/*
 * Declares a Visual Studio package that offers toolbox items from fourteen component groups. It
 * does this by overriding the ToolboxItems list of ComponentVsPackageBase and passing
 * TargetFramework.Net_2 to the base constructor. The registration attributes tie the class to its
 * GUID constant in VsPackageIds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Resources;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace ComponentPro
{
    /// <summary>
    /// Each package has its own GUID; the registration attributes are otherwise identical to those
    /// on StudioPackage. The "#110" and "#112" values are resource references rather than literal
    /// text.
    /// </summary>
    [ProvideToolboxItems(1)]
    [Guid(VsPackageIds.NetworkExpertPackage)]
    [InstalledProductRegistration(false, "#110", "#112", "1.0")]
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [ProvideLoadKey("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
    public sealed class NetworkExpertPackage : ComponentVsPackageBase
    {
        protected override List<AssemblyToolboxItems> ToolboxItems
        {
            get
            {
                // A new list is built on every get, so callers cannot change what a later get
                // returns. Each entry comes from a static member of another package class.
                return new List<AssemblyToolboxItems>()
                {
                    BounceInspectorPackage.BounceInspectorToolboxItems,
                    EmailValidatorPackage.EmailValidatorToolboxItems,
                    FtpPackage.FtpToolboxItems,
                    MailPackage.MailToolboxItems,
                    NetkitPackage.DnsToolboxItems,
                    NetkitPackage.IPLookupToolboxItems,
                    NetkitPackage.ProxyToolboxItems,
                    NetkitPackage.TimeToolboxItems,
                    NetkitPackage.TraceRouteToolboxItems,
                    NetkitPackage.WhoIsToolboxItems,
                    SftpPackage.SftpToolboxItems,
                    TemplateEnginePackage.TemplateEngineToolboxItems,
                    TerminalPackage.TerminalToolboxItems,
                    ZipPackage.ZipToolboxItems
                };
            }
        }

        /// <summary>
        /// The base class receives Net_2 as its target framework.
        /// </summary>
        public NetworkExpertPackage()
            : base(TargetFramework.Net_2)
        {
        }
    }
}
