using TELTATRO.CatapultProjectKit;

namespace TELTATRO.AppKit
{
    public partial class Application
    {
        private BuildController _buildController;

        /// <summary>
        /// The build queue; created on first use, on the UI thread.
        /// </summary>
        public BuildController BuildController
        {
            get { return _buildController ?? (_buildController = new BuildController()); }
        }
    }
}
