/*
 * Holds the user-visible texts for the meta tag set and meta tag list views as static read-only
 * fields, each initialized once from S.Get with a number and an English literal. The two arrays at
 * the end reuse those fields to offer value-state choices, so they depend on the fields above them
 * being set first.
 */
namespace TELTATRO.CatapultWpfKit
{
    /// <summary>Strings related to the MetaTags view controls (MetaTagSetView and MetaTagListView)</summary>
    public class MetaTagsViewStrings
    {
        /// <summary>
        /// All members are static; the public constructor sets nothing and only allows instances to
        /// be created.
        /// </summary>
        public MetaTagsViewStrings() { }

        /// <summary>
        /// Each field pairs its own number, running from 259 to 283, with a literal, and holds
        /// whatever S.Get returns for that pair when the type is first initialized.
        /// </summary>
        public static readonly string MetaTagSetNameWatermark = S.Get(259, @"Title");
        public static readonly string MetaTagSetDescriptionWatermark = S.Get(260, @"Comment");
        public static readonly string MetaTagSetNamePlaceHolder = S.Get(261, @"Enter meta tag set title");
        public static readonly string MetaTagSetDescriptionPlaceHolder = S.Get(262, @"Enter a comment describing this meta tag set");
        public static readonly string MetaTagNameWatermark = S.Get(263, @"Name");
        public static readonly string MetaTagValueWatermark = S.Get(264, @"Value");
        public static readonly string MetaTagDescriptionWatermark = S.Get(265, @"Comment");
        public static readonly string MetaTagsLabel = S.Get(266, @"Meta tags:");
        public static readonly string MetaTagDescriptionPlaceholder = S.Get(267, @"Enter internal comment");
        public static readonly string AmbiguousValueWatermark = S.Get(268, @"(multiple)");
        public static readonly string OverrideContentFilesText = S.Get(269, @"Override values set in content files");
        public static readonly string IncludeInOutputTooltip = S.Get(270, @"Include in output");
        public static readonly string SealedTooltip = S.Get(271, @"Value is overridden in the selected target");
        public static readonly string DirectValues = S.Get(272, @"(direct values)");
        public static readonly string MetaIsNotSupportedWarning = S.Get(273, @"Meta tags are not supported for source files by the current primary target.");
        public static readonly string MetaIsExcludedWarning = S.Get(274, @"Meta tags are excluded for source files by the current primary target.");
        public static readonly string Loading = S.Get(275, @"Loading...");
        /// <summary>
        /// Unlike the verbatim literals around it, this is a regular string with escaped quotes and
        /// embedded CRLF pairs, so it spans three lines: a lead sentence and two bullet-style
        /// entries.
        /// </summary>
        public static readonly string OverrideContentValuesQuickHelp = S.Get(276, "When \"Override values set in content files\" is enabled:\r\n- If \"Set value to file\" is selected, the explicit value in the target will be used, regardless of what value might be set on content files.\r\n- If \"Not set\" is selected, the explicit value in content files will be used.");
        public static readonly string AbsentValueOption = S.Get(277, @"Not set");
        public static readonly string SetValueOption = S.Get(278, @"Set value to file");
        public static readonly string AsIsOption = S.Get(279, @"(as is)");
        public static readonly string NoFileTagSets = S.Get(280, @"Project doesn't contain any File Tag Set file.");
        public static readonly string NoFileTags = S.Get(281, @"No file tags to select.");
        public static readonly string PreviewValuesLabel = S.Get(282, @"Preview for:");
        public static readonly string ExcludedFromOutput = S.Get(283, @"(excluded from output)");

        /// <summary>
        /// Static initializers run in textual order, so these arrays capture the option strings
        /// already set above; moving them above those fields would store nulls. An option's index
        /// is its position here: 0 is AbsentValueOption and 1 is SetValueOption, and only
        /// ValueState3 has index 2, AsIsOption.
        /// </summary>
        public static readonly string[] ValueState2 = { AbsentValueOption, SetValueOption };
        public static readonly string[] ValueState3 = { AbsentValueOption, SetValueOption, AsIsOption };
    }
}
