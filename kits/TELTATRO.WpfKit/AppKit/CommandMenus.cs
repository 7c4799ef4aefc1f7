using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.AppKit
{
    public abstract partial class Command
    {
        /// <summary>
        /// Adds the command to <paramref name="strip"/>: a menu item in a menu, a button in a tool
        /// bar. Clicking it routes the command to <paramref name="responder"/>.
        /// </summary>
        public ToolStripItem AddTo(IResponder responder, ToolStrip strip)
        {
            return AddTo(responder, strip, null);
        }

        /// <summary>
        /// As AddTo; the command gets <paramref name="argument"/> as its CommandContext.Argument.
        /// </summary>
        public ToolStripItem AddTo(IResponder responder, ToolStrip strip, object argument)
        {
            if (strip is ToolStripDropDown)
            {
                return AddMenuTo(responder, strip, argument);
            }
            ToolStripButton button = new ToolStripButton();
            CommandItem binding = new CommandItem(this, responder, argument, button);
            binding.Init();
            CommandRouter.Register(binding);
            strip.Items.Add(button);
            return button;
        }

        /// <summary>
        /// Adds the command to a pane's context menu; it is routed to the pane's view.
        /// </summary>
        public ToolStripItem AddTo(Pane pane, ToolStrip strip)
        {
            IResponder responder = pane != null ? pane.View as IResponder : null;
            return AddTo(responder ?? Application.Shared, strip, null);
        }

        /// <summary>
        /// Adds the command as a menu item (also in a tool bar, as a drop down) and returns it,
        /// e.g. to give it sub items.
        /// </summary>
        public ToolStripMenuItem AddMenuTo(IResponder responder, ToolStrip strip)
        {
            return AddMenuTo(responder, strip, null);
        }

        private ToolStripMenuItem AddMenuTo(IResponder responder, ToolStrip strip, object argument)
        {
            ToolStripMenuItem item = new ToolStripMenuItem();
            InitItem(responder, item, argument);
            if (!(strip is ContextMenuStrip))
            {
                // kept for the idle update; a context menu updates its items as it opens
                CommandRouter.Register((CommandItem)item.Tag);
            }
            strip.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Makes <paramref name="item"/> show the command and route it to <paramref name="responder"/>.
        /// </summary>
        public void InitItem(IResponder responder, ToolStripMenuItem item)
        {
            InitItem(responder, item, null);
        }

        private void InitItem(IResponder responder, ToolStripMenuItem item, object argument)
        {
            CommandItem binding = new CommandItem(this, responder, argument, item);
            binding.Init();
            if (ToolStripManager.IsValidShortcut(ShortcutKeys))
            {
                item.ShortcutKeys = ShortcutKeys;
            }
        }

        /// <summary>
        /// A context menu whose command items are updated (enabled, checked, shown) from their
        /// routes each time it opens.
        /// </summary>
        public static ContextMenuStrip NewContextMenuStrip(IResponder responder)
        {
            ContextMenuStrip strip = new ContextMenuStrip();
            strip.Tag = responder;
            strip.Opening += (sender, e) => UpdateItems(strip);
            return strip;
        }

        /// <summary>
        /// Adds a separator, unless the strip is empty or already ends with one.
        /// </summary>
        public static void AddSeparatorTo(ToolStrip strip)
        {
            int count = strip.Items.Count;
            if (count == 0 || strip.Items[count - 1] is ToolStripSeparator)
            {
                return;
            }
            strip.Items.Add(new ToolStripSeparator());
        }

        /// <summary>
        /// Adds a text label.
        /// </summary>
        public static void AddLabelTo(ToolStrip strip, string text)
        {
            strip.Items.Add(new ToolStripLabel(text));
        }

        private static void UpdateItems(ToolStrip strip)
        {
            foreach (ToolStripItem item in strip.Items)
            {
                CommandItem binding = item.Tag as CommandItem;
                if (binding != null)
                {
                    CommandRouter.UpdateItems(new ICommandItem[] { binding });
                }
                ToolStripDropDownItem dropDown = item as ToolStripDropDownItem;
                if (dropDown != null && dropDown.HasDropDownItems)
                {
                    UpdateItems(dropDown.DropDown);
                }
            }
        }
    }

    /// <summary>
    /// Joins a ToolStripItem to its command: the item shows the command's titles and image,
    /// runs it when clicked and shows the state the update pass gives.
    /// </summary>
    internal class CommandItem : ICommandItem
    {
        private readonly ToolStripItem _item;

        public CommandItem(Command command, IResponder responder, object argument, ToolStripItem item)
        {
            Command = command;
            Responder = responder;
            Argument = argument;
            _item = item;
        }

        public Command Command { get; }

        public IResponder Responder { get; }

        public object Argument { get; }

        public bool IsAlive
        {
            get { return !_item.IsDisposed; }
        }

        /// <summary>
        /// The command's title as the item shows it: the menu title on a menu item, else the ribbon title.
        /// </summary>
        private string Title
        {
            get { return _item is ToolStripMenuItem ? Command.MenuTitle : Command.RibbonTitle; }
        }

        public void Init()
        {
            _item.Tag = this;
            _item.Text = Title;
            _item.ToolTipText = Command.ToolTipText;
            Image image = Command.Image as Image;
            if (image != null)
            {
                _item.Image = image;
                if (!(_item is ToolStripMenuItem))
                {
                    _item.DisplayStyle = ToolStripItemDisplayStyle.Image;
                }
            }
            _item.Click += (sender, e) => Run();
        }

        public void Run()
        {
            WpfKit.WpfIntegration.UpdateFocusedSource();
            CommandRouter.TryInvokeWithArgument(Responder, _item, Command, null, Argument);
            CommandRouter.UpdateUI(Responder);
        }

        public void Apply(CommandContext cc)
        {
            _item.Enabled = cc.Enabled;
            _item.Available = cc.Visible;
            ToolStripMenuItem menuItem = _item as ToolStripMenuItem;
            if (menuItem != null)
            {
                menuItem.Checked = cc.Checked;
            }
            ToolStripButton button = _item as ToolStripButton;
            if (button != null)
            {
                button.Checked = cc.Checked;
            }
            _item.Text = cc.Caption ?? cc.MenuCaption as string ?? Title;
            _item.ToolTipText = cc.ToolTipText ?? (cc.Checked ? Command.CheckedToolTipText : Command.ToolTipText);
        }
    }
}
