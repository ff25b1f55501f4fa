/*
 * Groups string constants for the GML and XML namespaces, prefixes and the srsName attribute name
 * used when writing GML output.
 */
namespace CYTAVAN01Exportador
{
    class GMLElements
    {
        internal const string gmlPrefix = "gml";
        internal const string gmlNS = "http://www.opengis.net/gml";         // type namespace
        internal const string gmlNSDecl = " xmlns:gml=\"http://www.opengis.net/gml\"";
        /// <summary>
        /// Ends in '#' so that a spatial reference code can be appended after it.
        /// </summary>
        internal const string gmlBox = "http://www.opengis.net/gml/srs/epsg.xml#";
        internal const string gmlXmlInstance = "http://www.w3.org/2001/XMLSchema-instance";
        internal const string gmlCampos = "app";
        internal const string gmlXLink = "http://www.w3.org/1999/xlink";
        internal const string srsName = "srsName";
    }
}
