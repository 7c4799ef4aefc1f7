/*
 * A copy-to-project controller for the CSS editor. It copies a file only when it lies outside the
 * project root. The resulting URL is then added as an image to the editor's view model.
 */
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.CoreKit;
namespace TELTATRO.CatapultWpfKit
{
	public class CssCopyController : CopyToProjectController
	{
		CssEditorWpf _cssEditor;

		public CssCopyController(AppKit.IResponder owner, CatapultProject project, CssEditorWpf editor)
			: base(owner, project)
		{
			_cssEditor = editor;
		}

		public bool IsInsideProject(IUrl url)
		{
			// The prefix test uses the primary editor's project root; a null root or null URL
			// counts as outside, so that file gets copied.
			var baseUrl = AppKit.Application.Shared.PrimaryEditor.ProjectRootUrl;
			if (baseUrl == null || url == null)
				return false;

			return baseUrl.IsPrefixOf(url);
		}

		public override IUrl CopyFile(IUrl from, IUrl to)
		{
			var newUrl = from;
			if (!IsInsideProject(from))
			{
				newUrl = base.CopyFile(from, to);
				// A null result from the base copy returns at once, so nothing is registered.
				if (newUrl == null)
				{
					return newUrl;
				}
			}
			if (_cssEditor != null && _cssEditor.ViewModel != null)
				((CssEditorKit.StyleEditorViewModel)_cssEditor.ViewModel).AddImage(newUrl, true);
			return newUrl;
		}
	}
}
