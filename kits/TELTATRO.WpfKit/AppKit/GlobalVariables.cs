namespace TELTATRO.AppKit
{
    /// <summary>
    /// Settings of the whole program.
    /// </summary>
    public static class GlobalVariables
    {
        static GlobalVariables()
        {
            ProgramTitle = "TELTATRO";
        }

        /// <summary>
        /// The program's name, the title of its windows and message boxes.
        /// </summary>
        public static string ProgramTitle { get; set; }

        /// <summary>
        /// When set, stylesheets are not opened in the stylesheet editors (to try new editors).
        /// </summary>
        public static bool DebugNewEditors { get; set; }

        /// <summary>
        /// Set when the program runs as the free review tool, which cannot change styles.
        /// </summary>
        public static bool InFreeReview { get; set; }
    }

    /// <summary>
    /// The editions of the program.
    /// </summary>
    public enum Brand
    {
        None,
        FeaturePresetsGentics,
        ProofGentics,
        SparkGentics
    }

    /// <summary>
    /// The edition this program is: the plain one.
    /// </summary>
    public static class Branding
    {
        public static Brand Name => Brand.None;
    }
}
