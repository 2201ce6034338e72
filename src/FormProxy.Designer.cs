using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Igc2GoogleEarth
{
    partial class FormProxy
    {
        private IContainer components;
        private HelpProvider helpProviderProxy;
        private ToolTip toolTipProxy;
        private Button buttonCancel;
        private Button buttonOK;
        private TextBox textBoxIP;
        private Label labelProxyIP;
        private Label labelPort;
        private NumericUpDown numericUpDownPort;
        private Label labelUser;
        private TextBox textBoxUser;
        private Label labelPassword;
        private TextBox textBoxPassword;
        private TextBox textBoxDomain;
        private Label labelDomain;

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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormProxy));

            helpProviderProxy = new HelpProvider();
            buttonCancel = new Button();
            buttonOK = new Button();
            textBoxIP = new TextBox();
            numericUpDownPort = new NumericUpDown();
            textBoxUser = new TextBox();
            textBoxPassword = new TextBox();
            textBoxDomain = new TextBox();
            toolTipProxy = new ToolTip(components);
            labelProxyIP = new Label();
            labelPort = new Label();
            labelUser = new Label();
            labelPassword = new Label();
            labelDomain = new Label();

            ((ISupportInitialize)numericUpDownPort).BeginInit();
            SuspendLayout();

            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            helpProviderProxy.SetHelpKeyword(buttonCancel, "proxy.htm#id_6");
            helpProviderProxy.SetHelpNavigator(buttonCancel, HelpNavigator.Topic);
            helpProviderProxy.SetHelpString(buttonCancel, "Fenster schließen ohne Änderungen zu speichern");
            buttonCancel.Location = new Point(327, 177);
            buttonCancel.Name = "buttonCancel";
            helpProviderProxy.SetShowHelp(buttonCancel, true);
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 11;
            buttonCancel.Text = "Abbrechen";
            toolTipProxy.SetToolTip(buttonCancel, "Fenster schließen ohne Änderungen zu speichern");
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += ButtonCancel_Click;

            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            helpProviderProxy.SetHelpKeyword(buttonOK, "proxy.htm#id_6");
            helpProviderProxy.SetHelpNavigator(buttonOK, HelpNavigator.Topic);
            helpProviderProxy.SetHelpString(buttonOK, "Fenster schließen und Einstellungen speichern");
            buttonOK.Location = new Point(230, 177);
            buttonOK.Name = "buttonOK";
            helpProviderProxy.SetShowHelp(buttonOK, true);
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 10;
            buttonOK.Text = "OK";
            toolTipProxy.SetToolTip(buttonOK, "Fenster schließen und Einstellungen speichern");
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += ButtonOK_Click;

            helpProviderProxy.SetHelpKeyword(textBoxIP, "proxy.htm#id_1");
            helpProviderProxy.SetHelpNavigator(textBoxIP, HelpNavigator.Topic);
            helpProviderProxy.SetHelpString(textBoxIP, "Proxy IP Adresse");
            textBoxIP.Location = new Point(100, 10);
            textBoxIP.Name = "textBoxIP";
            helpProviderProxy.SetShowHelp(textBoxIP, true);
            textBoxIP.Size = new Size(170, 20);
            textBoxIP.TabIndex = 1;
            toolTipProxy.SetToolTip(textBoxIP, "Proxy IP Adresse. Leer lassen falls nicht verwendet.");

            helpProviderProxy.SetHelpKeyword(numericUpDownPort, "proxy.htm#id_2");
            helpProviderProxy.SetHelpNavigator(numericUpDownPort, HelpNavigator.Topic);
            helpProviderProxy.SetHelpString(numericUpDownPort, "Portnummer");
            numericUpDownPort.Location = new Point(322, 11);
            numericUpDownPort.Maximum = new decimal(new int[] {65535, 0, 0, 0});
            numericUpDownPort.Minimum = new decimal(new int[] {1, 0, 0, int.MinValue});
            numericUpDownPort.Name = "numericUpDownPort";
            numericUpDownPort.RightToLeft = RightToLeft.No;
            helpProviderProxy.SetShowHelp(numericUpDownPort, true);
            numericUpDownPort.Size = new Size(80, 20);
            numericUpDownPort.TabIndex = 3;
            numericUpDownPort.TextAlign = HorizontalAlignment.Right;
            toolTipProxy.SetToolTip(numericUpDownPort, "Portnummer. -1 falls nicht verwendet.");
            numericUpDownPort.Value = new decimal(new int[] {1, 0, 0, int.MinValue});

            helpProviderProxy.SetHelpKeyword(textBoxUser, "proxy.htm#id_3");
            helpProviderProxy.SetHelpNavigator(textBoxUser, HelpNavigator.Topic);
            helpProviderProxy.SetHelpString(textBoxUser, "Benutzername");
            textBoxUser.Location = new Point(100, 50);
            textBoxUser.Name = "textBoxUser";
            helpProviderProxy.SetShowHelp(textBoxUser, true);
            textBoxUser.Size = new Size(170, 20);
            textBoxUser.TabIndex = 5;
            toolTipProxy.SetToolTip(textBoxUser, "Benutzername. Leer lassen falls nicht verwendet.");

            helpProviderProxy.SetHelpKeyword(textBoxPassword, "proxy.htm#id_4");
            helpProviderProxy.SetHelpNavigator(textBoxPassword, HelpNavigator.Topic);
            helpProviderProxy.SetHelpString(textBoxPassword, "Kennwort");
            textBoxPassword.Location = new Point(100, 90);
            textBoxPassword.Name = "textBoxPassword";
            helpProviderProxy.SetShowHelp(textBoxPassword, true);
            textBoxPassword.Size = new Size(170, 20);
            textBoxPassword.TabIndex = 7;
            toolTipProxy.SetToolTip(textBoxPassword, "Kennwort. Leer lassen falls nicht verwendet.");
            textBoxPassword.UseSystemPasswordChar = true;

            helpProviderProxy.SetHelpKeyword(textBoxDomain, "proxy.htm#id_5");
            helpProviderProxy.SetHelpNavigator(textBoxDomain, HelpNavigator.Topic);
            helpProviderProxy.SetHelpString(textBoxDomain, "Domäne");
            textBoxDomain.Location = new Point(100, 130);
            textBoxDomain.Name = "textBoxDomain";
            helpProviderProxy.SetShowHelp(textBoxDomain, true);
            textBoxDomain.Size = new Size(170, 20);
            textBoxDomain.TabIndex = 9;
            toolTipProxy.SetToolTip(textBoxDomain, "Domäne. Leer lassen falls nicht verwendet.");

            labelProxyIP.AutoSize = true;
            labelProxyIP.Location = new Point(12, 13);
            labelProxyIP.Name = "labelProxyIP";
            labelProxyIP.Size = new Size(46, 13);
            labelProxyIP.TabIndex = 0;
            labelProxyIP.Text = "Proxy IP";

            labelPort.AutoSize = true;
            labelPort.Location = new Point(280, 13);
            labelPort.Name = "labelPort";
            labelPort.Size = new Size(26, 13);
            labelPort.TabIndex = 2;
            labelPort.Text = "Port";

            labelUser.AutoSize = true;
            labelUser.Location = new Point(12, 53);
            labelUser.Name = "labelUser";
            labelUser.Size = new Size(75, 13);
            labelUser.TabIndex = 4;
            labelUser.Text = "Benutzername";

            labelPassword.AutoSize = true;
            labelPassword.Location = new Point(12, 93);
            labelPassword.Name = "labelPassword";
            labelPassword.Size = new Size(52, 13);
            labelPassword.TabIndex = 6;
            labelPassword.Text = "Kennwort";

            labelDomain.AutoSize = true;
            labelDomain.Location = new Point(12, 133);
            labelDomain.Name = "labelDomain";
            labelDomain.Size = new Size(47, 13);
            labelDomain.TabIndex = 8;
            labelDomain.Text = "Domäne";

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            ClientSize = new Size(414, 212);
            Controls.Add(labelDomain);
            Controls.Add(textBoxDomain);
            Controls.Add(textBoxPassword);
            Controls.Add(labelPassword);
            Controls.Add(textBoxUser);
            Controls.Add(labelUser);
            Controls.Add(numericUpDownPort);
            Controls.Add(labelPort);
            Controls.Add(labelProxyIP);
            Controls.Add(textBoxIP);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            HelpButton = true;
            helpProviderProxy.SetHelpKeyword(this, "proxy.htm");
            helpProviderProxy.SetHelpNavigator(this, HelpNavigator.Topic);
            helpProviderProxy.SetHelpString(this, "Proxy Einstellungen");
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormProxy";
            helpProviderProxy.SetShowHelp(this, true);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Proxy Einstellungen";
            toolTipProxy.SetToolTip(this, "Proxy Einstellungen für Online-Update");
            FormClosing += FormProxy_FormClosing;
            Load += FormProxy_Load;

            ((ISupportInitialize)numericUpDownPort).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
