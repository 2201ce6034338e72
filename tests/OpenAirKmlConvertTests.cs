/*
 * Checks the OpenAir-to-KMZ conversion: each test writes OpenAir text files, points the
 * converter's open and save dialogs at them, runs OpenAirKmlConvertThread on the test thread and
 * compares the captured message box texts and the resulting KMZ. The main test traces polygon,
 * circle and two kinds of arc through altitudes, styles, point counts and geometry, using
 * EarthCalculation to measure distances and courses. Other tests cover an unknown height form, a
 * malformed coordinate, coordinate parsing on its own and a cancel made before the run.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Igc2GoogleEarth.Tests
{
    public class OpenAirKmlConvertTests
    {
        /// <summary>
        /// Sets the converter up as OpenAirKmlConverter does after its two file dialogs, with a
        /// threshold of 10000 ft, and runs its conversion thread on this thread; returns the
        /// texts of the message boxes it showed.
        /// </summary>
        private static string[] Convert(string kmzFile, FormProgress formInfo, params string[] openAirFiles)
        {
            Program.MainForm = new FormMain();
            using (var converter = new OpenAirKmlConvert())
            using (var answer = new FormAnswer())
            {
                // 10000 ft times OpenAirKmlConvert.Fuss gives 3048 m. Layers at or above this
                // threshold get the outline style, which ends in _N.
                Fields.Set(converter, "transparentAltitudeThreshold", (int)Math.Round(10000 * OpenAirKmlConvert.Fuss));
                // The file names go straight into the open dialog's field, so no dialog is shown.
                Fields.Set(Fields.Get(converter, "openFile"), "fileNames", openAirFiles);
                ((SaveFileDialog)Fields.Get(converter, "saveFile")).FileName = kmzFile;
                // A null formInfo gets a fresh progress window, so the conversion is not
                // cancelled.
                Fields.Set(converter, "formInfo", formInfo ?? new FormProgress("OpenAir->KML Konvertierung", "Beginn der Konvertierung", 1));
                converter.OpenAirKmlConvertThread();
                return answer.Texts;
            }
        }

        /// <summary>
        /// Splits a KML "lon,lat,alt" string into numbers with the invariant culture. Callers pass
        /// p[1] as latitude and p[0] as longitude.
        /// </summary>
        private static double[] Point(string coordinate)
        {
            return coordinate.Split(',').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        [Fact]
        public void ConvertsTwoOpenAirFilesIntoOneKmz()
        {
            using (var folder = new TempFolder())
            {
                // The first file has 23 lines, including a comment line and a blank line. The
                // second file has 6, which gives the 29 in the summary message.
                string first = folder.Write(
                    "first.txt",
                    "* Polygon, circle and arc",
                    "AC R",
                    "AN Sperrgebiet",
                    "AL GND",
                    "AH 2000ft AMSL",
                    "DP 48:00:00N 011:00:00E",
                    "DP 48:10:00N 011:00:00E",
                    "DP 48:10:00N 011:10:00E",
                    "DP 48:00:00N 011:10:00E",
                    string.Empty,
                    "AC D",
                    "AN Kreis",
                    "AL 1500 M",
                    "AH FL95",
                    "V X=48:30:00N 011:30:00E",
                    "DC 5",
                    "AC C",
                    "AN Bogen",
                    "AL 1000ft AGL",
                    "AH UNL",
                    "V X=47:30:00N 010:30:00E",
                    "V D=-",
                    "DA 10,90,0");
                string second = folder.Write(
                    "second.txt",
                    "AC Q",
                    "AN Gefahr",
                    "AL FL100",
                    "AH FL120",
                    "V X=46:00:00N 009:00:00E",
                    "DB 46:05:00N 009:00:00E, 46:00:00N 009:07:11E");
                string kmzFile = Path.Combine(folder.Path, "airspace.kmz");

                string[] messages = Convert(kmzFile, null, first, second);

                Assert.Equal(new[] { "2 Dateien mit 29 Zeilen konvertiert.\n\nDatei in Google Earth öffnen?\n" }, messages);
                var kmz = new Kmz(kmzFile);
                // All fourteen category folders are written in this fixed order, even those that
                // stay empty.
                Assert.Equal(
                    new[] { "Beschränkungsgebiete", "Gefahrengebiete", "Klasse A", "Klasse B", "Klasse C", "Klasse D", "Klasse E", "Klasse F", "Segelflugbeschränkungsgebiet", "Kontrollzone", "Segelflugsektor", "Transponderzone", "Fluginformationszone", "Andere" },
                    kmz.All("/k:kml/k:Document/k:Folder/k:name").Cast<XmlNode>().Select(n => n.InnerText));
                Assert.Equal("Lufträume von:\nfirst\nsecond", kmz.Text("/k:kml/k:Document/k:description"));

                // DP polygon: floor clamped to ground and drawn as outline, four walls.
                const string Restricted = "//k:Folder[k:name='Beschränkungsgebiete']/k:Folder[k:name='Sperrgebiet']";
                // The description keeps the raw AC, AL and AH values.
                Assert.Equal("Typ: R\nvon: GND\nbis: 2000ft AMSL", kmz.Text(Restricted + "/k:description"));
                // GND becomes a 0 m floor, clamped to the ground and drawn as an outline. The 2000
                // ft ceiling becomes 610 m and keeps the filled style, since it lies below 3048 m.
                Assert.Equal("#AsR_N", kmz.Text(Restricted + "/k:Placemark[k:name='Unten: 0 m Grund']/k:styleUrl"));
                Assert.Equal("clampToGround", kmz.Text(Restricted + "/k:Placemark[k:name='Unten: 0 m Grund']//k:altitudeMode"));
                // The four DP points come back in file order at 610 m, and the first point is
                // repeated to close the ring. Ten minutes of arc is 10/60 = 0.1666666666667
                // degrees.
                Assert.Equal(
                    new[] { "11,48,610", "11,48.1666666666667,610", "11.1666666666667,48.1666666666667,610", "11.1666666666667,48,610", "11,48,610" },
                    kmz.Coordinates(Restricted + "/k:Placemark[k:name='Oben: 610 MSL']//k:coordinates"));
                Assert.Equal("#AsR", kmz.Text(Restricted + "/k:Placemark[k:name='Oben: 610 MSL']/k:styleUrl"));
                const string Walls = Restricted + "/k:Placemark[k:name='Seite']/k:MultiGeometry/k:Polygon";
                Assert.Equal(4, kmz.All(Walls).Count);
                // The first wall runs from the first to the second DP point, going from 0 m up to
                // 610 m and back down.
                Assert.Equal(new[] { "11,48,0", "11,48,610", "11,48.1666666666667,610", "11,48.1666666666667,0", "11,48,0" }, kmz.Coordinates("(" + Walls + ")[1]//k:coordinates"));
                // The name label sits 1 m above the 610 m ceiling.
                Assert.Equal("11,48,611", kmz.Text(Restricted + "/k:Placemark[k:name='Sperrgebiet']/k:Point/k:coordinates"));

                // DC circle: 73 points 5 NM around the centre, the last on the first, 72 walls.
                const string Circle = "//k:Folder[k:name='Klasse D']/k:Folder[k:name='Kreis']";
                string[] circle = kmz.Coordinates(Circle + "/k:Placemark[k:name='Unten: 1500 MSL']//k:coordinates");
                // A full circle in 5° steps needs 72 points, plus one more that closes the ring on
                // the first.
                Assert.Equal(73, circle.Length);
                Assert.Equal(circle[0], circle[72]);
                // Every point lies exactly 5 NM from the V X centre, to three decimals of a metre.
                Assert.All(circle.Select(Point), p => Assert.Equal(5 * OpenAirKmlConvert.NMile, EarthCalculation.GreatCircleDistance(48.5, 11.5, p[1], p[0]), 3));
                // FL95 gives 9500 ft × 0.3048 = 2895.6 m, which rounds to 2896.
                Assert.Equal("absolute", kmz.Text(Circle + "/k:Placemark[k:name='Oben: 2896 MSL']//k:altitudeMode"));
                Assert.Equal(72, kmz.All(Circle + "/k:Placemark[k:name='Seite']/k:MultiGeometry/k:Polygon").Count);

                // DA arc after V D=-: from 90 down to 0 degrees, 10 NM; floor above ground, ceiling UNL.
                const string Arc = "//k:Folder[k:name='Klasse C']/k:Folder[k:name='Bogen']";
                // 1000 ft AGL gives 304.8 m, which rounds to 305 m and is set relative to the
                // ground. UNL is drawn at 7000 m.
                Assert.Equal("relativeToGround", kmz.Text(Arc + "/k:Placemark[k:name='Unten: 305 m Grund']//k:altitudeMode"));
                string[] arc = kmz.Coordinates(Arc + "/k:Placemark[k:name='Oben: 7000 MSL']//k:coordinates");
                // Steps at 90, 85 … 5 give 18 points. Index 18 is the end point at 0°, and the
                // last index closes the ring.
                Assert.Equal(20, arc.Length); // 90 to 5 in 18 steps, the end point, and the closing point.
                double[] arcStart = Point(arc[0]), arcEnd = Point(arc[18]);
                Assert.Equal(90.0, EarthCalculation.Course(47.5, 10.5, arcStart[1], arcStart[0]), 6);
                Assert.Equal(0.0, EarthCalculation.Course(47.5, 10.5, arcEnd[1], arcEnd[0]), 6);
                Assert.Equal(10 * OpenAirKmlConvert.NMile, EarthCalculation.GreatCircleDistance(47.5, 10.5, arcEnd[1], arcEnd[0]), 3);
                Assert.Equal(7000.0, arcStart[2]);
                // An AGL floor adds a separate wall placemark under this name.
                Assert.NotNull(kmz.One(Arc + "/k:Placemark[k:name='Seite-unten ungenau']"));

                // DB arc from the second file: starts and ends on its two points; floor FL100 is at
                // the threshold, so floor and ceiling are outlines.
                const string Danger = "//k:Folder[k:name='Gefahrengebiete']/k:Folder[k:name='Gefahr']";
                string[] db = kmz.Coordinates(Danger + "/k:Placemark[k:name='Unten: 3048 MSL']//k:coordinates");
                // 46:05:00N gives 46 + 5/60, and 009:07:11E gives 9 + 7/60 + 11/3600 =
                // 9.11972222222222. The DB arc begins on its first point and ends on its second,
                // before the closing point.
                Assert.Equal("9,46.0833333333333,3048", db[0]);
                Assert.Equal("9.11972222222222,46,3048", db[db.Length - 2]);
                Assert.Equal(db[0], db[db.Length - 1]);
                Assert.Equal(20, db.Length);
                // FL100 = 3048 m equals the threshold, and FL120 gives 3657.6 m, which rounds to
                // 3658. Both are at or above the threshold, so both use the _N style.
                Assert.Equal("#AsQ_N", kmz.Text(Danger + "/k:Placemark[k:name='Unten: 3048 MSL']/k:styleUrl"));
                Assert.Equal("#AsQ_N", kmz.Text(Danger + "/k:Placemark[k:name='Oben: 3658 MSL']/k:styleUrl"));
            }
        }

        [Fact]
        public void AnUnknownHeightFormWarnsAndTheConversionGoesOn()
        {
            using (var folder = new TempFolder())
            {
                string file = folder.Write("odd.txt", "AC E", "AN Unbekannte Höhe", "AL 3000 XYZ", "AH FL75", "DP 48:00:00N 011:00:00E", "DP 48:10:00N 011:00:00E", "DP 48:10:00N 011:10:00E");
                string kmzFile = Path.Combine(folder.Path, "odd.kmz");

                string[] messages = Convert(kmzFile, null, file);

                // The warning names the 1-based line and the conversion goes on. 914 equals 3000 ×
                // 0.3048 = 914.4, rounded.
                Assert.Equal(new[] { "Höhenmode-Format unerwartet: 3000 XYZ\nZeile: 3", "7 Zeilen konvertiert.\n\nDatei in Google Earth öffnen?\n" }, messages);
                Assert.Equal("#AsE", new Kmz(kmzFile).Text("//k:Folder[k:name='Klasse E']/k:Folder[k:name='Unbekannte Höhe']/k:Placemark[k:name='Unten: 914 MSL']/k:styleUrl"));
            }
        }

        [Fact]
        public void AMalformedCoordinateEndsInAnErrorNamingFileAndLine()
        {
            using (var folder = new TempFolder())
            {
                // The second DP has a letter O in its minutes field.
                string file = folder.Write("broken.txt", "AC R", "AN Kaputt", "AL GND", "AH FL75", "DP 48:00:00N 011:00:00E", "DP 48:1O:00N 011:00:00E");
                string kmzFile = Path.Combine(folder.Path, "broken.kmz");

                string[] messages = Convert(kmzFile, null, file);

                // Unlike the IGC converter, this error names the full path. The abort message
                // follows it, and no KMZ is written.
                Assert.Equal(new[] { "Konvertierungsfehler:\nDatei: " + file + "\nZeile: 6", "Konvertierung abgebrochen.\n" }, messages);
                Assert.False(File.Exists(kmzFile));
            }
        }

        [Fact]
        public void CoordinatesWithOneDigitAfterTheMinutesAreRead()
        {
            int nextPosition = 0;

            // 07.5 is read as decimal minutes, and the single-digit seconds field 5 as 5/3600.
            // Each call leaves nextPosition just past the hemisphere letter: at 8 and then at 9,
            // which are the lengths of the two strings.
            Assert.Equal(48 + (7.5 / 60), OpenAirKmlConvert.OpenAirCoordinate("48:07.5N 011:30:5E", ref nextPosition), 12);
            Assert.Equal(8, nextPosition);
            Assert.Equal(11 + (30 / 60.0) + (5 / 3600.0), OpenAirKmlConvert.OpenAirCoordinate("011:30:5E", ref nextPosition), 12);
            Assert.Equal(9, nextPosition);
        }

        [Fact]
        public void TheCancelButtonOfTheProgressWindowAbortsTheConversion()
        {
            using (var folder = new TempFolder())
            using (var formInfo = new FormProgress("OpenAir->KML Konvertierung", "Beginn der Konvertierung", 1))
            {
                string file = folder.Write("cancel.txt", "AC R", "AN Abbruch", "AL GND", "AH FL75", "DP 48:00:00N 011:00:00E");
                formInfo.Show();
                ((Button)formInfo.Controls["buttonCancel"]).PerformClick();

                // The cancel made before the run leaves only the abort message. No summary or open
                // question follows it.
                Assert.Equal(new[] { "Konvertierung abgebrochen.\n" }, Convert(Path.Combine(folder.Path, "cancel.kmz"), formInfo, file));
            }
        }
    }
}
