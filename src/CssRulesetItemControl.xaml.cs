/*
 * Loads the control's XAML-defined layout in its constructor and adds no other behavior of its
 * own.
 */
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.WpfKit.Extensions;
using TELTATRO.XmlTextKit;
using TELTATRO.CssKit;
using System.Windows;
using System.Windows.Controls;

namespace TELTATRO.CatapultWpfKit
{
	public partial class CssRulesetItemControl : UserControl
	{
		
		public CssRulesetItemControl()
		{
			InitializeComponent();
		}
	}
}
