using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit.ControlsKit;
using TELTATRO.WpfKit.Extensions;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// The WPF view shown in a side pane of the main window (or inside another view). It is a link of
    /// the command route: a command it does not handle goes on to the view it sits in, otherwise to
    /// the application's active document editor, otherwise to the application. Commands may be
    /// handled synchronously (<see cref="OnCommand"/>), in the update pass (<see cref="OnUpdateCommand"/>)
    /// or asynchronously (<see cref="OnCommandAsync"/>).
    /// </summary>
    public class PaneView : UserControl, IPaneView, IResponder
    {
        public PaneView()
        {
            WpfKitResources.AddTo(Resources);
        }

        /// <summary>
        /// The help topic id of the pane.
        /// </summary>
        public string HelpSystemCSHID { get; set; }

        /// <summary>
        /// The root editor the pane works for: that of the editor view it sits in, otherwise the
        /// application's primary editor (which holds the project and the settings).
        /// </summary>
        public Editor RootEditor
        {
            get
            {
                EditorView editorView = this.GetVisualAncestor<EditorView>();
                if (editorView != null && editorView.RootEditor != null)
                {
                    return editorView.RootEditor;
                }
                return TELTATRO.AppKit.Application.Shared.PrimaryEditor;
            }
        }

        /// <summary>
        /// Messages and confirmations, shown on behalf of the root editor.
        /// </summary>
        public UserAssistant UA
        {
            get
            {
                Editor root = RootEditor;
                return root != null ? root.UA : new UserAssistant();
            }
        }

        /// <summary>
        /// The element that gets the focus when the pane is selected; null for the first focusable one.
        /// </summary>
        protected virtual IInputElement DefaultElement
        {
            get { return null; }
        }

        /// <summary>
        /// Moves the keyboard focus into the pane: to <see cref="DefaultElement"/> or the first focusable element.
        /// </summary>
        public virtual void SelectPrimary()
        {
            ViewFocus.SelectPrimary(this, DefaultElement);
        }

        /// <summary>
        /// Called when the pane closes; returns false to keep it open. The base agrees.
        /// </summary>
        public virtual bool PerformClose()
        {
            return true;
        }

        #region IResponder

        /// <summary>
        /// The view the pane sits in; otherwise the application's active document editor (whose
        /// route ends at the application); otherwise the application.
        /// </summary>
        public virtual IResponder GetNextResponder()
        {
            TELTATRO.AppKit.Application application = TELTATRO.AppKit.Application.Shared;
            IResponder container = CommandRouter.FindNextResponder(this);
            if (container != null && container != application)
            {
                return container;
            }
            Editor primary = application.PrimaryMdiEditor;
            return primary != null ? primary.FindActiveEditor() : application;
        }

        public virtual IResponder GetFirstResponder()
        {
            return this;
        }

        /// <summary>
        /// Handles a command. The base passes the update pass to <see cref="OnUpdateCommand"/> and
        /// runs the command through <see cref="OnCommandAsync"/>; when that does not finish at once,
        /// the command counts as handled and a failure is reported when it ends.
        /// </summary>
        public virtual bool OnCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                return OnUpdateCommand(cc);
            }
            Task<bool> task = OnCommandAsync(cc);
            if (task.IsCompleted)
            {
                return task.GetAwaiter().GetResult();
            }
            ReportFailure(task);
            return true;
        }

        /// <summary>
        /// The update pass of a command (sets cc.Enabled, cc.Checked); the base handles none.
        /// </summary>
        public virtual bool OnUpdateCommand(CommandContext cc)
        {
            return false;
        }

        /// <summary>
        /// Runs a command that takes time; the base handles none.
        /// </summary>
        public virtual Task<bool> OnCommandAsync(CommandContext cc)
        {
            return Task.FromResult(false);
        }

        private async void ReportFailure(Task<bool> task)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                UA.ReportException(e);
            }
        }

        #endregion
    }

    /// <summary>
    /// The WPF view of a document editor. It is a link of the command route: a command it does not
    /// handle goes on to the view it sits in, otherwise to its <see cref="Editor"/>.
    /// </summary>
    public class EditorView : UserControl, IEditorView
    {
        public EditorView()
        {
            WpfKitResources.AddTo(Resources);
        }

        public virtual Editor Editor { get; set; }

        public virtual INotifyPropertyChanged ViewModel { get; set; }

        /// <summary>
        /// The help topic id of the editor.
        /// </summary>
        public string HelpSystemCSHID { get; set; }

        /// <summary>
        /// The root of the editor's owner chain (the editor the project belongs to).
        /// </summary>
        public Editor RootEditor
        {
            get { return Editor != null ? Editor.RootEditor : TELTATRO.AppKit.Application.Shared.PrimaryEditor; }
        }

        /// <summary>
        /// Messages and confirmations, shown on behalf of the editor.
        /// </summary>
        public UserAssistant UA
        {
            get { return Editor != null ? Editor.UA : new UserAssistant(); }
        }

        /// <summary>
        /// True while the keyboard focus is in the view.
        /// </summary>
        public virtual bool ContainsFocus
        {
            get { return IsKeyboardFocusWithin; }
        }

        /// <summary>
        /// The element that gets the focus when the view is selected; null for the first focusable one.
        /// </summary>
        protected virtual IInputElement DefaultElement
        {
            get { return null; }
        }

        public virtual void SelectPrimary()
        {
            ViewFocus.SelectPrimary(this, DefaultElement);
        }

        /// <summary>
        /// Called when the editor's view closes; returns false to keep it open. The base agrees.
        /// </summary>
        public virtual bool PerformClose()
        {
            return true;
        }

        /// <summary>
        /// A context menu strip whose commands go to this view.
        /// </summary>
        public System.Windows.Forms.ContextMenuStrip NewContextMenuStrip()
        {
            return Command.NewContextMenuStrip(this);
        }

        #region IResponder

        /// <summary>
        /// The view this one sits in; otherwise its editor (then the application).
        /// </summary>
        public virtual IResponder GetNextResponder()
        {
            TELTATRO.AppKit.Application application = TELTATRO.AppKit.Application.Shared;
            IResponder container = CommandRouter.FindNextResponder(this);
            if (container != null && container != application)
            {
                return container;
            }
            return (IResponder)Editor ?? application;
        }

        public virtual IResponder GetFirstResponder()
        {
            return this;
        }

        /// <summary>
        /// Handles a command; the base handles none.
        /// </summary>
        public virtual bool OnCommand(CommandContext cc)
        {
            return false;
        }

        #endregion
    }

    internal static class ViewFocus
    {
        public static void SelectPrimary(FrameworkElement view, IInputElement defaultElement)
        {
            if (defaultElement != null)
            {
                Keyboard.Focus(defaultElement);
                return;
            }
            if (!view.IsKeyboardFocusWithin)
            {
                view.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
        }
    }
}
