// The WinForms property list of the property editors (PropertiesControl, its leaf items and their item editors), with what the CSS dialogs use.
using System;
using System.Collections.Generic;

namespace TELTATRO.ControlsKit
{
    /// <summary>
    /// A WinForms list of named properties, the <see cref="PropertiesControlLeafItem"/>s it owns.
    /// </summary>
    public partial class PropertiesControl : System.Windows.Forms.Control
    {
    }

    /// <summary>
    /// One property of a <see cref="PropertiesControl"/>: its name, caption and value, edited by its
    /// <see cref="ItemEditor"/> when <see cref="StartEdit"/> is called and <see cref="AllowEdit"/> is set.
    /// </summary>
    public class PropertiesControlLeafItem
    {
        public System.Windows.Forms.Control Parent { get; set; }

        public string Name { get; set; }

        public string Text { get; set; }

        public string Value { get; set; }

        public bool AllowEdit { get; set; }

        /// <summary>
        /// The size of the item's edit area, in pixels.
        /// </summary>
        public int Width { get; set; }

        public int Height { get; set; }

        public ItemEditor ItemEditor { get; set; }

        /// <summary>
        /// Starts editing the value with the item's editor (prepared for this item by ItemEditor.PrepareEdit).
        /// </summary>
        public void StartEdit()
        {
            if (AllowEdit && ItemEditor != null)
            {
                ItemEditor.BeginEdit(this);
            }
        }
    }

    /// <summary>
    /// Edits the value of a <see cref="PropertiesControlLeafItem"/>. Editors are made by type name
    /// through <see cref="Create"/>; a library registers its editors with <see cref="Register"/>.
    /// </summary>
    public class ItemEditor
    {
        private static readonly Dictionary<string, Func<string, string, ItemEditor>> Factories = new Dictionary<string, Func<string, string, ItemEditor>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The item being edited.
        /// </summary>
        public PropertiesControlLeafItem Item { get; private set; }

        /// <summary>
        /// Makes <paramref name="factory"/> the maker of the editors of <paramref name="type"/>; it
        /// gets Create's other two arguments.
        /// </summary>
        public static void Register(string type, Func<string, string, ItemEditor> factory)
        {
            Factories[type] = factory;
        }

        /// <summary>
        /// An editor for values of <paramref name="type"/> (e.g. "font"); a plain editor when no
        /// editor is registered for the type.
        /// </summary>
        public static ItemEditor Create(string type, string format, string options)
        {
            Func<string, string, ItemEditor> factory;
            if (type != null && Factories.TryGetValue(type, out factory))
            {
                return factory(format, options);
            }
            return new ItemEditor();
        }

        /// <summary>
        /// Binds the editor to the item it will edit.
        /// </summary>
        public virtual void PrepareEdit(PropertiesControlLeafItem item)
        {
            Item = item;
        }

        /// <summary>
        /// Shows the editing UI for the item; the plain editor has none.
        /// </summary>
        public virtual void BeginEdit(PropertiesControlLeafItem item)
        {
            Item = item;
        }

        /// <summary>
        /// Ends editing with the value the user chose.
        /// </summary>
        protected virtual void CommitEdit(string value)
        {
            if (Item != null)
            {
                Item.Value = value;
                PropertiesControl parent = Item.Parent as PropertiesControl;
                if (parent != null)
                {
                    parent.OnItemValueChanged(Item);
                }
            }
        }
    }
}
