/*
 * Builds a KML document in memory as an XmlDocument. The constructor creates the declaration, a
 * kml root with its namespace attributes and a Document element holding name and open. The style
 * methods append Style and StyleMap elements to that Document element, and other classes such as
 * ExportAirspace add their own nodes through KmlFile, DocumentElement and ExportElement. Every
 * node must be created by this one KmlFile, because XmlDocument will not append a node owned by
 * another document.
 */
namespace Igc2GoogleEarth
{
    using System.Globalization;
    using System.Xml;

    public class KmlDocument
    {
        internal const string XmlUrlDefault = "http://www.opengis.net/kml/2.2";
        internal const string XmlUrlGX = "http://www.google.com/kml/ext/2.2";
        internal const string XmlUrlKml = "http://www.opengis.net/kml/2.2";
        internal const string XmlUrlAtom = "http://www.w3.org/2005/Atom";

        internal const string KmlDateTime = "yyyy-MM-ddTHH:mm:ssZ";
        internal const string KmlTime = "HH:mm:ss";

        internal const string FileNameExtensionZip = ".kmz";
        internal const string FileNameExtension = ".kml";
        internal const string ZipExtension = ".zip";

        /// <summary>
        /// Owner document for every node built here and in ExportAirspace, so it is shared rather
        /// than rebuilt per element.
        /// </summary>
        internal XmlDocument KmlFile;
        /// <summary>
        /// Parent that all styles and top-level content are appended to.
        /// </summary>
        internal XmlElement DocumentElement;
        private XmlElement kmlElement;
        private string kmlName;

        /// <summary>
        /// Uses the invariant culture so the decimal separator is always a dot: 8.5 gives "8.5"
        /// even under a culture that writes "8,5", which would clash with the commas that separate
        /// KML coordinate values.
        /// </summary>
        internal static string CalculateGoogleCoordinate(double coordinate)
        {
            return coordinate.ToString(CultureInfo.InvariantCulture);
        }

