using System.Xml;
using System.Text;

namespace Igc2GoogleEarth
{
	public class ExportPolygon
	{
		struct BoundaryValues
		{
			// XML entries of the Google Earth file
			internal XmlElement XmlBound;
			internal XmlElement XmlLinearRing;
			internal XmlElement XmlCoordinate;
			// The Polygon coordinate string that we build
			internal StringBuilder CoordinateText;
			// Holds the Height, Longitude and Latitude of the first point
			// so that we can create the first and the last point at the same position
			internal bool FirstFlag;
			internal int FirstHeight;
			internal double FirstPointLatitude;
			internal double FirstPointLongitude;
			// Holds the last Height, Longitude and Latitude of the last point
			// This is used to check if we can omit putting the point,
			// because the last point had the same coordinates
			internal int LastHeight;
			internal double LastPointLatitude;
			internal double LastPointLongitude;
		}

		private KmlDocument kmlFileParent;
		private XmlElement xmlPolygon;

		// Holds the data and variables for the polygon of the Thermal Cone
		private BoundaryValues outbound;

		// Holds the data and variables for the polygon of the inner out of sight region
		private BoundaryValues inbound;

		/// <summary>
		/// Called when we start a new Polygon, for example a thermal cone
		/// </summary>
		/// <param name="parentElement">The XML node where the polygon should be attached
		/// <param name="altitudeMode">This tells the Google Earth how the specified altitude should be handled, option "relativeToGround
		/// <param name="extrude"> either "1" or "0", should the polygon be extruded down to the ground
		internal ExportPolygon(KmlDocument kmlFileParent, XmlElement parentElement, string altitudeMode, string extrude)
		{
			this.kmlFileParent = kmlFileParent;

			// Set-up the outbound data that holds the coordinates for the
			// Thermal Cone
			outbound.FirstFlag = true;
			// A struct's bool defaults to false, so both rings must be marked here as not yet
			// started.
			inbound.FirstFlag = true;

			//	First Height, Latitude and Longitude are not set
			//	those values will be set when a coordinate is added first time

			outbound.CoordinateText = new StringBuilder();
			inbound.CoordinateText = new StringBuilder();

			// The Polygon is attached at once, so the parent gets one even if no point is ever
			// added.
			xmlPolygon = this.kmlFileParent.KmlFile.CreateElement("Polygon");
			parentElement.AppendChild(this.xmlPolygon);

			this.kmlFileParent.ExportElement(xmlPolygon, "extrude", extrude);
			this.kmlFileParent.ExportElement(xmlPolygon, "tessellate", "1");
			this.kmlFileParent.ExportElement(xmlPolygon, "altitudeMode", altitudeMode);
		}

		/// <summary>
		/// Adds a new coordinate to the polygon
		/// </summary>
		/// <param name="Altitude in Meters">The height in Meters</param>
		/// <param name="latitude">The latitude of the coordinate</param>
		/// <param name="longitude">The longitude of the coordinate</param>
		/// <returns>Returns true if the point was added, returns false when same point was added twice (might be redundant data
		internal bool AddPoint(int height, double latitude, double longitude)
		{
			// This stays false only when the point exactly equals the previous one (int height,
			// exact double compare). Repeats that are not adjacent are still written.
			bool res = false;

			// If this is the first point, initialize the outBound
			// XML entry and its values
			if (outbound.FirstFlag)
			{
					outbound.FirstFlag = false;
					// The first values are kept so Finish can repeat them to close the ring.
					outbound.FirstHeight = height;
					outbound.FirstPointLatitude = latitude;
					outbound.FirstPointLongitude = longitude;

					// Set up the XML structure
					outbound.XmlBound = this.kmlFileParent.KmlFile.CreateElement("outerBoundaryIs");
					// Boundaries are appended in the order of first use, so outerBoundaryIs comes
					// before innerBoundaryIs only if AddPoint is called before SubPoint.
					this.xmlPolygon.AppendChild(this.outbound.XmlBound);

					outbound.XmlLinearRing = this.kmlFileParent.KmlFile.CreateElement("LinearRing");
					this.outbound.XmlBound.AppendChild(this.outbound.XmlLinearRing);

					// KML lists each point as longitude, latitude, height, one per line. A height
					// of 350 ends its line with ",350". The coordinates element is attached to the
					// ring only in Finish, so without Finish the LinearRing stays empty.
					outbound.XmlCoordinate = this.kmlFileParent.KmlFile.CreateElement("coordinates");

					// Add the first data to coordinate
					outbound.CoordinateText.Append("\n" +
						KmlDocument.CalculateGoogleCoordinate(longitude) + "," +
						KmlDocument.CalculateGoogleCoordinate(latitude) + "," +
						height);

					res = true;
			}
			else if (outbound.LastHeight != height ||
					 outbound.LastPointLatitude != latitude ||
					 outbound.LastPointLongitude != longitude)
			{
				// Add the coordinates because they are different from the last time
				outbound.CoordinateText.Append("\n" +
					KmlDocument.CalculateGoogleCoordinate(longitude) + "," +
					KmlDocument.CalculateGoogleCoordinate(latitude) + "," +
					height);

				res = true;
			}

			// Store the last coordinate so that it can be compared wheter a point has been duplicated or not
			outbound.LastHeight = height;
			outbound.LastPointLatitude = latitude;
			outbound.LastPointLongitude = longitude;

			return res;
		}

