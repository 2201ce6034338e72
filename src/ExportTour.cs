using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Igc2GoogleEarth
{
	/// <summary>
	/// Exports an IGC flight as a tour that flies along the track in GoogleEarth.
	/// </summary>
	public class ExportTour
	{
		private string name;
		private string description;
		private int range;
		private int tilt;
		private List<PointParameter> tourPoint = new List<PointParameter>();
		private KmlDocument kmlFileParent;

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="ExportTour"/> class.
		/// </summary>
		/// <param name="kmlFileParent">The parent container.</param>
		/// <param name="name">The name.</param>
		/// <param name="description">The description.</param>
		/// <param name="range">The camera distance in metres.</param>
		/// <param name="tilt">The camera tilt in degrees.</param>
		internal ExportTour(KmlDocument kmlFileParent, string name, string description, int range, int tilt)
		{
			this.kmlFileParent = kmlFileParent;
			this.name = name;
			this.description = description;
			this.range = range;
			this.tilt = tilt;
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Adds a point that the tour flies to.
		/// </summary>
		internal void AddPoint(double heading, double latitude, double longitude, int altitude, DateTime playTime)
		{
			this.tourPoint.Add(new PointParameter { Direction = heading, Latitude = latitude, Longitude = longitude, Altitude = altitude, PlayTime = playTime });
		}

		/// <summary>
		/// Writes the tour with one FlyTo per point.
		/// </summary>
		internal void Finish()
		{
			XmlElement xmlTour = this.kmlFileParent.KmlFile.CreateElement("gx:Tour", KmlDocument.XmlUrlGX);
			this.kmlFileParent.DocumentElement.AppendChild(xmlTour);
			this.kmlFileParent.ExportElement(xmlTour, "name", this.name);
			this.kmlFileParent.ExportElement(xmlTour, "description", this.description);
			XmlElement xmlPlaylist = this.kmlFileParent.KmlFile.CreateElement("gx:Playlist", KmlDocument.XmlUrlGX);
			xmlTour.AppendChild(xmlPlaylist);

			for (int i = 0; i < this.tourPoint.Count; i++)
			{
				PointParameter point = this.tourPoint[i];
				// The first point is reached at once, every other one in the time since the point before.
				double duration = i > 0 ? (point.PlayTime - this.tourPoint[i - 1].PlayTime).TotalSeconds : 0.0;

				XmlElement xmlFlyTo = this.kmlFileParent.KmlFile.CreateElement("gx:FlyTo", KmlDocument.XmlUrlGX);
				xmlPlaylist.AppendChild(xmlFlyTo);
				this.kmlFileParent.ExportElementWithPrefix(xmlFlyTo, "gx:duration", KmlDocument.XmlUrlGX, duration.ToString(CultureInfo.InvariantCulture));
				this.kmlFileParent.ExportElementWithPrefix(xmlFlyTo, "gx:flyToMode", KmlDocument.XmlUrlGX, "smooth");

				XmlElement xmlLookAt = this.kmlFileParent.KmlFile.CreateElement("LookAt");
				xmlFlyTo.AppendChild(xmlLookAt);
				XmlElement xmlTimeStamp = this.kmlFileParent.KmlFile.CreateElement("gx:TimeStamp", KmlDocument.XmlUrlGX);
				xmlLookAt.AppendChild(xmlTimeStamp);
				this.kmlFileParent.ExportElement(xmlTimeStamp, "when", point.PlayTime.ToString(KmlDocument.KmlDateTime, CultureInfo.InvariantCulture));
				this.kmlFileParent.ExportElement(xmlLookAt, "longitude", KmlDocument.CalculateGoogleCoordinate(point.Longitude));
				this.kmlFileParent.ExportElement(xmlLookAt, "latitude", KmlDocument.CalculateGoogleCoordinate(point.Latitude));
				this.kmlFileParent.ExportElement(xmlLookAt, "altitude", point.Altitude.ToString(CultureInfo.InvariantCulture));
				this.kmlFileParent.ExportElement(xmlLookAt, "heading", KmlDocument.CalculateGoogleCoordinate(point.Direction));
				this.kmlFileParent.ExportElement(xmlLookAt, "tilt", this.tilt.ToString(CultureInfo.InvariantCulture));
				this.kmlFileParent.ExportElement(xmlLookAt, "range", this.range.ToString(CultureInfo.InvariantCulture));
				this.kmlFileParent.ExportElement(xmlLookAt, "altitudeMode", "absolute");
			}

			// Clearing the fields makes the instance single-use, as with ExportLine.
			this.tourPoint = null;
			this.kmlFileParent = null;
		}

		#endregion
	}
}
