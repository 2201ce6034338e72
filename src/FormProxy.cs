/*
 * Lets the user edit proxy settings for the online update through fields the caller fills before
 * showing the dialog and reads after it closes. Load copies the fields into the controls.
 * FormClosing writes the trimmed control values back unless the cancel button set CancelPressed.
 */
using System;
using System.Windows.Forms;

namespace Igc2GoogleEarth
{
    public partial class FormProxy : Form
    {
        internal bool CancelPressed;
        internal string IP;
        internal int Port;
        internal string User;
        internal string Password;
        internal string Domain;

        public FormProxy()
        {
            InitializeComponent();
        }

        // Hochgefahren -----------------------------------------------------------------------------------

        private void FormProxy_Load(object sender, EventArgs e)
        {
            helpProviderProxy.HelpNamespace = FormMain.HelpFileName;

            textBoxIP.Text = IP;
            // Port must lie within the spinner's range of -1 to 65535, otherwise setting Value
            // throws.
            numericUpDownPort.Value = Port;
            textBoxUser.Text = User;
            textBoxPassword.Text = Password;
            textBoxDomain.Text = Domain;
        }

        // Schließen -----------------------------------------------------------------------------------------

        private void FormProxy_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing by the title-bar button also leaves CancelPressed false, so the edits are
            // kept just as with OK.
            if (!CancelPressed)
            {
                IP = textBoxIP.Text.Trim();
                Port = (int)numericUpDownPort.Value;
                User = textBoxUser.Text.Trim();
                Password = textBoxPassword.Text.Trim();
                Domain = textBoxDomain.Text.Trim();
            }
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // Must be set before Close, because FormClosing reads it to decide whether to copy the
            // values back.
            CancelPressed = true;
            Close();
        }
    }
}
