using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Igc2GoogleEarth
{
	/// <summary>
	/// Exports an IGC flight as a 3D track with the glider model to the GoogleEarth format.
	/// </summary>
	public class ExportTrack
	{
		private const string SchemaId = "TrackExtension";

		internal XmlElement XmlSchema;
		internal XmlElement XmlSchemaData;
		private XmlElement xmlTrack;
		private XmlElement xmlExtendedData;
		private List<string> whenText = new List<string>();
		private List<string> coordText = new List<string>();
		private List<string> anglesText = new List<string>();
		private string modelName;
		private double modelScale;
		private KmlDocument kmlFileParent;

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="ExportTrack"/> class.
		/// </summary>
		/// <param name="kmlFileParent">The parent container.</param>
		/// <param name="name">The name.</param>
		/// <param name="description">The description.</param>
		/// <param name="style">The style.</param>
		/// <param name="altitudeMode">The altitude mode.</param>
		/// <param name="gliderDisplay">The glider model name; its model file is gliderDisplay.dae in the .kmz.</param>
		/// <param name="gliderScale">The scale factor of the glider model.</param>
		internal ExportTrack(
			KmlDocument kmlFileParent,
			string name,
			string description,
			string style,
			string altitudeMode,
			string gliderDisplay,
			double gliderScale)
		{
			this.kmlFileParent = kmlFileParent;
			this.modelName = gliderDisplay;
			this.modelScale = gliderScale;

			// The schema declares the extension arrays; IgcExtension appends its fields to it.
			this.XmlSchema = this.kmlFileParent.KmlFile.CreateElement("Schema");
			this.XmlSchema.SetAttribute("id", SchemaId);
			this.kmlFileParent.DocumentElement.AppendChild(this.XmlSchema);

			XmlElement xmlPlace = this.kmlFileParent.KmlFile.CreateElement("Placemark");
			this.kmlFileParent.DocumentElement.AppendChild(xmlPlace);
			this.kmlFileParent.ExportElement(xmlPlace, "name", name);
			this.kmlFileParent.ExportElement(xmlPlace, "description", description);
			this.kmlFileParent.ExportElement(xmlPlace, "styleUrl", "#" + style);

			XmlElement xmlMultiTrack = this.kmlFileParent.KmlFile.CreateElement("gx:MultiTrack", KmlDocument.XmlUrlGX);
			xmlPlace.AppendChild(xmlMultiTrack);
			this.xmlTrack = this.kmlFileParent.KmlFile.CreateElement("gx:Track", KmlDocument.XmlUrlGX);
			xmlMultiTrack.AppendChild(this.xmlTrack);
			this.kmlFileParent.ExportElement(this.xmlTrack, "altitudeMode", altitudeMode);

			// The extension data is attached to the track only in Finish, after the points.
			this.xmlExtendedData = this.kmlFileParent.KmlFile.CreateElement("ExtendedData");
			this.XmlSchemaData = this.kmlFileParent.KmlFile.CreateElement("SchemaData");
			this.XmlSchemaData.SetAttribute("schemaUrl", "#" + SchemaId);
			this.xmlExtendedData.AppendChild(this.XmlSchemaData);
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Adds a track point with its time and the glider's orientation.
		/// </summary>
		internal void AddPoint(int altitude, double latitude, double longitude, int heading, int tilt, int roll, DateTime fixTime)
		{
			this.whenText.Add(fixTime.ToString(KmlDocument.KmlDateTime, CultureInfo.InvariantCulture));
			this.coordText.Add(KmlDocument.CalculateGoogleCoordinate(longitude) + " " + KmlDocument.CalculateGoogleCoordinate(latitude) + " " + altitude);
			this.anglesText.Add(heading + " " + tilt + " " + roll);
		}

		/// <summary>
		/// Writes the collected points, the model and the extension data in KML order.
		/// </summary>
		internal void Finish()
		{
			foreach (string when in this.whenText)
			{
				this.kmlFileParent.ExportElement(this.xmlTrack, "when", when);
			}

			foreach (string coord in this.coordText)
			{
				this.kmlFileParent.ExportElementWithPrefix(this.xmlTrack, "gx:coord", KmlDocument.XmlUrlGX, coord);
			}

			foreach (string angles in this.anglesText)
			{
				this.kmlFileParent.ExportElementWithPrefix(this.xmlTrack, "gx:angles", KmlDocument.XmlUrlGX, angles);
			}

			XmlElement xmlModel = this.kmlFileParent.KmlFile.CreateElement("Model");
			this.xmlTrack.AppendChild(xmlModel);
			XmlElement xmlScale = this.kmlFileParent.KmlFile.CreateElement("Scale");
			xmlModel.AppendChild(xmlScale);
			string scale = this.modelScale.ToString(CultureInfo.InvariantCulture);
			this.kmlFileParent.ExportElement(xmlScale, "x", scale);
			this.kmlFileParent.ExportElement(xmlScale, "y", scale);
			this.kmlFileParent.ExportElement(xmlScale, "z", scale);
			XmlElement xmlLink = this.kmlFileParent.KmlFile.CreateElement("Link");
			xmlModel.AppendChild(xmlLink);
			this.kmlFileParent.ExportElement(xmlLink, "href", this.modelName + ".dae");

			this.xmlTrack.AppendChild(this.xmlExtendedData);

			// Clearing the fields makes the instance single-use, as with ExportLine.
			this.whenText = null;
			this.coordText = null;
			this.anglesText = null;
			this.xmlExtendedData = null;
			this.xmlTrack = null;
			this.XmlSchema = null;
			this.XmlSchemaData = null;
			this.kmlFileParent = null;
		}

		#endregion
	}
}
