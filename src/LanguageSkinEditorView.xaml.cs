/*
 * Code-behind for an editor view that takes its data context from a language skin view model. It
 * exposes the shared language list to the language combo box and fills the two labels with
 * localized text. It also handles the styles grid: it hides non-browsable columns, scrolls the
 * selection into view, and replaces the grid's own sorting with a two-key sort on the
 * "GroupedStyles" resource.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TELTATRO.AppKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.WpfKit;
using TELTATRO.XmlKit;

using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;





namespace TELTATRO.CatapultWpfKit
{
  #region class LanguageSkinEditorView

  public partial class LanguageSkinEditorView : EditorView
  {
    public IEnumerable<XmlLanguage> Languages
    {
      get
      {
        // Read anew on every get, so the binding reflects the shared manager's current contents.
        return XmlLanguageManager.Shared.AsEnumerable();
      }
    }

    public LanguageSkinEditorView(ILanguageSkinViewModel vm, Editor editor)
    {
      InitializeComponent();

      // Must run after InitializeComponent, which creates the tbTarget and tbSelectedLang elements
      // it writes to.
      InitStrings();

      // Set the data context
      DataContext = vm;

      // Editor properties
      this.Editor = editor;
      this.HelpSystemCSHID = "Language_Skin_Editor";
    }

    private void InitStrings()
    {
      tbTarget.Text = S.Get(87, "Language Skin Targets:"); // "Language Skin Targets:";
      tbSelectedLang.Text = S.Get(88, "Skin Language:"); // "Skin Language:";
    }

    #region Events

    private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
    {
      var descriptor = e.PropertyDescriptor as PropertyDescriptor;
      // Properties marked non-browsable get no column.
      if (!descriptor.IsBrowsable)
      {
        e.Cancel = true;
      }
    }

    private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var selector = sender as Selector;
      var grid = selector as DataGrid;
      // Scrolls only when an item is actually selected, so clearing the selection leaves the
      // scroll position unchanged.
      if (grid is not null && (selector?.SelectedItem is not null) && (grid.SelectedIndex >= 0))
      {
        grid.ScrollIntoView(selector.SelectedItem);
      }
    }

    private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
    {
      var groupedStyles = this.FindResource("GroupedStyles") as System.Windows.Data.CollectionViewSource;

      var direction = System.ComponentModel.ListSortDirection.Ascending;
      // Clicking the column that is already the primary key flips its direction. Clicking any
      // other column starts Ascending. For example, Name Ascending clicked again becomes
      // Descending.
      if (groupedStyles.SortDescriptions.FirstOrDefault().PropertyName == e.Column.SortMemberPath)
      {
        direction = groupedStyles.SortDescriptions.FirstOrDefault().Direction == System.ComponentModel.ListSortDirection.Descending ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending;
      }

      groupedStyles.SortDescriptions.Clear();
      // The first column breaks ties by "Property", and every other column breaks ties by "Name".
      // Both keys use the same direction.
      if (e.Column.DisplayIndex == 0)
      {
        groupedStyles.SortDescriptions.Add(new System.ComponentModel.SortDescription(e.Column.SortMemberPath, direction));
        groupedStyles.SortDescriptions.Add(new System.ComponentModel.SortDescription("Property", direction));
      } 
      else
      {
        groupedStyles.SortDescriptions.Add(new System.ComponentModel.SortDescription(e.Column.SortMemberPath, direction));
        groupedStyles.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", direction));
      }
      // Marks the event handled so the grid does not apply its own sort over these descriptions.
      e.Handled = true;
    }
    #endregion
  }
  #endregion
}
