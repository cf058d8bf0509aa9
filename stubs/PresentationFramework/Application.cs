// Stands in for WPF's PresentationFramework assembly, which Mono lacks: the package framework's
// ThreadHelper reads System.Windows.Application.Current. A host without WPF has no application.
using System.Reflection;
using System.Windows.Threading;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public class Application : DispatcherObject
    {
        public static Application Current
        {
            get { return null; }
        }
    }
}
