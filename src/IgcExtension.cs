/*
 * Reads an IGC extension definition (two 1-based column numbers and a three-letter code), then
 * adds a named gx:SimpleArrayField to the schema and a matching gx:SimpleArrayData to the schema
 * data. Per fix, ExtensionValue's setter slices the extension's columns from the record, and
 * AddTrackValue appends that slice as a gx:value to the array. The setter must run before
 * AddTrackValue or the getter can produce a value. Finish is called once the track has been
 * written.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Igc2GoogleEarth
{
	/// <summary>
	/// Exports an IGC extension to a GoogleEarth file
	/// </summary>
	public class IgcExtension
	{
		private int startIndex;
		private int endIndex;
		private int length;
		private string extensionType;
		private string description;
		private string unit;
		private string extension;
		private int factor;
		private XmlElement xmlArray;
		private KmlDocument kmlFileParent;

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="IgcExtension"/> class.
		/// </summary>
		/// <param name="kmlFileParent">The parent container.</param>
		/// <param name="parentSchema">The parent schema element.</param>
		/// <param name="parentSchemaData">The parent schema data element.</param>
		/// <param name="inputLine">The input line</param>
		internal IgcExtension(KmlDocument kmlFileParent, XmlElement parentSchema, XmlElement parentSchemaData, string inputLine)
		{
			this.kmlFileParent = kmlFileParent;

			// The definition's columns are 1-based, so they become zero-based indexes; "3638FXA"
			// gives startIndex 35, endIndex 37, length 3.
			startIndex = Convert.ToInt32(inputLine.Substring(0, 2), CultureInfo.InvariantCulture) - 1;
			endIndex = Convert.ToInt32(inputLine.Substring(2, 2), CultureInfo.InvariantCulture) - 1;
			extensionType = inputLine.Substring(4, 3);
			length = endIndex - startIndex + 1;
			
			if (length > 3)
			{
				// Digits beyond the third are read as decimals: length 5 gives factor 100, so
				// "12345" becomes 123.45.
				factor = (int)Math.Pow(10, length - 3);
			}
			else
			{
				factor = 1;
			}

			// Unlisted codes use the code itself as the display name with an empty unit, so their
			// values stay raw, unscaled text.
			switch (extensionType.ToUpperInvariant())
			{
				case "IAS":
					description = "IAS";
					unit = " km/h";
					break;
				case "ENL":
					description = "Motor";
					unit = " ";
					break;
				case "GSP":
					description = "VGnd.";
					unit = " km/h";
					break;
				case "TRT":
					description = "Trk";
					unit = " Grad";
					break;
				case "WDI":
					description = "Wind";
					unit = " Grad";
					break;
				case "WVE":
					description = "Wind";
					unit = " km/h";
					break;
				case "WSP":
					description = "Wind";
					unit = " km/h";
					break;
				case "FXA":
					description = "GpsAcc.";
					unit = " m";
					break;
				case "SIU":
					description = "SatNr.";
					unit = " ";
					break;
				default:
					description = extensionType;
					unit = string.Empty;
					break;
			}

			var simpleArrayField = this.kmlFileParent.KmlFile.CreateElement(
				"gx:SimpleArrayField",
				KmlDocument.XmlUrlGX);

			simpleArrayField.SetAttribute("name", extensionType);
			simpleArrayField.SetAttribute("type", "string");

			parentSchema.AppendChild(simpleArrayField);
			this.kmlFileParent.ExportElement(simpleArrayField, "displayName", description);

			this.xmlArray = this.kmlFileParent.KmlFile.CreateElement(
				"gx:SimpleArrayData",
				KmlDocument.XmlUrlGX);

			this.xmlArray.SetAttribute("name", extensionType);
			parentSchemaData.AppendChild(xmlArray);
		}

		#endregion

		#region Internal Properties

		/// <summary>
		/// Gets or sets the extension value.
		/// </summary>
		/// <value>The extension value.</value>
		internal string ExtensionValue
		{
			get
			{
				if (extension != null)
				{
					if (unit.Length > 0)
					{
						return description + ": " + (Convert.ToDouble(extension, CultureInfo.InvariantCulture) / factor).ToString(CultureInfo.CurrentCulture) + unit;
					}
					else
					{
						return description + ": " + extension + unit;
					}
				}
				else
				{
					return string.Empty;
				}
			}

			set
			{
				// The record must be at least startIndex + length characters long, or Substring
				// throws ArgumentOutOfRangeException.
				extension = value.Substring(startIndex, length);
			}
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Adds the track value to the track.
		/// </summary>
		internal void AddTrackValue()
		{
			string value;

			// Uses the same unit-based rule as the ExtensionValue getter, but without the
			// description prefix.
			if (unit.Length > 0)
			{
				value = (Convert.ToDouble(extension, CultureInfo.InvariantCulture) / factor).ToString(CultureInfo.CurrentCulture) + unit;
			}
			else
			{
				value = extension + unit;
			}

			kmlFileParent.ExportElementWithPrefix(xmlArray, "gx:value", KmlDocument.XmlUrlGX, value);
		}

		/// <summary>
		/// Finishes the extension.
		/// </summary>
		internal void Finish()
		{
			xmlArray = null;
		}

		#endregion
	}
}
