/*
 * Drives the real forms through their controls, looked up by designer name, to check the glider
 * list, the round trip through the proxy dialog and how the progress window handles closing.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Igc2GoogleEarth.Tests
{
    public class FormTests
    {
        [Fact]
        public void TheMainWindowStartsWithTheGliderModelBesideTheProgram()
        {
            using (var formMain = new FormMain())
            {
                formMain.Show();

                var gliders = (ComboBox)formMain.Controls["comboBoxGlider"];
                // This needs a glider archive for the model Glider in the test's base directory.
                Assert.Contains("Glider", gliders.Items.Cast<string>());
                Assert.NotNull(gliders.SelectedItem);
            }
        }

        /// <summary>
        /// Opens the proxy dialog from the main window, enters ip and port, then clicks the named
        /// button. Returns the IP and port the dialog showed when it opened.
        /// </summary>
        private static string OpenProxy(FormMain formMain, string ip, int port, string button)
        {
            // The callback records the dialog's IP and port before overwriting them, so the return
            // value shows what the previous call left in the main window.
            string shown = null;
            using (new FormAnswer(form =>
            {
                shown = form.Controls["textBoxIP"].Text + ":" + ((NumericUpDown)form.Controls["numericUpDownPort"]).Value;
                form.Controls["textBoxIP"].Text = ip;
                ((NumericUpDown)form.Controls["numericUpDownPort"]).Value = port;
                ((Button)form.Controls[button]).PerformClick();
            }))
            {
                ((Button)formMain.Controls["buttonProxy"]).PerformClick();
            }

            return shown;
        }

        [Fact]
        public void TheProxyDialogKeepsItsValuesOnOkAndDropsThemOnAbbrechen()
        {
            using (var formMain = new FormMain())
            {
                formMain.Show();

                // The first opening shows the empty IP with port -1. The second expects the IP
                // saved by OK without its surrounding spaces. The third shows that Cancel left it
                // unchanged.
                Assert.Equal(":-1", OpenProxy(formMain, " proxy.example ", 8080, "buttonOK"));
                Assert.Equal("proxy.example:8080", OpenProxy(formMain, "other.example", 3128, "buttonCancel"));
                Assert.Equal("proxy.example:8080", OpenProxy(formMain, "proxy.example", 8080, "buttonCancel"));
            }
        }

        [Fact]
        public void ClosingTheProgressWindowOnlyAsksToCancel()
        {
            using (var formInfo = new FormProgress("IGC->KML Konvertierung", "Beginn der Konvertierung", 1))
            {
                formInfo.Show();

                ((Form)formInfo).Close(); // As the title bar's close button does.
                // This close only sets CancelPressed and keeps the window showing, while the
                // uncast Close below is expected to hide it.
                Assert.True(formInfo.CancelPressed);
                Assert.True(formInfo.Visible);

                formInfo.Close();
                Assert.False(formInfo.Visible);
            }
        }
    }
}