		/// <summary>
		/// Same as the "AddPoint" function, but takes into account that these coordinates
		/// should end up on the "inner" out of sight region
		/// </summary>
		/// <param name="Altitude in Meters">The height in Meters</param>
		/// <param name="latitude">The latitude of the coordinate</param>
		/// <param name="longitude">The longitude of the coordinate</param>
		/// <returns>Returns true if the point was added, returns false when same point was added twice (might be redundant data
		internal bool SubPoint(int height, double latitude, double longitude)
		{
			bool res = false;

			// If this is the first point, initialize the inBound
			// XML entry and its values
			if (this.inbound.FirstFlag)
			{
					this.inbound.FirstFlag = false;
					this.inbound.FirstHeight = height;
					this.inbound.FirstPointLatitude = latitude;
					this.inbound.FirstPointLongitude = longitude;

					// Set up the XML structure
					this.inbound.XmlBound = this.kmlFileParent.KmlFile.CreateElement("innerBoundaryIs");
					// The inner boundary exists only once SubPoint has been called; otherwise the
					// polygon has just the outer ring.
					this.xmlPolygon.AppendChild(this.inbound.XmlBound);

					this.inbound.XmlLinearRing = this.kmlFileParent.KmlFile.CreateElement("LinearRing");
					this.inbound.XmlBound.AppendChild(this.inbound.XmlLinearRing);

					this.inbound.XmlCoordinate = this.kmlFileParent.KmlFile.CreateElement("coordinates");

					// Add the first data to the coordinate
					this.inbound.CoordinateText.Append("\n" +
						KmlDocument.CalculateGoogleCoordinate(longitude) + "," +
						KmlDocument.CalculateGoogleCoordinate(latitude) + "," +
						height);

					res = true;
			}
			else if (inbound.LastHeight != height ||
					 inbound.LastPointLatitude != latitude ||
					 inbound.LastPointLongitude != longitude)
			{
				// Add the coordinates because they are different from the last time
				this.inbound.CoordinateText.Append("\n" +
					KmlDocument.CalculateGoogleCoordinate(longitude) + "," +
					KmlDocument.CalculateGoogleCoordinate(latitude) + "," +
					height);

				res = true;
			}

			// Store the last coordinate so that it can be compared wheter a point has been duplicated or not
			this.inbound.LastHeight = height;
			this.inbound.LastPointLatitude = latitude;
			this.inbound.LastPointLongitude = longitude;

			return res;
		}

		/// <summary>
		/// This function needs to be called at the end of Thermal
		/// in order for the Google Earth export to be left in consistent state
		/// </summary>
		internal void Finish()
		{
			// FirstFlag still true means AddPoint was never called, so no outer ring exists and
			// nothing is written. A single point stays a one-coordinate ring, because its last
			// point equals its first.
			if (!this.outbound.FirstFlag)
			{
				// Ensure that the polygon closes nicely by adding the first coordinate at the end (wrapping)
				if (this.outbound.LastHeight != this.outbound.FirstHeight ||
					this.outbound.LastPointLatitude != this.outbound.FirstPointLatitude ||
					this.outbound.LastPointLongitude != this.outbound.FirstPointLongitude)
				{
					// This goes through AddPoint so the closing point is formatted the same way.
					// The check above makes it differ from the last point, so it is always
					// written: A,B,C becomes A,B,C,A, while A,B,C,A stays unchanged.
					this.AddPoint(this.outbound.FirstHeight, this.outbound.FirstPointLatitude, this.outbound.FirstPointLongitude);
				}

				// Add the trailing new line "\n"
				outbound.CoordinateText.Append("\n");

				// Add the coordinate data into XML
				outbound.XmlCoordinate.InnerText = this.outbound.CoordinateText.ToString();
				outbound.XmlLinearRing.AppendChild(this.outbound.XmlCoordinate);
			}

			// Do same for the inner out of site region, if there is one
			if (!this.inbound.FirstFlag)
			{
				if (this.inbound.LastHeight != this.inbound.FirstHeight ||
					this.inbound.LastPointLatitude != this.inbound.FirstPointLatitude ||
					this.inbound.LastPointLongitude != this.inbound.FirstPointLongitude)
				{
					// Same closing rule as for the outer ring.
					this.SubPoint(this.inbound.FirstHeight, this.inbound.FirstPointLatitude, this.inbound.FirstPointLongitude);
				}

				this.inbound.CoordinateText.Append("\n");
				this.inbound.XmlCoordinate.InnerText = this.inbound.CoordinateText.ToString();
				this.inbound.XmlLinearRing.AppendChild(this.inbound.XmlCoordinate);
			}

			// After this the object is spent. A second Finish, or an AddPoint or SubPoint with a
			// new coordinate, reaches a null builder and throws.
			this.inbound.CoordinateText = null;
			this.inbound.XmlCoordinate = null;
			this.inbound.XmlLinearRing = null;
			this.inbound.XmlBound = null;

			this.outbound.CoordinateText = null;
			this.outbound.XmlCoordinate = null;
			this.outbound.XmlLinearRing = null;
			this.outbound.XmlBound = null;

			this.xmlPolygon = null;
			this.kmlFileParent = null;
		}
	}
}
