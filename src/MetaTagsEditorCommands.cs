/*
 * Defines the meta tags editor's menu commands, each supplying a menu title and a tooltip. The
 * commands for new tags form a hierarchy under MetaTagNewCommand, with Text, List and File Tags
 * variants that two further classes specialize. Two commands carry data: one pairs a meta tag with
 * a file tag set URL and its own title, and the other holds the URL of a specific set.
 * MetaTagsEditorCommands exposes the command types through Singleton.FromType.
 */
using System.Collections.Generic;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit {
    /// <summary>
    /// Command for changing the file tag set a meta tag is linked to
    /// </summary>
    public class MetaTagChangeFileTagSetCommand : Command {
        /// <summary>
        /// Used as both the menu title and the tooltip.
        /// </summary>
        private string _title;

        public IUrl Url {
            get;
        }

        public MetaTag MetaTag {
            get;
        }

        /// <summary>
        /// The title is shown exactly as given, and the command carries the meta tag and file tag
        /// set URL for whatever handles it.
        /// </summary>
        public MetaTagChangeFileTagSetCommand(MetaTag metaTag, string title, IUrl url) {
            MetaTag = metaTag;
            Url = url;
            _title = title;
        }

        public override string MenuTitle {
            get {
                return _title;
            }
        }

        public override string ToolTipText {
            get {
                return _title;
            }
        }
    }

    /// <summary>
    /// A command that opens a dialog with available file tag sets to the user
    /// for selecting one.
    /// </summary>
    public class MetaTagFileTagSetsDialogCommand : Command {
        /// <summary>
        /// Carries only its labels, with no URL or meta tag.
        /// </summary>
        public override string MenuTitle {
            get {
                return S.Get(226, "Select File Tag Set");
            }
        }

        public override string ToolTipText {
            get {
                return S.Get(227, "Select a file tag set");
            }
        }
    }

    /// <summary>
    /// Base of the typed commands for new tags, and each subclass below overrides both labels.
    /// </summary>
    public class MetaTagNewCommand : Command {
        public override string MenuTitle {
            get {
                return S.Get(228, "Add Meta Tag");
            }
        }

        public override string ToolTipText {
            get {
                return S.Get(229, "Add a meta tag");
            }
        }
    }

    public class MetaTagTextNewCommand : MetaTagNewCommand {
        /// <summary>
        /// The short title names only the content type, while the tooltip spells out the full
        /// action.
        /// </summary>
        public override string MenuTitle {
            get {
                return S.Get(230, "Text");
            }
        }

        public override string ToolTipText {
            get {
                return S.Get(231, "Add a meta tag of the text type");
            }
        }
    }

    public class MetaTagEnumCustomNewCommand : MetaTagNewCommand {
        public override string MenuTitle {
            get {
                return S.Get(232, "List");
            }
        }

        public override string ToolTipText {
            get {
                return S.Get(233, "Add a meta tag of the list type");
            }
        }
    }

    public class MetaTagEnumUrlNewCommand : MetaTagNewCommand {
        public override string MenuTitle {
            get {
                return S.Get(234, "File Tags");
            }
        }

        public override string ToolTipText {
            get {
                return S.Get(235, "Add a meta tag linked to a file tag set");
            }
        }
    }

    /// <summary>
    /// Command for adding a new meta tag of Text type
    /// </summary>
    public class MetaTagCustomTextNewCommand : MetaTagTextNewCommand {
        /// <summary>
        /// Replaces the inherited Text wording with the full Add Meta Tag labels while remaining a
        /// MetaTagTextNewCommand.
        /// </summary>
        public override string MenuTitle {
            get {
                return S.Get(236, "Add Meta Tag");
            }
        }

        public override string ToolTipText {
            get {
                return S.Get(237, "Add a meta tag");
            }
        }
    }

    /// <summary>
    /// Command for adding a new meta tag of Url-enum type with specific url
    /// </summary>
    public class MetaTagSpecificEnumUrlNewCommand : MetaTagEnumUrlNewCommand {
        /// <summary>
        /// Shown as the menu title, while the tooltip is inherited from the File Tags command.
        /// </summary>
        private string _title;

        public MetaTagSpecificEnumUrlNewCommand(string title, IUrl url) {
            _title = title;
            EnumUrl = url;
        }

        public IUrl EnumUrl {
            get;
        }

        public override string MenuTitle {
            get {
                return _title;
            }
        }

        /// <summary>
        /// Returning false opts out of single-instance behaviour within a command scope, so
        /// instances with different titles and URLs can coexist.
        /// </summary>
        public override bool IsSingleInstanceForCommandScope {
            get {
                return false;
            }
        }
    }

    /// <summary>
    /// Static accessors that return a command per type through Singleton.FromType.
    /// MetaTagChangeFileTagSetCommand and MetaTagSpecificEnumUrlNewCommand have no accessor here
    /// because they take constructor arguments.
    /// </summary>
    public static class MetaTagsEditorCommands {
        public static Command MetaTagNew {
            get {
                return Singleton.FromType<MetaTagNewCommand>();
            }
        }

        public static Command MetaTagTextNew {
            get {
                return Singleton.FromType<MetaTagTextNewCommand>();
            }
        }

        public static Command MetaTagEnumCustomNew {
            get {
                return Singleton.FromType<MetaTagEnumCustomNewCommand>();
            }
        }

        public static Command MetaTagEnumUrlNew {
            get {
                return Singleton.FromType<MetaTagEnumUrlNewCommand>();
            }
        }

        public static Command MetaTagCustomTextNew {
            get {
                return Singleton.FromType<MetaTagCustomTextNewCommand>();
            }
        }

        public static Command MetaTagFileTagSetsDialog {
            get {
                return Singleton.FromType<MetaTagFileTagSetsDialogCommand>();
            }
        }

        public static Command MetaTagDelete {
            get {
                return Singleton.FromType<MetaTagDeleteCommand>();
            }
        }

        public static Command MetaTagEnumNew {
            get {
                return Singleton.FromType<MetaTagEnumNewCommand>();
            }
        }

        public static Command MetaTagEnumDelete {
            get {
                return Singleton.FromType<MetaTagEnumDeleteCommand>();
            }
        }
    }
}
