using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// A user command. The subclass names the command (the responders test cc.Command's type) and
    /// gives its titles; the responders on the route decide whether it is enabled and run it.
    /// Put into a WPF menu, it is the menu item's command (a MenuItem takes an ICommand item as its
    /// command): the item shows its menu title and routes it from the focused element, which is
    /// the element the menu belongs to (a context menu goes on to its PlacementTarget).
    /// </summary>
    public abstract partial class Command : ICommand
    {
        /// <summary>
        /// The title on menus ('&amp;' marks the access key).
        /// </summary>
        public virtual string MenuTitle
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// The title on ribbon and tool bar buttons: the menu title without access key and dots.
        /// </summary>
        public virtual string RibbonTitle
        {
            get { return StripTitle(MenuTitle); }
        }

        public virtual string ToolTipText
        {
            get { return RibbonTitle; }
        }

        /// <summary>
        /// The tool tip while the command is checked.
        /// </summary>
        public virtual string CheckedToolTipText
        {
            get { return ToolTipText; }
        }

        /// <summary>
        /// The name of the undo step the command makes.
        /// </summary>
        public virtual string OperationName
        {
            get { return RibbonTitle; }
        }

        /// <summary>
        /// The command's icon (a System.Drawing.Image), or null.
        /// </summary>
        public virtual object Image
        {
            get { return null; }
        }

        public virtual Keys ShortcutKeys
        {
            get { return Keys.None; }
        }

        /// <summary>
        /// True when one shared instance (Singleton.FromType) serves every place the command is shown.
        /// </summary>
        public virtual bool IsSingleInstanceForCommandScope
        {
            get { return false; }
        }

        /// <summary>
        /// The argument the command carries into its CommandContext.
        /// </summary>
        public object DefaultArgument { get; set; }

        /// <summary>
        /// The menu title without its access key marks, as a WPF menu item shows the command.
        /// </summary>
        public override string ToString()
        {
            return MenuTitle == null ? base.ToString() : MenuTitle.Replace("&&", "\u0001").Replace("&", "").Replace("\u0001", "&");
        }

        event EventHandler ICommand.CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        bool ICommand.CanExecute(object parameter)
        {
            return FocusedContext().CanExecute(parameter);
        }

        void ICommand.Execute(object parameter)
        {
            FocusedContext().Execute(parameter);
        }

        // the command on the route of the focused element
        private WpfKit.WpfCommandContext FocusedContext()
        {
            return new WpfKit.WpfCommandContext(this, Keyboard.FocusedElement as DependencyObject);
        }

        /// <summary>
        /// Removes the access key marks and a trailing ellipsis from a menu title.
        /// </summary>
        private static string StripTitle(string title)
        {
            if (title == null)
            {
                return null;
            }
            string s = title.Replace("&&", "\u0001").Replace("&", "").Replace("\u0001", "&");
            if (s.EndsWith("..."))
            {
                s = s.Substring(0, s.Length - 3);
            }
            else if (s.EndsWith("\u2026"))
            {
                s = s.Substring(0, s.Length - 1);
            }
            return s.Trim();
        }
    }
}
