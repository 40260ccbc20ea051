/*
 * Thin wrappers over MessageBox.Show: each method passes the text and caption through and returns
 * the button that was pressed, and the shorter forms fix the buttons and the icon.
 */
using System;
using System.Windows.Forms;

namespace utilUIDotNet.Util
{
    /// <summary>
    /// Meldungsfenster der Anwendung; each call shows a MessageBox and returns its result.
    /// </summary>
    public class MessageControl
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        /// <summary>
        /// This box has only OK, so its result offers no choice.
        /// </summary>
        public static DialogResult ShowError(string text, string caption)
        {
            return MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static DialogResult ShowYesNo(string text, string caption)
        {
            return MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
    }
}
