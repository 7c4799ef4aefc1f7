/*
 * Gives the meta-tag list-item delete command its menu title and tooltip, with no other behavior.
 */
using TELTATRO.AppKit;

namespace TELTATRO.CatapultWpfKit
{
	public class MetaTagEnumDeleteCommand : Command
	{
		public override string MenuTitle => S.Get(222, "Delete Meta Tag List Item");

		public override string ToolTipText => S.Get(223, "Delete the meta tag list item");
	}
}