        internal KmlDocument(string kmlName)
        {
            this.kmlName = kmlName;
            // With PreserveWhitespace on, saving writes the tree as built without adding
            // indentation.
            this.KmlFile = new XmlDocument { PreserveWhitespace = true };
            // The declaration is appended first so it precedes the root element added below.
            this.KmlFile.AppendChild(this.KmlFile.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"));

            this.kmlElement = this.KmlFile.CreateElement("kml");
            // Namespaces are set as plain attributes on the root, while child elements are created
            // without a namespace URI.
            this.kmlElement.SetAttribute("xmlns", XmlUrlDefault);
            this.kmlElement.SetAttribute("xmlns:gx", XmlUrlGX);
            this.kmlElement.SetAttribute("xmlns:kml", XmlUrlKml);
            this.kmlElement.SetAttribute("xmlns:atom", XmlUrlAtom);
            this.KmlFile.AppendChild(this.kmlElement);

            this.DocumentElement = this.KmlFile.CreateElement("Document");
            this.kmlElement.AppendChild(this.DocumentElement);

            this.ExportElement(this.DocumentElement, "name", this.kmlName);
            // open set to "1" asks a viewer to show the document expanded.
            this.ExportElement(this.DocumentElement, "open", "1");
        }

        /// <summary>
        /// Writes two Styles and a StyleMap that switches between them. For id "wp" this gives
        /// Style "sn_wp" with the normal scales, Style "sh_wp" with the high scales, and StyleMap
        /// "msn_wp", so placemarks should link to "#msn_wp". All color, scale and width strings are
        /// copied verbatim without checks.
        /// </summary>
        internal void ExportPointStyle(string id, string icon, string iconColor, string labelColor, string iconScaleNormal, string iconScaleHigh, string labelScaleNormal, string labelScaleHigh, string lineColorStr, string lineWidth, string polygonColorText, string polygonFill, string polygonOutline)
        {
            // normal version

            for (int i = 0; i <= 1; i++)
            {
                XmlElement style = this.KmlFile.CreateElement("Style");
                // Pass 0 gives the normal style with prefix "sn_", and pass 1 gives the highlight
                // style with prefix "sh_"; only the label and icon scales differ between the two
                // passes.
                style.SetAttribute("id", (i == 0 ? "sn_" : "sh_") + id);
                this.DocumentElement.AppendChild(style);

                XmlElement labelStyle = this.KmlFile.CreateElement("LabelStyle");
                style.AppendChild(labelStyle);
                this.ExportElement(labelStyle, "scale", i == 0 ? labelScaleNormal : labelScaleHigh);
                this.ExportElement(labelStyle, "color", labelColor);

                XmlElement iconStyle = this.KmlFile.CreateElement("IconStyle");
                style.AppendChild(iconStyle);
                this.ExportElement(iconStyle, "scale", i == 0 ? iconScaleNormal : iconScaleHigh);
                this.ExportElement(iconStyle, "color", iconColor);

                XmlElement iconElement = this.KmlFile.CreateElement("Icon");
                iconStyle.AppendChild(iconElement);
                this.ExportElement(iconElement, "href", icon);

                XmlElement lineStyle = this.KmlFile.CreateElement("LineStyle");
                style.AppendChild(lineStyle);
                this.ExportElement(lineStyle, "color", lineColorStr);
                this.ExportElement(lineStyle, "width", lineWidth);

                XmlElement polygonElement = this.KmlFile.CreateElement("PolyStyle");
                style.AppendChild(polygonElement);
                this.ExportElement(polygonElement, "color", polygonColorText);
                this.ExportElement(polygonElement, "fill", polygonFill);
                this.ExportElement(polygonElement, "outline", polygonOutline);
            }

            // StyleMap version

            XmlElement styleMap = this.KmlFile.CreateElement("StyleMap");
            styleMap.SetAttribute("id", "msn_" + id);
            this.DocumentElement.AppendChild(styleMap);

            // Pair order matches the loop above: the "normal" key links to "#sn_" + id and the
            // "highlight" key links to "#sh_" + id.
            for (int i = 0; i <= 1; i++)
            {
                XmlElement pairElement = this.KmlFile.CreateElement("Pair");
                styleMap.AppendChild(pairElement);
                this.ExportElement(pairElement, "key", i == 0 ? "normal" : "highlight");
                this.ExportElement(pairElement, "styleUrl", (i == 0 ? "#sn_" : "#sh_") + id);
            }
        }

        /// <summary>
        /// The id is used as given, with no prefix, so references use "#" + id.
        /// </summary>
        internal void ExportLineStyle(string id, string lineColorStr, string lineWidth)
        {
            XmlElement styleElement = this.KmlFile.CreateElement("Style");
            styleElement.SetAttribute("id", id);
            this.DocumentElement.AppendChild(styleElement);

            XmlElement lineStyle = this.KmlFile.CreateElement("LineStyle");
            styleElement.AppendChild(lineStyle);
            this.ExportElement(lineStyle, "color", lineColorStr);
            this.ExportElement(lineStyle, "width", lineWidth);
        }

        /// <summary>
        /// Same as ExportLineStyle, but adds a PolyStyle with fill and outline for area shapes.
        /// </summary>
        internal void ExportLinePolygonStyle(string id, string lineColorStr, string lineWidth, string polygonColorText, string polygonFill, string polygonOutline)
        {
            XmlElement styleElement = this.KmlFile.CreateElement("Style");
            styleElement.SetAttribute("id", id);
            this.DocumentElement.AppendChild(styleElement);

            XmlElement lineStyle = this.KmlFile.CreateElement("LineStyle");
            styleElement.AppendChild(lineStyle);
            this.ExportElement(lineStyle, "color", lineColorStr);
            this.ExportElement(lineStyle, "width", lineWidth);

            XmlElement polygonElement = this.KmlFile.CreateElement("PolyStyle");
            styleElement.AppendChild(polygonElement);
            this.ExportElement(polygonElement, "color", polygonColorText);
            this.ExportElement(polygonElement, "fill", polygonFill);
            this.ExportElement(polygonElement, "outline", polygonOutline);
        }

        /// <summary>
        /// The icon color, scale and image are fixed here; callers control only the label, line,
        /// polygon and list icon.
        /// </summary>
        internal void ExportTrackStyle(string id, string listIcon, string labelScale, string labelColor, string lineColorStr, string lineWidth, string polygonColorText, string polygonFill, string polygonOutline)
        {
            XmlElement styleElement = this.KmlFile.CreateElement("Style");
            styleElement.SetAttribute("id", id);
            this.DocumentElement.AppendChild(styleElement);

            XmlElement iconStyle = this.KmlFile.CreateElement("IconStyle");
            styleElement.AppendChild(iconStyle);
            this.ExportElement(iconStyle, "color", "ffffffff");
            this.ExportElement(iconStyle, "scale", "0.1");

            XmlElement iconElement = this.KmlFile.CreateElement("Icon");
            iconStyle.AppendChild(iconElement);
            this.ExportElement(iconElement, "href", "http://maps.google.com/mapfiles/kml/shapes/track.png");

            XmlElement labelStyle = this.KmlFile.CreateElement("LabelStyle");
            styleElement.AppendChild(labelStyle);
            this.ExportElement(labelStyle, "color", labelColor);
            this.ExportElement(labelStyle, "scale", labelScale);

            XmlElement lineStyle = this.KmlFile.CreateElement("LineStyle");
            styleElement.AppendChild(lineStyle);
            this.ExportElement(lineStyle, "color", lineColorStr);
            this.ExportElement(lineStyle, "width", lineWidth);

            XmlElement polygonElement = this.KmlFile.CreateElement("PolyStyle");
            styleElement.AppendChild(polygonElement);
            this.ExportElement(polygonElement, "color", polygonColorText);
            this.ExportElement(polygonElement, "fill", polygonFill);
            this.ExportElement(polygonElement, "outline", polygonOutline);

            // ListStyle's ItemIcon sets the icon shown for this item in the places list,
            // separately from the map icon above.
            XmlElement list = this.KmlFile.CreateElement("ListStyle");
            styleElement.AppendChild(list);

            XmlElement listItem = this.KmlFile.CreateElement("ItemIcon");
            list.AppendChild(listItem);
            this.ExportElement(listItem, "href", listIcon);
        }

        /// <summary>
        /// Setting InnerText stores the value as text, so characters such as "&lt;" or "&amp;" are
        /// escaped on output rather than read as markup.
        /// </summary>
        internal void ExportElement(XmlElement parent, string name, string xmlText)
        {
            XmlElement element = this.KmlFile.CreateElement(name);
            element.InnerText = xmlText;
            parent.AppendChild(element);
        }

        /// <summary>
        /// The name may carry a prefix such as "gx:" and uriText gives its namespace, for example
        /// XmlUrlGX, so the element is bound to that namespace instead of having none.
        /// </summary>
        internal void ExportElementWithPrefix(XmlElement parent, string name, string uriText, string xmlText)
        {
            XmlElement element = this.KmlFile.CreateElement(name, uriText);
            element.InnerText = xmlText;
            parent.AppendChild(element);
        }
    }
}
