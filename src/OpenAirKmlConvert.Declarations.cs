/*
 * Declares the converter's file dialogs, the event that tells the caller the progress form exists,
 * and small records for a decoded height, the last point that got a wall, and one token of height
 * text.
 */
namespace Igc2GoogleEarth
{
    using System.Threading;
    using System.Windows.Forms;

    public partial class OpenAirKmlConvert
    {
        private AutoResetEvent formReady = new AutoResetEvent(false);
        private OpenFileDialog openFile = new OpenFileDialog();
        private SaveFileDialog saveFile = new SaveFileDialog();

        /// <summary>
        /// AirSpaceHeight
        /// </summary>
        private struct AirSpaceHeight
        {
            internal string Txt;
            internal int Height;
            internal string Mode;
        } // private struct AirSpaceHeight

        /// <summary>
        /// PreviousAirSpace
        /// </summary>
        private struct PreviousAirSpace
        {
            /// <summary>
            /// Valid stays false until the first wall point of an airspace is stored. Mode carries
            /// the ceiling's altitude mode to the wall geometry.
            /// </summary>
            internal bool Valid;
            internal string Mode;
            internal int LowHeight;
            internal int HighHeight;
            internal double Latitude;
            internal double Longitude;
        } // private struct PreviousAirSpace

        /// <summary>
        /// TypeToken
        /// </summary>
        private struct TypeToken
        {
            internal string TypeText;
            internal bool NumericFlag;
        } // private struct TypeToken
    }
}
