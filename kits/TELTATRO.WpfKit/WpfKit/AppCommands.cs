using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using TELTATRO.AppKit;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// A WPF command that stands for an application command (<see cref="Command"/>) shown by an
    /// element: it is enabled as the responders on the element's command route say in the update
    /// pass, and executing it invokes the application command on that route.
    /// </summary>
    public class WpfCommandContext : ICommand, ICommandItem
    {
        // every command made, kept weakly; each with the state it last gave WPF (see AnswersChanged)
        private static readonly List<WeakReference<WpfCommandContext>> _made = new List<WeakReference<WpfCommandContext>>();
        private readonly WeakReference<DependencyObject> _source;
        private CommandContext _lastUpdate;
        private (bool, bool, bool)? _answer;

        public WpfCommandContext(TELTATRO.AppKit.Command command, DependencyObject source)
        {
            Command = command;
            _source = new WeakReference<DependencyObject>(source);
            lock (_made)
            {
                _made.Add(new WeakReference<WpfCommandContext>(this));
            }
        }

        public TELTATRO.AppKit.Command Command { get; }

        /// <summary>
        /// The responder the command goes to: the nearest responder at or above the element.
        /// </summary>
        public IResponder Responder
        {
            get
            {
                DependencyObject source;
                return _source.TryGetTarget(out source) ? CommandRouter.FindResponder(source) : null;
            }
        }

        /// <summary>
        /// The WPF command parameter of the last query or execution; it is the command's Argument.
        /// </summary>
        public object Argument { get; private set; }

        public bool IsAlive
        {
            get
            {
                return _source.TryGetTarget(out _);
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            CommandContext cc = Update(parameter);
            return cc != null && cc.Enabled && cc.Visible;
        }

        public void Execute(object parameter)
        {
            DependencyObject source;
            if (!_source.TryGetTarget(out source))
            {
                return;
            }
            Argument = parameter;
            CommandRouter.TryInvokeWithArgument(CommandRouter.FindResponder(source), source, Command, null, parameter);
            CommandRouter.UpdateUI(null);
        }

        /// <summary>
        /// Runs the update pass of the command on the element's route; null when the element is gone
        /// or not loaded yet (a view still being built; the idle update asks again once it has loaded).
        /// </summary>
        public CommandContext Update(object parameter)
        {
            DependencyObject source;
            if (!_source.TryGetTarget(out source) || source is FrameworkElement element && !element.IsLoaded)
            {
                _answer = null;
                return null;
            }
            Argument = parameter;
            _lastUpdate = null;
            CommandRouter.UpdateItems(new ICommandItem[] { this });
            _answer = _lastUpdate == null ? null : (_lastUpdate.Enabled, _lastUpdate.Visible, _lastUpdate.Checked);
            return _lastUpdate;
        }

        /// <summary>
        /// The idle update: runs the update pass of each command again; true when one of them now gives another
        /// state than WPF last had (a command, an edit or a build changed it, or its element has loaded since),
        /// so that WPF asks its commands again only then.
        /// </summary>
        public static bool AnswersChanged()
        {
            List<WpfCommandContext> made;
            lock (_made)
            {
                _made.RemoveAll(reference => !reference.TryGetTarget(out WpfCommandContext context) || !context.IsAlive);
                made = _made.Select(reference => reference.TryGetTarget(out WpfCommandContext context) ? context : null).Where(context => context != null).ToList();
            }
            bool changed = false;
            foreach (WpfCommandContext context in made)
            {
                (bool, bool, bool)? before = context._answer;
                context.Update(context.Argument);
                changed |= !Equals(before, context._answer);
            }
            return changed;
        }

        void ICommandItem.Apply(CommandContext cc)
        {
            _lastUpdate = cc;
        }

        /// <summary>
        /// The application command class named <paramref name="name"/> (a TELTATRO.AppKit command, or
        /// any loaded Command class of that name), newly made.
        /// </summary>
        public static TELTATRO.AppKit.Command CreateCommand(string name)
        {
            Type type = typeof(TELTATRO.AppKit.Command).Assembly.GetType("TELTATRO.AppKit." + name);
            if (type == null)
            {
                type = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => GetTypes(a))
                    .FirstOrDefault(t => t.Name == name && typeof(TELTATRO.AppKit.Command).IsAssignableFrom(t) && !t.IsAbstract);
            }
            if (type == null)
            {
                throw new ArgumentException("There is no command named " + name + ".");
            }
            return (TELTATRO.AppKit.Command)Activator.CreateInstance(type);
        }

        private static Type[] GetTypes(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }

    /// <summary>
    /// {wpf:AppCommand CommandName}: the WPF command (a <see cref="WpfCommandContext"/>) of the
    /// application command of that name, for the element it is set on.
    /// </summary>
    [MarkupExtensionReturnType(typeof(ICommand))]
    public class AppCommand : MarkupExtension
    {
        public AppCommand()
        {
        }

        public AppCommand(string name)
        {
            Name = name;
        }

        [ConstructorArgument("name")]
        public string Name { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            IProvideValueTarget target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            DependencyObject element = target != null ? target.TargetObject as DependencyObject : null;
            if (element == null)
            {
                // inside a template: provided again for each element made from it
                return this;
            }
            return new WpfCommandContext(WpfCommandContext.CreateCommand(Name), element);
        }
    }

    /// <summary>
    /// A tool bar button for the application command named <see cref="AppCommand"/>, showing
    /// <see cref="Icon"/> and the command's tool tip; enabled as the command is.
    /// </summary>
    public class CommandButton : Button
    {
        public static readonly DependencyProperty AppCommandProperty =
            DependencyProperty.Register("AppCommand", typeof(string), typeof(CommandButton), new PropertyMetadata(null, CommandControls.AppCommandChanged));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(CommandButton), new PropertyMetadata(null, CommandControls.IconChanged));

        public string AppCommand
        {
            get { return (string)GetValue(AppCommandProperty); }
            set { SetValue(AppCommandProperty, value); }
        }

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
    }

    /// <summary>
    /// A tool bar toggle for the application command named <see cref="AppCommand"/>: clicking runs the
    /// command, and the check mark shows the command's Checked state from the update pass.
    /// </summary>
    public class CheckBoxCommandButton : CheckBox
    {
        public static readonly DependencyProperty AppCommandProperty =
            DependencyProperty.Register("AppCommand", typeof(string), typeof(CheckBoxCommandButton), new PropertyMetadata(null, CommandControls.AppCommandChanged));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(CheckBoxCommandButton), new PropertyMetadata(null, CommandControls.IconChanged));

        // RequerySuggested holds its handlers weakly: the button keeps its own
        private readonly EventHandler _requery;

        public CheckBoxCommandButton()
        {
            _requery = delegate { UpdateChecked(); };
            CommandManager.RequerySuggested += _requery;
        }

        public string AppCommand
        {
            get { return (string)GetValue(AppCommandProperty); }
            set { SetValue(AppCommandProperty, value); }
        }

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// The check mark follows the command, not the click.
        /// </summary>
        protected override void OnToggle()
        {
        }

        protected override void OnClick()
        {
            base.OnClick();
            UpdateChecked();
        }

        private void UpdateChecked()
        {
            CommandContext cc = (Command as WpfCommandContext)?.Update(CommandParameter);
            IsChecked = cc != null && cc.Checked;
        }
    }

    // the property callbacks that CommandButton and CheckBoxCommandButton share
    internal static class CommandControls
    {
        // the button runs the application command named by AppCommand and shows its tool tip
        public static void AppCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ButtonBase button = (ButtonBase)d;
            string name = (string)e.NewValue;
            if (string.IsNullOrEmpty(name))
            {
                button.Command = null;
                return;
            }
            WpfCommandContext command = new WpfCommandContext(WpfCommandContext.CreateCommand(name), button);
            button.ToolTip = command.Command.ToolTipText;
            button.Command = command;
        }

        // the button shows Icon as a 16x16 image
        public static void IconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageSource source = (ImageSource)e.NewValue;
            ((ButtonBase)d).Content = source != null ? new Image { Source = source, Width = 16, Height = 16 } : null;
        }
    }
}
