namespace TELTATRO.XmlKit
{
    /// <summary>
    /// The kind of a meta tag's value. The files name each kind in several ways, so the kinds have aliases.
    /// </summary>
    public enum MetaTagContentType
    {
        /// <summary>Free text.</summary>
        Text = 0,
        Normal = Text,

        /// <summary>A list of the items the tag itself defines (its Enum); the value is the checked items.</summary>
        EnumCustom = 1,
        RestrictedSharedWeb = EnumCustom,
        List = EnumCustom,
        Set = EnumCustom,

        /// <summary>A list of the names of a file tag set (its EnumUrl); the value is the checked names.</summary>
        EnumUrl = 2,
        RestrictedFileTags = EnumUrl,
        FileList = EnumUrl,
        StringSet = EnumUrl,
    }
}
