/*
 * Header control for one medium's column: it shows the medium's name in mediaTitle and hands the
 * medium itself to the close button as its command parameter.
 */
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using System.Windows.Controls;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// Interaction logic for CssMediaControlHeader.xaml
    /// </summary>
    public partial class CssMediaControlHeader : UserControl
    {
        #region Properties (2)

        public string MediaName
        {
            set
            {
               // Write-only; the value goes straight into the title text block.
               this.mediaTitle.Text = value;
            }
        }

        public SelectableMenuItem MediaItem
        {
            set
            {
                // Whatever command is bound to the close button receives this medium as its
                // parameter.
                this.mediaCloseButton.CommandParameter = value;
            }
        }
        #endregion Properties

        #region Constructors (2)

        /// <summary>
        /// Initializes a new instance of the <see cref="CssMediaControlHeader"/> class.
        /// </summary>
        public CssMediaControlHeader(SelectableMenuItem medium)
        {
            InitializeComponent();

            // Both setters run after InitializeComponent because they write to the named elements
            // it creates.
            this.MediaName = medium.Name;
            this.MediaItem = medium;
        }

        public CssMediaControlHeader()
        {
            // The title and the close-button parameter stay unset until the properties are
            // assigned.
            InitializeComponent();
        }
        #endregion Constructors
    }
}
