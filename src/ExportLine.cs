using System.Text;
using System.Xml;

namespace Igc2GoogleEarth
{
	/// <summary>
	/// Exports an IGC line to the GoogleEarth format.
	/// </summary>
	public class ExportLine
	{
		private XmlElement xmlPlace;
		private XmlElement xmlLineString;
		private XmlElement xmlCoordinate;
		private StringBuilder coordinateText = new StringBuilder();
		private KmlDocument kmlFileParent;

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="ExportLine"/> class.
		/// </summary>
		/// <param name="kmlFileParent">The parent container.</param>
		/// <param name="parentElement">The parent element.</param>
		/// <param name="visibility">if set to <c>true</c> [visibility].</param>
		/// <param name="name">The name.</param>
		/// <param name="style">The style.</param>
		/// <param name="altitudeMode">The altitude mode.</param>
		/// <param name="extrude">The extrude.</param>
		internal ExportLine(
			KmlDocument kmlFileParent,
			XmlElement parentElement,
			bool visibility,
			string name,
			string style,
			string altitudeMode,
			string extrude)
		{
			this.kmlFileParent = kmlFileParent;
			// The Placemark and LineString are attached at once, but the coordinates element is
			// only attached in Finish. A line that is never finished has no coordinates.
			this.xmlPlace = this.kmlFileParent.KmlFile.CreateElement("Placemark");
			parentElement.AppendChild(this.xmlPlace);
			this.kmlFileParent.ExportElement(this.xmlPlace, "name", name);
			this.kmlFileParent.ExportElement(this.xmlPlace, "visibility", visibility ? "1" : "0");
			this.kmlFileParent.ExportElement(this.xmlPlace, "styleUrl", "#" + style);
			this.xmlLineString = this.kmlFileParent.KmlFile.CreateElement("LineString");
			this.xmlPlace.AppendChild(this.xmlLineString);
			this.kmlFileParent.ExportElement(this.xmlLineString, "extrude", extrude);
			this.kmlFileParent.ExportElement(this.xmlLineString, "tessellate", "1");
			this.kmlFileParent.ExportElement(this.xmlLineString, "altitudeMode", altitudeMode);
			this.xmlCoordinate = this.kmlFileParent.KmlFile.CreateElement("coordinates");
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Adds a new point with specified latitude and longitude to the line being created.
		/// </summary>
		/// <param name="height">Height of the point.</param>
		/// <param name="latitude">Latitude of the point.</param>
		/// <param name="longitude">Longitude of the point.</param>
		internal void AddPoint(double height, double latitude, double longitude)
		{
			// KML expects longitude before latitude, and each point starts on its own line. Two
			// points give "\n8.5,47.3,10\n9.1,47.0,10" before Finish.
			this.coordinateText.Append("\n" + KmlDocument.CalculateGoogleCoordinate(longitude) + "," + KmlDocument.CalculateGoogleCoordinate(latitude) + "," + KmlDocument.CalculateGoogleCoordinate(height));
		}

		/// <summary>
		/// Ends the message, Do not forget this.
		/// </summary>
		internal void Finish()
		{
			// The trailing newline ends the last point's line.
			this.coordinateText.Append("\n");
			this.xmlCoordinate.InnerText = this.coordinateText.ToString();
			this.xmlLineString.AppendChild(this.xmlCoordinate);
			// Clearing the fields makes the instance single-use, so no points can be added after
			// Finish.
			this.coordinateText = null;
			this.xmlCoordinate = null;
			this.xmlLineString = null;
			this.xmlPlace = null;
		}

		#endregion
	}
}
