/*
 * Shows the items as grid rows, a read-only name column and a value column, with each row's item
 * in its Tag. Typing in a value cell writes the text back to the item and raises ItemValueChanged
 * when it differs. A double click on a row whose item has an editor prepares that editor and
 * starts it. Editors report through OnItemValueChanged, reached via the item's Parent.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TELTATRO.ControlsKit
{
    /// <summary>The list of a PropertiesControl: a name column and an editable value column, one row an item.</summary>
    public partial class PropertiesControl
    {
        private readonly DataGridView _grid = new DataGridView();

        public PropertiesControl()
        {
            // Starts empty; after changing it, RefreshItems must be called to show it.
            Items = new List<PropertiesControlLeafItem>();
            _grid.Dock = DockStyle.Fill;
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.RowHeadersVisible = false;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.Columns.Add("Name", "Property");
            _grid.Columns.Add("Value", "Value");
            _grid.Columns[0].ReadOnly = true;
            _grid.CellEndEdit += Grid_CellEndEdit;
            _grid.CellDoubleClick += Grid_CellDoubleClick;
            Controls.Add(_grid);
        }

        public List<PropertiesControlLeafItem> Items { get; private set; }

        /// <summary>Raised when the user has changed an item's value.</summary>
        public event EventHandler<PropertiesControlLeafItem> ItemValueChanged;

        /// <summary>Shows the items again (after Items changed).</summary>
        public void RefreshItems()
        {
            _grid.Rows.Clear();
            foreach (PropertiesControlLeafItem item in Items)
            {
                // Lets the item's editor find this control and raise ItemValueChanged when it
                // commits.
                item.Parent = this;
                int row = _grid.Rows.Add(item.Text ?? item.Name, item.Value);
                // Items with an editor are edited only through it, on double click, so their cell
                // cannot be typed in.
                _grid.Rows[row].Cells[1].ReadOnly = !item.AllowEdit || item.ItemEditor != null;
                _grid.Rows[row].Tag = item;
            }
        }

        /// <summary>Called by an item when its value was set by its editor.</summary>
        internal void OnItemValueChanged(PropertiesControlLeafItem item)
        {
            if (ItemValueChanged != null)
            {
                ItemValueChanged(this, item);
            }
        }

        private void Grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            PropertiesControlLeafItem item = _grid.Rows[e.RowIndex].Tag as PropertiesControlLeafItem;
            // Convert.ToString turns a null cell into an empty string, which equals a null Value,
            // so leaving an empty cell unchanged raises nothing.
            string value = Convert.ToString(_grid.Rows[e.RowIndex].Cells[1].Value);
            if (item != null && value != (item.Value ?? string.Empty))
            {
                item.Value = value;
                OnItemValueChanged(item);
            }
        }

        private void Grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // RowIndex is -1 for the column header, which has no item.
            PropertiesControlLeafItem item = e.RowIndex < 0 ? null : _grid.Rows[e.RowIndex].Tag as PropertiesControlLeafItem;
            if (item != null && item.ItemEditor != null)
            {
                item.ItemEditor.PrepareEdit(item);
                // StartEdit opens the editor only when the item's AllowEdit is set.
                item.StartEdit();
            }
        }
    }
}
