/*
 * Pairs an assembly name with a map from toolbox category to a comma-separated list of type names;
 * the package base class loads that assembly and adds each listed type under its category.
 */
using System.Collections.Generic;

namespace ComponentPro
{
    public sealed class AssemblyToolboxItems
    {
        readonly string _assembly;
        readonly Dictionary<string, string> _toolboxItems;

        public AssemblyToolboxItems(string assembly, Dictionary<string, string> toolboxItems)
        {
            _assembly = assembly;
            _toolboxItems = toolboxItems;
        }

        public string Assembly
        {
            get { return _assembly; }
        }

        public Dictionary<string, string> ToolboxItems
        {
            get { return _toolboxItems; }
        }
    }
}
