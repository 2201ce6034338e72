using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Igc2GoogleEarth
{
    partial class FormProgress
    {
        private IContainer components;
        private Button buttonCancel;
        private ProgressBar progressBarConvert;
        private PictureBox pictureBoxProgress;
        private Label labelComment;
        private HelpProvider helpProviderProgress;
        private ToolTip toolTipProgress;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormProgress));
            buttonCancel = new Button();
            progressBarConvert = new ProgressBar();
            labelComment = new Label();
            helpProviderProgress = new HelpProvider();
            pictureBoxProgress = new PictureBox();
            toolTipProgress = new ToolTip(components);

            ((ISupportInitialize)pictureBoxProgress).BeginInit();
            SuspendLayout();

            helpProviderProgress.SetHelpKeyword(buttonCancel, "fortschrittsfenster.htm#id_1");
            helpProviderProgress.SetHelpNavigator(buttonCancel, HelpNavigator.Topic);
            helpProviderProgress.SetHelpString(buttonCancel, "Datei-Konvertierung abbrechen");
            buttonCancel.Location = new Point(100, 200);
            buttonCancel.Name = "buttonCancel";
            helpProviderProgress.SetShowHelp(buttonCancel, true);
            buttonCancel.Size = new Size(90, 25);
            buttonCancel.TabIndex = 2;
            buttonCancel.Text = "Abbrechen";
            toolTipProgress.SetToolTip(buttonCancel, "Datei-Konvertierung abbrechen");
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.UseWaitCursor = true;
            buttonCancel.Click += ButtonCancel_Click;

            helpProviderProgress.SetHelpString(progressBarConvert, "Fortschritt der Programmierung");
            progressBarConvert.Location = new Point(12, 140);
            progressBarConvert.Name = "progressBarConvert";
            helpProviderProgress.SetShowHelp(progressBarConvert, true);
            progressBarConvert.Size = new Size(272, 25);
            progressBarConvert.TabIndex = 1;
            toolTipProgress.SetToolTip(progressBarConvert, "Fortschritt der Programmierung");
            progressBarConvert.UseWaitCursor = true;

            labelComment.AutoSize = true;
            labelComment.Location = new Point(12, 20);
            labelComment.Name = "labelComment";
            labelComment.Size = new Size(53, 13);
            labelComment.TabIndex = 0;
            labelComment.Text = "Fortschritt";
            labelComment.UseWaitCursor = true;

            pictureBoxProgress.Image = Properties.Resources.UPload_00;
            pictureBoxProgress.Location = new Point(12, 50);
            pictureBoxProgress.Name = "pictureBoxProgress";
            pictureBoxProgress.Size = new Size(272, 60);
            pictureBoxProgress.SizeMode = PictureBoxSizeMode.AutoSize;
            pictureBoxProgress.TabIndex = 2;
            pictureBoxProgress.TabStop = false;
            pictureBoxProgress.UseWaitCursor = true;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(294, 252);
            Controls.Add(labelComment);
            Controls.Add(pictureBoxProgress);
            Controls.Add(progressBarConvert);
            Controls.Add(buttonCancel);
            Cursor = Cursors.WaitCursor;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            HelpButton = true;
            helpProviderProgress.SetHelpKeyword(this, "fortschrittsfenster.htm");
            helpProviderProgress.SetHelpNavigator(this, HelpNavigator.Topic);
            helpProviderProgress.SetHelpString(this, "Fortschrittsfenster");
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormProgress";
            helpProviderProgress.SetShowHelp(this, true);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Google Earth konvertieren";
            toolTipProgress.SetToolTip(this, "Fortschrittsfenster");
            UseWaitCursor = true;
            FormClosing += FormProgress_FormClosing;
            Load += FormProgress_Load;

            ((ISupportInitialize)pictureBoxProgress).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
