using System.Collections.ObjectModel;

using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit;

namespace TELTATRO.CatapultProjectUserInterfaceKit
{
    /// <summary>
    /// The build window's model: the builds of the connected build controller, and the view that the
    /// commands of its menus are routed to.
    /// </summary>
    public class BuildViewModel : PropertyChangedBase
    {
        private ObservableCollection<BuildDefinition> _builds;

        public ObservableCollection<BuildDefinition> Builds
        {
            get { return _builds; }
            private set
            {
                _builds = value;
                OnPropertyChanged(nameof(Builds));
            }
        }

        public IResponder Responder { get; private set; }

        public void Connect(ObservableCollection<BuildDefinition> builds, PaneView view)
        {
            Responder = view;
            Builds = builds;
        }

        public void Disconnect()
        {
            Responder = null;
            Builds = null;
        }
    }
}
