using System.Windows.Forms;

namespace TELTATRO.AppKit.WinForms
{
    /// <summary>
    /// The base of the WinForms views shown in panes or inside WPF views (through a
    /// WindowsFormsHost). A link of the command route: a command it does not handle goes on to the
    /// nearest responder among its parent controls, otherwise to the active document editor.
    /// </summary>
    public class PaneView : UserControl, IPaneView, IResponder
    {
        public string HelpSystemCSHID { get; set; }

        public virtual void SelectPrimary()
        {
            Focus();
        }

        public virtual IResponder GetNextResponder()
        {
            for (Control parent = Parent; parent != null; parent = parent.Parent)
            {
                IResponder responder = parent as IResponder;
                if (responder != null)
                {
                    return responder;
                }
            }
            return Application.Shared.PrimaryEditor.FindActiveEditor();
        }

        public virtual IResponder GetFirstResponder()
        {
            return this;
        }

        /// <summary>
        /// Handles a command; the base handles none.
        /// </summary>
        public virtual bool OnCommand(CommandContext cc)
        {
            return false;
        }
    }
}
