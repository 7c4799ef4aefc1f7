/*
 * A command that only supplies a menu title and tooltip for changing the template used to preview
 * a branding file.
 */
using TELTATRO.AppKit;

namespace TELTATRO.CatapultWpfKit
{
	public class ChangeBrandingEditorTemplateCommand : Command
	{
		public ChangeBrandingEditorTemplateCommand()
		{
		}

		public override string MenuTitle => S.Get(291, "Change Template");

		public override string ToolTipText => S.Get(292, "Change the template used to preview this branding file");
	}
}
