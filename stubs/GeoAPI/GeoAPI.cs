// Sustituto de la API 1.x de NetTopologySuite (GeoAPI y GisSharpBlog.NetTopologySuite), que ningún
// registro sirve: solo los miembros que usa CYTAVAN01Exportador, sobre NetTopologySuite 2.6.
using System.Xml;

namespace GeoAPI.Geometries
{
    public interface IEnvelope
    {
        double MinX { get; }
        double MinY { get; }
        double MaxX { get; }
        double MaxY { get; }
    }

    public interface IGeometry
    {
        IEnvelope EnvelopeInternal { get; }
    }

    public interface IGeometryCollection : IGeometry
    {
    }
}

namespace GisSharpBlog.NetTopologySuite.Geometries
{
    using GeoAPI.Geometries;
    using NTS = global::NetTopologySuite.Geometries;

    /// <summary>
    /// Geometría GeoAPI sobre una geometría de NetTopologySuite 2.
    /// </summary>
    public class Geometry : IGeometry
    {
        internal NTS.Geometry Base { get; set; }

        internal Geometry(NTS.Geometry geometria)
        {
            Base = geometria;
        }

        /// <summary>
        /// Each read wraps the NetTopologySuite 2 envelope in a new Envelope object, so two reads
        /// give different objects with the same bounds. The real NetTopologySuite 1.x geometry
        /// caches its envelope and returns the same instance every time.
        /// </summary>
        public IEnvelope EnvelopeInternal
        {
            get { return new Envelope(Base.EnvelopeInternal); }
        }
    }

    public class GeometryCollection : Geometry, IGeometryCollection
    {
        public GeometryCollection(IGeometry[] geometries)
            : base(new NTS.GeometryFactory().CreateGeometryCollection(System.Array.ConvertAll(geometries, g => ((Geometry)g).Base)))
        {
        }
    }

    internal class Envelope : IEnvelope
    {
        private readonly NTS.Envelope sobre;

        internal Envelope(NTS.Envelope sobre)
        {
            this.sobre = sobre;
        }

        public double MinX { get { return sobre.MinX; } }
        public double MinY { get { return sobre.MinY; } }
        public double MaxX { get { return sobre.MaxX; } }
        public double MaxY { get { return sobre.MaxY; } }
    }
}

namespace GisSharpBlog.NetTopologySuite.IO
{
    using GeoAPI.Geometries;
    using GisSharpBlog.NetTopologySuite.Geometries;

    public class WKBReader
    {
        public IGeometry Read(byte[] data)
        {
            return new Geometry(new global::NetTopologySuite.IO.WKBReader().Read(data));
        }
    }

    /// <summary>
    /// Escribe la geometría en GML 2 (espacio http://www.opengis.net/gml) con srsName="EPSG:srs".
    /// </summary>
    public class GmlWriter
    {
        public void Write(IGeometry geometry, XmlWriter writer, string srs)
        {
            XmlDocument documento = new XmlDocument();
            using (XmlWriter escritor = documento.CreateNavigator().AppendChild())
            {
                new global::NetTopologySuite.IO.GML2.GMLWriter().Write(((Geometry)geometry).Base, escritor);
            }
            documento.DocumentElement.SetAttribute("srsName", "EPSG:" + srs);
            documento.DocumentElement.WriteTo(writer);
        }
    }
}
