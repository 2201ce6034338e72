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

namespace Igc2GoogleEarth
{
	/// <summary>
	/// Convert one or more IGC files to KML format
	/// </summary>
	public class IgcKmlConvert : IDisposable
	{
		internal const string PrefixGliderList = "IGC"; // Zip file prefix

		internal const string StyleTask = "sTask"; // Sequence of waypoint turn points
		internal const string StyleFlightLine = "FlightLine"; // Altitude aware lines from point to point
		private const string StylePoint = "sPoint"; // IGC B records and task waypoints
		private const string StyleTrack = "sTrack"; // Track model, displays glider 3D shape
		private const string StyleFenceLine = "FenceLine"; // Drape line to ground level
		private const string StyleGroundLine = "GroundLine"; // Ground level line
		private const string PinTask = "http://maps.google.com/mapfiles/kml/pushpin/wht-pushpin.png";
		private const string PinPoint = "http://maps.google.com/mapfiles/kml/shapes/shaded_dot.png";
		private const string PinTrack = "Glider.png";

		private const int PointInterval = 30; // seconds

		private struct TrackPoint
		{
			internal double Latitude; // degrees
			internal double Longitude; // degrees
			internal int Altitude; // meters
			internal int AltitudePressure; // meters
			internal int AltitudeGps; // meters
			internal double Heading; // degrees
			internal DateTime FixTime;
		}

		private enum ConversionState
		{
			OK = 0, // Conversion finished
			Abort // Conversion aborted
		}

		private AutoResetEvent formReady = new AutoResetEvent(false); // Progress form dialog started
		private OpenFileDialog openFile = new OpenFileDialog();
		private FormProgress formInfo; // Conversion progress indicator
		private KmlDocument kmlFile; // Exported XML file
		private int flightColor;
		private string gliderDisplay;
		private double gliderScale;
		private int tourRange;
		private int tourTilt;
		private int altitudeCorrection;
		private ExportLine flightLine;
		private ExportLine groundLine;
		private ExportLine fenceLine;
		private ExportTrack flightTrack; // Track display
		private ExportTour flightTour; // Tour animation
		private ConversionState convertStatus; // Application conversion status
		private string inputFile;
		private int fixCount; // Number of IGC B records
		private bool isDisposed;

		/// <summary>
		/// Destructor
		/// </summary>
		~IgcKmlConvert()
		{
			Dispose(false);
		}

		/// <summary>
		/// Do finalization - called by Dispose() or destructor
		/// </summary>
		/// <param name="disposing">True=released by Dispose(); false=called by destructor</param>
		protected virtual void Dispose(bool disposing)
		{
			// The finalizer path only sets the flag. The managed members may already have been
			// finalized, so they are released only from Dispose().
			if (isDisposed == false)
			{
				// Called by Dispose() - safe to release these objects
				if (disposing)
				{
					if (openFile != null)
					{
						openFile.Dispose();
						openFile = null;
					}

					if (formReady != null)
					{
						formReady.Close();
						formReady = null;
					}

					if (formInfo != null)
					{
						// FormProgress
						formInfo.Close();
						formInfo = null;
					}
				}

				isDisposed = true;
			}
		}

		/// <summary>
		/// Release unmanaged resources
		/// </summary>
		public void Dispose()
		{
			// Clean up unmanaged resources
			Dispose(true);
			// Prevent finalize() from being called
			GC.SuppressFinalize(this);
		}

		private void OpenFile_HelpRequested(object sender, EventArgs e)
		{
			Help.ShowHelp(Program.MainForm, FormMain.HelpFileName, "dialogfenster.htm#id_2");
		}

