/*
 * Wraps message boxes for information, questions, errors and warnings. Text given through Format
 * waits in a field until the next Confirm call without a text takes and clears it; the overloads
 * with a text call Format first. A box is owned by the owner control's form when that control's
 * handle exists.
 */
using System;
using System.Windows.Forms;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// Shows messages and asks confirmations in message boxes. Format sets the text that the
    /// next call without a text shows.
    /// </summary>
    public class UserAssistant
    {
        private readonly Control _owner;
        /// <summary>
        /// Pending message text; TakeText resets it to null so each text shows only once.
        /// </summary>
        private string _text;

        public UserAssistant()
        {
        }

        public UserAssistant(Control owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// The title of the message boxes; the program title by default.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Sets the text of the next message.
        /// </summary>
        public void Format(string text)
        {
            _text = text;
        }

        public void Format(string format, params object[] args)
        {
            // When the placeholders do not match args, string.Format throws FormatException and
            // the previous pending text stays.
            _text = string.Format(format, args);
        }

        public void ConfirmOK()
        {
            Show(TakeText(), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void ConfirmOK(string text)
        {
            Format(text);
            ConfirmOK();
        }

        public bool ConfirmOKCancel()
        {
            // Anything but OK, including closing the box, returns false.
            return Show(TakeText(), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
        }

        public bool ConfirmOKCancel(string text)
        {
            Format(text);
            return ConfirmOKCancel();
        }

        public bool ConfirmYesNo()
        {
            return Show(TakeText(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public bool ConfirmYesNo(string text)
        {
            Format(text);
            return ConfirmYesNo();
        }

        public void ReportException(string message)
        {
            Show(message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void ReportException(Exception e)
        {
            ReportException(e.Message);
        }

        public void ReportWarning(string message)
        {
            Show(message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private string TakeText()
        {
            // With no pending text the box shows an empty message rather than null.
            string text = _text ?? string.Empty;
            _text = null;
            return text;
        }

        private DialogResult Show(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            string caption = Caption ?? GlobalVariables.ProgramTitle;
            // No owner or no created handle gives an unowned box; FindForm may also return null,
            // which the next check handles.
            IWin32Window owner = _owner != null && _owner.IsHandleCreated ? _owner.FindForm() : null;
            if (owner != null)
            {
                return MessageBox.Show(owner, text, caption, buttons, icon);
            }
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
