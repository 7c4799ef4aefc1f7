using System;
using System.IO;

using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlStylesEditorKit;

namespace TELTATRO.CatapultSkinEditorKit
{
    /// <summary>
    /// The editor of a skin file (its styles with a live preview) or of a language skin file (its strings).
    /// The view is made by the function given, once the file is read: it gets the editor and the view model,
    /// <see cref="StylesViewModel"/> for a skin, <see cref="LanguageSkinViewModel"/> for a language skin.
    /// </summary>
    public class CatapultSkinEditor : Editor
    {
        private readonly Func<CatapultSkinEditor, object, IPaneView> _createView;
        private IPaneView _view;

        public CatapultSkinEditor(Func<CatapultSkinEditor, object, IPaneView> createView)
        {
            _createView = createView;
        }

        public CatapultSkinFile SkinFile { get; private set; }

        /// <summary>
        /// The folder the preview resolves the skin's relative urls in: the skin file's folder.
        /// </summary>
        public IUrl TempResources => SkinFile?.SourceUrl.ToFolder();

        /// <summary>
        /// The stylesheet the skin's Stylesheet attribute names (its custom properties are the styles' variables); null for none.
        /// </summary>
        public CssComputedStylesheet CssComputedStyle { get; private set; }

        public override IPaneView PaneView => _view;

        protected override void Open1(IUrl url)
        {
            SkinFile = new CatapultSkinFile(GetCurrentProject(), url);
            SkinFile.Load();
            string stylesheet = SkinFile.Document.DocumentElement.GetAttribute("Stylesheet");
            if (stylesheet.Length > 0)
            {
                CssStylesheet sheet = new CssStylesheet();
                sheet.Load(new Url(url.ToFolder(), stylesheet), false);
                CssComputedStyle = new CssComputedStylesheet(sheet);
            }
            object viewModel = SkinFile.IsLanguageSkin ? new LanguageSkinViewModel(SkinFile, OperationManager) : new StylesViewModel(SkinFile);
            _view = _createView(this, viewModel);
        }

        public override MemoryStream SaveToMemory(IUrl url)
        {
            return SkinFile.SaveToMemory();
        }
    }
}
