/*
 * Converts one or more OpenAir airspace text files into a single KMZ. It writes outline and fill
 * styles plus one folder per airspace class into a KmlDocument, turns every airspace into a floor
 * polygon, a ceiling polygon and a ring of wall quads, then saves the KML and zips it.
 * OpenAirKmlConverter asks for the input and output paths, starts a thread that shows the progress
 * form, waits on formReady until that form exists, then runs OpenAirKmlConvertThread on a second
 * thread and joins it. Parsing is line driven and keeps the airspace being read in fields: AC, AN,
 * AL and AH lines fill the header, and the first DP, DA, DB or DC line calls HeaderCreate to
 * export it. Each point then goes through AddAirspace and AddPolygonSide, and the next header
 * keyword or the end of a file calls HeaderFinish, which closes the wall ring and resets the
 * fields; HeightDecode and OpenAirCoordinate turn height and coordinate text into metres and
 * signed degrees.
 */
namespace Igc2GoogleEarth
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;
    using Ionic.Zip;

    public partial class OpenAirKmlConvert : IDisposable
    {
        /// <summary>
        /// Heights given in feet are multiplied by this. For example, FL 100 becomes 100 * 100 *
        /// 0.3048 = 3048 m in HeightDecode.
        /// </summary>
        internal const double Fuss = 0.3048; // Number of metres in one foot.
        /// <summary>
        /// Radii and airway widths given in nautical miles are multiplied by this, so a "DC 2"
        /// circle gets a radius of 3704 m.
        /// </summary>
        internal const double NMile = 1852.0; // Number of metres in one NM.
        /// <summary>
        /// Angular spacing in degrees between generated arc points. A full DC circle from 0 to 360
        /// inclusive yields 73 points, and the last one lands on the same bearing as the first.
        /// </summary>
        private const int CircleStep = 5;
        /// <summary>
        /// Style of the marker placemark that AddAirspace puts at the first point of each airspace;
        /// it is exported with the pin icon defined below.
        /// </summary>
        private const string StylePoint = "sAir";
        private const string PinPoint = "http://maps.google.com/mapfiles/kml/shapes/shaded_dot.png";
        /// <summary>
        /// Each class has a style ID, an opaque line colour and a fill colour. The fill's leading
        /// alpha byte is 60 or 7f instead of ff, so polygons drawn with it stay see-through.
        /// </summary>
        private const string ACStyleA = "AsA"; // Color Red.
        private const string ACColorA = "ff0000aa"; // ABGR
        private const string ACTransA = "600000aa"; // ABGR
        private const string ACStyleB = "AsB"; // Color Red.
        private const string ACColorB = "ff00007f"; // ABGR
        private const string ACTransB = "6000007f"; // ABGR
        private const string ACStyleC = "AsC";
        private const string ACColorC = "ff00ff00"; // ABGR
        private const string ACTransC = "6000ff00"; // ABGR
        private const string ACStyleD = "AsD";
        private const string ACColorD = "ff0000aa"; // ABGR
        private const string ACTransD = "600000aa"; // ABGR
        private const string ACStyleE = "AsE";
        private const string ACColorE = "ff0055ff"; // ABGR
        private const string ACTransE = "600055ff"; // ABGR
        private const string ACStyleF = "AsF";
        private const string ACColorF = "ff00aa7f"; // ABGR
        private const string ACTransF = "6000aa7f"; // ABGR
        private const string ACStyleCtr = "AsCTR";
        private const string ACColorCtr = "ff0000ff"; // ABGR
        private const string ACTransCtr = "7f0000ff"; // ABGR
        private const string ACStyleR = "AsR";
        private const string ACColorR = "ffff0000"; // ABGR
        private const string ACTransR = "7fff0000"; // ABGR
        private const string ACStyleQ = "AsQ";
        private const string ACColorQ = "ffff5500"; // ABGR
        private const string ACTransQ = "7fff5500"; // ABGR
        private const string ACStyleW = "AsW";
        private const string ACColorW = "ff00aa7f"; // ABGR
        private const string ACTransW = "7f00aa7f"; // ABGR
        private const string ACStyleTmz = "AsTMZ"; // Color Magenta.
        private const string ACColorTmz = "ffff00AA"; // ABGR
        private const string ACTransTmz = "60ff00AA"; // ABGR
        private const string ACStyleGP = "AsGP";
        private const string ACColorGP = "ff00007f"; // ABGR
        private const string ACTransGP = "7f00007f"; // ABGR
        private const string ACStyleFiz = "AsFIZ"; // Color Yellow.
        private const string ACColorFiz = "ff00ffff"; // ABGR
        private const string ACTransFiz = "6000ffff"; // ABGR
        private const string ACStyleUndefined = "AsUndef"; // Color Gray.
        private const string ACColorUndefined = "ff7f7f7f"; // ABGR
        private const string ACTransparentUndefined = "7f7f7f7f"; // ABGR
        /// <summary>
        /// Appended to a class style ID to name its second variant, which draws a 2-wide line with
        /// the polygon fill switched off. HeaderCreate picks this variant for high floors and for
        /// ground-clamped floors.
        /// </summary>
        private const string ACNoFill = "_N";

        // *** File.
        private KmlDocument kmlFile; // Export file.
        private XmlElement xmlACCurrent; // Current airspace element - null if no current airspace.
        private XmlElement xmlACTypeCurrent; // Data Airspace type folder.
        private int transparentAltitudeThreshold; // Threshold altitude for transparency style.

        // *** Header ***
        private string recordAC;
        /// <summary>
        /// Header fields of the airspace being read: class text, name, ceiling and floor. They
        /// accumulate over several lines until the first geometry line makes HeaderCreate export
        /// them, and HeaderReset empties them again.
        /// </summary>
        private string recordAN;
        private AirSpaceHeight recordAH;
        private AirSpaceHeight recordAL;
        /// <summary>
        /// The last point that received a wall and the first such point, so that HeaderFinish can
        /// close the wall ring back to where it started.
        /// </summary>
        private PreviousAirSpace previousAirspaceRecord;
        private PreviousAirSpace firstAirspaceRecord;

        /// <summary>
        /// Style ID chosen by the AC line. An empty value makes HeaderCreate reset instead of
        /// exporting the airspace.
        /// </summary>
        private string airspaceStyle;
        /// <summary>
        /// Sign of the arc step: 1 draws DA and DB arcs by increasing angle, -1 by decreasing
        /// angle. It is set by "V D=" and put back to 1 by HeaderReset and at the start of each
        /// file.
        /// </summary>
        private int circleDirection = 0;
        /// <summary>
        /// Set only by "V X=". DA, DB and DC lines are skipped while it is false, and HeaderReset
        /// clears it, so each airspace needs its own center line.
        /// </summary>
        private bool circleCenterFlag = false;
        private double circleCenterLatitude;
        private double circleCenterLongitude;
        /// <summary>
        /// Arc parameters in metres and degrees. They are overwritten by every DA, DB or DC line,
        /// so no value carries over from one arc to the next.
        /// </summary>
        private double circleRadius;
        private double circleStartAngle;
        private double circleEndAngle;
        private double airwayWidth;
        /// <summary>
        /// Floor, ceiling and wall geometry of the current airspace. All three are created together
        /// by HeaderCreate and finished and nulled together by HeaderFinish, so they are either all
        /// set or all null.
        /// </summary>
        private ExportAirspace asPolygonLow;
        private ExportAirspace asPolygonHigh;
        private ExportAirspace asPolygonSide;
        private FormProgress formInfo; // Progress bar form.
        private bool isDisposed;

        /// <summary>
        /// The finalizer passes false, so the dialogs, the wait event and the form are not touched
        /// from the finalizer thread.
        /// </summary>
        ~OpenAirKmlConvert()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Releases the dialogs, the wait event and the progress form at most once; isDisposed
        /// turns every later call into a no-op, and each field is nulled after it is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    if (this.openFile != null)
                    {
                        this.openFile.Dispose();
                        this.openFile = null;
                    }

                    if (this.saveFile != null)
                    {
                        this.saveFile.Dispose();
                        this.saveFile = null;
                    }

                    if (this.formReady != null)
                    {
                        this.formReady.Close();
                        this.formReady = null;
                    }

                    // formInfo is non-null here only if OpenAirKmlConverter has not already closed
                    // and cleared it.
                    if (this.formInfo != null)
                    {
                        this.formInfo.Close();
                        this.formInfo = null;
                    }
                }

                this.isDisposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // All cleanup has run at this point, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both dialogs open the same topic in the main form's help file.
        /// </summary>
        private void OpenFile_HelpRequest(object sender, EventArgs e)
        {
            Help.ShowHelp(Program.MainForm, FormMain.HelpFileName, "dialogfenster.htm#id_8");
        }

        private void SaveFile_HelpRequest(object sender, EventArgs e)
        {
            Help.ShowHelp(Program.MainForm, FormMain.HelpFileName, "dialogfenster.htm#id_8");
        }

        // *** Public methods.
        internal void OpenAirKmlConverter(int transparentAltitude)
        {
            // Entry point called with a threshold in feet, converted here to metres so it compares
            // directly with decoded heights; 10000 ft gives round(3048.0) = 3048 m. The method
            // then shows the open and save dialogs, runs the conversion on worker threads and
            // returns only after both threads have ended.
            this.transparentAltitudeThreshold = (int)Math.Round(transparentAltitude * OpenAirKmlConvert.Fuss);

            this.openFile.DefaultExt = "txt";
            this.openFile.Filter = "OpenAir-Dateien (*.txt)|*.txt|Alle Dateien (*.*)|*.*";
            this.openFile.Title = "OpenAir-Datei(en) öffnen";
            // Several OpenAir files can be chosen. All of them are merged into one KMZ, in the
            // order FileNames lists them.
            this.openFile.Multiselect = true;
            this.openFile.ShowHelp = true;
            this.openFile.HelpRequest += new EventHandler(this.OpenFile_HelpRequest);

            // Cancelling either dialog returns before any thread starts or any file is touched.
            DialogResult diaRes = this.openFile.ShowDialog();
            if (diaRes != DialogResult.OK) // No OpenAir-File selected.
            {
                return;
            }

            this.saveFile.DefaultExt = "kmz";
            this.saveFile.Filter = "GoogleEarth-Datei (*.kmz)|*.kmz|Alle Dateien (*.*)|*.*";
            this.saveFile.Title = "Speichern in GoogleEarth-Datei";
            this.saveFile.ShowHelp = true;
            this.saveFile.HelpRequest += new EventHandler(this.SaveFile_HelpRequest);

            diaRes = this.saveFile.ShowDialog();
            if (diaRes != DialogResult.OK) // No GoogleEarth-File selected.
            {
                return;
            }

            // The progress form runs its modal loop on its own thread, so it keeps updating while
            // the conversion works. WaitOne blocks until FormDialog has created formInfo, which
            // the converter thread reads without a null check.
            var formThread = new WorkerThread("Progress form thread", ThreadPriority.AboveNormal, this.FormDialog);
            formThread.Start();
            this.formReady.WaitOne();

            // Join blocks the caller until the conversion is over, including the message boxes it
            // shows at the end.
            var converterThread = new WorkerThread("Convert thread", ThreadPriority.Normal, this.OpenAirKmlConvertThread);
            converterThread.Start();
            converterThread.Join();

            // Closing the form ends ShowDialog in FormDialog, which lets formThread finish so it
            // can be joined below.
            if (this.formInfo != null)
            {
                this.formInfo.Close();
                this.formInfo = null;
            }

            formThread.Join();
        } // internal void OpenAirKmlConverter(int transparentAltitude)

        /// <summary>
        /// Runs on the form thread. It creates the form before signalling formReady, then blocks in
        /// ShowDialog until the form is closed.
        /// </summary>
        private void FormDialog()
        {
            this.formInfo = new FormProgress("OpenAir->KML Konvertierung", "Beginn der Konvertierung", 1);
            this.formReady.Set();
            this.formInfo.ShowDialog();
        } // private void FormDialog()

        /// <summary>
        /// Runs on the convert thread. It exports every style and class folder, parses each
        /// selected file into them, saves the KML, zips it into the KMZ, deletes the KML and
        /// finally reports the outcome. Any exception ends the whole run, clears mapFilePath and,
        /// unless it is an AbortException, shows the file and line where it stopped.
        /// </summary>
        internal void OpenAirKmlConvertThread()
        {
            int fileCount = 0;
            int lineCount = 0;
            int lineNumber = 0;
            string fileLine;
            long readSize;
            long lastProgressBarRead;
            double latitude;
            double longitude;
            double latitude1;
            double longitude1;
            double latitude2;
            double longitude2;
            int charLocation = 0;
            double step;
            double angle;
            // Becomes the document description: this heading followed by one line per input file's
            // base name.
            string airspaceFiles = "Lufträume von:";
            Debug.Indent();
            Debug.WriteLine(">OpenAirKmlConverter");

            XmlElement xmlACRestricted, xmlACDanger, xmlAcA, xmlAcB, xmlAcC, xmlAcD, xmlAcE, xmlAcF, xmlAcGP, xmlAcCTR, xmlAcWaveGliding, xmlAcTmz, xmlAcFiz, xmlAcUnknown;
            string mapFilePath = null;
            string currentFile = string.Empty;
            StreamReader textFile = null;
            try
            {
                try
                {
                    fileCount = 0;
                    lineCount = 0;

                    // mapFilePath is the output path without an extension. The KMZ extension is
                    // appended again for deleting, zipping and opening.
                    string outputFileBaseName = Path.GetFileNameWithoutExtension(this.saveFile.FileName);
                    mapFilePath = Path.GetDirectoryName(this.saveFile.FileName) + Path.DirectorySeparatorChar + outputFileBaseName;
                    // Any earlier KMZ at the target path is removed before the new archive is
                    // built.
                    if (File.Exists(mapFilePath + KmlDocument.FileNameExtensionZip))
                    {
                        File.Delete(mapFilePath + KmlDocument.FileNameExtensionZip);
                    }

                    // The KML document is named after the output base name.
                    this.kmlFile = new KmlDocument(outputFileBaseName);
                    Debug.WriteLine("Create AirSpaceStyle #" + StylePoint);
                    // Style for the first-point markers. Its line uses a cyan-like ABGR colour and
                    // its polygon colour is the undefined-class fill.
                    this.kmlFile.ExportPointStyle(
                        StylePoint,                        // Style name.
                        PinPoint,                          // PushPin icon href.
                        "ff007f7f",                        // Opaque cyan Icon color ABGR.
                        "ff007f7f",                        // Opaque cyan Label color ABGR
                        "1",                               // Icon scale.
                        "1.3",                             // Icon scale highlighted.
                        "0,8",                             // Label scale.
                        "1.3",                             // Label scale highlighted.
                        "ff007f7f",                        // Line color ABGR.
                        "5",                               // Line width.
                        OpenAirKmlConvert.ACTransparentUndefined, // Transparent poly color ABGR.
                        "1",                               // Polygon visible Boolean.
                        "1"                                // Line visible Boolean.
                    );

                    Debug.WriteLine("Create AirSpaceStyle #" + OpenAirKmlConvert.ACStyleR);
                    // Every class gets two styles: the plain ID with line width 1 and a visible
                    // fill, and the ID plus ACNoFill with line width 2 and the fill hidden. Both
                    // variants use the same colours, and HeaderCreate chooses between them per
                    // geometry.
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleR,         // Style name.
                        OpenAirKmlConvert.ACColorR,         // Line color ABGR.
                        "1",                                // Line width.
                        OpenAirKmlConvert.ACTransR,         // Poly color ABGR.
                        "1",                                // Polygon visible Boolean.
                        "1"                                 // Line visible Boolean.
                    );
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleR + OpenAirKmlConvert.ACNoFill, // Style name.
                        OpenAirKmlConvert.ACColorR,         // Line color ABGR.
                        "2",                                // Line width.
                        OpenAirKmlConvert.ACTransR,         // Poly color ABGR.
                        "0",                                // Polygon visible Boolean.
                        "1"                                 // Line visible Boolean.
                    );

                    Debug.WriteLine("Create AirSpaceStyle #" + OpenAirKmlConvert.ACStyleQ);
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleQ,         // Style name.
                        OpenAirKmlConvert.ACColorQ,         // Line color ABGR.
                        "1",                                // Line width.
                        OpenAirKmlConvert.ACTransQ,         // Poly color ABGR.
                        "1",                                // Polygon visible Boolean.
                        "1"                                 // Line visible Boolean.
                    );
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleQ + OpenAirKmlConvert.ACNoFill, // Style name.
                        OpenAirKmlConvert.ACColorQ,         // Line color ABGR.
                        "2",                                // Line width.
                        OpenAirKmlConvert.ACTransQ,         // Poly color ABGR.
                        "0",                                // Polygon visible Boolean.
                        "1"                                 // Line visible Boolean.
                    );

                    Debug.WriteLine("Create AirSpaceStyle #" + OpenAirKmlConvert.ACStyleA);
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleA,        // Style name.
                        OpenAirKmlConvert.ACColorA,        // Line color ABGR.
                        "1",                               // Line width.
                        OpenAirKmlConvert.ACTransA,        // Poly color ABGR.
                        "1",                               // Polygon visible Boolean.
                        "1"                                // Line visible Boolean.
                    );
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleA + OpenAirKmlConvert.ACNoFill, // Style name.
                        OpenAirKmlConvert.ACColorA,         // Line color ABGR.
                        "2",                                // Line width.
                        OpenAirKmlConvert.ACTransA,         // Poly color ABGR.
                        "0",                                // Polygon visible Boolean.
                        "1"                                 // Line visible Boolean.
                    );

                    Debug.WriteLine("Create AirspaceStyle #" + OpenAirKmlConvert.ACStyleB);
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleB,        // Style name.
                        OpenAirKmlConvert.ACColorB,        // Line color ABGR.
                        "1",                               // Line width.
                        OpenAirKmlConvert.ACTransB,        // Poly color ABGR.
                        "1",                               // Polygon visible Boolean.
                        "1"                               // Line visible Boolean.
                    );
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleB + OpenAirKmlConvert.ACNoFill, // Style name.
                        OpenAirKmlConvert.ACColorB,         // Line color ABGR.
                        "2",                                // Line width.
                        OpenAirKmlConvert.ACTransB,         // Poly color ABGR.
                        "0",                                // Polygon visible Boolean.
                        "1"                                 // Line visible Boolean.
                    );

                    Debug.WriteLine("Create AirspaceStyle #" + OpenAirKmlConvert.ACStyleC);
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleC,        // Style name.
                        OpenAirKmlConvert.ACColorC,        // Line color ABGR.
                        "1",                               // Line width.
                        OpenAirKmlConvert.ACTransC,        // Poly color ABGR.
                        "1",                               // Polygon visible Boolean.
                        "1"                                // Line visible Boolean.
                    );
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleC + OpenAirKmlConvert.ACNoFill, // Style name.
                        OpenAirKmlConvert.ACColorC,         // Line color ABGR.
                        "2",                                // Line width.
                        OpenAirKmlConvert.ACTransC,         // Poly color ABGR.
                        "0",                                // Polygon visible Boolean.
                        "1"                                 // Line visible Boolean.
                    );

                    Debug.WriteLine("Create AirspaceStyle #" + OpenAirKmlConvert.ACStyleD);
                    // Classes A and D share identical line and fill colours; only their style IDs
                    // differ. Class D also serves AC lines of Z.
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleD,        // Style name.
                        OpenAirKmlConvert.ACColorD,        // Line color ABGR.
                        "1",                               // Line width.
                        OpenAirKmlConvert.ACTransD,        // Poly color ABGR.
                        "1",                               // Polygon visible Boolean.
                        "1"                               // Line visible Boolean.
                    );
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleD + OpenAirKmlConvert.ACNoFill, // Style name.
                        OpenAirKmlConvert.ACColorD,         // Line color ABGR.
                        "2",                                // Line width.
                        OpenAirKmlConvert.ACTransD,         // Poly color ABGR.
                        "0",                                // Polygon visible Boolean.
                        "1"                                 // Line visible Boolean.
                    );

                    Debug.WriteLine("Create AirspaceStyle #" + OpenAirKmlConvert.ACStyleE);
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleE,        // Style name.
                        OpenAirKmlConvert.ACColorE,        // Line color ABGR.
                        "1",                               // Line width.
                        OpenAirKmlConvert.ACTransE,        // Poly color ABGR.
                        "1",                               // Polygon visible Boolean.
                        "1"                                // Line visible Boolean.
                    );
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleE + OpenAirKmlConvert.ACNoFill, // Style name.
                        OpenAirKmlConvert.ACColorE,         // Line color ABGR.
                        "2",                                // Line width.
                        OpenAirKmlConvert.ACTransE,         // Poly color ABGR.
                        "0",                                // Polygon visible Boolean.
                        "1"                                 // Line visible Boolean.
                    );

                    Debug.WriteLine("Create AirspaceStyle #" + OpenAirKmlConvert.ACStyleF);
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleF,        // Style name.
                        OpenAirKmlConvert.ACColorF,        // Line color ABGR.
                        "1",                               // Line width.
                        OpenAirKmlConvert.ACTransF,        // Poly color ABGR.
                        "1",                               // Polygon visible Boolean.
                        "1"                                // Line visible Boolean.
                    );
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleF + OpenAirKmlConvert.ACNoFill, // Style name.
                        OpenAirKmlConvert.ACColorF,         // Line color ABGR.
                        "2",                                // Line width.
                        OpenAirKmlConvert.ACTransF,         // Poly color ABGR.
                        "0",                                // Polygon visible Boolean.
                        "1"                                 // Line visible Boolean.
                    );

                    Debug.WriteLine("Create AirspaceStyle #" + OpenAirKmlConvert.ACStyleGP);
                    // GP uses the same line colour as class B but a fill with alpha 7f instead of
                    // 60, so it is less transparent.
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleGP,       // Style name.
                        OpenAirKmlConvert.ACColorGP,       // Line color ABGR.
                        "1",                               // Line width.
                        OpenAirKmlConvert.ACTransGP,       // Poly color ABGR.
                        "1",                               // Polygon visible Boolean.
                        "1"                                // Line visible Boolean.
                    );
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleGP + OpenAirKmlConvert.ACNoFill, // Style name.
                        OpenAirKmlConvert.ACColorGP,        // Line color ABGR.
                        "2",                                // Line width.
                        OpenAirKmlConvert.ACTransGP,        // Poly color ABGR.
                        "0",                                // Polygon visible Boolean.
                        "1"                                 // Line visible Boolean.
                    );

                    Debug.WriteLine("Create AirspaceStyle #" + OpenAirKmlConvert.ACStyleCtr);
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleCtr,      // Style name.
                        OpenAirKmlConvert.ACColorCtr,      // Line color ABGR.
                        "1",                               // Line width.
                        OpenAirKmlConvert.ACTransCtr,      // Poly color ABGR.
                        "1",                               // Polygon visible Boolean.
                        "1"                                // Line visible Boolean.
                    );
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleCtr + OpenAirKmlConvert.ACNoFill, // Style name.
                        OpenAirKmlConvert.ACColorCtr,       // Line color ABGR.
                        "2",                                // Line width.
                        OpenAirKmlConvert.ACTransCtr,       // Poly color ABGR.
                        "0",                                // Polygon visible Boolean.
                        "1"                                 // Line visible Boolean.
                    );

                    Debug.WriteLine("Create AirspaceStyle #" + OpenAirKmlConvert.ACStyleW);
                    // W reuses class F's line colour but with a less transparent fill.
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleW,        // Style name.
                        OpenAirKmlConvert.ACColorW,        // Line color ABGR.
                        "1",                               // Line width.
                        OpenAirKmlConvert.ACTransW,        // Poly color ABGR.
                        "1",                               // Polygon visible Boolean.
                        "1"                                // Line visible Boolean.
                    );
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleW + OpenAirKmlConvert.ACNoFill, // Style name.
                        OpenAirKmlConvert.ACColorW,         // Line color ABGR.
                        "2",                                // Line width.
                        OpenAirKmlConvert.ACTransW,         // Poly color ABGR.
                        "0",                                // Polygon visible Boolean.
                        "1"                                 // Line visible Boolean.
                    );

                    Debug.WriteLine("Create AirspaceStyle #" + OpenAirKmlConvert.ACStyleTmz);
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleTmz,      // Style name.
                        OpenAirKmlConvert.ACColorTmz,      // Line color ABGR.
                        "1",                               // Line width.
                        OpenAirKmlConvert.ACTransTmz,      // Poly color ABGR.
                        "1",                               // Polygon visible Boolean.
                        "1"                                // Line visible Boolean.
                    );
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleTmz + OpenAirKmlConvert.ACNoFill, // Style name.
                        OpenAirKmlConvert.ACColorTmz,       // Line color ABGR.
                        "2",                                // Line width.
                        OpenAirKmlConvert.ACTransTmz,       // Poly color ABGR.
                        "0",                                // Polygon visible Boolean.
                        "1"                                 // Line visible Boolean.
                    );

                    Debug.WriteLine("Create AirspaceStyle #" + OpenAirKmlConvert.ACStyleFiz);
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleFiz,      // Style name.
                        OpenAirKmlConvert.ACColorFiz,      // Line color ABGR.
                        "1",                               // Line width.
                        OpenAirKmlConvert.ACTransFiz,      // Poly color ABGR.
                        "1",                               // Polygon visible Boolean.
                        "1"                                // Line visible Boolean.
                    );
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleFiz + OpenAirKmlConvert.ACNoFill, // Style name.
                        OpenAirKmlConvert.ACColorFiz,       // Line color ABGR.
                        "2",                                // Line width.
                        OpenAirKmlConvert.ACTransFiz,       // Poly color ABGR.
                        "0",                                // Polygon visible Boolean.
                        "1"                                 // Line visible Boolean.
                    );

                    Debug.WriteLine("Create AirspaceStyle #" + OpenAirKmlConvert.ACStyleUndefined);
                    // Grey style for every AC text that none of the cases below recognises.
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleUndefined,  // Style name.
                        OpenAirKmlConvert.ACColorUndefined,  // Line color ABGR.
                        "1",                                 // Line width.
                        OpenAirKmlConvert.ACTransparentUndefined, // Poly color ABGR.
                        "1",                                 // Polygon visible Boolean.
                        "1"                                  // Line visible Boolean.
                    );
                    this.kmlFile.ExportLinePolygonStyle(
                        OpenAirKmlConvert.ACStyleUndefined + OpenAirKmlConvert.ACNoFill, // Style name.
                        OpenAirKmlConvert.ACColorUndefined,  // Line color ABGR.
                        "2",                                 // Line width.
                        OpenAirKmlConvert.ACTransparentUndefined, // Poly color ABGR.
                        "0",                                 // Polygon visible Boolean.
                        "1"                                  // Line visible Boolean.
                    );

                    // Create folders.
                    xmlACRestricted = this.CreateACFolder(this.kmlFile.DocumentElement, "Beschränkungsgebiete");
                    xmlACDanger = this.CreateACFolder(this.kmlFile.DocumentElement, "Gefahrengebiete");
                    xmlAcA = this.CreateACFolder(this.kmlFile.DocumentElement, "Klasse A");
                    xmlAcB = this.CreateACFolder(this.kmlFile.DocumentElement, "Klasse B");
                    xmlAcC = this.CreateACFolder(this.kmlFile.DocumentElement, "Klasse C");
                    xmlAcD = this.CreateACFolder(this.kmlFile.DocumentElement, "Klasse D");
                    xmlAcE = this.CreateACFolder(this.kmlFile.DocumentElement, "Klasse E");
                    xmlAcF = this.CreateACFolder(this.kmlFile.DocumentElement, "Klasse F");
                    xmlAcGP = this.CreateACFolder(this.kmlFile.DocumentElement, "Segelflugbeschränkungsgebiet");
                    xmlAcCTR = this.CreateACFolder(this.kmlFile.DocumentElement, "Kontrollzone");
                    xmlAcWaveGliding = this.CreateACFolder(this.kmlFile.DocumentElement, "Segelflugsektor");
                    xmlAcTmz = this.CreateACFolder(this.kmlFile.DocumentElement, "Transponderzone");
                    xmlAcFiz = this.CreateACFolder(this.kmlFile.DocumentElement, "Fluginformationszone");
                    // Fourteen class folders are added in this fixed order and stay in the
                    // document even if no airspace lands in them. Each AC line selects one of them
                    // as xmlACTypeCurrent, and every airspace folder is created inside it.
                    xmlAcUnknown = this.CreateACFolder(this.kmlFile.DocumentElement, "Andere");

                    // Header state is cleared once before the first file. Between files only
                    // circleDirection, airwayWidth and recordAN are set below, so an AC, AL or AH
                    // read at the end of one file without following geometry stays in effect at
                    // the start of the next file.
                    this.HeaderReset();
                    foreach (string openAirFilePath in this.openFile.FileNames)
                    {
                        currentFile = openAirFilePath;
                        lineNumber = 0;
                        // The stream is opened on its own so that its Length can size the progress
                        // bar.
                        var inputFileStream = File.Open(openAirFilePath, FileMode.Open, FileAccess.Read);
                        // The reader decodes code page 1252. Because this StreamReader constructor
                        // also honours byte-order marks, a marked file can still be read with
                        // another encoding.
                        textFile = new StreamReader(inputFileStream, Encoding.GetEncoding(1252));
                        airspaceFiles += "\n" + Path.GetFileNameWithoutExtension(openAirFilePath);
                        this.circleDirection = 1; // Change if line nn=-1.
                        this.airwayWidth = 0d;
                        // The placeholder name applies only until the first airspace of the file
                        // is finished. After that HeaderReset empties recordAN, and an airspace
                        // without its own AN line is then skipped by HeaderCreate.
                        this.recordAN = "Unbekannt";

                        this.formInfo.CommentText = "Datei " + Path.GetFileName(openAirFilePath);
                        this.formInfo.ProgressBarMaximum = (int)inputFileStream.Length;
                        this.formInfo.ProgressBarValue = 0;
                        readSize = 0;
                        lastProgressBarRead = 0;
                        // Reading stops early when Cancel is pressed. The current file is still
                        // finished below, and then the outer loop breaks.
                        while (!textFile.EndOfStream && !this.formInfo.CancelPressed)
                        {
                            fileLine = textFile.ReadLine();
                            lineCount++;
                            lineNumber++;
                            // readSize estimates bytes read for the progress bar as line length
                            // plus two for CR LF. With LF-only line endings the estimate runs one
                            // byte per line ahead of the real position.
                            readSize += fileLine.Length + 2; // Assuming CR LF line ends.

                            if (readSize - lastProgressBarRead > 10000)
                            {
                                lastProgressBarRead = readSize;
                                this.formInfo.ProgressBarValue = (int)readSize;
                            }

                            fileLine = fileLine.Trim();
                            // Blank lines and lines starting with '*' are treated as comments and
                            // skipped.
                            if (fileLine.Length <= 0 || fileLine[0] == '*')
                            {
                                this.formInfo.ProgressBarValue = (int)readSize;
                                continue;
                            }

                            // The first two characters, upper-cased, select the record type. A
                            // line of only one character makes Substring throw, which ends the
                            // conversion with the file-and-line message.
                            string keyWord = fileLine.Substring(0, 2).ToUpperInvariant();
                            switch (keyWord)
                            {
                                case "AC": // Airspace class...
                                    // Each header keyword (AC, AN, AL, AH and AT) first closes the
                                    // airspace being drawn, so the next geometry line starts a new
                                    // one.
                                    this.HeaderFinish();

                                    // recordAC keeps the text as written for the folder
                                    // description; only the comparison below is upper-cased.
                                    this.recordAC = fileLine.Substring(2).Trim();
                                    // Matching ignores case, so "AC ctr" selects the CTR style and
                                    // folder. Any text not listed here falls to the default case,
                                    // which uses the grey style and the last folder.
                                    switch (this.recordAC.ToUpperInvariant())
                                    {
                                        case "R":      // Restricted / Prohibited.
                                        case "P":      // Restricted / Prohibited.
                                            this.airspaceStyle = OpenAirKmlConvert.ACStyleR;
                                            this.xmlACTypeCurrent = xmlACRestricted;
                                            break;
                                        case "Q":    // Danger.
                                            this.airspaceStyle = OpenAirKmlConvert.ACStyleQ;
                                            this.xmlACTypeCurrent = xmlACDanger;
                                            break;
                                        case "A":    // Class A.
                                            this.airspaceStyle = OpenAirKmlConvert.ACStyleA;
                                            this.xmlACTypeCurrent = xmlAcA;
                                            break;
                                        case "B":    // Class B.
                                            this.airspaceStyle = OpenAirKmlConvert.ACStyleB;
                                            this.xmlACTypeCurrent = xmlAcB;
                                            break;
                                        case "C":    // Class C.
                                            this.airspaceStyle = OpenAirKmlConvert.ACStyleC;
                                            this.xmlACTypeCurrent = xmlAcC;
                                            break;
                                        case "D":    // Class D.
                                        // Z shares class D's style and folder.
                                        case "Z":    // Class Z.
                                            this.airspaceStyle = OpenAirKmlConvert.ACStyleD;
                                            this.xmlACTypeCurrent = xmlAcD;
                                            break;
                                        case "E":    // Class E.
                                            this.airspaceStyle = OpenAirKmlConvert.ACStyleE;
                                            this.xmlACTypeCurrent = xmlAcE;
                                            break;
                                        case "F":    // Class F.
                                            this.airspaceStyle = OpenAirKmlConvert.ACStyleF;
                                            this.xmlACTypeCurrent = xmlAcF;
                                            break;
                                        case "GP":
                                            this.airspaceStyle = OpenAirKmlConvert.ACStyleGP;
                                            this.xmlACTypeCurrent = xmlAcGP;
                                            break;
                                        case "CTR":
                                            this.airspaceStyle = OpenAirKmlConvert.ACStyleCtr;
                                            this.xmlACTypeCurrent = xmlAcCTR;
                                            break;
                                        case "W":
                                            this.airspaceStyle = OpenAirKmlConvert.ACStyleW;
                                            this.xmlACTypeCurrent = xmlAcWaveGliding;
                                            break;
                                        case "TMZ":
                                            this.airspaceStyle = OpenAirKmlConvert.ACStyleTmz;
                                            this.xmlACTypeCurrent = xmlAcTmz;
                                            break;
                                        // UKN is filed in the FIZ folder with the FIZ style.
                                        case "UKN":
                                            this.airspaceStyle = OpenAirKmlConvert.ACStyleFiz;
                                            this.xmlACTypeCurrent = xmlAcFiz;
                                            break;
                                        default:
                                            this.airspaceStyle = OpenAirKmlConvert.ACStyleUndefined;
                                            this.xmlACTypeCurrent = xmlAcUnknown;
                                            break;
                                    }

                                    break;

                                case "AN": // Airspace name...
                                    this.HeaderFinish();
                                    this.recordAN = fileLine.Substring(2).Trim();
                                    break;

                                case "AL": // Airspace floor...
                                    this.HeaderFinish();
                                    this.recordAL.Txt = fileLine.Substring(2).Trim();
                                    // HeightDecode turns the floor text into metres and a KML
                                    // altitude mode, while Txt keeps the raw text for the
                                    // descriptions. An airspace with no AL line keeps the 0 m
                                    // absolute floor set by HeaderReset.
                                    OpenAirKmlConvert.HeightDecode(this.recordAL.Txt, lineNumber, ref this.recordAL.Height, ref this.recordAL.Mode);
                                    break;

                                case "AH": // Airspace ceiling...
                                    this.HeaderFinish();
                                    this.recordAH.Txt = fileLine.Substring(2).Trim();
                                    // Unlike the floor, the ceiling text is required: HeaderCreate
                                    // exports nothing while recordAH.Txt is empty.
                                    OpenAirKmlConvert.HeightDecode(this.recordAH.Txt, lineNumber, ref this.recordAH.Height, ref this.recordAH.Mode);
                                    break;

                                // Label positions are not drawn, but an AT line still closes the
                                // current airspace like the other header keywords.
                                case "AT": // Airspace label position...
                                    this.HeaderFinish();
                                    break;

                                // Only "V" followed by a space reaches this case. After the "V" is
                                // dropped and the rest trimmed, the next two characters choose
                                // between X=, D= and W=, and any other variable is ignored.
                                case "V ": // Variable flag.
                                    fileLine = fileLine.Substring(2).Trim();
                                    switch (fileLine.Substring(0, 2).ToUpperInvariant())
                                    {
                                        case "X=":
                                            // Center of circle arcs, V X=55:07:48N 020:35:39E
                                            // Sekunden nur zweistellig! => x.xxxx° Ungenauigkeit.
                                            this.circleCenterLatitude = OpenAirCoordinate(fileLine.Substring(2), ref charLocation);
                                            // charLocation is counted from fileLine.Substring(2).
                                            // For "X=55:07:48N 020:35:39E" the N is at 8 in that
                                            // substring, so charLocation becomes 9. Adding 3 gives
                                            // 12 in fileLine: 2 for the "X=" prefix and 1 for the
                                            // separator after N. The longitude text then starts at
                                            // "020:35:39E".
                                            charLocation += 3; // Skip sign automatically.
                                            // Both center values are decimal degrees, with S and W
                                            // negative.
                                            this.circleCenterLongitude = OpenAirCoordinate(fileLine.Substring(charLocation), ref charLocation);
                                            this.circleCenterFlag = true;
                                            break;
                                        case "D=":    // Circle direction.
                                            fileLine = fileLine.Substring(2).Trim();
                                            // Only the first character after "D=" counts. Anything
                                            // other than + or - leaves the direction unchanged,
                                            // and an empty value makes the index throw.
                                            switch (fileLine[0])
                                            {
                                                case '+':
                                                    this.circleDirection = 1;
                                                    break;
                                                case '-':
                                                    this.circleDirection = -1;
                                                    break;
                                                default:
                                                    break;
                                            }

                                            break;
                                        case "W=":
                                            // Airway width.
                                            this.airwayWidth = Convert.ToDouble(fileLine.Substring(2), CultureInfo.InvariantCulture) * OpenAirKmlConvert.NMile;
                                            break;
                                        default:
                                            break;
                                    }

                                    break;

                                case "DP": // Polygon point...
                                    // The coordinates are split the same way as for "V X=".
                                    // HeaderCreate then exports the header if this is the
                                    // airspace's first geometry line, and AddAirspace appends the
                                    // point.
                                    latitude = OpenAirCoordinate(fileLine.Substring(2), ref charLocation);
                                    charLocation += 3; // Skip sign automatically.
                                    longitude = OpenAirCoordinate(fileLine.Substring(charLocation), ref charLocation);

                                    // HeaderCreate is called on every geometry line but does work
                                    // only while xmlACCurrent is null.
                                    this.HeaderCreate();
                                    this.AddAirspace(latitude, longitude);
                                    break;

                                case "DA": // Arcs.
                                    // Arcs need a center from "V X="; without one the line is
                                    // dropped with no message.
                                    if (!this.circleCenterFlag)
                                    {
                                        break; // Ignore if no center.
                                    }

                                    this.HeaderCreate();
                                    // "DA radius,start,end": the radius is in nautical miles and
                                    // the two angles are in degrees. With fewer than three
                                    // comma-separated values the indexing throws and the
                                    // conversion ends.
                                    string[] arcValues = fileLine.Substring(2).Split(',');
                                    this.circleRadius = Convert.ToDouble(arcValues[0], CultureInfo.InvariantCulture) * OpenAirKmlConvert.NMile;
                                    this.circleStartAngle = Convert.ToDouble(arcValues[1], CultureInfo.InvariantCulture);
                                    this.circleEndAngle = Convert.ToDouble(arcValues[2], CultureInfo.InvariantCulture);
                                    // step is +5 or -5 degrees, following circleDirection.
                                    step = this.circleDirection * OpenAirKmlConvert.CircleStep;
                                    // Angles are unwrapped so the loop always moves toward the
                                    // end. With direction 1, 350 to 10 becomes 350 to 370. With
                                    // direction -1, 10 to 350 becomes 370 down to 350, visiting
                                    // 370, 365, 360 and 355 before the end point is added.
                                    if (this.circleDirection > 0)
                                    {
                                        if (this.circleStartAngle > this.circleEndAngle)
                                        {
                                            this.circleEndAngle = this.circleEndAngle + 360d;
                                        }
                                    }
                                    else
                                    {
                                        if (this.circleStartAngle < this.circleEndAngle)
                                        {
                                            this.circleStartAngle = this.circleStartAngle + 360d;
                                        }
                                    }

                                    if (this.circleDirection >= 0)
                                    {
                                        // Points run from the start angle up to, but not
                                        // including, the end. For example, 0 to 12 gives 0, 5 and
                                        // 10, and the exact end point is added after the loop.
                                        for (angle = this.circleStartAngle; angle < this.circleEndAngle; angle += step)
                                        {
                                            EarthCalculation.PointFromDistance(this.circleCenterLatitude, this.circleCenterLongitude, angle, this.circleRadius, out latitude, out longitude);
                                            this.AddAirspace(latitude, longitude);
                                        }
                                    }
                                    else
                                    {
                                        for (angle = this.circleStartAngle; angle > this.circleEndAngle; angle += step)
                                        {
                                            EarthCalculation.PointFromDistance(this.circleCenterLatitude, this.circleCenterLongitude, angle, this.circleRadius, out latitude, out longitude);
                                            this.AddAirspace(latitude, longitude);
                                        }
                                    }

                                    // The exact end angle is always appended, so an arc whose span
                                    // is not a multiple of 5 degrees still ends on it.
                                    EarthCalculation.PointFromDistance(this.circleCenterLatitude, this.circleCenterLongitude, this.circleEndAngle, this.circleRadius, out latitude, out longitude);
                                    this.AddAirspace(latitude, longitude);
                                    break;

                                case "DB": // Double radius arcs...
                                    if (!this.circleCenterFlag)
                                    {
                                        break; // Ignore if no center.
                                    }

                                    // DB gives the start and end points of an arc around the "V
                                    // X=" center, with the two coordinates separated by a comma.
                                    this.HeaderCreate();

                                    latitude1 = OpenAirCoordinate(fileLine.Substring(2), ref charLocation);
                                    charLocation += 3; // Skip sign automatically.
                                    longitude1 = OpenAirCoordinate(fileLine.Substring(charLocation), ref charLocation);

                                    // charLocation is counted from the start of the longitude
                                    // text, so the search begins before the longitude's end in
                                    // fileLine. Because the first coordinate contains no comma,
                                    // the first comma found is the separator. The remainder then
                                    // starts right after it.
                                    fileLine = fileLine.Substring(fileLine.IndexOf(',', charLocation) + 1);
                                    // The remainder begins with the second latitude, so no +3
                                    // offset is needed. Leading spaces are trimmed inside
                                    // OpenAirCoordinate, and the longitude is cut directly at the
                                    // returned charLocation.
                                    latitude2 = OpenAirCoordinate(fileLine, ref charLocation);
                                    longitude2 = OpenAirCoordinate(fileLine.Substring(charLocation), ref charLocation);

                                    step = this.circleDirection * OpenAirKmlConvert.CircleStep;
                                    // The start and end angles are the courses from the center to
                                    // the two given points, unwrapped the same way as for DA.
                                    this.circleStartAngle = EarthCalculation.Course(this.circleCenterLatitude, this.circleCenterLongitude, latitude1, longitude1);
                                    this.circleEndAngle = EarthCalculation.Course(this.circleCenterLatitude, this.circleCenterLongitude, latitude2, longitude2);
                                    if (this.circleDirection > 0)
                                    {
                                        if (this.circleStartAngle > this.circleEndAngle)
                                        {
                                            this.circleEndAngle = this.circleEndAngle + 360d;
                                        }
                                    }
                                    else
                                    {
                                        if (this.circleStartAngle < this.circleEndAngle)
                                        {
                                            this.circleStartAngle = this.circleStartAngle + 360d;
                                        }
                                    }

                                    // The radius is the mean of the two points' distances from the
                                    // center, so a slightly uneven pair still gives one circle.
                                    // The given points themselves are added as the exact first and
                                    // last vertices.
                                    this.circleRadius = (Math.Abs(EarthCalculation.GreatCircleDistance(latitude1, longitude1, this.circleCenterLatitude, this.circleCenterLongitude)) + Math.Abs(EarthCalculation.GreatCircleDistance(latitude2, longitude2, this.circleCenterLatitude, this.circleCenterLongitude))) / 2d;
                                    this.AddAirspace(latitude1, longitude1);
                                    if (this.circleDirection >= 0)
                                    {
                                        // The loop starts one step past the start angle and stops
                                        // before the end, because the two given points are added
                                        // around it as exact vertices.
                                        for (angle = this.circleStartAngle + step; angle < this.circleEndAngle; angle += step)
                                        {
                                            EarthCalculation.PointFromDistance(this.circleCenterLatitude, this.circleCenterLongitude, angle, this.circleRadius, out latitude, out longitude);
                                            this.AddAirspace(latitude, longitude);
                                        }
                                    }
                                    else
                                    {
                                        for (angle = this.circleStartAngle + step; angle > this.circleEndAngle; angle += step)
                                        {
                                            EarthCalculation.PointFromDistance(this.circleCenterLatitude, this.circleCenterLongitude, angle, this.circleRadius, out latitude, out longitude);
                                            this.AddAirspace(latitude, longitude);
                                        }
                                    }

                                    this.AddAirspace(latitude2, longitude2);

                                    break;

                                case "DC": // Circle arcs...
                                    if (!this.circleCenterFlag)
                                    {
                                        break; // Ignore if no center.
                                    }

                                    this.HeaderCreate();
                                    // DC draws a full circle whose radius is given in nautical
                                    // miles. It always steps by increasing angle from 0 to 360
                                    // inclusive, whatever "V D=" says, giving 73 points.
                                    this.circleRadius = Convert.ToDouble(fileLine.Substring(2), CultureInfo.InvariantCulture) * OpenAirKmlConvert.NMile;
                                    for (angle = 0d; angle <= 360d; angle += OpenAirKmlConvert.CircleStep)
                                    {
                                        EarthCalculation.PointFromDistance(this.circleCenterLatitude, this.circleCenterLongitude, angle, this.circleRadius, out latitude, out longitude);
                                        this.AddAirspace(latitude, longitude);
                                    }

                                    break;

                                case "DY": // Airways...
                                    latitude = OpenAirCoordinate(fileLine.Substring(2), ref charLocation);
                                    charLocation += 3; // Skip sign automatically.
                                    longitude = OpenAirCoordinate(fileLine.Substring(charLocation), ref charLocation);
                                    break;

                                // Unrecognised two-character keywords are ignored.
                                default: // Unknown keyword...
                                    break;
                            } // switch (keyWord)

                            this.formInfo.ProgressBarValue = (int)readSize;
                        } // while (!textFile.EndOfStream && !formInfo.CancelPressed)

                        // Any airspace still open is finished at the end of each file, so no
                        // airspace spans two files.
                        textFile.Close();
                        inputFileStream.Close();
                        this.HeaderFinish();
                        // After a cancel the loop breaks before counting the file. The document
                        // built so far is still saved and zipped below; only the final message
                        // differs.
                        if (this.formInfo.CancelPressed)
                        {
                            break;
                        }

                        // fileCount counts the files that were read completely, and the final
                        // message shows it only when it is above 1.
                        fileCount++;
                    } // foreach (string openAirFilePath in openFile.FileNames)

                    this.kmlFile.ExportElement(this.kmlFile.DocumentElement, "description", airspaceFiles);

                    // The .kml name is the HTML-encoded base name, so it can differ from the .kmz
                    // name; for example "a&b" becomes "a&amp;b".
                    string kmlFilePath = Path.GetDirectoryName(mapFilePath) + Path.DirectorySeparatorChar + WebUtility.HtmlEncode(Path.GetFileNameWithoutExtension(mapFilePath));
                    // The KML is written next to the KMZ, added at the archive root (empty
                    // directory path), and deleted once the archive is saved.
                    this.kmlFile.KmlFile.Save(kmlFilePath + KmlDocument.FileNameExtension);

                    var kmzFile = new ZipFile(mapFilePath + KmlDocument.FileNameExtensionZip);
                    kmzFile.AddFile(kmlFilePath + KmlDocument.FileNameExtension, string.Empty);
                    kmzFile.Save();
                    kmzFile.Dispose();
                    File.Delete(kmlFilePath + KmlDocument.FileNameExtension);
                }
                catch (Exception ex)
                {
                    mapFilePath = null; // No .kmz was written.

                    // An AbortException ends the run without this message box, but it is still
                    // reported as aborted at the end.
                    if (!(ex is AbortException))
                    {
                        // currentFile and lineNumber still hold the line that was being parsed, or
                        // the last line read if the failure came while saving.
                        MessageBox.Show("Konvertierungsfehler:\nDatei: " + currentFile + "\nZeile: " + lineNumber.ToString("#,##0", CultureInfo.CurrentCulture), Program.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    }
                }
            }
            finally
            {
                // Closing the reader also closes its file stream, when a line has thrown.
                if (textFile != null)
                {
                    textFile.Close();
                }

                // Geometry, folders and the document are released so that nothing from this run is
                // reused by the next call, which rebuilds everything.
                this.asPolygonHigh = null;
                this.asPolygonLow = null;
                this.asPolygonSide = null;

                xmlACRestricted = null;
                xmlACDanger = null;
                xmlAcA = null;
                xmlAcB = null;
                xmlAcC = null;
                xmlAcD = null;
                xmlAcE = null;
                xmlAcF = null;
                xmlAcGP = null;
                xmlAcCTR = null;
                xmlAcWaveGliding = null;
                xmlAcTmz = null;
                xmlAcFiz = null;
                xmlAcUnknown = null;

                this.xmlACCurrent = null;
                this.kmlFile = null;
            }

            // formInfo is still set at this point. The calling thread clears it only after this
            // thread has ended. A conversion that failed is reported as aborted.
            if (!this.formInfo.CancelPressed && mapFilePath != null)
            {
                // The file count is prefixed only when more than one file was read completely.
                // With a single file the text starts directly with the line total, formatted with
                // group separators in the current culture.
                DialogResult result = MessageBox.Show(
                    (fileCount > 1 ? fileCount.ToString("#,##0", CultureInfo.CurrentCulture) + " Dateien mit " : string.Empty) + lineCount.ToString("#,##0", CultureInfo.CurrentCulture) + " Zeilen konvertiert.\n\nDatei in Google Earth öffnen?\n",
                    Program.MainForm.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                if (result == DialogResult.Yes)
                {
                    // Process.Start hands the KMZ path to the shell, which opens it with the
                    // program associated with that extension.
                    Process.Start(mapFilePath + KmlDocument.FileNameExtensionZip);
                }
            }
            else
            {
                MessageBox.Show(
                    "Konvertierung abgebrochen.\n",
                    Program.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }

            Debug.WriteLine("<OpenAirKmlConverter");
            Debug.Unindent();
        } // internal void OpenAirKmlConvertThread()

        /// <summary>
        /// CreateACFolder
        /// </summary>
        /// <param name="xmlParent">Parent element</param>
        /// <param name="name">Folder name</param>
        /// <param name="description">Folder description</param>
        /// <returns>XmlElement</returns>
        private XmlElement CreateACFolder(XmlElement xmlParent, string name, string description = "")
        {
            // Creates a KML Folder under xmlParent, writes its name, and adds a description only
            // when one is non-empty. It is used for the fixed class folders and for each airspace
            // folder inside them.
            var xmlElement = this.kmlFile.KmlFile.CreateElement("Folder");
            xmlParent.AppendChild(xmlElement);

            this.kmlFile.ExportElement(xmlElement, "name", name);
            if (description.Length > 0)
            {
                this.kmlFile.ExportElement(xmlElement, "description", description);
            }

            return xmlElement;
        }  // private XmlElement CreateACFolder(XmlElement xmlParent, string name, string description)

        /// <summary>
        /// Exports the header at the first geometry line of an airspace. It creates the airspace
        /// folder in the current class folder, plus the floor, ceiling and side geometries. Once
        /// xmlACCurrent is set it does nothing. An airspace lacking a style, a name or ceiling text
        /// is reset instead, so AddAirspace drops its points.
        /// </summary>
        private void HeaderCreate()
        {
            if (this.xmlACCurrent == null) // Not yet exported.
            {
                if (this.airspaceStyle.Length > 0 && this.recordAN.Length > 0 && this.recordAH.Txt.Length > 0)
                {
                    this.xmlACCurrent = this.CreateACFolder(this.xmlACTypeCurrent, this.recordAN, "Typ: " + this.recordAC + "\nvon: " + this.recordAL.Txt + "\nbis: " + this.recordAH.Txt);
                    // The wall geometry takes the ceiling's altitude mode.
                    this.previousAirspaceRecord.Mode = this.recordAH.Mode;
                    string modeText;
                    // When floor and ceiling modes differ and the floor is not ground-clamped, the
                    // side name gets a suffix. A relativeToGround floor under an absolute ceiling
                    // gets "-unten ungenau"; any other combination gets "-oben ungenau".
                    if (this.recordAL.Mode != this.recordAH.Mode && this.recordAL.Mode != "clampToGround")
                    {
                        // Incorrect Google earth (probably SFC => GND) or AGL / ASFC => AMSL.
                        modeText = this.recordAL.Mode == "relativeToGround" ? "-unten ungenau" : "-oben ungenau";
                    }
                    else
                    {
                        modeText = string.Empty;
                    }

                    // The first AddPolygonSide call for this airspace therefore only records the
                    // start point and draws no wall.
                    this.previousAirspaceRecord.Valid = false;

                    string lowStyle;
                    string highStyle;
                    // With a 3048 m threshold, a FL100 floor (3048 m) reaches it, so floor,
                    // ceiling and walls all use the unfilled variant. A GND floor (0 m,
                    // clampToGround) leaves only the floor unfilled. A 500 m MSL floor fills all
                    // three.
                    if (this.recordAL.Height >= this.transparentAltitudeThreshold)
                    {
                        highStyle = this.airspaceStyle + OpenAirKmlConvert.ACNoFill;
                        lowStyle = highStyle;
                    }
                    else
                    {
                        highStyle = this.airspaceStyle;
                        if (this.recordAL.Mode == "clampToGround")
                        {
                            lowStyle = this.airspaceStyle + OpenAirKmlConvert.ACNoFill;
                        }
                        else
                        {
                            lowStyle = this.airspaceStyle;
                        }
                    }

                    // Names show heights in metres, ending in " MSL" for absolute mode and " m
                    // Grund" otherwise; a GND floor reads "Unten: 0 m Grund". Each geometry gets
                    // its own altitude mode, the side gets the ceiling's mode, and only the side
                    // is built with the last argument true.
                    this.asPolygonLow = new ExportAirspace(this.kmlFile, this.xmlACCurrent, "Unten: " + this.recordAL.Height + (this.recordAL.Mode == "absolute" ? " MSL" : " m Grund"), string.Empty, lowStyle, this.recordAL.Mode, "0", false);
                    this.asPolygonHigh = new ExportAirspace(this.kmlFile, this.xmlACCurrent, "Oben: " + this.recordAH.Height + (this.recordAH.Mode == "absolute" ? " MSL" : " m Grund"), string.Empty, highStyle, this.recordAH.Mode, "0", false);
                    this.asPolygonSide = new ExportAirspace(this.kmlFile, this.xmlACCurrent, "Seite" + modeText, string.Empty, highStyle, this.previousAirspaceRecord.Mode, "0", true);
                }
                else
                {
                    // HeaderReset also clears circleCenterFlag and the class, so the remaining
                    // lines of this airspace are dropped until AC, AN and AH are all given again.
                    this.HeaderReset();
                }
            }
        } // private void HeaderCreate()

        /// <summary>
        /// Returns per-airspace state to its defaults: empty header texts, a 0 m absolute floor,
        /// direction 1, no center and no current folder. recordAH keeps its Height and Mode, which
        /// the next AH line overwrites before any airspace can be exported.
        /// </summary>
        private void HeaderReset()
        {
            this.recordAC = string.Empty;
            this.recordAN = string.Empty;
            this.recordAH.Txt = string.Empty;
            this.recordAL.Txt = string.Empty;
            this.recordAL.Height = 0;
            this.recordAL.Mode = "absolute";
            this.previousAirspaceRecord.Valid = false;
            this.firstAirspaceRecord.Valid = false;

            this.airspaceStyle = string.Empty;
            this.circleDirection = 1;
            this.circleCenterFlag = false;
            this.airwayWidth = 0d;
            this.xmlACCurrent = null;
        } // private void HeaderReset()

        private void HeaderFinish()
        {
            // Closes the current airspace, then resets. With no current airspace it does nothing,
            // so consecutive header keywords call it without effect.
            if (this.xmlACCurrent != null)
            {
                // Fill in closing side.
                if (this.previousAirspaceRecord.Valid)
                {
                    // The coordinates are compared exactly, so a polygon whose last point repeats
                    // the first gets no extra closing wall. Otherwise one wall runs from the last
                    // point back to the first.
                    if (this.firstAirspaceRecord.Latitude != this.previousAirspaceRecord.Latitude || this.firstAirspaceRecord.Longitude != this.previousAirspaceRecord.Longitude)
                    {
                        this.AddPolygonSide(this.firstAirspaceRecord.Latitude, this.firstAirspaceRecord.Longitude);
                    }
                }

                // The three geometries are finished in floor, ceiling, side order before the
                // fields are reset.
                this.asPolygonLow.Finish();
                this.asPolygonLow = null;

                this.asPolygonHigh.Finish();
                this.asPolygonHigh = null;

                this.asPolygonSide.Finish();
                this.asPolygonSide = null;

                this.HeaderReset();
            }
        } // private void HeaderFinish()

        /// <summary>
        /// Adds a named Placemark whose Point sits one metre above the ceiling in the ceiling's
        /// altitude mode; a 3048 m ceiling gives altitude 3049. KML expects longitude first, so the
        /// coordinates are written as longitude, latitude, altitude.
        /// </summary>
        private void ExportACPoint(XmlElement xmlACFolder, string style, string name, string description, double latitude, double longitude)
        {
            var xmlPlacemark = this.kmlFile.KmlFile.CreateElement("Placemark");
            xmlACFolder.AppendChild(xmlPlacemark);

            this.kmlFile.ExportElement(xmlPlacemark, "name", name);
            if (style.Length > 0)
            {
                this.kmlFile.ExportElement(xmlPlacemark, "styleUrl", "#msn_" + style);
            }

            if (description.Length > 0)
            {
                this.kmlFile.ExportElement(xmlPlacemark, "description", description);
            }

            var xmlPointElement = this.kmlFile.KmlFile.CreateElement("Point");
            xmlPlacemark.AppendChild(xmlPointElement);

            this.kmlFile.ExportElement(xmlPointElement, "altitudeMode", this.recordAH.Mode);
            this.kmlFile.ExportElement(
                xmlPointElement,
                "coordinates",
                KmlDocument.CalculateGoogleCoordinate(longitude) + "," + KmlDocument.CalculateGoogleCoordinate(latitude) + "," + (this.recordAH.Height + 1));
        } // private void ExportACPoint(double latitude, double longitude)

        /// <summary>
        /// Appends one vertex to the current airspace. While no wall point is stored yet, the
        /// vertex also gets a marker placemark. Every vertex goes to the floor and ceiling
        /// polygons. Points that arrive while no airspace is current are dropped.
        /// </summary>
        private void AddAirspace(double latitude, double longitude)
        {
            if (this.xmlACCurrent != null) // Valid polygon available.
            {
                if (!this.previousAirspaceRecord.Valid)
                {
                    this.ExportACPoint(this.xmlACCurrent, OpenAirKmlConvert.StylePoint, this.recordAN, "Typ: " + this.recordAC + "\nvon: " + this.recordAL.Txt + "\nbis: " + this.recordAH.Txt, latitude, longitude); // First point at this location.
                }

                // A wall is added only when both the floor and the ceiling polygon report true for
                // this point.
                bool lowFlag = this.asPolygonLow.Polygon.AddPoint(this.recordAL.Height, latitude, longitude);
                bool highFlag = this.asPolygonHigh.Polygon.AddPoint(this.recordAH.Height, latitude, longitude);
                if (lowFlag)
                {
                    if (highFlag)
                    {
                        this.AddPolygonSide(latitude, longitude);
                    }
                }
            }
        } // private void AddAirspace(double latitude, double longitude)

        /// <summary>
        /// Draws one wall quad from the previous wall point to this one, then makes this point the
        /// previous one. For a previous point A and new point B with floor 0 and ceiling 3048, the
        /// vertices are A at 0, A at 3048, B at 3048 and B at 0. The first call of an airspace
        /// draws nothing and only stores the start.
        /// </summary>
        private void AddPolygonSide(double latitude, double longitude)
        {
            if (this.previousAirspaceRecord.Valid)
            {
                // Each wall is a separate polygon inside the side geometry's MultiGeometry, using
                // the ceiling's altitude mode.
                var multiPolygon = new ExportPolygon(this.kmlFile, this.asPolygonSide.XmlMultiGeometry, this.previousAirspaceRecord.Mode, "0");
                multiPolygon.AddPoint(this.previousAirspaceRecord.LowHeight, this.previousAirspaceRecord.Latitude, this.previousAirspaceRecord.Longitude);
                multiPolygon.AddPoint(this.previousAirspaceRecord.HighHeight, this.previousAirspaceRecord.Latitude, this.previousAirspaceRecord.Longitude);
                multiPolygon.AddPoint(this.recordAH.Height, latitude, longitude);
                multiPolygon.AddPoint(this.recordAL.Height, latitude, longitude);
                multiPolygon.Finish();
            }

            this.previousAirspaceRecord.LowHeight = this.recordAL.Height;
            this.previousAirspaceRecord.HighHeight = this.recordAH.Height;
            this.previousAirspaceRecord.Latitude = latitude;
            this.previousAirspaceRecord.Longitude = longitude;
            if (!this.previousAirspaceRecord.Valid)
            {
                // The point is copied before Valid is set, so firstAirspaceRecord.Valid stays
                // false; HeaderFinish checks only previousAirspaceRecord.Valid.
                this.firstAirspaceRecord = this.previousAirspaceRecord;
                this.previousAirspaceRecord.Valid = true;
            }
        } // private void AddPolygonSide(double latitude, double longitude)

        /// <summary>
        /// Splits the height text into tokens, then reads them as "FL nnn", as a single word (UNL,
        /// GND, SFC, MSL), or as a number with an optional unit (M, FT, F) and an optional
        /// reference. Results are metres and a KML altitude mode. Text it cannot read shows a
        /// warning box and leaves 0 m absolute, or whatever had been set before the warning.
        /// </summary>
        private static void HeightDecode(string inputStr, int currentFileLine, ref int height, ref string heightMode)
        {
            var tokenList = new List<TypeToken>();
            int inpLength = inputStr.Length - 1;
            int strPos = 0;
            int tokenCount = 0;
            while (inpLength >= strPos)
            {
                if (inputStr[strPos] == ' ')
                {
                    strPos++;
                    continue;
                }

                // A token is a maximal run of digits, or of characters that are neither digits nor
                // spaces. "1500ft AMSL" gives 1500, ft and AMSL, and "FL095" gives FL and 095.
                var token = default(TypeToken);
                ++tokenCount;
                if (inputStr[strPos] >= '0' && inputStr[strPos] <= '9')
                {
                    token.NumericFlag = true;
                    for (; inpLength >= strPos; ++strPos)
                    {
                        char ch = inputStr[strPos];
                        if (ch < '0' || ch > '9')
                        {
                            break;
                        }

                        token.TypeText = token.TypeText + ch;
                    }
                }
                else
                {
                    token.NumericFlag = false;
                    for (; inpLength >= strPos; ++strPos)
                    {
                        char ch = inputStr[strPos];
                        if ((ch >= '0' && ch <= '9') || ch == ' ')
                        {
                            break;
                        }

                        token.TypeText = token.TypeText + ch;
                    }
                }

                tokenList.Add(token);
            }

            // These defaults are returned whenever the format is not recognised.
            height = 0;
            heightMode = "absolute";

            if (tokenCount > 0)
            {
                // *** Valid format ***.
                if (!tokenList[0].NumericFlag)
                {
                    // *** First element alphabetical ***
                    if (tokenList[0].TypeText.ToUpperInvariant() == "FL")
                    {
                        // *** FLnnn ***
                        if (tokenCount == 2)
                        {
                            if (tokenList[1].NumericFlag)
                            {
                                // Flight levels are hundreds of feet: FL95 gives round(95 * 100 *
                                // 0.3048) = round(2895.6) = 2896 m.
                                height = (int)Math.Round(Convert.ToDouble(tokenList[1].TypeText, CultureInfo.InvariantCulture) * 100.0 * OpenAirKmlConvert.Fuss);
                                heightMode = "absolute";
                            }
                            else
                            {
                                MessageBox.Show(
                                    "Höhen-Format FLnnn unerwartet: " + inputStr + "\nZeile: " + currentFileLine.ToString("#,##0", CultureInfo.CurrentCulture),
                                    Program.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                            }
                        }
                        else
                        {
                            MessageBox.Show(
                                "Höhen-Format FLnnn unerwartet: " + inputStr + "\nZeile: " + currentFileLine.ToString("#,##0", CultureInfo.CurrentCulture),
                                Program.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                    }
                    else
                    {
                        if (tokenCount == 1)
                        {
                            switch (tokenList[0].TypeText.ToUpperInvariant())
                            {
                                case "UNL": // Attributes unlimited, generate maximum 7000 m MSL.
                                    height = 7000; // Absolute for OpenAir format files before 2011 and google earth flattens ground (negative) height.
                                    heightMode = "absolute";
                                    break;
                                case "GND":
                                case "SFC":
                                    height = 0; // ClampToGround for OpenAir format files before 2011 and google earth flattens ground (negative) height.
                                    heightMode = "clampToGround";
                                    break;
                                case "MSL":
                                    height = 0; // Absolute for OpenAir format files before 2011 and google earth flattens ground (negative) height.
                                    heightMode = "absolute";
                                    break;
                                default:
                                    MessageBox.Show(
                                        "Höhen-Format unerwartet: " + inputStr + "\nZeile: " + currentFileLine.ToString("#,##0", CultureInfo.CurrentCulture),
                                        Program.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                    break;
                            }
                        }
                        else
                        {
                            MessageBox.Show(
                                "Höhen-Format - Zu viele Elemente: " + inputStr + "\nZeile: " + currentFileLine.ToString("#,##0", CultureInfo.CurrentCulture),
                                Program.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                    }
                }
                else
                {
                    // *** First element is a number ***
                    int referenceIndex = 1;
                    // A bare number is taken as metres MSL without any foot conversion, so "1500"
                    // gives 1500 m.
                    if (tokenCount == 1)
                    {
                        height = (int)Math.Round(Convert.ToDouble(tokenList[0].TypeText, CultureInfo.InvariantCulture));
                        heightMode = "absolute";
                        return;
                    }
                    else if (tokenList[1].TypeText.ToUpperInvariant() == "M")
                    {
                        height = (int)Math.Round(Convert.ToDouble(tokenList[0].TypeText, CultureInfo.InvariantCulture));
                        heightMode = "absolute";
                        referenceIndex = 2;
                    }
                    else
                    {
                        // Any second token other than M means feet. "1000 AGL" gives round(304.8)
                        // = 305 m and then reads AGL at index 1 as the reference. "1000 ft AGL"
                        // reads ft as the unit and AGL at index 2.
                        height = (int)Math.Round(Convert.ToDouble(tokenList[0].TypeText, CultureInfo.InvariantCulture) * OpenAirKmlConvert.Fuss);
                        heightMode = "absolute";
                        if (tokenList[1].TypeText.ToUpperInvariant() == "FT" || tokenList[1].TypeText.ToUpperInvariant() == "F")
                        {
                            referenceIndex = 2;
                        }
                    }

                    // If no token follows the number and unit, the mode stays absolute.
                    if (referenceIndex < tokenCount)
                    {
                        switch (tokenList[referenceIndex].TypeText.ToUpperInvariant())
                        {
                            case "AGL":
                            case "GND":
                            case "SFC":
                            case "ASFC":
                                // A zero height above ground is clamped instead, so "0 ft AGL"
                                // gives 0 m with clampToGround.
                                if (height != 0)
                                {
                                    heightMode = "relativeToGround";
                                }
                                else
                                {
                                    heightMode = "clampToGround"; // Google earth flattens ground above ground surface (i. e. negative) height.
                                }

                                break;
                            case "MSL":
                            case "AMSL":
                                heightMode = "absolute";
                                break;
                            default:
                                MessageBox.Show(
                                    "Höhenmode-Format unerwartet: " + inputStr + "\nZeile: " + currentFileLine.ToString("#,##0", CultureInfo.CurrentCulture),
                                    Program.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                break;
                        }

                        // Exactly one reference token may follow. Extra tokens only trigger a
                        // warning, and the values already decoded stand.
                        if (referenceIndex + 1 != tokenCount)
                        {
                            MessageBox.Show(
                                "Höhen-Format - Zu viele Elemente: " + inputStr + "\nZeile: " + currentFileLine.ToString("#,##0", CultureInfo.CurrentCulture),
                                Program.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show(
                    "Höhen-Format - Leere Zeile: " + inputStr + "\nZeile: " + currentFileLine.ToString("#,##0", CultureInfo.CurrentCulture),
                    Program.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        } // private static void HeightDecode(string inputStr, int currentFileLine, ref int height, ref string heightMode)

        /// <summary>
        /// Parses one "ddd:mm:ss" or "ddd:mm.mmm" value followed by a hemisphere letter into signed
        /// decimal degrees. nextPosition returns the index just past that letter, counted in the
        /// string as passed in, including leading spaces. Every parse failure throws.
        /// </summary>
        internal static double OpenAirCoordinate(string inputLine, ref int nextPosition)
        {
            double outValue;
            try
            {
                // Find first ':' & '.'
                int stripLen = inputLine.Length;
                inputLine = inputLine.TrimStart();
                // stripLen counts the leading spaces removed, so that nextPosition can be given in
                // the caller's indexing.
                stripLen -= inputLine.Length;
                int colonLoc = inputLine.IndexOf(':');
                // Searching from colonLoc + 2 skips at least one minute digit. A second colon
                // marks seconds and a dot marks decimal minutes; whichever comes first sets
                // valLen.
                int colonLoc2 = inputLine.IndexOf(':', colonLoc + 2);
                int fullStopLoc = inputLine.IndexOf('.', colonLoc + 2);
                bool decimalMinutes;
                int valLen;
                // In "48:07.5N" the colon is at 2 and the dot at 5 with no second colon, so
                // minutes are decimal and valLen is 5. In "55:07:48N" the second colon is at 5
                // with no dot, so seconds follow and valLen is also 5.
                if (fullStopLoc >= 0 && (fullStopLoc < colonLoc2 || colonLoc2 < 0))
                {
                    valLen = fullStopLoc;
                    decimalMinutes = true;
                }
                else if (colonLoc2 >= 0)
                {
                    valLen = colonLoc2;
                    decimalMinutes = false;
                }
                else
                {
                    throw new FormatException("Format Fehler.");
                }

                // With one digit after valLen the hemisphere letter is two characters past it,
                // which is index 7 in "48:07.5N". In every other case the loop below scans
                // forward from there to the first N, S, E or W.
                char compassPoint1 = char.ToUpperInvariant(inputLine[valLen + 2]);
                int pnt;
                switch (compassPoint1)
                {
                    case 'N':
                    case 'S':
                    case 'W':
                    case 'E':
                        pnt = valLen + 2;
                        break;
                    default:
                        // For "55:07:48N" index 7 holds '8', so the scan moves on to the N at 8. A
                        // value without any hemisphere letter runs off the end of the string, and
                        // that exception is reported like any other parse error.
                        pnt = valLen + 2;
                        while (true)
                        {
                            char compassPoint2 = char.ToUpperInvariant(inputLine[pnt]);
                            if (compassPoint2 == 'N' || compassPoint2 == 'S' || compassPoint2 == 'W' || compassPoint2 == 'E')
                            {
                                break;
                            }

                            pnt++;
                        }

                        break;
                }

                // For " 48:07.5N" (one leading space) the letter is at 7 in the trimmed text, so
                // nextPosition is 7 + 1 + 1 = 9.
                nextPosition = pnt + 1 + stripLen;

                // Degrees must be a whole number.
                int valDegree = Convert.ToInt32(inputLine.Substring(0, colonLoc), CultureInfo.InvariantCulture);
                double minutes;
                if (decimalMinutes)
                {
                    // ddd:mm.mmm**
                    minutes = Convert.ToDouble(inputLine.Substring(colonLoc + 1, pnt - colonLoc - 1), CultureInfo.InvariantCulture);
                    // Minutes are accepted from 0 to 65 inclusive; anything outside that range
                    // throws.
                    if (minutes >= 0 && minutes <= 65)
                    {
                        outValue = valDegree + (minutes / 60.0);
                    }
                    else
                    {
                        throw new FormatException("Format Fehler.");
                    }
                }
                else
                {
                    // ddd:mm:ss**
                    minutes = Convert.ToDouble(inputLine.Substring(colonLoc + 1, valLen - colonLoc - 1), CultureInfo.InvariantCulture);
                    // "55:07:48N" gives minutes 07 and seconds 48, so the value is 55 + 7 / 60 +
                    // 48 / 3600 ≈ 55.1300. Both parts must lie in 0 to 65.
                    double seconds = Convert.ToDouble(inputLine.Substring(valLen + 1, pnt - valLen - 1), CultureInfo.InvariantCulture);
                    if (minutes >= 0 && minutes <= 65 && seconds >= 0 && seconds <= 65)
                    {
                        outValue = valDegree + (minutes / 60.0) + (seconds / 3600.0);
                    }
                    else
                    {
                        throw new FormatException("Format Fehler.");
                    }
                }

                // The sign comes only from the letter, in either case. "W" and "S" make the value
                // negative; "N" and "E" leave it positive.
                char direction = char.ToUpperInvariant(inputLine.Substring(pnt).Trim()[0]);
                if (direction == 'W' || direction == 'S')
                {
                    outValue = -1.0 * outValue;
                }
            }
            catch
            {
                outValue = 10000d;
                // The original exception propagates to OpenAirKmlConvertThread's catch, which
                // reports the file and line.
                throw;
            }

            return outValue;
        } // internal static double OpenAirCoordinate(string inputLine, ref int nextPosition)
    }
}
