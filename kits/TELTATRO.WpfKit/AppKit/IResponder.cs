namespace TELTATRO.AppKit
{
    /// <summary>
    /// A link in the command route: a view, an editor or the application. A command the responder
    /// does not handle (OnCommand returns false) goes on to GetNextResponder().
    /// </summary>
    public interface IResponder
    {
        /// <summary>
        /// The responder a command goes to when this one does not handle it; null ends the route.
        /// </summary>
        IResponder GetNextResponder();

        /// <summary>
        /// The responder a command starts at when it is routed to this one (the focused part of it).
        /// </summary>
        IResponder GetFirstResponder();

        /// <summary>
        /// Handles the command, or in the update pass (cc.InUpdate) sets cc.Enabled and cc.Checked.
        /// Returns true when the command was handled and the route stops.
        /// </summary>
        bool OnCommand(CommandContext cc);
    }

    /// <summary>
    /// A view model that takes part in the command route: asked first when it is the DataContext
    /// of the focused element.
    /// </summary>
    public interface IResponderController
    {
        bool OnCommand(CommandContext cc);
    }
}
