/*
 * Declares the commands for building project targets and managing the list of builds. Each is a
 * Command subclass that fixes only MenuTitle and ToolTipText and keeps no state of its own.
 */
namespace TELTATRO.AppKit
{
    /// <summary>
    /// "&amp;Build Targets..." is the only title here ending in "...". Its tooltip names the
    /// selected targets, while the rest name one target, one build or the finished builds.
    /// </summary>
    public class ProjectBuildTargetsCommand : Command
    {
        public override string MenuTitle => "&Build Targets...";

        public override string ToolTipText => "Build the selected targets";
    }

    public class ProjectCleanTargetCommand : Command
    {
        public override string MenuTitle => "&Clean Target";

        public override string ToolTipText => "Delete the generated output of the target";
    }

    public class ProjectClearFinishedBuildsCommand : Command
    {
        public override string MenuTitle => "Clear &Finished Builds";

        public override string ToolTipText => "Remove the finished builds from the list";
    }

    public class ProjectOpenLogFileCommand : Command
    {
        public override string MenuTitle => "Open &Log File";

        public override string ToolTipText => "Open the log file of the build";
    }

    public class ProjectOpenTargetOutputFolderCommand : Command
    {
        public override string MenuTitle => "Open Output &Folder";

        public override string ToolTipText => "Open the output folder of the target";
    }

    public class ProjectRebuildTargetCommand : Command
    {
        public override string MenuTitle => "&Rebuild Target";

        public override string ToolTipText => "Build the target again";
    }

    public class ProjectRemoveBuildCommand : Command
    {
        public override string MenuTitle => "Re&move Build";

        public override string ToolTipText => "Remove the build from the list";
    }

    public class ProjectStopBuildCommand : Command
    {
        public override string MenuTitle => "&Stop Build";

        public override string ToolTipText => "Stop the build";
    }

    /// <summary>
    /// Not sealed: ProjectViewTargetOutputWithBrowserCommand derives from it, overrides both texts
    /// and adds IsFromBuildWindow.
    /// </summary>
    public class ProjectViewTargetOutputCommand : Command
    {
        public override string MenuTitle => "&View Output";

        public override string ToolTipText => "View the output of the target";
    }
}
