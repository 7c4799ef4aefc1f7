using System.Windows.Forms;
using TELTATRO.AppKit;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// Builds the context menu of a side pane (its caption or tab): the commands go to the pane's
    /// view; <see cref="AddApplicationCommands"/> adds the application's own commands to it.
    /// </summary>
    public class WpfPaneController
    {
        /// <summary>
        /// The pane's context menu strip (null when the pane shows no view that takes commands).
        /// </summary>
        public ContextMenuStrip NewContextMenuStrip(Pane pane)
        {
            IResponder responder = pane.View as IResponder;
            if (responder == null)
            {
                return null;
            }
            ContextMenuStrip strip = Command.NewContextMenuStrip(responder);
            AddApplicationCommands(pane, strip);
            return strip;
        }

        /// <summary>
        /// Adds the application's commands for the pane to its menu; the base adds none.
        /// </summary>
        public virtual void AddApplicationCommands(Pane pane, ContextMenuStrip strip)
        {
        }
    }
}
