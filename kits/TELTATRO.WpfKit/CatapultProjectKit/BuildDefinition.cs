/*
 * Holds the state of one build in the queue and turns it into values a WPF view can bind to:
 * progress numbers, visibilities, tooltips and an icon. Settable properties store into backing
 * fields through Set, which raises a change notification only when the value really differs. The
 * setters of Status, CompilerStatus, PublishStatus and CompilerProgress also raise notifications
 * for the computed properties they feed, so bindings to those read-only values refresh. Computed
 * properties keep no state and are worked out again on each read.
 */
using System;
using System.Windows;

using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    public enum BuildStatus
    {
        Queued,
        Preparing,
        Building,
        Success,
        Failed
    }

    /// <summary>
    /// One build of a target in the build queue, with what the build window shows of it.
    /// </summary>
    public class BuildDefinition : PropertyChangedBase
    {
        /// <summary>
        /// Has no initializer, so a new build starts at Queued, the enum's first value, which
        /// BuildStatusVis shows as Hidden.
        /// </summary>
        private BuildStatus _status;
        private BuildActionStatus _state = BuildActionStatus.NotStarted;
        /// <summary>
        /// Starts at Queued, so CompilerStatusVis stays Hidden until the compile status moves on.
        /// </summary>
        private BuildActionStatus _compilerStatus = BuildActionStatus.Queued;
        private BuildActionStatus _publishStatus = BuildActionStatus.NotStarted;
        private double _compilerProgress;
        private string _buildStartTime;
        private string _outputPath;
        private bool _isOutOfDate;
        private bool _buildErrors;

        /// <summary>
        /// The project file's path.
        /// </summary>
        public string ProjectPath { get; set; }

        /// <summary>
        /// Strips the folder and extension, e.g. "C:\p\Guide.flprj" gives "Guide"; a null
        /// ProjectPath gives null.
        /// </summary>
        public string ProjectName => System.IO.Path.GetFileNameWithoutExtension(ProjectPath);

        /// <summary>
        /// The target file's path.
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// The target's output type (CatapultTargetFile.Type).
        /// </summary>
        public object TargetType { get; set; }

        /// <summary>
        /// The target of the batch build this build belongs to; null for a build of its own.
        /// </summary>
        public string ParentTarget { get; set; }

        public bool Build { get; set; }

        public bool Publish { get; set; }

        public string Cloud { get; set; }

        public string LogFile { get; set; }

        /// <summary>
        /// The main output file of a successful build.
        /// </summary>
        public string OutputPath
        {
            get { return _outputPath; }
            set { Set(ref _outputPath, value, nameof(OutputPath)); }
        }

        /// <summary>
        /// True once the output was deleted (the target was cleaned).
        /// </summary>
        public bool IsOutOfDate
        {
            get { return _isOutOfDate; }
            set { Set(ref _isOutOfDate, value, nameof(IsOutOfDate)); }
        }

        public BuildStatus Status
        {
            get { return _status; }
            set
            {
                // The field is assigned first, so handlers of the dependent notifications below
                // read the new status; those notifications are raised even when the value did not
                // change.
                Set(ref _status, value, nameof(Status));
                OnPropertyChanged(nameof(BuildIcon));
                OnPropertyChanged(nameof(MouseoverText));
                OnPropertyChanged(nameof(IsBuildProgressIndeterminate));
                OnPropertyChanged(nameof(BuildStatusVis));
            }
        }

        /// <summary>
        /// Where the build is: started, complete, publishing, cancelled...
        /// </summary>
        public BuildActionStatus State
        {
            get { return _state; }
            set { Set(ref _state, value, nameof(State)); }
        }

        public BuildActionStatus CompilerStatus
        {
            get { return _compilerStatus; }
            set
            {
                Set(ref _compilerStatus, value, nameof(CompilerStatus));
                OnPropertyChanged(nameof(CompilerStatusVis));
                OnPropertyChanged(nameof(IsCompilerProgressIndeterminate));
            }
        }

        public BuildActionStatus PublishStatus
        {
            get { return _publishStatus; }
            set
            {
                Set(ref _publishStatus, value, nameof(PublishStatus));
                OnPropertyChanged(nameof(PublishStatusVis));
                OnPropertyChanged(nameof(PublishProgress));
                OnPropertyChanged(nameof(PublishTooltip));
            }
        }

        public string BuildStartTime
        {
            get { return _buildStartTime; }
            set { Set(ref _buildStartTime, value, nameof(BuildStartTime)); }
        }

        /// <summary>
        /// The compile progress, 0 to 100.
        /// </summary>
        public double CompilerProgress
        {
            get { return _compilerProgress; }
            set
            {
                Set(ref _compilerProgress, value, nameof(CompilerProgress));
                // BuildProgress reads CompilerProgress until the build ends, so it must be
                // notified too; e.g. 40 while Building shows 40, and Failed shows 100 whatever the
                // compile reached.
                OnPropertyChanged(nameof(BuildProgress));
            }
        }

        /// <summary>
        /// The whole build's progress: the compile progress, or 100 once finished.
        /// </summary>
        public double BuildProgress => Status == BuildStatus.Success || Status == BuildStatus.Failed ? 100 : CompilerProgress;

        /// <summary>
        /// Jumps from 0 to 100 only at PublishComplete or PublishError; while PublishStarted it
        /// stays 0 and the indeterminate flag is true instead.
        /// </summary>
        public double PublishProgress => PublishStatus == BuildActionStatus.PublishComplete || PublishStatus == BuildActionStatus.PublishError ? 100 : 0;

        public bool BuildErrors
        {
            get { return _buildErrors; }
            set { Set(ref _buildErrors, value, nameof(BuildErrors)); }
        }

        public bool BuildWarnings => false;

        public bool SuppressedWarnings => false;

        public bool IsBuildProgressIndeterminate => Status == BuildStatus.Preparing;

        public bool IsCompilerProgressIndeterminate => false;

        public bool IsPublishProgressIndeterminate => PublishStatus == BuildActionStatus.PublishStarted;

        public Visibility BuildStatusVis => Status == BuildStatus.Queued ? Visibility.Hidden : Visibility.Visible;

        /// <summary>
        /// Needs both the Build flag and a compile status past Queued, e.g. Build true with
        /// CompilerStatus Queued stays Hidden; Hidden still keeps the element's layout space,
        /// unlike Collapsed.
        /// </summary>
        public Visibility CompilerStatusVis => Build && CompilerStatus != BuildActionStatus.Queued ? Visibility.Visible : Visibility.Hidden;

        public Visibility PublishStatusVis => Publish && PublishStatus != BuildActionStatus.NotStarted ? Visibility.Visible : Visibility.Hidden;

        public string BuildTooltip => Status.ToString();

        public string CompilerTooltip => CompilerStatus.ToString();

        public string PublishTooltip => PublishStatus.ToString();

        public string MouseoverText => Status.ToString();

        /// <summary>
        /// The icon of a running or failed build.
        /// </summary>
        public object BuildIcon
        {
            get
            {
                // Failed picks the red cancel icon, Preparing or Building the green refresh icon;
                // Queued and Success get no key and so no icon.
                string key = Status == BuildStatus.Failed ? "DefaultIconCancelRed16"
                    : Status == BuildStatus.Preparing || Status == BuildStatus.Building ? "DefaultIconRefreshGreen16" : null;
                // The resource dictionary is read only when a key was chosen, so a null key is
                // never looked up.
                return key == null ? null : TELTATRO.WpfKit.ControlsKit.WpfKitResources.Dictionary[key];
            }
        }

        private void Set<T>(ref T field, T value, string name)
        {
            // Uses object.Equals, so equal strings or two nulls count as unchanged and raise no
            // event.
            if (!Equals(field, value))
            {
                field = value;
                OnPropertyChanged(name);
            }
        }
    }
}
