using System;
using System.Collections.Generic;
using System.Globalization;

namespace Igc2GoogleEarth
{
	/// <summary>
	/// Exports a IGC task to a Google Earth file.
	/// </summary>
	public class IgcTask
	{
		/// <summary>
		/// Struct to hold the details of a turnpoint on the task.
		/// </summary>
		private struct TurnPointStructure
		{
			internal double Latitude;
			internal double Longitude;
			internal string Name;
		}

		private DateTime declarationDateTime;
		private DateTime flightDate;
		private List<TurnPointStructure> turnPoint = new List<TurnPointStructure>();

		private int turnPointNumber;
		private int taskNumber;
		private int turnPoints;

		private KmlDocument kmlFileParent;
		private bool firstTimeFlag = true;

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="IgcTask"/> class.
		/// </summary>
		/// <param name="kmlFileParent">The parent container.</param>
		internal IgcTask(KmlDocument kmlFileParent)
		{
			this.kmlFileParent = kmlFileParent;
		}

		#endregion

		#region Internal Methods.

		/// <summary>
		/// Adds a new task declaration line.
		/// </summary>
		/// <param name="inputStr">The input string.</param>
		internal void AddLine(string inputStr)
		{
			// Column 8 holds the latitude hemisphere on waypoint lines, and any other letter marks
			// a declaration header. Because firstTimeFlag starts true, the very first line is
			// always parsed as a header.
			switch (char.ToUpperInvariant(inputStr[8]))
			{
				case 'N':
					// N direction for North.
					break;

				case 'S':
					// S direction for South.
					break;

				default:
					firstTimeFlag = true;
					break;
			}

			if (firstTimeFlag)
			{
				firstTimeFlag = false;
				declarationDateTime = IgcKmlConvert.IgcDateTime(inputStr.Substring(1));
				try
				{
					// If IgcDate throws for this field, the declaration time is used as the flight
					// date.
					flightDate = IgcKmlConvert.IgcDate(inputStr.Substring(13));
				}
				catch (ArgumentOutOfRangeException)
				{
					flightDate = declarationDateTime;
				}

				taskNumber = Convert.ToInt32(inputStr.Substring(19, 4), CultureInfo.InvariantCulture);
				// The declared count excludes four extra lines (takeoff, start, finish, landing).
				// That is why 4 is added here and subtracted again in the description; "02" gives
				// 6.
				turnPoints = Convert.ToInt32(inputStr.Substring(23, 2), CultureInfo.InvariantCulture) + 4;

				// A new header discards earlier points, so only the last declared task is
				// exported.
				turnPoint.Clear();
				turnPointNumber = 0;
			}
			else
			{
				// normal task waypoint.
				var wayPoint = new TurnPointStructure();

				wayPoint.Latitude = IgcKmlConvert.IgcLatitude(inputStr.Substring(1));
				wayPoint.Longitude = IgcKmlConvert.IgcLongitude(inputStr.Substring(9));
				wayPoint.Name = inputStr.Substring(18).Trim();

				// Add to turn point collection
				this.turnPoint.Add(wayPoint);
				turnPointNumber++;
			}
		}

		/// <summary>
		/// Finishes the this task.
		/// </summary>
		internal void Finish()
		{
			// Nothing is written unless a header line was seen.
			if (!firstTimeFlag)
			{
				// create folder
				var folder = this.kmlFileParent.KmlFile.CreateElement("Folder");
				this.kmlFileParent.DocumentElement.AppendChild(folder);

				// create a line not grounded to follow task.
				var line = new ExportLine(
					this.kmlFileParent,
					folder,
					false,
					"Aufgabe",
					IgcKmlConvert.StyleFlightLine,
					"clampToGround",
					"0");

				this.kmlFileParent.ExportElement(folder, "name", "Task");
				
				var trackDate = "Anmeldung: " + declarationDateTime + " UTC\nFlugdatum: " + flightDate.ToString("d", CultureInfo.CurrentCulture) + " UTC\nTasknummer: " + taskNumber + "\nWendepunkte: " + (turnPoints - 4);
				this.kmlFileParent.ExportElement(folder, "description", trackDate);

				// This loops over the points actually read, not the declared count.
				for (int i = 0; i <= turnPointNumber - 1; i++)
				{
					string waypointIdentifier;

					// Create placemark in document.
					var placemark = this.kmlFileParent.KmlFile.CreateElement("Placemark");
					folder.AppendChild(placemark);

					// Load Waypoint name
					switch (i)
					{
						// Index 0 is takeoff and index 1 is start, and the last two are finish and
						// landing. The rest are numbered from 1, so index 2 is "WP 1". With only
						// two points, index 1 stays "Start" because case 1 matches first.
						case 0:
							waypointIdentifier = "Abflug";
							break;
						case 1:
							waypointIdentifier = "Start";
							break;
						default:
							if (i == turnPointNumber - 1)
							{
								waypointIdentifier = "Ankunft";
							}
							else if (i == turnPointNumber - 2)
							{
								waypointIdentifier = "Ende";
							}
							else
							{
								waypointIdentifier = "WP " + (i - 1);
							}

							break;
					}

					this.kmlFileParent.ExportElement(placemark, "name", waypointIdentifier);
					this.kmlFileParent.ExportElement(placemark, "styleUrl", "#msn_" + IgcKmlConvert.StyleTask);
					this.kmlFileParent.ExportElement(placemark, "description", turnPoint[i].Name);

					// Create display pyon, assume airport's are on the ground.
					var point = this.kmlFileParent.KmlFile.CreateElement("Point");
					placemark.AppendChild(point);

					this.kmlFileParent.ExportElement(point, "altitudeMode", "clampToGround");
					this.kmlFileParent.ExportElement(point, "coordinates", KmlDocument.CalculateGoogleCoordinate(turnPoint[i].Longitude) + "," + KmlDocument.CalculateGoogleCoordinate(turnPoint[i].Latitude) + ", 0");

					// Put waypoint in line, only if not start or destination.
					if (i > 0 && i < turnPointNumber - 1)
					{
						// Takeoff and landing are left out, so the course line runs from the start
						// point to the finish point. Height 10 has no effect under clampToGround.
						line.AddPoint(10, turnPoint[i].Latitude, turnPoint[i].Longitude);
					}
				}

				// Close the task line.
				line.Finish();
			}
		}

		#endregion
	}
}
