// Stands in for the framework's System.Drawing.Design.ToolboxService.GetToolboxItem, which Mono
// leaves unimplemented (it throws NotImplementedException). Compiled into the package off Windows only.
using System.ComponentModel;

namespace System.Drawing.Design
{
    internal abstract class ToolboxService
    {
        /// <summary>
        /// Creates the toolbox item a type asks for through its ToolboxItemAttribute: none for
        /// ToolboxItem(false), the named ToolboxItem type built for the type, or a plain ToolboxItem.
        /// </summary>
        public static ToolboxItem GetToolboxItem(Type toolType)
        {
            var attribute = (ToolboxItemAttribute)TypeDescriptor.GetAttributes(toolType)[typeof(ToolboxItemAttribute)];
            if (attribute == null || attribute.IsDefaultAttribute())
                return new ToolboxItem(toolType);
            if (attribute.Equals(ToolboxItemAttribute.None))
                return null;
            var itemType = attribute.ToolboxItemType;
            var constructor = itemType.GetConstructor(new[] { typeof(Type) });
            if (constructor != null)
                return (ToolboxItem)constructor.Invoke(new object[] { toolType });
            var item = (ToolboxItem)Activator.CreateInstance(itemType);
            item.Initialize(toolType);
            return item;
        }
    }
}
