/*
 * Manages a data grid's column layout in two ways. DataGridHelper writes each column's display
 * index, visibility and width to the registry under a versioned key and applies them back.
 * ManageColumnsWindow edits a collection of DataGridColumnSettings, each a copy of one column's
 * header, index and visibility taken by LoadColumn. The user can reorder entries, toggle them, or
 * reset them from a second set of settings keyed by column. On OK each entry's Index is
 * overwritten with its list position.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TELTATRO.CoreKit;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// The header, position and visibility of a data grid column, as edited in the
    /// <see cref="ManageColumnsWindow"/> or kept as the column's factory settings.
    /// </summary>
    public class DataGridColumnSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as Visible, so a settings object never loaded from a column counts as shown.
        /// </summary>
        private Visibility _visibility = Visibility.Visible;

        public event PropertyChangedEventHandler PropertyChanged;

        public DataGridColumn Column { get; private set; }

        public string Header { get; set; }

        /// <summary>
        /// The column's display index; -1 when unknown.
        /// </summary>
        public int Index { get; set; } = -1;

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                // Setting the same value raises no events.
                if (_visibility != value)
                {
                    _visibility = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Visibility)));
                    // IsVisible is derived from Visibility, so it is raised too; the dialog's
                    // check boxes bind to IsVisible and must follow Visibility changes made by
                    // Reset.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible)));
                }
            }
        }

        /// <summary>
        /// Visibility as a check box value.
        /// </summary>
        public bool IsVisible
        {
            get { return Visibility == Visibility.Visible; }
            // Unchecking gives Hidden, never Collapsed; a column loaded as Collapsed reads as
            // unchecked and becomes Visible once checked.
            set { Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>
        /// Takes the column's current header, display index and visibility.
        /// </summary>
        public void LoadColumn(DataGridColumn col)
        {
            Column = col;
            // Non-string header content is kept as its ToString text; a null header stays null.
            Header = col.Header != null ? col.Header.ToString() : null;
            Index = col.DisplayIndex;
            Visibility = col.Visibility;
        }
    }

    /// <summary>
    /// Keeps the layout of a data grid's columns (order, visibility, width) in the registry.
    /// </summary>
    public static class DataGridHelper
    {
        /// <summary>
        /// Applies the layout saved under <paramref name="name"/>; a layout saved with another
        /// <paramref name="version"/> (of the grid's columns) is ignored.
        /// </summary>
        public static void LoadColumns(DataGrid grid, Registry registry, string name, int version)
        {
            using (Registry reg = new Registry(registry, name))
            {
                // A missing version reads as -1. For example, a layout saved with version 2 and
                // loaded with version 3 is skipped, and the grid keeps its current layout.
                if (reg.GetInt("Version", -1) != version)
                {
                    return;
                }
                List<KeyValuePair<DataGridColumn, int>> order = new List<KeyValuePair<DataGridColumn, int>>();
                for (int i = 0; i < grid.Columns.Count; i++)
                {
                    DataGridColumn column = grid.Columns[i];
                    string key = GetKey(column, i);
                    // A saved index outside the current column count is skipped. For example, 7 in
                    // a grid that now has 5 columns leaves that column where it is.
                    int displayIndex = reg.GetInt(key + "/DisplayIndex", -1);
                    if (displayIndex >= 0 && displayIndex < grid.Columns.Count)
                    {
                        order.Add(new KeyValuePair<DataGridColumn, int>(column, displayIndex));
                    }
                    // Without a saved value the column keeps its current visibility; a saved false
                    // gives Hidden.
                    column.Visibility = reg.GetBool(key + "/Visible", column.Visibility == Visibility.Visible) ? Visibility.Visible : Visibility.Hidden;
                    double width = reg.GetDouble(key + "/Width", -1);
                    // A missing width reads as -1 and is skipped, and star-sized columns keep
                    // their proportional width.
                    if (width > 0 && !column.Width.IsStar)
                    {
                        column.Width = new DataGridLength(width);
                    }
                }
                // lowest target first, so that later moves do not push earlier columns away
                foreach (KeyValuePair<DataGridColumn, int> entry in order.OrderBy(e => e.Value))
                {
                    entry.Key.DisplayIndex = entry.Value;
                }
            }
        }

        /// <summary>
        /// Saves the grid's column layout under <paramref name="name"/> with <paramref name="version"/>.
        /// </summary>
        public static void SaveColumns(DataGrid grid, Registry registry, string name, int version)
        {
            using (Registry reg = new Registry(registry, name))
            {
                // The version is stored with the layout so that LoadColumns skips a layout written
                // for a different set of columns.
                reg.Set("Version", version);
                for (int i = 0; i < grid.Columns.Count; i++)
                {
                    DataGridColumn column = grid.Columns[i];
                    string key = GetKey(column, i);
                    reg.Set(key + "/DisplayIndex", column.DisplayIndex);
                    reg.Set(key + "/Visible", column.Visibility == Visibility.Visible);
                    // Star columns, and columns with no rendered width yet, are not saved, so
                    // loading leaves their width as it is.
                    if (!column.Width.IsStar && column.ActualWidth > 0)
                    {
                        // ActualWidth is the rendered width, so an auto-sized or user-resized
                        // column is restored at the same pixel size.
                        reg.Set(key + "/Width", column.ActualWidth);
                    }
                }
            }
        }

        private static string GetKey(DataGridColumn column, int index)
        {
            string name = WpfNameHelper.GetName(column);
            // An unnamed column is keyed by its position in grid.Columns. For example, the third
            // is "Column2", so inserting a column before it changes its key.
            return !string.IsNullOrEmpty(name) ? name : "Column" + index;
        }
    }

    /// <summary>
    /// Lets the user show, hide and reorder the columns of a grid (<see cref="Columns"/>, in display
    /// order) and go back to the <see cref="FactorySettings"/>. On OK each setting's Index is its
    /// new position.
    /// </summary>
    public class ManageColumnsWindow : WpfDialog
    {
        private readonly ListBox _list;

        public ManageColumnsWindow()
        {
            Title = "Manage Columns";
            Width = 320;
            Height = 380;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.CanResizeWithGrip;

            _list = new ListBox();
            FrameworkElementFactory check = new FrameworkElementFactory(typeof(CheckBox));
            // Two-way, so ticking a box writes back to the setting's IsVisible.
            check.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(DataGridColumnSettings.IsVisible)) { Mode = BindingMode.TwoWay });
            check.SetBinding(ContentControl.ContentProperty, new Binding(nameof(DataGridColumnSettings.Header)));
            _list.ItemTemplate = new DataTemplate { VisualTree = check };

            StackPanel buttons = new StackPanel { Margin = new Thickness(8, 0, 0, 0) };
            buttons.Children.Add(NewButton("Move _Up", delegate { Move(-1); }));
            buttons.Children.Add(NewButton("Move _Down", delegate { Move(1); }));
            buttons.Children.Add(NewButton("_Reset", delegate { Reset(); }));
            // The buttons dock right, and the list, added last, fills the rest of the DockPanel.
            DockPanel.SetDock(buttons, Dock.Right);

            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(_list);
            Content = panel;
        }

        public ObservableCollection<DataGridColumnSettings> Columns
        {
            get { return _list.ItemsSource as ObservableCollection<DataGridColumnSettings>; }
            set { _list.ItemsSource = value; }
        }

        public Dictionary<DataGridColumn, DataGridColumnSettings> FactorySettings { get; set; }

        protected override void SaveAndClose_Click(object sender, RoutedEventArgs e)
        {
            if (Columns != null)
            {
                for (int i = 0; i < Columns.Count; i++)
                {
                    // Index is the final list position. For example, a setting moved to the top
                    // gets 0, whatever it held before.
                    Columns[i].Index = i;
                }
            }
            base.SaveAndClose_Click(sender, e);
        }

        private static Button NewButton(string text, RoutedEventHandler click)
        {
            Button button = new Button { Content = text, MinWidth = 75, Margin = new Thickness(0, 0, 0, 6) };
            button.Click += click;
            return button;
        }

        private void Move(int offset)
        {
            ObservableCollection<DataGridColumnSettings> columns = Columns;
            DataGridColumnSettings selected = _list.SelectedItem as DataGridColumnSettings;
            if (columns == null || selected == null)
            {
                return;
            }
            int index = columns.IndexOf(selected);
            // Moving beyond either end does nothing. For example, Move Up on the first entry gives
            // target -1.
            int target = index + offset;
            if (target < 0 || target >= columns.Count)
            {
                return;
            }
            columns.Move(index, target);
            // Keeps the moved entry selected, so repeated clicks keep moving the same entry.
            _list.SelectedItem = selected;
        }

        private void Reset()
        {
            ObservableCollection<DataGridColumnSettings> columns = Columns;
            if (columns == null || FactorySettings == null)
            {
                return;
            }
            List<DataGridColumnSettings> ordered = new List<DataGridColumnSettings>();
            foreach (DataGridColumnSettings settings in columns)
            {
                DataGridColumnSettings factory;
                // Entries with no column, or with no factory entry, keep their current visibility
                // and index.
                if (settings.Column != null && FactorySettings.TryGetValue(settings.Column, out factory))
                {
                    settings.Visibility = factory.Visibility;
                    settings.Index = factory.Index;
                }
                ordered.Add(settings);
            }
            // OrderBy is stable, so entries with equal Index keep their current order, and entries
            // at -1 come first.
            ordered = ordered.OrderBy(s => s.Index).ToList();
            for (int i = 0; i < ordered.Count; i++)
            {
                // Positions before i are already filled, so each entry is found at i or later and
                // moved up to i. For example, with B, C, A and A's index lowest, A moves from 2 to
                // 0, giving A, B, C.
                columns.Move(columns.IndexOf(ordered[i]), i);
            }
        }
    }
}
