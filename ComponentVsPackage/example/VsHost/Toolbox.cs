/*
 * Gives the VsHost an in-memory IToolboxService that packages can fill. Items are kept as category
 * and item pairs in one list in the order they were added, and each add and remove is printed to
 * the console. The queries filter that same list. The two-argument add and remove hold the logic;
 * the one-argument forms pass SelectedCategory or null to them. Designer-host overloads ignore the
 * host, creators, linked items and serialization throw NotSupportedException, and selection and
 * support queries answer null or false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;

namespace ComponentPro.VsHost
{
    /// <summary>
    /// The host's toolbox: it keeps the items it is given by category and prints each add and
    /// remove. What a package never asks of a toolbox is not supported.
    /// </summary>
    sealed class Toolbox : IToolboxService
    {
        /// <summary>
        /// A list of pairs keeps the order of adding and allows the same item in several categories
        /// or twice in one.
        /// </summary>
        readonly List<KeyValuePair<string, ToolboxItem>> _items = new List<KeyValuePair<string, ToolboxItem>>();

        public void AddToolboxItem(ToolboxItem toolboxItem, string category)
        {
            // No duplicate check: adding the same item again stores a second pair, and the
            // category may be null.
            _items.Add(new KeyValuePair<string, ToolboxItem>(category, toolboxItem));
            Console.WriteLine("Toolbox add: {0} [{1}] {2}", toolboxItem.DisplayName, category, toolboxItem.TypeName);
        }

        public void AddToolboxItem(ToolboxItem toolboxItem)
        {
            // SelectedCategory is null until set, so items added this way are stored under a null
            // category.
            AddToolboxItem(toolboxItem, SelectedCategory);
        }

        public void RemoveToolboxItem(ToolboxItem toolboxItem, string category)
        {
            // Matching is by TypeName, not by reference, and ToList takes the matches first so the
            // list can change inside the loop. With pairs (A, T), (B, T), (A, U), removing a T
            // item from "A" drops only (A, T), while a null category drops both T pairs.
            foreach (var item in _items.Where(i => i.Value.TypeName == toolboxItem.TypeName && (category == null || i.Key == category)).ToList())
            {
                _items.Remove(item);
                Console.WriteLine("Toolbox remove: {0} [{1}] {2}", item.Value.DisplayName, item.Key, item.Value.TypeName);
            }
        }

        public void RemoveToolboxItem(ToolboxItem toolboxItem)
        {
            RemoveToolboxItem(toolboxItem, null);
        }

        public CategoryNameCollection CategoryNames
        {
            // Distinct keeps first-seen order and includes null when any item was added without a
            // category.
            get { return new CategoryNameCollection(_items.Select(i => i.Key).Distinct().ToArray()); }
        }

        public string SelectedCategory { get; set; }

        public ToolboxItemCollection GetToolboxItems(string category)
        {
            // Category comparison is exact, so asking for null returns the items added under a
            // null category.
            return new ToolboxItemCollection(_items.Where(i => i.Key == category).Select(i => i.Value).ToArray());
        }

        public ToolboxItemCollection GetToolboxItems()
        {
            return new ToolboxItemCollection(_items.Select(i => i.Value).ToArray());
        }

        /// <summary>
        /// The host is ignored; the answer is the same as without one.
        /// </summary>
        public ToolboxItemCollection GetToolboxItems(string category, IDesignerHost host) { return GetToolboxItems(category); }
        public ToolboxItemCollection GetToolboxItems(IDesignerHost host) { return GetToolboxItems(); }
        public void AddCreator(ToolboxItemCreatorCallback creator, string format) { throw new NotSupportedException(); }
        public void AddCreator(ToolboxItemCreatorCallback creator, string format, IDesignerHost host) { throw new NotSupportedException(); }
        public void AddLinkedToolboxItem(ToolboxItem toolboxItem, IDesignerHost host) { throw new NotSupportedException(); }
        public void AddLinkedToolboxItem(ToolboxItem toolboxItem, string category, IDesignerHost host) { throw new NotSupportedException(); }
        public ToolboxItem DeserializeToolboxItem(object serializedObject) { throw new NotSupportedException(); }
        public ToolboxItem DeserializeToolboxItem(object serializedObject, IDesignerHost host) { throw new NotSupportedException(); }
        /// <summary>
        /// Nothing tracks a selection, since SetSelectedToolboxItem does nothing, so this is always
        /// null.
        /// </summary>
        public ToolboxItem GetSelectedToolboxItem() { return null; }
        public ToolboxItem GetSelectedToolboxItem(IDesignerHost host) { return null; }
        /// <summary>
        /// Every serialized object is reported as unsupported.
        /// </summary>
        public bool IsSupported(object serializedObject, IDesignerHost host) { return false; }
        public bool IsSupported(object serializedObject, ICollection filterAttributes) { return false; }
        public bool IsToolboxItem(object serializedObject) { return false; }
        public bool IsToolboxItem(object serializedObject, IDesignerHost host) { return false; }
        /// <summary>
        /// Nothing to refresh: the queries read the list directly each time.
        /// </summary>
        public void Refresh() { }
        public void RemoveCreator(string format) { throw new NotSupportedException(); }
        public void RemoveCreator(string format, IDesignerHost host) { throw new NotSupportedException(); }
        public void SelectedToolboxItemUsed() { }
        public object SerializeToolboxItem(ToolboxItem toolboxItem) { throw new NotSupportedException(); }
        public bool SetCursor() { return false; }
        public void SetSelectedToolboxItem(ToolboxItem toolboxItem) { }
    }
}
