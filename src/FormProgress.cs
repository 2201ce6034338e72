/*
 * Shows a conversion progress dialog that code on another thread can drive. The comment, bar
 * maximum and bar value setters and Close each check InvokeRequired and, when called off the UI
 * thread, re-run through Invoke. A close started by the user is refused and turned into the
 * CancelPressed flag. Only this class's Close sets closeRequested and lets the form actually shut.
 */
using System;
using System.Windows.Forms;

namespace Igc2GoogleEarth
{
    public partial class FormProgress : Form
    {
        /// <summary>
        /// Set by the cancel button or by a refused user close. The form stays open, so whoever
        /// runs the work has to read this flag and then call Close.
        /// </summary>
        internal bool CancelPressed;
        /// <summary>
        /// Set only by the new Close, so FormProgress_FormClosing can tell a programmatic close
        /// from one the user started.
        /// </summary>
        private bool closeRequested;

        public FormProgress(string titleText, string commentText, int progressMaximum)
        {
            InitializeComponent();

            Text = titleText;
            labelComment.Text = commentText;
            // Values later given to ProgressBarValue are capped at this maximum.
            progressBarConvert.Maximum = progressMaximum;
        }

        /// <summary>
        /// Hides Form.Close rather than overriding it, so a call through a Form-typed reference
        /// skips the flag and is cancelled in FormProgress_FormClosing.
        /// </summary>
        public new void Close()
        {
            // Set before marshalling so the flag is already true when the UI-thread call reaches
            // FormClosing.
            closeRequested = true;
            if (InvokeRequired)
                Invoke(new CloseDelegate(Close));
            else
                base.Close();
        }

        // Hochgefahren -----------------------------------------------------------------------------------

        private void FormProgress_Load(object sender, EventArgs e)
        {
            helpProviderProgress.HelpNamespace = FormMain.HelpFileName;
        }

        // Schließen -----------------------------------------------------------------------------------------

        private void FormProgress_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Any close without closeRequested, such as the title-bar button or Alt+F4, is
            // cancelled and recorded as a cancel request.
            if (!closeRequested)
            {
                CancelPressed = true;
                e.Cancel = true;
            }
        }

        // Kommentar -----------------------------------------------------------------------------------------

        internal string CommentText
        {
            get => labelComment.Text;
            set
            {
                // Invoke blocks the calling thread until the UI thread has applied the text.
                if (labelComment.InvokeRequired)
                    Invoke(new CommentTextDelegate(SetCommentText), value);
                else
                    labelComment.Text = value;
            }
        }

        internal int ProgressBarMaximum
        {
            get => progressBarConvert.Maximum;
            set
            {
                if (progressBarConvert.InvokeRequired)
                    Invoke(new ProgressBarMaximumDelegate(SetProgressBarMaximum), value);
                else
                    progressBarConvert.Maximum = value;
            }
        }

        // Cancel -----------------------------------------------------------------------------------------

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            CancelPressed = true;
        }

        // Hilfsmethoden -----------------------------------------------------------------------------------
        
        private void SetCommentText(string value)
        {
            labelComment.Text = value;
        }

        // Fortschrittsbalken -----------------------------------------------------------------------------------

        private delegate void CommentTextDelegate(string value);
        private delegate void ProgressBarValueDelegate(int value);
        private delegate void ProgressBarMaximumDelegate(int value);
        private delegate void CloseDelegate();

        /// <summary>
        /// Only the upper end is clamped: with Maximum 100, a value of 130 shows 100.
        /// </summary>
        private void SetProgressBarValue(int value)
        {
            progressBarConvert.Value = progressBarConvert.Maximum >= value ? value : progressBarConvert.Maximum;
        }

        internal int ProgressBarValue
        {
            get => progressBarConvert.Value;
            set
            {
                if (progressBarConvert.InvokeRequired)
                    Invoke(new ProgressBarValueDelegate(SetProgressBarValue), value);
                else
                    SetProgressBarValue(value);
            }
        }

        private void SetProgressBarMaximum(int value)
        {
            progressBarConvert.Maximum = value;
        }
    }
}
