/*
 * Static accessors for the style editor's commands. Each getter asks Singleton.FromType for the
 * object of its command type, so XAML bindings can reach the commands by property name.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.CatapultWpfKit
{
	public static class StyleEditorCommands
	{
		public static Command CreateStyleClassCommand
		{
			get
			{
				return Singleton.FromType<FormatCreateStyleClassCommand>();
			}
		}
		public static Command ToggleHideEmptyRulesCommand
		{
			get
			{
				return Singleton.FromType<ViewToggleHideEmptyRulesCommand>();
			}
		}
		public static Command ToggleIncludeSystemStylesCommand
		{
			get
			{
				return Singleton.FromType<ViewToggleIncludeSystemStylesCommand>();
			}
		}
		public static Command EditUndoCommand
		{
			get
			{
				// In a type argument, this name resolves to the EditUndoCommand type, not to this
				// property, because type-name lookup skips non-type members.
				return Singleton.FromType<EditUndoCommand>();
			}
		}
		public static Command EditNodeSelectParentCommand
		{
			get
			{
				return Singleton.FromType<EditNodeSelectParentCommand>();
			}
		}

		public static Command ChangeToVerticalWindowPosition
		{
			get
			{
				// Backed by the VerticalWindowPositionCommand defined in this project.
				return Singleton.FromType<VerticalWindowPositionCommand>();
			}
		}

		public static Command ChangeToHorizontalWindowPosition
		{
			get
			{
				// Backed by the HorizontalWindowPositionCommand defined in this project.
				return Singleton.FromType<HorizontalWindowPositionCommand>();
			}
		}
	}
}
