/*
 * A command that only supplies the menu title and tooltip for switching the window position to
 * vertical; StyleEditorCommands exposes it.
 */
using TELTATRO.AppKit;

namespace TELTATRO.CatapultWpfKit
{
	public class VerticalWindowPositionCommand : Command
	{
		public override string MenuTitle => S.Get(214, "Change Window Position To Vertical");

		public override string ToolTipText => S.Get(215, "Change the position to vertical");
	}
}
