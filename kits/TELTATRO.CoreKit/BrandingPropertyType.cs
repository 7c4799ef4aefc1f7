namespace TELTATRO.CoreKit
{
    /// <summary>
    /// How the branding editor edits a branding property.
    /// </summary>
    public enum BrandingPropertyType
    {
        Label,
        Color,
        Font,
        Url,
        Image
    }
}
