/*
 * Runs the shell's Find and Replace buttons against whatever IFindAndReplaceable the target
 * function returns at each click. Every button is built by NewButton, which checks the find text
 * and the target first and shows the message of any ArgumentException in the status label. Each
 * action reads Context, which hands the controller a factory for a new context together with the
 * _searchChanged flag, then clears the flag and copies the replace text in. Find All and Replace
 * All first empty and refill the context's Found list. A user close only hides the dialog, so its
 * fields and flag survive until it is shown again.
 */
using System;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.AppKit.FindAndReplace;

namespace TELTATRO.App
{
    /// <summary>
    /// The shell's Find and Replace (Edit menu): searches the active editor's IFindAndReplaceable for a
    /// plain text or a regular expression. The primary editor's FindReplaceController keeps one context for the
    /// searches until the find text, an option or the searched view changes, so that the view goes on from its last match.
    /// </summary>
    internal class FindReplaceDialog : Form
    {
        /// <summary>
        /// Called anew on each Target read, so a click searches whatever the function returns at
        /// that moment.
        /// </summary>
        private readonly Func<IFindAndReplaceable> _target;
        private readonly TextBox _find = new TextBox { Width = 260 };
        private readonly TextBox _replace = new TextBox { Width = 260 };
        private readonly CheckBox _regex = new CheckBox { Text = "Regular expression", AutoSize = true };
        private readonly CheckBox _matchCase = new CheckBox { Text = "Match case", AutoSize = true };
        private readonly Label _status = new Label { AutoSize = true };
        /// <summary>
        /// Starts true so the first search asks for a new context. The find box and both check
        /// boxes set it again, but the replace box does not, since ReplaceText is copied on every
        /// Context read.
        /// </summary>
        private bool _searchChanged = true;

        public FindReplaceDialog(Func<IFindAndReplaceable> target)
        {
            _target = target;
            Text = "Find and Replace";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
            panel.Controls.Add(new Label { Text = "Find what:", AutoSize = true });
            panel.Controls.Add(_find);
            panel.Controls.Add(new Label { Text = "Replace with:", AutoSize = true });
            panel.Controls.Add(_replace);
            panel.Controls.Add(_regex);
            panel.Controls.Add(_matchCase);
            var buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.Add(NewButton("Find &Next", () => Show(Target?.Find(Context))));
            buttons.Controls.Add(NewButton("Find &Previous", () => Show(Target?.FindPrevious(Context))));
            // Replace then moves on to the next match. Both calls read Context, and the second
            // passes the flag already false.
            buttons.Controls.Add(NewButton("&Replace", () => { Target?.Replace(Context); Show(Target?.Find(Context)); }));
            buttons.Controls.Add(NewButton("Find &All", () => _status.Text = FindAll() + " found"));
            // FindAll fills Context.Found first. With 0 found, ReplaceAll is not called and the
            // status reads "0 replaced".
            buttons.Controls.Add(NewButton("Replace A&ll", () => _status.Text = (FindAll() == 0 ? 0 : Target.ReplaceAll(Context, Context.Found)) + " replaced"));
            panel.Controls.Add(buttons);
            panel.Controls.Add(_status);
            Controls.Add(panel);
            _find.TextChanged += (sender, e) => _searchChanged = true;
            _regex.CheckedChanged += (sender, e) => _searchChanged = true;
            _matchCase.CheckedChanged += (sender, e) => _searchChanged = true;
        }

        private IFindAndReplaceable Target => _target();

        private FindAndReplaceContext Context
        {
            get
            {
                FindAndReplaceContext context = TELTATRO.AppKit.Application.Shared.PrimaryMdiEditor.FindReplaceController.GetContext(Target,
                    () => new FindAndReplaceContext(_find.Text, _regex.Checked) { MatchCase = _matchCase.Checked }, _searchChanged);
                // Cleared after the first read, so later reads in the same click, as in Replace or
                // FindAll, pass false.
                _searchChanged = false;
                context.ReplaceText = _replace.Text;
                return context;
            }
        }

        private int FindAll()
        {
            // Found is emptied so the count covers only this search; a null target gives 0.
            Context.Found.Clear();
            return Target?.FindAll(Context) ?? 0;
        }

        private void Show(FindSelection found)
        {
            _status.Text = found == null ? "Not found" : string.Empty;
        }

        private Button NewButton(string text, Action action)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (sender, e) =>
            {
                // An empty find text only clears the status. When the target is null, the message
                // about an editor that cannot be searched is shown, even with an empty find text.
                if (_find.Text.Length == 0 || Target == null)
                {
                    _status.Text = Target == null ? "The active editor cannot be searched" : string.Empty;
                    return;
                }
                try
                {
                    action();
                }
                catch (ArgumentException ex)
                {
                    _status.Text = ex.Message;
                }
            };
            return button;
        }

        /// <summary>
        /// Only a user close is cancelled; any other close reason goes on after the dialog is
        /// hidden.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Kept for the next Find and Replace.
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
            Hide();
            base.OnFormClosing(e);
        }
    }
}
