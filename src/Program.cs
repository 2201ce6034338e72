using System;
using System.Windows.Forms;

namespace Igc2GoogleEarth
{
    internal static class Program
    {
        /// <summary>
        /// The main window; its Text is the caption of every message box.
        /// </summary>
        internal static FormMain MainForm;

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MainForm = new FormMain();
            Application.Run(MainForm);
        }
    }
}
