/*
 * Property pages for micro content dialogs. A shared base page lays out label and control rows,
 * reads values from the root properties dialog's PropertyBag by property path, and writes only
 * changed values into NewPropertyBag. Each page fills its controls in OnDialogInit and writes them
 * back in OnValidateInput. The General page checks that the identifier is unique in the set. The
 * variables page replaces the row layout with a grid and writes one path per variable, with null
 * for a removed override. The condition pages store a comma list of tags or a tag expression, and
 * an empty value is passed as null.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultProjectUserInterfaceKit
{
    /// <summary>
    /// A page of a properties dialog: it shows values of the dialog's PropertyBag and puts the ones
    /// the user changed into the dialog's NewPropertyBag when OK is pressed.
    /// </summary>
    public abstract class PropertyBagDialogPage : Dialog
    {
        /// <summary>
        /// With ColumnCount 2, cells flow left to right, so each label and control pair added by
        /// AddRow forms one row, in call order.
        /// </summary>
        protected readonly TableLayoutPanel Layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };

        protected PropertyBagDialogPage(string title)
        {
            Text = title;
            Layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            Layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            Controls.Add(Layout);
        }

        protected object GetValue(params string[] path)
        {
            // This is null when the root dialog is not a PropertiesDialog, when it has no
            // PropertyBag, or when the path has no value, and callers then fall back to defaults.
            return (RootDialog as PropertiesDialog)?.PropertyBag?.TryGetValue(new PropertyPath(path), null);
        }

        protected void SetValue(object value, params string[] path)
        {
            // Null and the empty string compare as equal. An absent value left blank therefore
            // writes nothing: with an old title of null and a new one of null, both compare as
            // empty and NewPropertyBag is untouched. Clearing a value that was set writes null.
            if (!Equals(GetValue(path) ?? string.Empty, value ?? string.Empty))
            {
                RootDialog.NewPropertyBag[new PropertyPath(path)] = value;
            }
        }

        protected T AddRow<T>(string label, T control) where T : Control
        {
            Layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            control.Dock = DockStyle.Fill;
            Layout.Controls.Add(control);
            return control;
        }
    }

    /// <summary>
    /// The General page of a micro content: its id (unique in the file), title and whether it is searchable.
    /// </summary>
    public class MicroContentPropertiesDialogPage : PropertyBagDialogPage
    {
        private readonly MicroContentSetModel _set;
        private readonly TextBox _id;
        private readonly TextBox _title;
        private readonly CheckBox _searchable;

        public MicroContentPropertiesDialogPage(MicroContentSetModel microContentSet) : base("General")
        {
            _set = microContentSet;
            _id = AddRow("Identifier:", new TextBox());
            _title = AddRow("Title:", new TextBox());
            // The empty label keeps the check box in the control column of its row.
            _searchable = AddRow(string.Empty, new CheckBox { Text = "Searchable" });
        }

        public CatapultProject Project { get; set; }

        protected override void OnDialogInit(EventArgs e)
        {
            _id.Text = GetValue("prop", "id") as string;
            _title.Text = GetValue("prop", "title") as string;
            // Searchable starts checked when the bag holds no bool for it.
            _searchable.Checked = GetValue("prop", "searchable") as bool? ?? true;
        }

        protected override void OnValidateInput(CancelEventArgs e)
        {
            string id = _id.Text.Trim();
            string oldId = GetValue("prop", "id") as string;
            // The id is rejected when it is empty after trimming, or when it differs from the
            // stored id and matches any id of the set regardless of case. Keeping the stored id
            // unchanged passes, even though the set contains it.
            if (id.Length == 0 || (id != oldId && _set.GetIds().Contains(id, StringComparer.OrdinalIgnoreCase)))
            {
                new UserAssistant(this).ReportWarning(id.Length == 0 ? "The identifier cannot be empty." : "Another micro content has the identifier '" + id + "'.");
                // Cancelling keeps the dialog from accepting, and the return skips every SetValue,
                // so nothing is written.
                e.Cancel = true;
                return;
            }
            SetValue(id, "prop", "id");
            // An empty title is passed as null, so no empty title is stored.
            SetValue(_title.Text.Length == 0 ? null : _title.Text, "prop", "title");
            SetValue(_searchable.Checked, "prop", "searchable");
        }
    }
}

namespace TELTATRO.XmlFormatUserInterfaceKit
{
    using TELTATRO.CatapultProjectUserInterfaceKit;

    /// <summary>
    /// The variables a micro content or snippet overrides: "Set.Name" and the definition, one a row.
    /// </summary>
    public class VariableOverrideDialog : PropertyBagDialogPage
    {
        private readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = true };
        private VariableSet _original;

        public VariableOverrideDialog() : base("Variables")
        {
            // The base row layout is dropped and the grid fills the page instead.
            Layout.Dispose();
            Controls.Clear();
            _grid.Columns.Add("Name", "Variable (Set.Name)");
            _grid.Columns.Add("Definition", "Definition");
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            // Listeners hear of an edit only when editing of a cell ends, not on each key.
            _grid.CellEndEdit += (sender, e) => VariablesChanged?.Invoke(this, EventArgs.Empty);
            Controls.Add(_grid);
        }

        public event EventHandler VariablesChanged;

        public bool ShowOKCancel { get; set; }

        public bool ShowEditSet { get; set; }

        /// <summary>The project, or a <see cref="VariableOverrideSource"/> with the current overrides.</summary>
        public object VariableSource { get; set; }

        /// <summary>The overrides as the grid shows them.</summary>
        public VariableSet CurrentVariables
        {
            get
            {
                var set = new VariableSet();
                // The grid's trailing new-row placeholder and rows with a blank name are skipped.
                // Names are trimmed, and a missing definition becomes an empty string.
                foreach (DataGridViewRow row in _grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow && !string.IsNullOrWhiteSpace(r.Cells[0].Value as string)))
                {
                    set.Add(new Variable { Name = ((string)row.Cells[0].Value).Trim(), Definition = row.Cells[1].Value as string ?? string.Empty });
                }
                return set;
            }
        }

        protected override void OnDialogInit(EventArgs e)
        {
            // Only a VariableOverrideSource carries existing overrides, so a project or null
            // starts with an empty set. OnValidateInput compares against _original, so this method
            // must have run first.
            _original = (VariableSource as VariableOverrideSource)?.OverrideSet ?? new VariableSet();
            foreach (Variable variable in _original.Variables)
            {
                _grid.Rows.Add(variable.Name, variable.Definition);
            }
        }

        protected override void OnValidateInput(CancelEventArgs e)
        {
            VariableSet current = CurrentVariables;
            // This covers the current rows plus any original overrides whose names no longer
            // appear, so deleted rows are handled too.
            foreach (Variable variable in current.Variables.Concat(_original.Variables.Where(v => current.Lookup(v.Name) == null)))
            {
                int dot = variable.Name.IndexOf('.');
                Variable now = current.Lookup(variable.Name);
                // A name needs a set prefix before its first dot, and other names are skipped.
                // Only changed definitions are written: Company.Name changed from "A" to "B"
                // writes "B" at variable/Company/Name, and deleting that row writes null there. A
                // name like A.B.C splits into set A and name B.C.
                if (dot > 0 && now?.Definition != _original.Lookup(variable.Name)?.Definition)
                {
                    RootDialog.NewPropertyBag[new PropertyPath("variable", variable.Name.Substring(0, dot), variable.Name.Substring(dot + 1))] = now?.Definition;
                }
            }
        }
    }

    /// <summary>
    /// Variables of an override set, then of its parent source.
    /// </summary>
    public class VariableOverrideSource : IVariableSource
    {
        public VariableSet OverrideSet { get; set; }

        public IVariableSource ParentSource { get; set; }

        public Variable LookupVariable(string name)
        {
            // The override set wins. The parent is asked only when the override set is missing or
            // lacks the name, and the result is null when neither has it.
            return OverrideSet?.Lookup(name) ?? ParentSource?.LookupVariable(name);
        }
    }
}

namespace TELTATRO.XmlConditionsUserInterfaceKit
{
    using TELTATRO.CatapultProjectUserInterfaceKit;

    /// <summary>
    /// The condition tags of a micro content: each tag of the project's condition tag sets
    /// (&lt;CatapultConditionTagSet&gt;&lt;ConditionTag Name="..."/&gt;) as a check box, kept as a comma list of "Set.Tag".
    /// </summary>
    public class ConditionTagsDialogPage : PropertyBagDialogPage
    {
        private readonly CheckedListBox _tags = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public ConditionTagsDialogPage() : base("Conditional Text")
        {
            Layout.Dispose();
            Controls.Clear();
            Controls.Add(_tags);
        }

        public CatapultProject Project { get; set; }

        protected override void OnDialogInit(EventArgs e)
        {
            // The stored comma list decides which boxes start checked.
            var selected = new StringList(GetValue("prop", "conditions") as string, ',', false);
            // Without a project, no tags are listed.
            foreach (IUrl url in Project?.CollectConditionTagSets() ?? new UrlList())
            {
                CatapultFile file = Project.TryLoadFile(url, false);
                // A set file that fails to load or has no document adds no tags.
                foreach (XmlElement tag in file?.Document?.SelectNodes("//ConditionTag")?.Cast<XmlElement>() ?? Enumerable.Empty<XmlElement>())
                {
                    // Each entry is the set's file name as GetFileName gives it, a dot, and the
                    // tag's Name attribute, the same form as the entries of the stored list.
                    string name = url.GetFileName() + "." + tag.GetAttribute("Name");
                    _tags.Items.Add(name, selected.Contains(name));
                }
            }
        }

        protected override void OnValidateInput(CancelEventArgs e)
        {
            // Checked items are joined in list order. With none checked, null is passed instead of
            // an empty string.
            string conditions = string.Join(",", _tags.CheckedItems.Cast<string>());
            SetValue(conditions.Length == 0 ? null : conditions, "prop", "conditions");
        }
    }

    /// <summary>
    /// The condition tag expression a micro content's (or snippet's) response is shown with.
    /// </summary>
    public class SnippetConditionOverrideDialogPage : PropertyBagDialogPage
    {
        private readonly TextBox _expression;

        public SnippetConditionOverrideDialogPage() : base("Conditions")
        {
            _expression = AddRow("Condition tag expression:", new TextBox());
            // This fires on every change of the text, including when OnDialogInit fills the box
            // with a different value.
            _expression.TextChanged += (sender, e) => ExpressionChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ExpressionChanged;

        public CatapultProject Provider { get; set; }

        public string Expression => _expression.Text;

        /// <summary>The page is the same for targets, skins, snippets and micro contents here.</summary>
        public void ConfigureForTarget(bool target, bool isSkinCondition)
        {
        }

        protected override void OnDialogInit(EventArgs e)
        {
            _expression.Text = GetValue("prop", "conditionTagExpression") as string;
        }

        protected override void OnValidateInput(CancelEventArgs e)
        {
            // An empty expression is passed as null, as the other pages do for empty text.
            SetValue(_expression.Text.Length == 0 ? null : _expression.Text, "prop", "conditionTagExpression");
        }
    }
}
