namespace TELTATRO.AppKit
{
    /// <summary>
    /// One trip of a command along the responder route. In the update pass (InUpdate) the
    /// responders only set Enabled, Checked, Visible and the captions; otherwise they run it.
    /// </summary>
    public class CommandContext
    {
        public CommandContext(Command command, object sender, object value, bool inUpdate)
        {
            Command = command;
            Sender = sender;
            Value = value;
            InUpdate = inUpdate;
            Argument = command != null ? command.DefaultArgument : null;
            Visible = true;
        }

        public Command Command { get; }

        /// <summary>The name of the undo step the command makes.</summary>
        public string OperationName => Command?.OperationName;

        /// <summary>
        /// The object the command came from (a menu item, a button, a view).
        /// </summary>
        public object Sender { get; }

        /// <summary>
        /// The value given with the invocation (CommandRouter.TryInvoke's value).
        /// </summary>
        public object Value { get; }

        /// <summary>
        /// The command's argument: its DefaultArgument at first; a responder may set it in the
        /// update pass for the run that follows.
        /// </summary>
        public object Argument { get; set; }

        public bool InUpdate { get; internal set; }

        public bool Enabled { get; set; }

        public bool Checked { get; set; }

        public bool Visible { get; set; }

        /// <summary>
        /// Set by a responder that handled the command but gave up (the user cancelled).
        /// </summary>
        public bool Aborted { get; set; }

        /// <summary>
        /// A caption that replaces the command's title on the menu item or button.
        /// </summary>
        public string Caption { get; set; }

        public object MenuCaption { get; set; }

        public string ToolTipText { get; set; }
    }
}
