using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Igc2GoogleEarth
{
    partial class FormMain
    {
        private IContainer components;
        private HelpProvider helpProviderMain;
        private ToolTip toolTipMain;
        private ColorDialog colorDialogFlight;
        private Label labelColor;
        private Button buttonColor;
        private Label labelGlider;
        private ComboBox comboBoxGlider;
        private Label labelScale;
        private NumericUpDown numericUpDownScale;
        private Label labelRange;
        private NumericUpDown numericUpDownRange;
        private Label labelTilt;
        private NumericUpDown numericUpDownTilt;
        private Label labelAltitude;
        private NumericUpDown numericUpDownAltitude;
        private Button buttonIgc;
        private Label labelTransparent;
        private NumericUpDown numericUpDownTransparent;
        private Button buttonOpenAir;
        private Button buttonProxy;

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
            helpProviderMain = new HelpProvider();
            toolTipMain = new ToolTip(components);
            colorDialogFlight = new ColorDialog();
            labelColor = new Label();
            buttonColor = new Button();
            labelGlider = new Label();
            comboBoxGlider = new ComboBox();
            labelScale = new Label();
            numericUpDownScale = new NumericUpDown();
            labelRange = new Label();
            numericUpDownRange = new NumericUpDown();
            labelTilt = new Label();
            numericUpDownTilt = new NumericUpDown();
            labelAltitude = new Label();
            numericUpDownAltitude = new NumericUpDown();
            buttonIgc = new Button();
            labelTransparent = new Label();
            numericUpDownTransparent = new NumericUpDown();
            buttonOpenAir = new Button();
            buttonProxy = new Button();

            ((ISupportInitialize)numericUpDownScale).BeginInit();
            ((ISupportInitialize)numericUpDownRange).BeginInit();
            ((ISupportInitialize)numericUpDownTilt).BeginInit();
            ((ISupportInitialize)numericUpDownAltitude).BeginInit();
            ((ISupportInitialize)numericUpDownTransparent).BeginInit();
            SuspendLayout();

            colorDialogFlight.Color = Color.Red;

            labelColor.AutoSize = true;
            labelColor.Location = new Point(12, 15);
            labelColor.Name = "labelColor";
            labelColor.Size = new Size(53, 13);
            labelColor.TabIndex = 0;
            labelColor.Text = "Flugfarbe";

            buttonColor.BackColor = Color.Red;
            buttonColor.Location = new Point(150, 10);
            buttonColor.Name = "buttonColor";
            buttonColor.Size = new Size(120, 23);
            buttonColor.TabIndex = 1;
            toolTipMain.SetToolTip(buttonColor, "Farbe der Fluglinien wählen");
            buttonColor.UseVisualStyleBackColor = false;
            buttonColor.Click += ButtonColor_Click;

            labelGlider.AutoSize = true;
            labelGlider.Location = new Point(12, 45);
            labelGlider.Name = "labelGlider";
            labelGlider.Size = new Size(75, 13);
            labelGlider.TabIndex = 2;
            labelGlider.Text = "Segelflugzeug";

            comboBoxGlider.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxGlider.Location = new Point(150, 42);
            comboBoxGlider.Name = "comboBoxGlider";
            comboBoxGlider.Size = new Size(120, 21);
            comboBoxGlider.TabIndex = 3;
            toolTipMain.SetToolTip(comboBoxGlider, "3D-Modell des Segelflugzeugs");

            labelScale.AutoSize = true;
            labelScale.Location = new Point(12, 75);
            labelScale.Name = "labelScale";
            labelScale.Size = new Size(68, 13);
            labelScale.TabIndex = 4;
            labelScale.Text = "Modellgröße";

            numericUpDownScale.DecimalPlaces = 1;
            numericUpDownScale.Increment = new decimal(new int[] {5, 0, 0, 65536});
            numericUpDownScale.Location = new Point(150, 73);
            numericUpDownScale.Maximum = new decimal(new int[] {100, 0, 0, 0});
            numericUpDownScale.Minimum = new decimal(new int[] {1, 0, 0, 65536});
            numericUpDownScale.Name = "numericUpDownScale";
            numericUpDownScale.Size = new Size(120, 20);
            numericUpDownScale.TabIndex = 5;
            toolTipMain.SetToolTip(numericUpDownScale, "Maßstab des 3D-Modells");
            numericUpDownScale.Value = new decimal(new int[] {1, 0, 0, 0});

            labelRange.AutoSize = true;
            labelRange.Location = new Point(12, 105);
            labelRange.Name = "labelRange";
            labelRange.Size = new Size(92, 13);
            labelRange.TabIndex = 6;
            labelRange.Text = "Tour-Abstand (m)";

            numericUpDownRange.Increment = new decimal(new int[] {50, 0, 0, 0});
            numericUpDownRange.Location = new Point(150, 103);
            numericUpDownRange.Maximum = new decimal(new int[] {10000, 0, 0, 0});
            numericUpDownRange.Minimum = new decimal(new int[] {10, 0, 0, 0});
            numericUpDownRange.Name = "numericUpDownRange";
            numericUpDownRange.Size = new Size(120, 20);
            numericUpDownRange.TabIndex = 7;
            toolTipMain.SetToolTip(numericUpDownRange, "Abstand der Kamera vom Segelflugzeug in Metern");
            numericUpDownRange.Value = new decimal(new int[] {300, 0, 0, 0});

            labelTilt.AutoSize = true;
            labelTilt.Location = new Point(12, 135);
            labelTilt.Name = "labelTilt";
            labelTilt.Size = new Size(105, 13);
            labelTilt.TabIndex = 8;
            labelTilt.Text = "Tour-Neigung (Grad)";

            numericUpDownTilt.Location = new Point(150, 133);
            numericUpDownTilt.Maximum = new decimal(new int[] {90, 0, 0, 0});
            numericUpDownTilt.Name = "numericUpDownTilt";
            numericUpDownTilt.Size = new Size(120, 20);
            numericUpDownTilt.TabIndex = 9;
            toolTipMain.SetToolTip(numericUpDownTilt, "Neigung der Kamera in Grad, 0 senkrecht von oben");
            numericUpDownTilt.Value = new decimal(new int[] {60, 0, 0, 0});

            labelAltitude.AutoSize = true;
            labelAltitude.Location = new Point(12, 165);
            labelAltitude.Name = "labelAltitude";
            labelAltitude.Size = new Size(103, 13);
            labelAltitude.TabIndex = 10;
            labelAltitude.Text = "Höhenkorrektur (m)";

            numericUpDownAltitude.Location = new Point(150, 163);
            numericUpDownAltitude.Maximum = new decimal(new int[] {1000, 0, 0, 0});
            numericUpDownAltitude.Minimum = new decimal(new int[] {1000, 0, 0, int.MinValue});
            numericUpDownAltitude.Name = "numericUpDownAltitude";
            numericUpDownAltitude.Size = new Size(120, 20);
            numericUpDownAltitude.TabIndex = 11;
            toolTipMain.SetToolTip(numericUpDownAltitude, "Meter, die jeder Höhe zugezählt werden");

            buttonIgc.Location = new Point(150, 193);
            buttonIgc.Name = "buttonIgc";
            buttonIgc.Size = new Size(120, 25);
            buttonIgc.TabIndex = 12;
            buttonIgc.Text = "IGC konvertieren";
            toolTipMain.SetToolTip(buttonIgc, "IGC-Dateien in Google Earth Dateien konvertieren");
            buttonIgc.UseVisualStyleBackColor = true;
            buttonIgc.Click += ButtonIgc_Click;

            labelTransparent.AutoSize = true;
            labelTransparent.Location = new Point(12, 240);
            labelTransparent.Name = "labelTransparent";
            labelTransparent.Size = new Size(100, 13);
            labelTransparent.TabIndex = 13;
            labelTransparent.Text = "Transparent ab (ft)";

            numericUpDownTransparent.Increment = new decimal(new int[] {500, 0, 0, 0});
            numericUpDownTransparent.Location = new Point(150, 238);
            numericUpDownTransparent.Maximum = new decimal(new int[] {100000, 0, 0, 0});
            numericUpDownTransparent.Name = "numericUpDownTransparent";
            numericUpDownTransparent.Size = new Size(120, 20);
            numericUpDownTransparent.TabIndex = 14;
            toolTipMain.SetToolTip(numericUpDownTransparent, "Lufträume mit Untergrenze ab dieser Höhe in Fuß nur als Umriss");
            numericUpDownTransparent.Value = new decimal(new int[] {10000, 0, 0, 0});

            buttonOpenAir.Location = new Point(150, 268);
            buttonOpenAir.Name = "buttonOpenAir";
            buttonOpenAir.Size = new Size(120, 25);
            buttonOpenAir.TabIndex = 15;
            buttonOpenAir.Text = "OpenAir konvertieren";
            toolTipMain.SetToolTip(buttonOpenAir, "OpenAir-Dateien in eine Google Earth Datei konvertieren");
            buttonOpenAir.UseVisualStyleBackColor = true;
            buttonOpenAir.Click += ButtonOpenAir_Click;

            buttonProxy.Location = new Point(150, 313);
            buttonProxy.Name = "buttonProxy";
            buttonProxy.Size = new Size(120, 25);
            buttonProxy.TabIndex = 16;
            buttonProxy.Text = "Proxy Einstellungen";
            toolTipMain.SetToolTip(buttonProxy, "Proxy Einstellungen für Online-Update");
            buttonProxy.UseVisualStyleBackColor = true;
            buttonProxy.Click += ButtonProxy_Click;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(284, 352);
            Controls.Add(labelColor);
            Controls.Add(buttonColor);
            Controls.Add(labelGlider);
            Controls.Add(comboBoxGlider);
            Controls.Add(labelScale);
            Controls.Add(numericUpDownScale);
            Controls.Add(labelRange);
            Controls.Add(numericUpDownRange);
            Controls.Add(labelTilt);
            Controls.Add(numericUpDownTilt);
            Controls.Add(labelAltitude);
            Controls.Add(numericUpDownAltitude);
            Controls.Add(buttonIgc);
            Controls.Add(labelTransparent);
            Controls.Add(numericUpDownTransparent);
            Controls.Add(buttonOpenAir);
            Controls.Add(buttonProxy);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            helpProviderMain.SetHelpKeyword(this, "hauptfenster.htm");
            helpProviderMain.SetHelpNavigator(this, HelpNavigator.Topic);
            helpProviderMain.SetHelpString(this, "Hauptfenster");
            MaximizeBox = false;
            Name = "FormMain";
            helpProviderMain.SetShowHelp(this, true);
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Igc2GoogleEarth";
            Load += FormMain_Load;

            ((ISupportInitialize)numericUpDownScale).EndInit();
            ((ISupportInitialize)numericUpDownRange).EndInit();
            ((ISupportInitialize)numericUpDownTilt).EndInit();
            ((ISupportInitialize)numericUpDownAltitude).EndInit();
            ((ISupportInitialize)numericUpDownTransparent).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