		internal void IgcKmlConverter(int flightColorParameter, string gliderDisplayParameter, double gliderScaleParameter, int tourRangeParameter, int tourTiltParameter, int altitudeCorrectionParameter)
		{
			int convertCount;

			convertCount = 0; // Count completed conversions
			flightColor = flightColorParameter; // Save parameters as global variables
			gliderDisplay = gliderDisplayParameter;
			gliderScale = gliderScaleParameter;
			tourRange = tourRangeParameter;
			tourTilt = tourTiltParameter;
			altitudeCorrection = altitudeCorrectionParameter;

			openFile.DefaultExt = "igc";
			openFile.Filter = "IGC-Dateien (*.igc)|*.igc|Alle Dateien (*.*)|*.*";
			openFile.Title = "IGC-Datei(en) öffnen";
			openFile.Multiselect = true;
			openFile.ShowHelp = true;
			openFile.HelpRequest += OpenFile_HelpRequested;

			// Show open file dialog
			DialogResult response = openFile.ShowDialog();
			if (response != DialogResult.OK)
			{
				return;
			}

			// Open the progress window and start thread
			WorkerThread formThread;
			WorkerThread convertThread;

			formThread = new WorkerThread("Progress form thread", ThreadPriority.AboveNormal, FormDialog);
			formThread.Start(); // Start dialog thread, move progress form into focus

			// The convert thread writes to formInfo straight away, so it must not start before the
			// form thread has created the form.
			formReady.WaitOne(); // Wait for formInfo to exist

			foreach (string currentFile in openFile.FileNames)
			{
				// Process all selected files
				inputFile = currentFile; // File to convert
				convertThread = new WorkerThread("Convert thread", ThreadPriority.Normal, IgcKmlFileConvertThread);
				convertThread.Start(); // Start IGC to KML conversion thread
				// Files are converted one at a time because inputFile, kmlFile and the export
				// objects are shared fields of this instance.
				convertThread.Join(); // Wait for conversion(s) to finish

				// An aborted or failed file stops the loop, so the remaining selected files are
				// not converted.
				if (convertStatus != ConversionState.OK)
					break;

				convertCount++;
			}

			if (formInfo != null)
			{
				formInfo.Close();
				formInfo = null;
			}

			formThread.Join(); // Wait for formInfo to exit
			if (convertStatus == ConversionState.OK)
			{
				// Not aborted conversion
				if (convertCount > 1)
				{
					// Process all files
					MessageBox.Show(convertCount.ToString("#,##0", CultureInfo.CurrentCulture) + " Dateien mit " +
						fixCount.ToString("#,##0", CultureInfo.CurrentCulture) + " IGC-Fix Records konvertiert.\n", Program.MainForm.Text,
						MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				}
				else
				{
					// One file conversion
					response = MessageBox.Show(fixCount.ToString("#,##0", CultureInfo.CurrentCulture) + " IGC-Fix Records konvertiert.\n\n" +
						"Datei in Google Earth öffnen?\n", Program.MainForm.Text, MessageBoxButtons.YesNo,
						MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					if (response == DialogResult.Yes)
					{
						// Open merged file in Google Earth
						string igcFile = openFile.FileNames[0];
						// Only the first selected file is offered for opening. The KMZ sits next
						// to it and has the same base name.
						Process.Start(Path.GetDirectoryName(igcFile) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(igcFile) + KmlDocument.FileNameExtensionZip);
					}
				}
				return;
			}
			MessageBox.Show("Konvertierung abgebrochen.\n", Program.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
		}

		private void FormDialog()
		{
			// IGC to KML conversion progress form
			formInfo = new FormProgress("IGC->KML Konvertierung", "Beginn der Konvertierung", 1);
			formReady.Set(); // Current formInfo created, start new conversion thread
			formInfo.ShowDialog();
		}

		private void IgcKmlFileConvertThread()
		{
			// Used with relativeToGround, so the ground line sits 10 m above the terrain.
			const double GroundAltitude = 10.0;
			const double MinimumTurnDistance = 0.001;
			const double MinimumTurnAngle = 1.0; // degrees
			const double MinimumTurnRadius = 1.0;
			const double Gravity = 9.80665;
			string kmlPathName = null;	// KMZ file to create
			string inputLine;	// IGC file content line in memory
			long lineAccumulate = 0;	// Accumulated input characters
			long lineMark = 0;	// Characters last application progress update
			int lineCount = 0;	// Input line counter
			TrackPoint trackLast = new TrackPoint();	// Record from last valid IGC B record
			TrackPoint trackThis = new TrackPoint();	// Record from current IGC B record
			DateTime recordStart = new DateTime();	// First IGC B record timestamp
			DateTime flightDate = new DateTime();	// Flight date from header record
			DateTime pointNext = new DateTime();	// Next placemark timestamp
			double distance, verticalAngle;
			int gradient, bankAngle;
			string igcPilot = String.Empty; // Pilot name from IGC file
			string gliderType = String.Empty; // Glider type from IGC file
			string gliderId = String.Empty; // Glider ID from IGC file
			string competitionId = String.Empty; // Glider competition ID from IGC file
			string flightType = String.Empty; // Flight type from IGC file
			string placemarkDescription;
			bool firstRecord = true; // Valid IGC position available
			string flightColorHex, kmzFileName;
			int digitalExtensionCount = 0;
			int fixExtensionCount = 0;
			int index;
			IgcTask igcTask = null;
			List<IgcExtension> digitalExtension = new List<IgcExtension>();
			List<IgcExtension> fixExtension = new List<IgcExtension>();
			FileStream fileStream = null;
			StreamReader readStream = null;
			XmlElement igcFixFolder;

			convertStatus = ConversionState.OK; // Conversion IGC file into KML
			kmzFileName = Path.GetFileNameWithoutExtension(inputFile);
			kmlPathName = Path.GetDirectoryName(inputFile) + Path.DirectorySeparatorChar + kmzFileName + KmlDocument.FileNameExtension;

			try
			{
				// Sums for linear regression of pressure altitude (columns 25-29) to GPS altitude
				// (columns 30-34)
				double sumPressure, sumGps, sumPressure2, sumPressureGps, meanPressure, meanGps;
				int altitudeCount;
				double pressureAltitude, gpsAltitude;
				double altitudeSlope, altitudeOffset; // Pressure altitude to GPS altitude regression

				fileStream = File.Open(inputFile, FileMode.Open, FileAccess.Read);
				readStream = new StreamReader(fileStream, Encoding.GetEncoding(1252));
				formInfo.CommentText = "Datei " + Path.GetFileName(inputFile);
				formInfo.ProgressBarMaximum = (int)fileStream.Length;
				formInfo.ProgressBarValue = 0;

				// Output file name with path
				kmzFileName = Path.GetFileNameWithoutExtension(inputFile);
				kmlPathName = Path.GetDirectoryName(inputFile) + Path.DirectorySeparatorChar + kmzFileName;
				// Any KMZ left from an earlier run is removed before conversion starts.
				if (File.Exists(kmlPathName + KmlDocument.FileNameExtensionZip))
					File.Delete(kmlPathName + KmlDocument.FileNameExtensionZip);

				// Open XML output file
				kmlFile = new KmlDocument(kmzFileName);
				flightColorHex = flightColor.ToString("x6", CultureInfo.InvariantCulture);
				string kmlBackgroundColor = "ff" + flightColorHex;
				// KML colours are aabbggrr. The pilot colour is formatted as six hex digits, with
				// alpha ff for opaque styles and 00 for the fully transparent fence line colour.
				string kmlLineColor = "00" + flightColorHex;
				kmlFile.ExportPointStyle(StylePoint, PinPoint, kmlBackgroundColor, "ffffaa55", "0.4", "0.8", "0.4", "1", kmlBackgroundColor, "5", "7f7f7f7f", "1", "1"); // IGC B records and task waypoints
				kmlFile.ExportPointStyle(StyleTask, PinTask, kmlBackgroundColor, "ffffffff", "1", "1.3", "1", "1.3", kmlBackgroundColor, "5", "7f7f7f7f", "1", "1"); // Waypoint turn points
				kmlFile.ExportLinePolygonStyle(StyleFlightLine, kmlBackgroundColor, "2", "00000000", "1", "1"); // Flight lines colour selected by pilot
				kmlFile.ExportLinePolygonStyle(StyleFenceLine, kmlLineColor, "1", "7fffffff", "1", "1"); // Fence line colour selected by pilot
				kmlFile.ExportLinePolygonStyle(StyleGroundLine, "7fffffff", "2", "00000000", "1", "1"); // Ground line white
                kmlFile.ExportTrackStyle(StyleTrack, PinTrack, "0.2", kmlBackgroundColor, kmlBackgroundColor, "2", "00000000", "1", "1"); // Glider model
				flightLine = new ExportLine(kmlFile, kmlFile.DocumentElement, false, "Flug", StyleFlightLine, "absolute", "0");
				fenceLine = new ExportLine(kmlFile, kmlFile.DocumentElement, false, "Gardine", StyleFenceLine, "absolute", "1");
				groundLine = new ExportLine(kmlFile, kmlFile.DocumentElement, true, "Bodenlinie", StyleGroundLine, "relativeToGround", "0"); // No fill
				flightTrack = new ExportTrack(kmlFile, kmzFileName, "Flugaufzeichnung", StyleTrack, "absolute", gliderDisplay, gliderScale);
				flightTour = new ExportTour(kmlFile, "Flugtour", "Zum Abspielen", tourRange, tourTilt);
				igcTask = new IgcTask(kmlFile);
				igcFixFolder = kmlFile.KmlFile.CreateElement("Folder");
				kmlFile.DocumentElement.AppendChild(igcFixFolder);
				kmlFile.ExportElement(igcFixFolder, "name", "Punkte");

				// Sum pressure and GPS altitudes for linear regression (correction due to pilot specific altitude device calibration)
				meanPressure = meanGps = sumPressure = sumGps = sumPressure2 = sumPressureGps = 0;
				altitudeCount = 0;
				while (!readStream.EndOfStream && !formInfo.CancelPressed)
				{
					inputLine = readStream.ReadLine();
					lineCount++;
					if (inputLine.Trim().Length >= 34 && Char.ToUpperInvariant(inputLine[0]) == 'B' && Char.ToUpperInvariant(inputLine[24]) == 'A')
					{
						gpsAltitude = Convert.ToDouble(inputLine.Substring(30, 5), CultureInfo.InvariantCulture);
						// Fixes with a GPS altitude of zero or less are left out of the sums, so
						// they cannot pull the fit towards zero.
						if (gpsAltitude > 0.0)
						{
							pressureAltitude = Convert.ToDouble(inputLine.Substring(25, 5), CultureInfo.InvariantCulture);
							sumPressure += pressureAltitude;
							sumGps += gpsAltitude;
							sumPressure2 += pressureAltitude * pressureAltitude;
							sumPressureGps += pressureAltitude * gpsAltitude;
							altitudeCount++;
						}
					}
				}
				// At least two usable fixes are needed for a fit. Otherwise pressure altitude is
				// used unchanged apart from altitudeCorrection.
				if (altitudeCount > 1)
				{
					// Do linear regression
					meanPressure = sumPressure / altitudeCount;
					meanGps = sumGps / altitudeCount;
					double sdx = (sumPressure2 / altitudeCount) - (meanPressure * meanPressure);
					double sdxy = (sumPressureGps / altitudeCount) - (meanPressure * meanGps);
					// When every pressure altitude is equal, the variance is zero and the slope
					// would divide by zero. The identity mapping (slope 1, offset 0) is used
					// instead.
					if (sdx > 0.0)
					{
						// Least-squares fit of GPS altitude against pressure altitude. Example:
						// pressure 1000 and 2000 with GPS 1100 and 2100 give means 1500 and 1600,
						// sdx = 250000 and sdxy = 250000, so the slope is 1.0 and the offset is
						// 100.
						altitudeSlope = sdxy / sdx; // Change in GPS altitude per pressure altitude
						altitudeOffset = meanGps - altitudeSlope * meanPressure; // GPS altitude at zero pressure altitude
					}
					else
					{
						altitudeSlope = 1.0;
						altitudeOffset = 0.0;
					}
				}
				else
				{
					altitudeSlope = 1.0;
					altitudeOffset = 0.0;
				}

				// Process the IGC lines
				lineCount = 0;
				// Rewinding the FileStream alone is not enough, because the StreamReader still
				// holds buffered text from the end of the file and would report EndOfStream.
				// DiscardBufferedData makes the second pass start reading at the first line.
				fileStream.Position = 0; // Start of IGC file
				readStream.DiscardBufferedData();
				while (!readStream.EndOfStream && !formInfo.CancelPressed)
				{
					inputLine = readStream.ReadLine();
					lineCount++;
					// Windows-1252 is one byte per character, so counting characters plus two for
					// CRLF tracks the byte position used for ProgressBarMaximum.
					lineAccumulate += inputLine.Length + 2; // Allow for CRLF

					// Optional progress bar update
					if (lineAccumulate - lineMark > 10000)
					{
						lineMark = lineAccumulate;
						formInfo.ProgressBarValue = (int)lineAccumulate;
					}

					if (inputLine.Trim().Length > 0)
					{
						// Process current and ignore blank lines
						switch (Char.ToUpperInvariant(inputLine[0]))
						{
							case 'C':
								// Task identifier
								igcTask.AddLine(inputLine);
								break;

							case 'I':
								// Digital data records
								digitalExtensionCount = Convert.ToInt32(inputLine.Substring(1, 2), CultureInfo.InvariantCulture); // Expected extension count
								for (index = 0; index < digitalExtensionCount; index++)
								{
									digitalExtension.Add(new IgcExtension(kmlFile, flightTrack.XmlSchema, flightTrack.XmlSchemaData, inputLine.Substring(3 + index * 7, 7)));
								}
								break;

							case 'J':
								// Fix record extensions
								fixExtensionCount = Convert.ToInt32(inputLine.Substring(1, 2), CultureInfo.InvariantCulture); // Expected value in each K record
								for (index = 0; index < fixExtensionCount; index++)
								{
									fixExtension.Add(new IgcExtension(kmlFile, flightTrack.XmlSchema, flightTrack.XmlSchemaData, inputLine.Substring(3 + index * 7, 7)));
								}
								break;

							case 'K':
								// Fix extension
								for (index = 0; index < fixExtensionCount; index++)
								{
									// Every J extension receives the complete K line. The most
									// recent K line is what the next track values and placemarks
									// use.
									fixExtension[index].ExtensionValue = inputLine;
								}
								break;

							case 'B':
								// Fix record
								if (inputLine.Length >= 34 && Char.ToUpperInvariant(inputLine[24]) == 'A')
								{
									// Valid GPS position
									string pointName, userDefined;

									fixCount++;
									trackThis.FixTime = IgcAddTime(flightDate, inputLine.Substring(1)); // Flight date + B record time
									trackThis.Latitude = IgcLatitude(inputLine.Substring(7));
									trackThis.Longitude = IgcLongitude(inputLine.Substring(15));
									trackThis.AltitudePressure = Convert.ToInt32(inputLine.Substring(25, 5), CultureInfo.InvariantCulture); // Always pressure altitude (M)SL meters
									trackThis.AltitudeGps = Convert.ToInt32(inputLine.Substring(30, 5), CultureInfo.InvariantCulture); // Always GPS altitude (M)SL meters
									trackThis.Altitude = Convert.ToInt32(altitudeOffset + (altitudeSlope * trackThis.AltitudePressure)) + altitudeCorrection;

									// The first valid fix only seeds trackLast. Lines and track
									// points are emitted for the previous fix once a following fix
									// is accepted.
									if (!firstRecord && (trackLast.Latitude != trackThis.Latitude || trackLast.Longitude != trackThis.Longitude))
									{
										// This and last records valid
										// Add waypoint
										flightLine.AddPoint(trackLast.Altitude, trackLast.Latitude, trackLast.Longitude);
										fenceLine.AddPoint(trackLast.Altitude, trackLast.Latitude, trackLast.Longitude);
										groundLine.AddPoint(GroundAltitude, trackLast.Latitude, trackLast.Longitude);

										// Calculate vertical turn angle from last altitude [downward (-90)...upward (+90)]
										distance = EarthCalculation.GreatCircleDistance(trackLast.Latitude, trackLast.Longitude, trackThis.Latitude, trackThis.Longitude);
										if (distance > MinimumTurnDistance)
										{
											// Gradient = Atan(altitude change / horizontal distance)
											gradient = (int)Math.Round(Math.Atan((trackThis.Altitude - trackLast.Altitude) / distance) / EarthCalculation.DegreesToRadians);
										}
										else
										{
											if (trackLast.Altitude == trackThis.Altitude)
												gradient = 0;
											else
												gradient = trackLast.Altitude < trackThis.Altitude ? 90 : -90;
										}

										// Calculate course heading
										trackThis.Heading = EarthCalculation.Course(trackLast.Latitude, trackLast.Longitude, trackThis.Latitude, trackThis.Longitude);

										// Calculate difference between prevailing course and current course heading [0:ahead (0)...180:straight turn (+-180)...359:ahead (0)]
										verticalAngle = EarthCalculation.CourseDifference(trackThis.Heading, trackLast.Heading);
										int vaSign = Math.Sign(verticalAngle);
										// After this step, 180 means straight ahead and values
										// towards 0 mean a sharper reversal. The sign of the turn
										// is kept in vaSign.
										if (verticalAngle < 0.0)
										{
											// Nose left
											verticalAngle = 180.0 + verticalAngle;
										}
										else
										{
											// Nose right
											verticalAngle = 180.0 - verticalAngle;
										}
										if (distance > MinimumTurnDistance && verticalAngle >= MinimumTurnAngle)
										{
											// Moving in meters per second
											double speed = distance / (trackThis.FixTime - trackLast.FixTime).TotalSeconds;

											// Horizontal radius from speed, vertical angle and gravity in meters
											double radius = distance / (2.0 * Math.Cos(EarthCalculation.DegreesToRadians * verticalAngle / 2.0)); // Radius of vertical and horizontal forces at right angle to the glider
											// This is the radius of the arc through both fixes,
											// from the chord length and the change in heading.
											// Example: a 60 degree course change gives
											// verticalAngle 120 and cos(60) = 0.5, so the radius
											// equals the distance. Straight flight gives
											// verticalAngle 180, cos(90) = 0, and an unbounded
											// radius.
											if (radius > MinimumTurnRadius)
											{
												// speed * speed / (9.80665 * radius) = lift / gravity = tangent(angle to horizontal) = vertical angle
												bankAngle = vaSign * (int)Math.Round(Math.Atan(speed * speed / (Gravity * radius)) / EarthCalculation.DegreesToRadians);
											}
											else
											{
												// Very tight arcs are capped at 89 degrees instead
												// of evaluating the formula.
												bankAngle = vaSign * 89;
											}
										}
										else
										{
											bankAngle = 0;
										}

										// Track timestamp and position
										flightTrack.AddPoint(trackLast.Altitude, trackLast.Latitude, trackLast.Longitude, (int)Math.Round(trackThis.Heading), gradient, bankAngle, trackLast.FixTime);

										// Tour playback content
										flightTour.AddPoint(trackThis.Heading, trackLast.Latitude, trackLast.Longitude, trackLast.Altitude, trackLast.FixTime);

										// Update track extension values
										for (index = 0; index < digitalExtensionCount; index++)
										{
											// Each digital extension gets the whole B line before
											// AddTrackValue is called. Swapping these two loops
											// would store the previous fix's values.
											digitalExtension[index].ExtensionValue = inputLine;
										}

										for (index = 0; index < digitalExtensionCount; index++)
										{
											digitalExtension[index].AddTrackValue();
										}

										for (index = 0; index < fixExtensionCount; index++)
										{
											fixExtension[index].AddTrackValue();
										}

										// K record extension may occur at any time before, after or between B records, process after optional track update
										if (pointNext.AddSeconds(PointInterval) < trackThis.FixTime)
										{
											// Placemark every PointInterval seconds
											pointNext = trackThis.FixTime;
											placemarkDescription = kmzFileName;
											placemarkDescription += "\nDruck-Höhe: " + trackThis.AltitudePressure + " m";
											placemarkDescription += "\nGPS-Höhe: " + trackThis.AltitudeGps + " m";

											// Update K values
											for (index = 0; index < digitalExtensionCount; index++)
											{
												placemarkDescription += "\n" + digitalExtension[index].ExtensionValue;
											}

											// Display value from J record
											for (index = 0; index < fixExtensionCount; index++)
											{
												userDefined = fixExtension[index].ExtensionValue;
												if (userDefined.Length > 0)
												{
													placemarkDescription += "\n" + userDefined;
												}
											}

											// Normal flight path display
											pointName = trackThis.FixTime.ToString("T", CultureInfo.InvariantCulture);
											ExportPoint(igcFixFolder, pointName, StylePoint, placemarkDescription, trackThis.Altitude, trackThis.Latitude, trackThis.Longitude, trackThis.FixTime);
										}

										// Make this position last position
										trackLast.Latitude = trackThis.Latitude;
										trackLast.Longitude = trackThis.Longitude;
										trackLast.Heading = trackThis.Heading;
										trackLast.Altitude = trackThis.Altitude;
										trackLast.AltitudePressure = trackThis.AltitudePressure;
										trackLast.AltitudeGps = trackThis.AltitudeGps;
										trackLast.FixTime = trackThis.FixTime;
									}
									else if (firstRecord)
									{
										// Set initial position and last positon
										trackLast.Latitude = trackThis.Latitude;
										trackLast.Longitude = trackThis.Longitude;
										trackLast.Heading = trackThis.Heading;
										trackLast.Altitude = trackThis.Altitude;
										trackLast.AltitudePressure = trackThis.AltitudePressure;
										trackLast.AltitudeGps = trackThis.AltitudeGps;
										trackLast.FixTime = trackThis.FixTime;
										firstRecord = false;
										// The recording start shown in the document description is
										// the first valid fix, not the first B line.
										recordStart = trackThis.FixTime;
									}
								}
								break;

							case 'H':
								// Check header records
								switch (inputLine.Substring(0, 5).ToUpperInvariant())
								{
									case "HFDTE":
										// Header flight date
										flightDate = IgcDate(inputLine.Substring(5));
										break;

									case "HFPLT":
										// Header pilot
										igcPilot = inputLine.Substring(5).Trim();
										break;

									case "HFGTY":
										// Header glider type
										gliderType = inputLine.Substring(5).Trim();
										break;

									case "HFGID":
										// Header Registration
										gliderId = inputLine.Substring(5).Trim();
										break;

									case "HFCID":
										// Header competition
										competitionId = inputLine.Substring(5).Trim();
										break;

									case "HFFTY":
										// Header flight type
										flightType = inputLine.Substring(5).Trim();
										break;
								}
								break;
						}
					}
				}

				formInfo.ProgressBarValue = (int)lineAccumulate;
			}
			catch (Exception e)
			{
				convertStatus = ConversionState.Abort;
				// AbortException ends the conversion without a message. Any other error reports
				// the file and the line counter of the pass that was running.
				if ((e is AbortException) == false)
				{
					MessageBox.Show("Konvertierungsfehler:\nDatei: " + kmzFileName + "\nZeile: " + lineCount.ToString("#,##0", CultureInfo.CurrentCulture), Program.MainForm.Text,
						MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				}
			}
			finally
			{
				if (readStream != null)
					readStream.Close();
				if (fileStream != null)
					fileStream.Close();

				// Finish flight line
				if (flightLine != null)
					flightLine.Finish(); // Clear previous LineString

				// Finish fence line
				if (fenceLine != null)
					fenceLine.Finish(); // Clear previous LineString

				// Finish ground line
				if (groundLine != null)
					groundLine.Finish(); // Clear previous LineString

				// Finish track with <gx:MultiTrack>
				if (flightTrack != null)
					flightTrack.Finish();

				// Finish tour with <gx:Tour>
				if (flightTour != null)
					flightTour.Finish();

				// Finish extensions
				for (index = 0; index < digitalExtension.Count; index++)
				{
					digitalExtension[index].Finish();
					digitalExtension[index] = null;
				}
				for (index = 0; index < fixExtension.Count; index++)
				{
					fixExtension[index].Finish();
					fixExtension[index] = null;
				}

				// Output is written whenever a document was created, including after a cancel or
				// an error.
				if (kmlFile != null && kmlFile.DocumentElement != null)
				{
					// Don't save corrupt files
					string fileContent = "Aufzeichnung vom " + recordStart + " bis " + trackThis.FixTime + " UTC\n" + igcPilot + "\n" + gliderType + "\n" + gliderId + "\n" + competitionId + "\n" + flightType;
					kmlFile.ExportElement(kmlFile.DocumentElement, "description", fileContent); // Add flight recording description
					if (igcTask != null)
						igcTask.Finish(); // Clear task variables

					if (kmlPathName != null)
					{
						// Use input path of input file; save as XML document
						string kmlFilePath = Path.GetDirectoryName(kmlPathName) + Path.DirectorySeparatorChar + WebUtility.HtmlEncode(Path.GetFileNameWithoutExtension(kmlPathName));
						// The KML must be on disk before it is added, because the zip library
						// reads the file when Save runs. Only after that can the temporary KML be
						// deleted.
						kmlFile.KmlFile.Save(kmlFilePath + KmlDocument.FileNameExtension);

						// Copy glider model archive as KMZ file and add the KML document
						File.Copy(AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar + PrefixGliderList + gliderDisplay + KmlDocument.ZipExtension, kmlPathName + KmlDocument.FileNameExtensionZip, true);
						ZipFile kmzFile = ZipFile.Read(kmlPathName + KmlDocument.FileNameExtensionZip);
						kmzFile.AddFile(kmlFilePath + KmlDocument.FileNameExtension, String.Empty);
						kmzFile.Save();
						kmzFile.Dispose();
						File.Delete(kmlFilePath + KmlDocument.FileNameExtension);
					}
				}

				flightLine = null;
				fenceLine = null;
				groundLine = null;
				flightTrack = null;
				flightTour = null;
				igcFixFolder = null;
				kmlFile = null;
				// This is checked after the read loops, so a cancel that ended the loop without an
				// exception still reports Abort to the caller.
				if (formInfo.CancelPressed)
				{
					convertStatus = ConversionState.Abort;
				}
			}
		}

		private void ExportPoint(XmlElement xmlFixFolder, string name, string style, string description, int height, double latitude, double longitude, DateTime pointTime)
		{
			XmlElement xmlPlacemark = kmlFile.KmlFile.CreateElement("Placemark");
			xmlFixFolder.AppendChild(xmlPlacemark);
			kmlFile.ExportElement(xmlPlacemark, "name", name);
			if (style.Length > 0)
				kmlFile.ExportElement(xmlPlacemark, "styleUrl", "#msn_" + style);
			kmlFile.ExportElement(xmlPlacemark, "description", description);

			XmlElement xmlPoint = kmlFile.KmlFile.CreateElement("Point");
			xmlPlacemark.AppendChild(xmlPoint);
			kmlFile.ExportElement(xmlPoint, "altitudeMode", "absolute");
			// KML coordinate order is longitude, latitude, altitude.
			kmlFile.ExportElement(xmlPoint, "coordinates", KmlDocument.CalculateGoogleCoordinate(longitude) + "," + KmlDocument.CalculateGoogleCoordinate(latitude) + "," + height);

			XmlElement xmlTimeStamp = kmlFile.KmlFile.CreateElement("TimeStamp");
			xmlPlacemark.AppendChild(xmlTimeStamp);
			kmlFile.ExportElement(xmlTimeStamp, "when", pointTime.ToString(KmlDocument.KmlDateTime, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// IGC latitude
		/// </summary>
		/// <param name="inputLine">DDMMmmmN or DDMMmmmS</param>
		/// <returns></returns>
		internal static double IgcLatitude(string inputLine)
		{
			// Minutes are stored with three implied decimals. Example: "4807123N" gives 48 + 7123
			// / 60000 = 48.11872 degrees. A 'S' hemisphere makes the value negative.
			double result = Convert.ToDouble(inputLine.Substring(0, 2), CultureInfo.InvariantCulture) + (Convert.ToDouble(inputLine.Substring(2, 5), CultureInfo.InvariantCulture) / 60000.0);
			if (Char.ToUpperInvariant(inputLine[7]) == 'S')
				result = -result;
			return result;
		}

		/// <summary>
		/// IGC longitude
		/// </summary>
		/// <param name="inputLine">DDDMMmmmE or DDDMMmmmW</param>
		/// <returns></returns>
		internal static double IgcLongitude(string inputLine)
		{
			// Same layout as latitude with a three-digit degree field. Example: "01134567E" gives
			// 11 + 34567 / 60000 = 11.57612 degrees. A 'W' hemisphere makes the value negative.
			double result = Convert.ToDouble(inputLine.Substring(0, 3), CultureInfo.InvariantCulture) + (Convert.ToDouble(inputLine.Substring(3, 5), CultureInfo.InvariantCulture) / 60000.0);
			if (Char.ToUpperInvariant(inputLine[8]) == 'W')
				result = -result;
			return result;
		}

		/// <summary>
		/// IGC date
		/// </summary>
		/// <param name="inputLine">DDMMYY</param>
		/// <returns></returns>
		internal static DateTime IgcDate(string inputLine)
		{
			const int year2k = 50; // Year <= year2k becomes year + 2000, year2k < year becomes year + 1900
			int year;

			year = Convert.ToInt32(inputLine.Substring(4, 2), CultureInfo.InvariantCulture);
			// Two-digit years 51-99 map to 1951-1999, and 00-50 map to 2000-2050.
			year = year > year2k ? year + 1900 : year + 2000; // Century correction
			// Input is DDMMYY, read back to front: year from offset 4, month from 2, day from 0.
			// The result is marked UTC, to match the Z suffix in placemark timestamps.
			return new DateTime(year, Convert.ToInt32(inputLine.Substring(2, 2), CultureInfo.InvariantCulture), Convert.ToInt32(inputLine.Substring(0, 2), CultureInfo.InvariantCulture), 0, 0, 0, DateTimeKind.Utc);
		}

		/// <summary>
		/// Add IGC time to DateTime
		/// </summary>
		/// <param name="inputDate">Value for change (usually flight date from header record)</param>
		/// <param name="inputLine">HHMMSS...</param>
		/// <returns></returns>
		internal static DateTime IgcAddTime(DateTime inputDate, string inputLine)
		{
			DateTime result;

			result = inputDate;
			// Hours, minutes and seconds are added rather than set, so the result keeps the date
			// part of inputDate.
			result = result.AddHours(Convert.ToDouble(inputLine.Substring(0, 2), CultureInfo.InvariantCulture));
			result = result.AddMinutes(Convert.ToDouble(inputLine.Substring(2, 2), CultureInfo.InvariantCulture));
			result = result.AddSeconds(Convert.ToDouble(inputLine.Substring(4, 2), CultureInfo.InvariantCulture));
			return result;
		}

		/// <summary>
		/// Calculate IGC date and time
		/// </summary>
		/// <param name="inputLine">DDMMYYHHMMSS</param>
		/// <returns></returns>
		internal static DateTime IgcDateTime(string inputLine)
		{
			DateTime result;

			result = IgcDate(inputLine);
			// The time fields start right after the six date characters.
			result = IgcAddTime(result, inputLine.Substring(6));
			return result;
		}
	}
}
