/*
 * Gathers the conversion settings and hands them to the IGC and OpenAir converters, with a new
 * converter for each button click. On load it fills the glider list from the archives beside the
 * program. The proxy fields last as long as the window: each opening of the proxy dialog starts
 * from them, and they change only when the dialog is left without cancelling.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Igc2GoogleEarth
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// The program's help file beside the program.
        /// </summary>
        internal static readonly string HelpFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Igc2GoogleEarth.chm");

        // Proxy settings, kept while the program runs; -1 marks an unused port.
        private string proxyIP = string.Empty;
        /// <summary>
        /// These starting values are what the proxy dialog shows the first time it opens, where an
        /// empty IP with port -1 appears as ":-1".
        /// </summary>
        private int proxyPort = -1;
        private string proxyUser = string.Empty;
        private string proxyPassword = string.Empty;
        private string proxyDomain = string.Empty;

        public FormMain()
        {
            InitializeComponent();
        }

        // Hochgefahren -----------------------------------------------------------------------------------

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Set at load so that F1 on the window opens this help file at the topic named by the
            // designer's keyword.
            helpProviderMain.HelpNamespace = HelpFileName;

            // Every glider archive IGC<name>.zip beside the program offers the model <name>.
            foreach (string gliderFile in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, IgcKmlConvert.PrefixGliderList + "*" + KmlDocument.ZipExtension))
            {
                // Cutting the prefix's length off the file name leaves the model name, so an
                // archive named with the prefix followed by Glider adds Glider.
                comboBoxGlider.Items.Add(Path.GetFileNameWithoutExtension(gliderFile).Substring(IgcKmlConvert.PrefixGliderList.Length));
            }

            // With no archive the list stays empty and nothing is selected, so the IGC conversion
            // then gets a null glider name.
            if (comboBoxGlider.Items.Count > 0)
            {
                comboBoxGlider.SelectedIndex = 0;
            }
        }

        // Flugfarbe -----------------------------------------------------------------------------------------

        private void ButtonColor_Click(object sender, EventArgs e)
        {
            if (colorDialogFlight.ShowDialog(this) == DialogResult.OK)
            {
                // On Cancel the old colour stays. The button only mirrors the colour, and the
                // conversion reads the dialog's Color.
                buttonColor.BackColor = colorDialogFlight.Color;
            }
        }

        // Konvertieren -----------------------------------------------------------------------------------------

        private void ButtonIgc_Click(object sender, EventArgs e)
        {
            // The decimal casts keep whole numbers from the integer boxes, and the scale keeps its
            // one decimal place as a double.
            using (var igcKmlConvert = new IgcKmlConvert())
            {
                // ToWin32 gives 0x00BBGGRR, the order of KML's aabbggrr colours.
                igcKmlConvert.IgcKmlConverter(
                    ColorTranslator.ToWin32(colorDialogFlight.Color),
                    (string)comboBoxGlider.SelectedItem,
                    (double)numericUpDownScale.Value,
                    (int)numericUpDownRange.Value,
                    (int)numericUpDownTilt.Value,
                    (int)numericUpDownAltitude.Value);
            }
        }

        private void ButtonOpenAir_Click(object sender, EventArgs e)
        {
            using (var openAirKmlConvert = new OpenAirKmlConvert())
            {
                openAirKmlConvert.OpenAirKmlConverter((int)numericUpDownTransparent.Value);
            }
        }

        // Proxy -----------------------------------------------------------------------------------------

        private void ButtonProxy_Click(object sender, EventArgs e)
        {
            using (var formProxy = new FormProxy())
            {
                formProxy.IP = proxyIP;
                // The dialog is filled before ShowDialog and read after it returns, still inside
                // the using block and so before it is disposed.
                formProxy.Port = proxyPort;
                formProxy.User = proxyUser;
                formProxy.Password = proxyPassword;
                formProxy.Domain = proxyDomain;
                formProxy.ShowDialog(this);

                // On Cancel the fields keep their earlier values, and the next opening shows those
                // again.
                if (!formProxy.CancelPressed)
                {
                    proxyIP = formProxy.IP;
                    proxyPort = formProxy.Port;
                    proxyUser = formProxy.User;
                    proxyPassword = formProxy.Password;
                    proxyDomain = formProxy.Domain;
                }
            }
        }
    }
}
