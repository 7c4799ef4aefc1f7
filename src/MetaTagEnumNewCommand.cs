/*
 * Gives the meta-tag list-item add command its menu title and tooltip, and nothing else.
 */
using TELTATRO.AppKit;

namespace TELTATRO.CatapultWpfKit
{
	public class MetaTagEnumNewCommand : Command
	{
		public override string MenuTitle => S.Get(224, "Add Meta Tag List Item");

		public override string ToolTipText => S.Get(225, "Add a meta tag list item");
	}
}
