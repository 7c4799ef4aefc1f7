namespace TELTATRO.CssEditorKit
{
    /// <summary>What the user works on in the stylesheet editor; the commands and views read it to decide what they act on.</summary>
    public enum CssEditorSelectionType
    {
        None,
        TagList,
        MediaList,
        List,
        Selector,
        Content,
        Property,
        Declaration,
        All,
        StylesheetRule
    }

    /// <summary>
    /// Which properties a property grid shows. The stylesheet editor uses Default, AllDeclared, NoFilter, UseFilter and
    /// UseComputedProperties; the formatting pane All, Relevant, Set and LocalSet.
    /// </summary>
    public enum CssPropertyFilter
    {
        Default,
        AllDeclared,
        NoFilter,
        UseFilter,
        UseComputedProperties,
        All,
        Relevant,
        Set,
        LocalSet
    }

    /// <summary>The group of tags the tag tree shows; None shows every tag.</summary>
    public enum CssTagGroup
    {
        None = 0
    }
}
