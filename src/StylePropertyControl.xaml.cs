/*
 * Code-behind for a control that edits one style property. It exposes a DialogIsOpen dependency
 * property and reports changes to it through the OnDialogIsOpenChanged event. A DialogIsOpen
 * change from its inner value control is reported through the same event. Activate postpones
 * focusing the inner value control and opening its drop-down until the dispatcher reaches Loaded
 * priority.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TELTATRO.CssEditorKit;
using TELTATRO.WpfKit;

namespace TELTATRO.CatapultWpfKit
{
	/// <summary>
	/// Interaction logic for StylePropertyControl.xaml
	/// </summary>
	public partial class StylePropertyControl :UserControl
	{
		#region public static readonly DependencyProperty DialogIsOpenProperty = DependencyProperty.Register("DialogIsOpen", typeof(bool), typeof(StylePropertyControl), new UIPropertyMetadata(false, OnDialogIsOpenPropertyChanged));
		/// <summary>
		/// Defaults to false. Every change goes through the static callback below.
		/// </summary>
		public static readonly DependencyProperty DialogIsOpenProperty = DependencyProperty.Register("DialogIsOpen",
																		 typeof(bool), typeof(StylePropertyControl), new UIPropertyMetadata(false, OnDialogIsOpenPropertyChanged));
		/// <summary>
		/// The static callback only receives the sender, so it passes the change on to that
		/// instance when the sender is a StylePropertyControl.
		/// </summary>
		public static void OnDialogIsOpenPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var ctrl = sender as StylePropertyControl;

			if (ctrl != null)
			{
				ctrl.RaiseDialogIsOpenChangedEvent(e);
			}
		}
		private void RaiseDialogIsOpenChangedEvent(DependencyPropertyChangedEventArgs e)
		{
			// Without subscribers the change is dropped.
			if(OnDialogIsOpenChanged != null)
			{
				OnDialogIsOpenChanged(this, e);
			}
		}
		#endregion
		#region public event PropertyChangedCallback OnDialogIsOpenChanged;
		public event PropertyChangedCallback OnDialogIsOpenChanged;
		#endregion

		public StylePropertyControl()
		{
			InitializeComponent();
		}

		/// <summary>The property whose value the control edits.</summary>
		public CommonInterfacesKit.IStyleProperty ValueResolver { get; set; }

		public void Activate()
		{
			Action a = ()=>{ StyleEditorHelper.ActivatePropertyControl(this, true); };
			// Running at Loaded priority lets pending loading and layout finish first, so the
			// value control can be found in the visual tree. Passing true opens combo-box
			// drop-downs, except for properties whose name contains "color".
			Dispatcher.BeginInvoke(DispatcherPriority.Loaded, a);
		}
		/// <summary>
		/// Passes the inner control's change arguments on unchanged, so subscribers cannot tell it
		/// from a change to this control's own property.
		/// </summary>
		private void ValueControl_OnDialogIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			this.RaiseDialogIsOpenChangedEvent(e);
		}
	}
}
