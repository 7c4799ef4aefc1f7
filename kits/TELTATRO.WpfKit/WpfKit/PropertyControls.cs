using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// The base of the CSS value controls: a <see cref="Value"/> that, unless bound otherwise, edits
    /// the Value property of the data context (written back when the control loses the focus);
    /// <see cref="IsDropDownOpen"/> for controls with a drop-down; and <see cref="OnDialogIsOpenChanged"/>,
    /// raised when a dialog the control opens (a colour or file picker) opens and closes.
    /// </summary>
    public class PropertyBase<T> : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T), typeof(PropertyBase<T>), new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValueChanged));

        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(PropertyBase<T>), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsDialogOpenProperty =
            DependencyProperty.Register("IsDialogOpen", typeof(bool), typeof(PropertyBase<T>), new PropertyMetadata(false, IsDialogOpenChanged));

        protected PropertyBase()
        {
            SetBinding(ValueProperty, new Binding("Value") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
        }

        public event PropertyChangedCallback OnDialogIsOpenChanged;

        // raised after every change of Value (a composite control listens to its parts)
        internal event Action ValueUpdated;

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        /// <summary>
        /// True while a dialog opened by the control is shown.
        /// </summary>
        public bool IsDialogOpen
        {
            get { return (bool)GetValue(IsDialogOpenProperty); }
            protected set { SetValue(IsDialogOpenProperty, value); }
        }

        /// <summary>
        /// Called when <see cref="Value"/> changes.
        /// </summary>
        protected virtual void OnValueChanged(T oldValue, T newValue)
        {
        }

        /// <summary>
        /// Shows a modal dialog with <see cref="IsDialogOpen"/> set meanwhile; returns what the dialog returns.
        /// </summary>
        protected internal System.Windows.Forms.DialogResult RunDialog(System.Windows.Forms.CommonDialog dialog)
        {
            IsDialogOpen = true;
            try
            {
                return dialog.ShowDialog(WpfIntegration.GetWin32Window(this));
            }
            finally
            {
                IsDialogOpen = false;
            }
        }

        /// <summary>
        /// Shows <paramref name="editor"/> as the control's content, with a "..." button on its right
        /// that calls <paramref name="buttonClick"/> (no button when that is null).
        /// </summary>
        protected void SetContent(FrameworkElement editor, Action buttonClick)
        {
            DockPanel panel = new DockPanel();
            if (buttonClick != null)
            {
                Button button = new Button { Content = "...", MinWidth = 20 };
                button.Click += delegate { buttonClick(); };
                DockPanel.SetDock(button, Dock.Right);
                panel.Children.Add(button);
            }
            panel.Children.Add(editor);
            Content = panel;
        }

        /// <summary>
        /// Makes this control's Value the value that a sub-control edits (instead of its data context's Value).
        /// </summary>
        protected static void BindToValue(FrameworkElement child, DependencyProperty property, object source, string path)
        {
            child.SetBinding(property, new Binding(path) { Source = source, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        }

        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyBase<T> control = (PropertyBase<T>)d;
            control.OnValueChanged((T)e.OldValue, (T)e.NewValue);
            control.ValueUpdated?.Invoke();
        }

        private static void IsDialogOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PropertyBase<T>)d).OnDialogIsOpenChanged?.Invoke(d, e);
        }
    }

    /// <summary>
    /// A CSS value typed in (or picked from) an editable combo box, with an optional "..." button.
    /// </summary>
    public abstract class ComboPropertyBase : PropertyBase<string>, IComboProperty
    {
        private readonly ComboBox _combo;

        protected ComboPropertyBase(IEnumerable<string> choices, bool withButton)
        {
            _combo = new ComboBox { IsEditable = true, ItemsSource = choices.ToList() };
            BindToValue(_combo, ComboBox.TextProperty, this, "Value");
            BindToValue(_combo, ComboBox.IsDropDownOpenProperty, this, "IsDropDownOpen");
            SetContent(_combo, withButton ? OnButtonClick : null);
        }

        public ComboBox Combo
        {
            get { return _combo; }
        }

        /// <summary>
        /// The "..." button was clicked.
        /// </summary>
        protected virtual void OnButtonClick()
        {
        }
    }

    /// <summary>
    /// A CSS colour: a name or #rrggbb typed in or picked from the list, or chosen in the colour dialog.
    /// </summary>
    public class ColorProperty : ComboPropertyBase
    {
        internal static readonly string[] ColorNames =
        {
            "transparent", "black", "white", "gray", "silver", "red", "maroon", "orange", "yellow", "olive",
            "lime", "green", "aqua", "teal", "blue", "navy", "fuchsia", "purple", "inherit",
        };

        public ColorProperty()
            : base(ColorNames, true)
        {
        }

        protected override void OnButtonClick()
        {
            using (System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog { FullOpen = true })
            {
                System.Drawing.Color current;
                if (TryParseColor(Value, out current))
                {
                    dialog.Color = current;
                }
                if (RunDialog(dialog) == System.Windows.Forms.DialogResult.OK)
                {
                    Value = string.Format(CultureInfo.InvariantCulture, "#{0:x2}{1:x2}{2:x2}", dialog.Color.R, dialog.Color.G, dialog.Color.B);
                    // written at once: the "..." button keeps the focus, so the binding's LostFocus does not come
                    GetBindingExpression(ValueProperty)?.UpdateSource();
                }
            }
        }

        private static bool TryParseColor(string text, out System.Drawing.Color color)
        {
            color = System.Drawing.Color.Empty;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            try
            {
                color = System.Drawing.ColorTranslator.FromHtml(text.Trim());
                return !color.IsEmpty;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A CSS length (or a keyword such as auto) typed in or picked from the list.
    /// </summary>
    public class LengthProperty : ComboPropertyBase
    {
        internal static readonly string[] Lengths =
        {
            "auto", "0", "1px", "2px", "4px", "8px", "12px", "16px", "0.5em", "1em", "2em", "50%", "100%", "thin", "medium", "thick", "inherit",
        };

        public LengthProperty()
            : base(Lengths, false)
        {
        }
    }

    /// <summary>
    /// A CSS background: a colour or keyword typed in or picked from the list, or an image chosen with "...".
    /// </summary>
    public class BackgroundProperty : ComboPropertyBase
    {
        public BackgroundProperty()
            : base(new[] { "none", "transparent" }.Concat(ColorProperty.ColorNames.Skip(2)), true)
        {
        }

        protected override void OnButtonClick()
        {
            ImageProperty.PickImage(this);
        }
    }

    /// <summary>
    /// A CSS image reference, url('...'), typed in or chosen with "...".
    /// </summary>
    public class ImageProperty : PropertyBase<string>
    {
        public ImageProperty()
        {
            TextBox textBox = new TextBox();
            BindToValue(textBox, TextBox.TextProperty, this, "Value");
            SetContent(textBox, delegate { PickImage(this); });
        }

        /// <summary>
        /// Lets the user choose an image file and makes it the owner's Value, as url('...'); the
        /// Value stays as it is when the user cancels.
        /// </summary>
        internal static void PickImage(PropertyBase<string> owner)
        {
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.Filter = "Images|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.svg|All files|*.*";
                if (owner.RunDialog(dialog) == System.Windows.Forms.DialogResult.OK)
                {
                    owner.Value = "url('" + new Uri(dialog.FileName).AbsoluteUri + "')";
                }
            }
        }
    }

    /// <summary>
    /// A CSS border: width, style and colour, each with its own control; Value is "width style colour".
    /// </summary>
    public class BorderProperty : PropertyBase<string>
    {
        private static readonly string[] Styles = { "none", "hidden", "solid", "dotted", "dashed", "double", "groove", "ridge", "inset", "outset" };

        private readonly LengthProperty _widthControl = new LengthProperty();
        private readonly ComboBox _styleComboBox = new ComboBox { ItemsSource = Styles, MinWidth = 70 };
        private readonly ColorProperty _colorControl = new ColorProperty();
        private bool _updating;

        public BorderProperty()
        {
            // the parts edit this control's value, not their data context's
            BindingOperations.ClearBinding(_widthControl, ValueProperty);
            BindingOperations.ClearBinding(_colorControl, ValueProperty);
            _widthControl.MinWidth = 60;
            _colorControl.MinWidth = 80;
            _widthControl.ValueUpdated += PartChanged;
            _colorControl.ValueUpdated += PartChanged;
            _styleComboBox.SelectionChanged += delegate { PartChanged(); };

            DockPanel.SetDock(_widthControl, Dock.Left);
            DockPanel.SetDock(_styleComboBox, Dock.Left);
            DockPanel panel = new DockPanel();
            panel.Children.Add(_widthControl);
            panel.Children.Add(_styleComboBox);
            panel.Children.Add(_colorControl);
            Content = panel;
        }

        public ComboBox StyleComboBox
        {
            get { return _styleComboBox; }
        }

        public LengthProperty WidthControl
        {
            get { return _widthControl; }
        }

        public ColorProperty ColorControl
        {
            get { return _colorControl; }
        }

        protected override void OnValueChanged(string oldValue, string newValue)
        {
            if (_updating)
            {
                return;
            }
            _updating = true;
            try
            {
                string width = null;
                string style = null;
                string color = null;
                foreach (string token in (newValue ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (style == null && Styles.Contains(token, StringComparer.OrdinalIgnoreCase))
                    {
                        style = token.ToLowerInvariant();
                    }
                    else if (width == null && (char.IsDigit(token[0]) || token[0] == '.' || token == "thin" || token == "medium" || token == "thick"))
                    {
                        width = token;
                    }
                    else if (color == null)
                    {
                        color = token;
                    }
                }
                _widthControl.Value = width;
                _styleComboBox.SelectedItem = style;
                _colorControl.Value = color;
            }
            finally
            {
                _updating = false;
            }
        }

        private void PartChanged()
        {
            if (_updating)
            {
                return;
            }
            _updating = true;
            try
            {
                string[] parts = { _widthControl.Value, _styleComboBox.SelectedItem as string, _colorControl.Value };
                Value = string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
            }
            finally
            {
                _updating = false;
            }
        }
    }
}
