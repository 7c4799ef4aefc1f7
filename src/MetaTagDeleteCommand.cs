/*
 * Gives the meta-tag delete command its menu title and tooltip, and nothing else.
 */
using TELTATRO.AppKit;

namespace TELTATRO.CatapultWpfKit
{
	public class MetaTagDeleteCommand : Command
	{
		public override string MenuTitle => S.Get(220, "Delete Meta Tag");

		public override string ToolTipText => S.Get(221, "Delete the meta tag");
	}
}
