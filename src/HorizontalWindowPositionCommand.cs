/*
 * A command that only supplies the menu title and tooltip for switching the window position to
 * horizontal; StyleEditorCommands exposes it.
 */
using TELTATRO.AppKit;

namespace TELTATRO.CatapultWpfKit
{
	public class HorizontalWindowPositionCommand : Command
	{
		public override string MenuTitle => S.Get(216, "Change Window Position To Horizontal");

		public override string ToolTipText => S.Get(217, "Change the position to horizontal");
	}
}
