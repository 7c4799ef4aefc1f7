/*
 * Fits the shared stylesheet editor to the WPF host. It supplies a container view, which also
 * serves as the pane view, keeps idle events enabled and asks for relative URL links.
 */
namespace TELTATRO.CatapultWpfKit
{
	using AppKit;
	using CatapultProjectKit;
	using CommonInterfacesKit;
	using CoreKit;
	using CssEditorApi;
	using CssEditorKit;
	using CssKit;

	public class CssEditorWpf : CssEditor
	{
		#region Construction

		public CssEditorWpf()
			: base()
		{
			// Only the first registered editor is checked; if it exposes no project,
			// CopyController stays null.
			if (Application.Shared.Editors[0] is ICatapultProjectProvider projectProvider)
			{
				CopyController = new CssCopyController(ServiceProvider, projectProvider.Project, this);
			}
		}

		#endregion

		#region Properties

		public override IPaneView PaneView => CssEditorView;

		#endregion

		#region Public Methods

		protected override ICssEditorView CreateView()
		{
			return new CssEditorViewContainer(this);
		}

		protected override bool SuppressIdleEvents()
		{
			return false;
		}

		#endregion

		#region ICopyPasteEditor Properties

		public ICopyController CopyController { get; private set; }

		public override bool UseRelativeUrlLink => true;

		#endregion
	}
}
