/*
 * A WPF behavior that asks for OK/Cancel confirmation before a CheckBox may change state, and
 * reflects the accepted state in an attached IsChecked property. The confirmation texts are
 * attached strings. An empty text means no prompt, and the text is used as a format pattern with
 * the box's Content as {0}. On OK the attached IsChecked is set, and on Cancel the box is switched
 * back. The _withinCheckedChanged flag stops the handlers from reacting to the changes the
 * behavior makes itself.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.WpfKit;
using System.Windows.Interactivity;
using System;
using TELTATRO.AppKit;

namespace TELTATRO.CatapultWpfKit
{
    public class CheckBoxConfirmBehavior : FrameworkElementBehavior<CheckBox>, ICloneable
    {
        public static readonly DependencyProperty UncheckConfirmationStringProperty = DependencyProperty.RegisterAttached("UncheckConfirmationString", typeof(string), typeof(CheckBoxConfirmBehavior), new PropertyMetadata(string.Empty));

        public static string GetUncheckConfirmationString(DependencyObject obj)
        {
            return (string)obj.GetValue(UncheckConfirmationStringProperty);
        }

        public static void SetUncheckConfirmationString(DependencyObject obj, string value)
        {
            obj.SetValue(UncheckConfirmationStringProperty, value);
        }

        public static readonly DependencyProperty CheckConfirmationStringProperty = DependencyProperty.RegisterAttached("CheckConfirmationString", typeof(string), typeof(CheckBoxConfirmBehavior), new PropertyMetadata(string.Empty));

        public static string GetCheckConfirmationString(DependencyObject obj)
        {
            return (string)obj.GetValue(CheckConfirmationStringProperty);
        }

        public static void SetCheckConfirmationString(DependencyObject obj, string value)
        {
            obj.SetValue(CheckConfirmationStringProperty, value);
        }

        /// <summary>
        /// Setting this attached property pushes the value into the CheckBox through
        /// IsCheckedChanged. It is also set whenever a change is confirmed.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.RegisterAttached("IsChecked", typeof(bool?), typeof(CheckBoxConfirmBehavior), new PropertyMetadata(null, new PropertyChangedCallback(IsCheckedChanged)));

        public static bool? GetIsChecked(DependencyObject obj)
        {
            return (bool?)obj.GetValue(IsCheckedProperty);
        }

        public static void SetIsChecked(DependencyObject obj, bool? value)
        {
            obj.SetValue(IsCheckedProperty, value);
        }

        private bool _withinCheckedChanged;

        /// <summary>
        /// Finds the first CheckBoxConfirmBehavior attached to the element and raises its flag
        /// while it copies the new value into the box, so that the Checked or Unchecked event this
        /// raises does not prompt again.
        /// </summary>
        private static void IsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = Interaction.GetBehaviors(d).OfType<CheckBoxConfirmBehavior>().FirstOrDefault();

            behavior._withinCheckedChanged = true;

            (d as CheckBox).IsChecked = (bool?)e.NewValue;
            
            behavior._withinCheckedChanged = false;
        }

        protected override void OnAttachEvents()
        {
            var checkbox = AssociatedObject;
            
            checkbox.Unchecked += Unchecked;
            checkbox.Checked += Checked;

            base.OnAttachEvents();
        }

        protected override void OnDetachEvents()
        {
            var checkbox = AssociatedObject;

            checkbox.Unchecked -= Unchecked;
            checkbox.Checked -= Checked;

            base.OnDetachEvents();
        }

        private void Checked(object sender, EventArgs e)
        {
            if (_withinCheckedChanged)
            {
                return;
            }

            var checkBox = AssociatedObject;
         
            // With an empty confirmation string the change is accepted without asking. Otherwise
            // the prompt is formatted from it, e.g. "Enable {0}?" with Content "Sync" asks "Enable
            // Sync?".
            if (string.IsNullOrEmpty(GetCheckConfirmationString(checkBox)) || TELTATRO.AppKit.Application.Shared.PrimaryEditor.UA.ConfirmOKCancel(string.Format(GetCheckConfirmationString(checkBox), checkBox.Content)))
            {
                SetIsChecked(checkBox, true);
            }
            else
            {
                // Setting the box back raises Unchecked, and the flag makes that handler return at
                // once instead of showing another prompt.
                _withinCheckedChanged = true;
                checkBox.IsChecked = false;
                _withinCheckedChanged = false;
            }
        }

        private void Unchecked(object sender, EventArgs e)
        {
            if (_withinCheckedChanged)
            {
                return;
            }

            var checkBox = AssociatedObject;

            if (string.IsNullOrEmpty(GetUncheckConfirmationString(checkBox)) || TELTATRO.AppKit.Application.Shared.PrimaryEditor.UA.ConfirmOKCancel(string.Format(GetUncheckConfirmationString(checkBox), checkBox.Content)))
            {
                SetIsChecked(checkBox, false);
            }
            else
            {
                // Mirrors the Checked case: the flag keeps the Checked event raised by this revert
                // from prompting.
                _withinCheckedChanged = true;
                checkBox.IsChecked = true;
                _withinCheckedChanged = false;
            }
        }

        /// <summary>
        /// Returns a new behavior with default state, since the only instance field is the
        /// transient guard flag.
        /// </summary>
        public object Clone()
        {
            return new CheckBoxConfirmBehavior();
        }
    }
}
