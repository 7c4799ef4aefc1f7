using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// A user interface element that shows a command (a menu item, a tool bar button): the
    /// update pass sets its state from the responders of its route.
    /// </summary>
    public interface ICommandItem
    {
        Command Command { get; }

        /// <summary>
        /// The responder the command is routed to (its first responder is asked first).
        /// </summary>
        IResponder Responder { get; }

        /// <summary>
        /// The argument the item gives the command (null for the command's DefaultArgument).
        /// </summary>
        object Argument { get; }

        /// <summary>
        /// False once the element is gone.
        /// </summary>
        bool IsAlive { get; }

        /// <summary>
        /// Shows the result of the update pass (Enabled, Checked, Visible, captions).
        /// </summary>
        void Apply(CommandContext cc);
    }

    /// <summary>
    /// Routes commands. The route starts at the DataContext of the focused element when it is an
    /// IResponderController, then goes to the first responder of the target (its view), and on
    /// along IResponder.GetNextResponder (the editor, its owners, the application) until a
    /// responder returns true. A command is first routed in the update pass (InUpdate) and runs,
    /// with the same context, only when a responder enabled it.
    /// </summary>
    public static class CommandRouter
    {
        private static readonly List<ICommandItem> _items = new List<ICommandItem>();

        #region Routing (no WinForms or WPF types)

        /// <summary>
        /// Walks the route once: <paramref name="controller"/>, then <paramref name="first"/> and
        /// the responders after it. True when a responder handled the command.
        /// </summary>
        public static bool Route(IResponderController controller, IResponder first, CommandContext cc)
        {
            if (controller != null && controller.OnCommand(cc))
            {
                return true;
            }
            HashSet<object> visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
            if (controller != null)
            {
                visited.Add(controller);
            }
            for (IResponder responder = first; responder != null && visited.Add(responder); responder = responder.GetNextResponder())
            {
                if (responder.OnCommand(cc))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The update pass: a context whose Enabled, Checked, Visible and captions the responders have set.
        /// </summary>
        public static CommandContext Update(IResponderController controller, IResponder first, Command command, object sender, object value, object argument)
        {
            CommandContext cc = new CommandContext(command, sender, value, true);
            if (argument != null)
            {
                cc.Argument = argument;
            }
            Route(controller, first, cc);
            return cc;
        }

        /// <summary>
        /// The update pass and, when it enabled the command, the run pass with the same context
        /// (an Argument a responder set in the update pass is kept). True when the command ran
        /// and was not aborted.
        /// </summary>
        public static bool Invoke(IResponderController controller, IResponder first, Command command, object sender, object value, object argument)
        {
            CommandContext cc = Update(controller, first, command, sender, value, argument);
            if (!cc.Enabled)
            {
                return false;
            }
            cc.InUpdate = false;
            return Route(controller, first, cc) && !cc.Aborted;
        }

        /// <summary>
        /// Runs the update pass for each item and shows the result on it.
        /// </summary>
        public static void UpdateItems(IEnumerable<ICommandItem> items, IResponderController controller)
        {
            foreach (ICommandItem item in items)
            {
                IResponder first = FirstResponderOf(item.Responder);
                item.Apply(Update(controller, first, item.Command, item, null, item.Argument));
            }
        }

        /// <summary>
        /// The responder a command sent to <paramref name="responder"/> starts at.
        /// </summary>
        public static IResponder FirstResponderOf(IResponder responder)
        {
            if (responder == null)
            {
                return null;
            }
            return responder.GetFirstResponder() ?? responder;
        }

        #endregion

        #region Invoking

        /// <summary>
        /// Routes <paramref name="command"/> to <paramref name="responder"/> (the application
        /// when null). <paramref name="value"/> becomes CommandContext.Value.
        /// </summary>
        public static bool TryInvoke(IResponder responder, object sender, Command command, object value = null)
        {
            return TryInvokeWithArgument(responder, sender, command, value, null);
        }

        /// <summary>
        /// As TryInvoke; a command whose responder works asynchronously goes on after the task returns.
        /// </summary>
        public static Task<bool> TryInvokeAsync(IResponder responder, object sender, Command command, object value = null)
        {
            return Task.FromResult(TryInvoke(responder, sender, command, value));
        }

        /// <summary>
        /// Routes <paramref name="command"/> with CommandContext.Argument set to <paramref name="argument"/>.
        /// </summary>
        public static bool TryInvokeWithArgument(IResponder responder, object sender, Command command, object value, object argument)
        {
            IResponder first = FirstResponderOf(responder ?? Application.Shared);
            return Invoke(FindFocusedController(first), first, command, sender, value, argument);
        }

        #endregion

        #region Update

        /// <summary>
        /// Refreshes the state of every command item shown for <paramref name="responder"/>
        /// (every item when null) and asks WPF to query its commands again (after a command).
        /// </summary>
        public static void UpdateUI(IResponder responder)
        {
            UpdateRegisteredItems(responder);
            InvalidateWpfCommands();
        }

        /// <summary>
        /// Refreshes every registered command item (the idle update); WPF queries its commands again only when
        /// one of them changed (each query posts a message, which would bring the next idle at once).
        /// </summary>
        public static void UpdateUI()
        {
            UpdateRegisteredItems(null);
            if (WpfKit.WpfCommandContext.AnswersChanged())
            {
                InvalidateWpfCommands();
            }
        }

        private static void UpdateRegisteredItems(IResponder responder)
        {
            List<ICommandItem> items;
            lock (_items)
            {
                _items.RemoveAll(item => !item.IsAlive);
                items = _items.Where(item => responder == null || item.Responder == responder).ToList();
            }
            UpdateItems(items);
        }

        /// <summary>
        /// Runs the update pass for the items, with the focused element's controller.
        /// </summary>
        public static void UpdateItems(IEnumerable<ICommandItem> items)
        {
            foreach (ICommandItem item in items)
            {
                IResponder first = FirstResponderOf(item.Responder);
                item.Apply(Update(FindFocusedController(first), first, item.Command, item, null, item.Argument));
            }
        }

        /// <summary>
        /// Keeps <paramref name="item"/> for the idle update (UpdateUI).
        /// </summary>
        public static void Register(ICommandItem item)
        {
            lock (_items)
            {
                _items.Add(item);
            }
        }

        #endregion

        #region WPF

        /// <summary>
        /// The nearest IResponder at or above <paramref name="element"/>; the application when none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IResponder FindResponder(DependencyObject element)
        {
            for (DependencyObject current = element; current != null; current = GetParent(current))
            {
                IResponder responder = current as IResponder;
                if (responder != null)
                {
                    return responder;
                }
            }
            return Application.Shared;
        }

        /// <summary>
        /// The responder after <paramref name="element"/>: the nearest IResponder above it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IResponder FindNextResponder(DependencyObject element)
        {
            return FindResponder(element != null ? GetParent(element) : null);
        }

        /// <summary>
        /// The DataContext of the focused element when it is an IResponderController and the
        /// element lies in <paramref name="first"/> (a WPF view).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IResponderController FindFocusedController(IResponder first)
        {
            DependencyObject view = first as DependencyObject;
            DependencyObject focused = Keyboard.FocusedElement as DependencyObject;
            if (view == null || focused == null)
            {
                return null;
            }
            object dataContext = focused is FrameworkElement fe ? fe.DataContext : focused is FrameworkContentElement fce ? fce.DataContext : null;
            IResponderController controller = dataContext as IResponderController;
            if (controller == null || ReferenceEquals(controller, first))
            {
                return null;
            }
            for (DependencyObject current = focused; current != null; current = GetParent(current))
            {
                if (current == view)
                {
                    return controller;
                }
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InvalidateWpfCommands()
        {
            CommandManager.InvalidateRequerySuggested();
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            // an open context menu belongs to the element it was opened on
            if (element is System.Windows.Controls.ContextMenu menu && menu.PlacementTarget != null)
            {
                return menu.PlacementTarget;
            }
            DependencyObject parent = null;
            if (element is Visual || element is Visual3D)
            {
                parent = VisualTreeHelper.GetParent(element);
            }
            if (parent == null)
            {
                parent = LogicalTreeHelper.GetParent(element);
            }
            if (parent == null && element is FrameworkContentElement content)
            {
                parent = content.Parent;
            }
            return parent;
        }

        #endregion
    }
}
