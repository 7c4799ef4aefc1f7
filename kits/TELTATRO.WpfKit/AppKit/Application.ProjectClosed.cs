using System.Collections.Generic;

using TELTATRO.CommonInterfacesKit;

namespace TELTATRO.AppKit
{
    public partial class Application
    {
        private readonly List<IProjectClosedEventSink> _projectClosedSinks = new List<IProjectClosedEventSink>();

        /// <summary>
        /// Makes <paramref name="sink"/> hear when the project closes (the shell registers its panes).
        /// </summary>
        public void AddProjectClosedSink(IProjectClosedEventSink sink)
        {
            _projectClosedSinks.Add(sink);
        }

        private void NotifyProjectClosed()
        {
            foreach (IProjectClosedEventSink sink in _projectClosedSinks)
            {
                sink.OnProjectClosed(PrimaryEditor);
            }
        }
    }
}
