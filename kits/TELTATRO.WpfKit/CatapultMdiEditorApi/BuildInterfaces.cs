using System.Collections.ObjectModel;
using System.Threading.Tasks;

using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultMdiEditorApi
{
    /// <summary>
    /// The queue of target builds (Application.Shared.BuildController): one build runs at a time.
    /// </summary>
    public interface IBuildController
    {
        /// <summary>
        /// The builds, the newest first.
        /// </summary>
        ObservableCollection<BuildDefinition> Builds { get; }

        /// <summary>
        /// Queues a build of the target <paramref name="targetPath"/> of the project <paramref name="projectPath"/>:
        /// compiled when <paramref name="build"/>, published to <paramref name="cloud"/> when <paramref name="publish"/>.
        /// </summary>
        void RunTargetBuild(Url projectPath, Url targetPath, bool build, bool publish, string cloud);

        /// <summary>
        /// True when a build of the same project and target is queued or running.
        /// </summary>
        bool IsBuildRunning(BuildDefinition def);

        bool IsBuildRunning(Url projectPath, Url targetPath);

        /// <summary>
        /// Removes a queued build; cancels a running one.
        /// </summary>
        void StopBuild(BuildDefinition def);

        void RemoveBuild(BuildDefinition def);

        /// <summary>
        /// Queues a finished build again.
        /// </summary>
        void RebuildTarget(BuildDefinition def);

        void ClearFinishedBuilds();
    }

    /// <summary>
    /// A tool that shows the builds of a build controller.
    /// </summary>
    public interface IBuildServiceTool
    {
        void Connect(IBuildController controller);

        void Disconnect();

        bool IsConnected { get; }
    }

    /// <summary>
    /// A root editor that gets the latest files from source control before a target is built.
    /// </summary>
    public interface IAutoSyncController
    {
        bool IsGettingLatestBeforeBuild { get; }

        Task<bool> GetLatestBeforeBuildAsync(CatapultProject project, CatapultTargetFile targetFile);

        void AutoSyncTarget(CatapultProject project, CatapultTargetFile targetFile);
    }

    /// <summary>
    /// A root editor that knows whether FrameMaker is installed (and says so when <c>report</c>).
    /// </summary>
    public interface IFramemakerProvider
    {
        bool CheckFrameMakerInstalled(bool report);
    }
}
