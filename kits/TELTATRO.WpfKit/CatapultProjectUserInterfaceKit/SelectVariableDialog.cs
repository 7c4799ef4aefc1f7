using System.Linq;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultProjectUserInterfaceKit
{
    /// <summary>
    /// Picks one of the project's variables: the recently inserted ones first, then the others by name.
    /// Selected is the variable's long name ("set.name"); a double click or OK takes it.
    /// </summary>
    public class SelectVariableDialog : Dialog
    {
        private readonly ListBox _list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

        public SelectVariableDialog()
        {
            Text = "Select Variable";
            ClientSize = new System.Drawing.Size(360, 400);
            Controls.Add(_list);
            _list.DoubleClick += (sender, e) => CloseDialog(DialogResult.OK);
        }

        public CatapultProject Project { get; set; }

        /// <summary>
        /// Whether the variables only the print outputs use are offered too; the project's variable sets hold
        /// no such kind, so all are offered.
        /// </summary>
        public bool ShowPrintRelatedVariables { get; set; }

        public string Selected => _list.SelectedItem as string;

        /// <summary>
        /// Shows the dialog over <paramref name="owner"/>: a WinForms window or editor, or else the active window.
        /// </summary>
        public DialogResult Run(object owner)
        {
            return Run(owner as IWin32Window);
        }

        protected override void OnDialogInit(System.EventArgs e)
        {
            base.OnDialogInit(e);
            var names = Project?.CollectVariables().Keys.OrderBy(x => x).ToList() ?? new System.Collections.Generic.List<string>();
            _list.Items.AddRange(VariableManager.Instance.Recent.Where(names.Contains).Concat(names.Except(VariableManager.Instance.Recent)).ToArray<object>());
            if (_list.Items.Count > 0)
            {
                _list.SelectedIndex = 0;
            }
        }

        protected override void OnValidateInput(System.ComponentModel.CancelEventArgs e)
        {
            base.OnValidateInput(e);
            e.Cancel |= Selected == null;
        }
    }
}
