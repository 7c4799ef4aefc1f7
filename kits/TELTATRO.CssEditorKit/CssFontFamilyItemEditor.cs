/*
 * Offers the installed font families in a drop-down list at a screen point and turns the chosen
 * family into a font-family value. The module initializer registers the editor under "font" when
 * the assembly loads, so ItemEditor can create it by that type name. BeginEdit builds and shows
 * the list. Choose, reached by a click or by Enter, commits the value to the grid item and then to
 * ValueSetter when one is set.
 */
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.ControlsKit;
using TELTATRO.CssKit;

namespace TELTATRO.CssEditorKit
{
    /// <summary>
    /// The editor of font-family values (ItemEditor type "font"): a list of the installed font families shown at X, Y
    /// (screen pixels); the family chosen becomes the item's value and ValueSetter's.
    /// </summary>
    public class CssFontFamilyItemEditor : ItemEditor
    {
        [ModuleInitializer]
        internal static void Register()
        {
            ItemEditor.Register("font", (format, options) => new CssFontFamilyItemEditor());
        }

        /// <summary>The property that gets the chosen family.</summary>
        public IStyleProperty ValueSetter { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public override void BeginEdit(PropertiesControlLeafItem item)
        {
            base.BeginEdit(item);
            ListBox list = new ListBox { Width = 240, Height = 300, IntegralHeight = false };
            list.Items.AddRange(FontManager.Shared.FontNames.OrderBy(x => x).ToArray());
            string current = ValueSetter != null ? ValueSetter.Value : item.Value;
            // Stored values quote names that contain spaces, so the quotes are trimmed to match
            // the list's bare names; ValueSetter's value takes precedence over the item's.
            list.SelectedItem = current == null ? null : current.Trim('"', '\'');
            ToolStripDropDown dropDown = new ToolStripDropDown { Padding = Padding.Empty };
            dropDown.Items.Add(new ToolStripControlHost(list) { Margin = Padding.Empty, Padding = Padding.Empty });
            list.MouseClick += (sender, e) => Choose(dropDown, list);
            list.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Return)
                {
                    Choose(dropDown, list);
                }
            };
            // X and Y are read here as screen coordinates, so they must be set before BeginEdit.
            dropDown.Show(new Point(X, Y));
            list.Focus();
        }

        private void Choose(ToolStripDropDown dropDown, ListBox list)
        {
            string family = list.SelectedItem as string;
            // The list closes first, so a click or Enter with nothing selected just dismisses it.
            dropDown.Close();
            if (family == null)
            {
                return;
            }
            // A family whose name contains a space is quoted, so My Font becomes "My Font", while
            // a one-word name stays bare.
            string value = family.IndexOf(' ') >= 0 ? "\"" + family + "\"" : family;
            CommitEdit(value);
            if (ValueSetter != null)
            {
                ValueSetter.Value = value;
            }
        }
    }
}
