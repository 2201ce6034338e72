/*
 * Builds one KML Placemark for an airspace under a parent element that the caller gives, creating
 * every node through the shared KmlDocument. The constructor writes the name, the style link and
 * an optional description, then opens either a MultiGeometry container, which callers fill through
 * XmlMultiGeometry, or a single ExportPolygon. Finish comes last: it closes that polygon and drops
 * the references.
 */
namespace Igc2GoogleEarth
{
    using System.Xml;

    public class ExportAirspace
    {
        internal ExportPolygon Polygon;
        internal XmlElement XmlMultiGeometry;

        private KmlDocument kmlFileParent;
        private XmlElement xmlPlace;

        internal ExportAirspace(KmlDocument kmlFileParent, XmlElement parentElement, string name, string description, string style, string altitudeMode, string extrude, bool multiGeometryFlag)
        {
            this.kmlFileParent = kmlFileParent;

            xmlPlace = this.kmlFileParent.KmlFile.CreateElement("Placemark");
            parentElement.AppendChild(xmlPlace);

            this.kmlFileParent.ExportElement(xmlPlace, "name", name);
            // The style id becomes a same-document link, so style "msn_a" is written as "#msn_a",
            // which points at a Style or StyleMap with that id in the same document.
            this.kmlFileParent.ExportElement(xmlPlace, "styleUrl", "#" + style);

            // An empty description adds no description element at all.
            if (description.Length > 0)
            {
                this.kmlFileParent.ExportElement(xmlPlace, "description", description);
            }

            // altitudeMode and extrude are used only in the single-polygon branch; with
            // multiGeometryFlag set they are ignored and Polygon stays null.
            if (multiGeometryFlag)
            {
                this.XmlMultiGeometry = this.kmlFileParent.KmlFile.CreateElement("MultiGeometry");
                this.xmlPlace.AppendChild(this.XmlMultiGeometry);
            }
            else
            {
                this.Polygon = new ExportPolygon(this.kmlFileParent, this.xmlPlace, altitudeMode, extrude);
            }
        }

        internal void Finish()
        {
            if (this.Polygon != null)
            {
                this.Polygon.Finish();
                this.Polygon = null;
            }

            this.XmlMultiGeometry = null;

            this.xmlPlace = null;
            this.kmlFileParent = null;
        }
    }
}
