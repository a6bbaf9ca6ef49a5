/*
 * Builds a fixed-size dialog in code, taking all its text from the given resource manager: the
 * title, the application name, a version line and an OK button. The OK button is both accept and
 * cancel button, so Enter, Escape and a click all close it with DialogResult.OK.
 */
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace TelvoFen
{
    /// <summary>
    /// About box: the program's title and version, and an OK button.
    /// </summary>
    public class TelvoFenAbout : Form
    {
        public TelvoFenAbout(ref ResourceManager resourceManager)
        {
            Text = resourceManager.GetString("IDS_ABOUT_TITLE");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 110);

            Label labelTitle = new Label();
            labelTitle.Text = resourceManager.GetString("IDS_APP_TITLE");
            labelTitle.Location = new Point(12, 15);
            labelTitle.AutoSize = true;

            Label labelVersion = new Label();
            labelVersion.Text = string.Format(resourceManager.GetString("IDS_VERSION"), Assembly.GetExecutingAssembly().GetName().Version);
            labelVersion.Location = new Point(12, 40);
            labelVersion.AutoSize = true;

            Button buttonOK = new Button();
            buttonOK.Text = resourceManager.GetString("IDS_OK");
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new Point(213, 75);

            Controls.AddRange(new Control[] { labelTitle, labelVersion, buttonOK });
            AcceptButton = buttonOK;
            CancelButton = buttonOK;
        }
    }
}
