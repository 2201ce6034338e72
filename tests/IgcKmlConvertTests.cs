/*
 * Checks the IGC-to-KMZ conversion end to end: each test writes an IGC file into a temporary
 * folder, sets up an IgcKmlConvert the way the converter form would, runs its conversion thread
 * method on the test thread and then reads back the returned status and the KMZ written beside the
 * input. FlightLines supplies the shared flight, and Convert supplies the shared setup. One test
 * covers ExportLine directly under a German culture. The other tests cover a parse error reported
 * through FormAnswer and a cancel made on the progress window before the run starts.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Igc2GoogleEarth.Tests
{
    public class IgcKmlConvertTests
    {
        private static string[] FlightLines()
        {
            var lines = new System.Collections.Generic.List<string>
            {
                "AXXXTEST",
                "HFDTE150826",
                "HFPLTPILOT:Max Mustermann",
                "HFGTYGLIDERTYPE:ASK 21",
                "I013638FXA",
                "C150826090000150826000101",
                "C4800000N01100000ETakeoff",
                "C4801000N01101000EStart",
                "C4805000N01105000ETurnpoint",
                "C4802000N01102000EFinish",
                "C4800000N01100000ELanding",
            };

            // A dozen fixes, five seconds apart, climbing 10 m each; GPS altitude is 50 m above
            // pressure altitude.
            for (int i = 0; i < 12; i++)
            {
                // Fix i is timed at 10:00:(i*5) and placed at 48°(i*0.1)' N and 011°(i*0.1)' E,
                // since both minute fields take i*100 thousandths. It has pressure altitude
                // 1000+i*10, GPS altitude 1050+i*10 and FXA 10+i. For i = 1 this gives time
                // 10:00:05, GPS altitude 1060 and FXA 011.
                lines.Add(string.Format("B1000{0:00}48{1:00000}N011{1:00000}EA{2:00000}{3:00000}{4:000}", i * 5, i * 100, 1000 + i * 10, 1050 + i * 10, 10 + i));
            }

            return lines.ToArray();
        }

        /// <summary>
        /// Sets the converter up as IgcKmlConverter does and runs its conversion thread on this
        /// thread; returns the conversion state.
        /// </summary>
        private static string Convert(string inputFile, FormProgress formInfo)
        {
            Program.MainForm = new FormMain();
            using (var converter = new IgcKmlConvert())
            {
                Fields.Set(converter, "inputFile", inputFile);
                Fields.Set(converter, "formInfo", formInfo);
                // KML writes colours as aabbggrr with full opacity, so this Win32 red comes back
                // as ff0000ff in the FlightLine style.
                Fields.Set(converter, "flightColor", ColorTranslator.ToWin32(Color.Red));
                Fields.Set(converter, "gliderDisplay", "Glider");
                Fields.Set(converter, "gliderScale", 2.5);
                Fields.Set(converter, "tourRange", 300);
                Fields.Set(converter, "tourTilt", 60);
                Fields.Set(converter, "altitudeCorrection", 0);
                // The thread method runs synchronously here, so convertStatus is final when it is
                // read on the next line.
                Fields.Invoke(converter, "IgcKmlFileConvertThread");
                return Fields.Get(converter, "convertStatus").ToString();
            }
        }

        [Fact]
        public void ConvertsAnIgcFileIntoAKmzBesideIt()
        {
            using (var folder = new TempFolder())
            {
                string status = Convert(folder.Write("flight.igc", FlightLines()), new FormProgress("IGC->KML Konvertierung", "Beginn der Konvertierung", 1));

                Assert.Equal("OK", status);
                var kmz = new Kmz(Path.Combine(folder.Path, "flight.kmz"));
                // An ordinal sort makes the uppercase model names come before flight.kml, whatever
                // order the entries have in the archive.
                Assert.Equal(new[] { "Glider.dae", "Glider.png", "flight.kml" }, kmz.Entries.OrderBy(e => e, System.StringComparer.Ordinal).ToArray());
                Assert.Equal("ff0000ff", kmz.Text("//k:Style[@id='FlightLine']/k:LineStyle/k:color"));

                // Lines: every fix but the last, at the regression altitude (GPS = pressure + 50).
                string[] flight = kmz.Coordinates("//k:Placemark[k:name='Flug']//k:coordinates");
                // Of the twelve fixes, eleven show up in the line, the track and the tour.
                Assert.Equal(11, flight.Length);
                // Coordinates are longitude, latitude, altitude: the first fix at 11°, 48° and its
                // GPS altitude of 1050, not the pressure altitude of 1000.
                Assert.Equal("11,48,1050", flight[0]);
                Assert.Equal("1", kmz.Text("//k:Placemark[k:name='Gardine']/k:LineString/k:extrude"));
                Assert.Equal(11, kmz.Coordinates("//k:Placemark[k:name='Gardine']//k:coordinates").Length);
                Assert.Equal("relativeToGround", kmz.Text("//k:Placemark[k:name='Bodenlinie']/k:LineString/k:altitudeMode"));
                // The ground line carries the same point 10 m above the ground.
                Assert.Equal("11,48,10", kmz.Coordinates("//k:Placemark[k:name='Bodenlinie']//k:coordinates")[0]);

                // 3D track: one when, coord, angles and extension value per point, then model and data.
                var track = kmz.One("//k:Placemark[k:name='flight']/gx:MultiTrack/gx:Track");
                Assert.Equal("#sTrack", kmz.Text("//k:Placemark[k:name='flight']/k:styleUrl"));
                // Child order is fixed: altitudeMode first, then every when, every gx:coord and
                // every gx:angles in blocks, and the model and extended data last.
                Assert.Equal(
                    new[] { "altitudeMode" }.Concat(Enumerable.Repeat("when", 11)).Concat(Enumerable.Repeat("gx:coord", 11)).Concat(Enumerable.Repeat("gx:angles", 11)).Concat(new[] { "Model", "ExtendedData" }),
                    track.ChildNodes.Cast<System.Xml.XmlNode>().Select(n => n.Name));
                // The HFDTE day combined with the first fix time, written in UTC with a trailing
                // Z.
                Assert.Equal("2026-08-15T10:00:00Z", track.SelectSingleNode("k:when", kmz.Names).InnerText);
                Assert.Equal("11 48 1050", track.SelectSingleNode("gx:coord", kmz.Names).InnerText);
                Assert.Equal("Glider.dae", track.SelectSingleNode("k:Model/k:Link/k:href", kmz.Names).InnerText);
                // The glider scale set in Convert is written unchanged, with an invariant decimal
                // point.
                Assert.Equal("2.5", track.SelectSingleNode("k:Model/k:Scale/k:x", kmz.Names).InnerText);
                Assert.Equal("GpsAcc.", kmz.Text("//k:Schema/gx:SimpleArrayField[@name='FXA']/k:displayName"));
                var values = track.SelectNodes("k:ExtendedData/k:SchemaData/gx:SimpleArrayData[@name='FXA']/gx:value", kmz.Names);
                Assert.Equal(11, values.Count);
                // The first value is 11, which is the FXA of fix i = 1, with the unit added.
                Assert.Equal("11 m", values[0].InnerText);

                // Tour: one FlyTo per track point, timed by the fixes.
                var flyTo = kmz.All("//gx:Tour[k:name='Flugtour']/gx:Playlist/gx:FlyTo");
                Assert.Equal(11, flyTo.Count);
                // The second FlyTo lasts the 5 seconds between its fix and the one before it.
                // Range and tilt repeat the tourRange and tourTilt values set in Convert.
                Assert.Equal("5", flyTo[1].SelectSingleNode("gx:duration", kmz.Names).InnerText);
                Assert.Equal("300", flyTo[1].SelectSingleNode("k:LookAt/k:range", kmz.Names).InnerText);
                Assert.Equal("60", flyTo[1].SelectSingleNode("k:LookAt/k:tilt", kmz.Names).InnerText);

                // Task: takeoff and landing as points, the course line from start to finish.
                Assert.Equal(
                    new[] { "Abflug", "Start", "WP 1", "Ende", "Ankunft" },
                    kmz.All("//k:Folder[k:name='Task']/k:Placemark[k:styleUrl='#msn_sTask']/k:name").Cast<System.Xml.XmlNode>().Select(n => n.InnerText));
                // The course line joins only start, turnpoint and finish, which gives three
                // points. Takeoff and landing appear only as placemarks.
                Assert.Equal(3, kmz.Coordinates("//k:Folder[k:name='Task']/k:Placemark[k:name='Aufgabe']//k:coordinates").Length);

                // Fix placemarks every 30 seconds, with altitudes and extension value.
                var points = kmz.All("//k:Folder[k:name='Punkte']/k:Placemark");
                // Only two fix placemarks are written, at 10:00:05 and 10:00:40. The first
                // description shows the FXA of that fix under the GpsAcc. label.
                Assert.Equal(new[] { "10:00:05", "10:00:40" }, points.Cast<System.Xml.XmlNode>().Select(n => n.SelectSingleNode("k:name", kmz.Names).InnerText));
                Assert.Contains("GpsAcc.: 11 m", points[0].SelectSingleNode("k:description", kmz.Names).InnerText);

                Assert.Contains("Max Mustermann", kmz.Text("/k:kml/k:Document/k:description"));
            }
        }

        [Fact]
        public void AFixFlownDueNorthIsKeptAndAClimbRaisesTheNose()
        {
            using (var folder = new TempFolder())
            {
                // Three fixes due north, 185 m apart, climbing 10 m each.
                string status = Convert(
                    folder.Write("north.igc", "HFDTE150826", "B1000004800000N01100000EA0100001050", "B1000054800100N01100000EA0101001060", "B1000104800200N01100000EA0102001070"),
                    new FormProgress("IGC->KML Konvertierung", "Beginn der Konvertierung", 1));

                Assert.Equal("OK", status);
                var kmz = new Kmz(Path.Combine(folder.Path, "north.kmz"));
                // The second fix lies 0.1 minute north, 0.1/60 = 0.00166666666666667 degrees, so
                // the latitude becomes 48.0016666666667. Three fixes give two line points.
                Assert.Equal(new[] { "11,48,1050", "11,48.0016666666667,1060" }, kmz.Coordinates("//k:Placemark[k:name='Flug']//k:coordinates"));
                // KML angles are heading, tilt, roll. Due north gives heading 0. A 10 m climb over
                // about 185 m gives atan(10/185) ≈ 3.1°, which shows as tilt 3.
                Assert.Equal(new[] { "0 3 0", "0 3 0" }, kmz.All("//gx:Track/gx:angles").Cast<System.Xml.XmlNode>().Select(n => n.InnerText));
            }
        }

        [Fact]
        public void LineHeightsKeepTheirDecimalPointUnderAGermanCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, which would collide with the commas
            // between coordinate values. The old culture is put back in finally so that later
            // tests on this thread are not affected.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var kmlFile = new KmlDocument("line");
                var line = new ExportLine(kmlFile, kmlFile.DocumentElement, true, "Bodenlinie", "GroundLine", "relativeToGround", "0");
                // AddPoint takes altitude, latitude and longitude, and the output is longitude,
                // latitude, altitude, each point on its own line.
                line.AddPoint(10.5, 48.5, 11.25);
                line.Finish();

                Assert.Equal("\n11.25,48.5,10.5\n", kmlFile.DocumentElement.GetElementsByTagName("coordinates")[0].InnerText);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ALineThatFailsToParseEndsInAnErrorNamingFileAndLine()
        {
            using (var folder = new TempFolder())
            using (var answer = new FormAnswer())
            {
                string[] lines = FlightLines();
                lines[13] = "B1000104800200N01100200EA01020XXXXX012";

                string status = Convert(folder.Write("broken.igc", lines), new FormProgress("IGC->KML Konvertierung", "Beginn der Konvertierung", 1));

                Assert.Equal("Abort", status);
                // FormAnswer collects the message box text. The file is named without its folder
                // or extension.
                Assert.Equal(new[] { "Konvertierungsfehler:\nDatei: broken\nZeile: 14" }, answer.Texts);
            }
        }

        [Fact]
        public void TheCancelButtonOfTheProgressWindowAbortsTheConversion()
        {
            using (var folder = new TempFolder())
            using (var formInfo = new FormProgress("IGC->KML Konvertierung", "Beginn der Konvertierung", 1))
            {
                // The window must be shown for PerformClick to take effect. The cancel is
                // therefore already recorded when the conversion starts, and it ends in Abort.
                formInfo.Show();
                ((Button)formInfo.Controls["buttonCancel"]).PerformClick();

                Assert.Equal("Abort", Convert(folder.Write("flight.igc", FlightLines()), formInfo));
            }
        }
    }
}
