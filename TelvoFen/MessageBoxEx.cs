using System.Globalization;
using System.Windows.Forms;

namespace TelvoFen
{
    /// <summary>
    /// A message box over its owner that reads right to left when the UI culture does, as the
    /// form does.
    /// </summary>
    static class MessageBoxEx
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            MessageBoxOptions options = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ?
                                        MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
            return MessageBox.Show(owner, text, caption, buttons, icon, defaultButton, options);
        }
    }
}
