/*
 * Declares the Visual Studio package with the widest toolbox set shown here. It returns the
 * fourteen groups that NetworkExpertPackage returns, plus Excel, Pdf and Word, for seventeen
 * entries in all. Like its sibling, it passes TargetFramework.Net_2 to ComponentVsPackageBase and
 * takes its package GUID from VsPackageIds.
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
    /// These attributes match NetworkExpertPackage except for the Guid value, which is the
    /// StudioPackage constant.
    /// </summary>
    [ProvideToolboxItems(1)]
    [Guid(VsPackageIds.StudioPackage)]
    [InstalledProductRegistration(false, "#110", "#112", "1.0")]
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [ProvideLoadKey("Standard", "1.0", "ComponentVsPackage", "ComponentPro", 1)]
    public sealed class StudioPackage : ComponentVsPackageBase
    {
        protected override List<AssemblyToolboxItems> ToolboxItems
        {
            get
            {
                // The first fourteen entries keep the same order as the NetworkExpertPackage list.
                // The last three add the document components, so a change to the shared groups has
                // to be made in both files.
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
                    ZipPackage.ZipToolboxItems,
                    ExcelPackage.ExcelToolboxItems,
                    PdfPackage.PdfToolboxItems,
                    WordPackage.WordToolboxItems
                };
            }
        }

        /// <summary>
        /// Passes the same target framework as NetworkExpertPackage.
        /// </summary>
        public StudioPackage()
            : base(TargetFramework.Net_2)
        {
        }
    }
}
