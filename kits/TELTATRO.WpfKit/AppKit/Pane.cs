namespace TELTATRO.AppKit
{
    /// <summary>
    /// A side pane of the main window, found by its Name; shows one view.
    /// </summary>
    public class Pane
    {
        public Pane(string name)
        {
            Name = name;
            Title = name;
        }

        public string Name { get; }

        public string Title { get; set; }

        /// <summary>
        /// The pane's icon (a System.Drawing.Image or a WPF ImageSource).
        /// </summary>
        public object Image { get; set; }

        /// <summary>
        /// The view the pane shows; commands from the pane's context menu go to it.
        /// </summary>
        public IPaneView View { get; set; }
    }
}
