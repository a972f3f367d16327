/*
 * Passes a message-box request straight to WinForms MessageBox.Show and returns the button the
 * user chose.
 */
using System.Windows.Forms;

namespace PeakyLanguage {
    public static class LauncherDialogs {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
