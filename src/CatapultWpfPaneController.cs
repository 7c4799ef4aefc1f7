/*
 * Appends a separator, then FileLocateInExplorerCommand and FileLocateInTocCommand, in that order,
 * to a pane's context menu strip.
 */
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit;

namespace TELTATRO.CatapultWpfKit
{
    public class CatapultWpfPaneController : WpfPaneController
    {
        public override void AddApplicationCommands(TELTATRO.AppKit.Pane pane, ContextMenuStrip strip)
        {
            Command.AddSeparatorTo(strip);

            Command locateInExplorerCmd = new FileLocateInExplorerCommand();
            locateInExplorerCmd.AddTo(pane, strip);

            Command locateInTocCmd = new FileLocateInTocCommand();
            locateInTocCmd.AddTo(pane, strip);
        }
    }
}
