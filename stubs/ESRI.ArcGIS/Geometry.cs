// Sustituto de ArcGIS (ESRI.ArcGIS.Geometry): la geometría de ArcObjects sobre una geometría de
// NetTopologySuite; solo lo que usa el código.
using System.Text.RegularExpressions;
using NetTopologySuite.Geometries.Utilities;
using NTS = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.Geometry
{
    public enum esriGeometryType
    {
        esriGeometryNull = 0, esriGeometryPoint = 1, esriGeometryMultipoint = 2, esriGeometryPolyline = 3,
        esriGeometryPolygon = 4, esriGeometryEnvelope = 5, esriGeometryLine = 13
    }

    public interface IGeometry
    {
        esriGeometryType GeometryType { get; }
        IEnvelope Envelope { get; }
    }

    public interface IEnvelope : IGeometry
    {
        double XMin { get; }
        double YMin { get; }
        double XMax { get; }
        double YMax { get; }
        void PutCoords(double xMin, double yMin, double xMax, double yMax);
        void Expand(double dx, double dy, bool asRatio);
    }

    public interface ITopologicalOperator
    {
        void Simplify();
    }

    public interface ITopologicalOperator4 : ITopologicalOperator
    {
        bool IsKnownSimple { get; set; }
    }

    public interface ISpatialReference
    {
        int FactoryCode { get; }
    }

    public interface IGeometryEnvironment
    {
    }

    public interface IGeometryFactory3
    {
        object CreateWkbVariantFromGeometry(IGeometry inGeometry);
    }

    public class GeometryEnvironmentClass : IGeometryEnvironment, IGeometryFactory3
    {
        public object CreateWkbVariantFromGeometry(IGeometry inGeometry)
        {
            // Un polígono o una polilínea de una sola parte es un Polygon o un LineString; solo los de varias partes son Multi*.
            NTS.Geometry geometria = ((Geometria)inGeometry).Base;
            if ((geometria is NTS.MultiPolygon || geometria is NTS.MultiLineString) && geometria.NumGeometries == 1)
            {
                geometria = geometria.GetGeometryN(0);
            }
            return new NetTopologySuite.IO.WKBWriter().Write(geometria);
        }
    }

    /// <summary>
    /// Geometría (punto, multipunto, polilínea o polígono) sobre una geometría de NetTopologySuite.
    /// </summary>
    public class Geometria : IGeometry, ITopologicalOperator4
    {
        public NTS.Geometry Base { get; private set; }

        public Geometria(NTS.Geometry geometria)
        {
            Base = geometria;
        }

        public esriGeometryType GeometryType
        {
            get { return Tipo(Base); }
        }

        public IEnvelope Envelope
        {
            get
            {
                NTS.Envelope e = Base.EnvelopeInternal;
                EnvelopeClass sobre = new EnvelopeClass();
                sobre.PutCoords(e.MinX, e.MinY, e.MaxX, e.MaxY);
                return sobre;
            }
        }

        public bool IsKnownSimple { get; set; }

        public void Simplify()
        {
            if (!IsKnownSimple)
            {
                Base = GeometryFixer.Fix(Base);
                IsKnownSimple = true;
            }
        }

        public static esriGeometryType Tipo(NTS.Geometry geometria)
        {
            if (geometria is NTS.Point) return esriGeometryType.esriGeometryPoint;
            if (geometria is NTS.MultiPoint) return esriGeometryType.esriGeometryMultipoint;
            if (geometria is NTS.ILineal) return esriGeometryType.esriGeometryPolyline;
            if (geometria is NTS.IPolygonal) return esriGeometryType.esriGeometryPolygon;
            return esriGeometryType.esriGeometryNull;
        }
    }

    public class EnvelopeClass : IEnvelope
    {
        public double XMin { get; private set; }
        public double YMin { get; private set; }
        public double XMax { get; private set; }
        public double YMax { get; private set; }

        public esriGeometryType GeometryType
        {
            get { return esriGeometryType.esriGeometryEnvelope; }
        }

        public IEnvelope Envelope
        {
            get { return this; }
        }

        public void PutCoords(double xMin, double yMin, double xMax, double yMax)
        {
            XMin = xMin; YMin = yMin; XMax = xMax; YMax = yMax;
        }

        /// <summary>
        /// Con asRatio, escala ancho y alto por dx y dy alrededor del centro; si no, añade dx y dy a cada lado.
        /// </summary>
        public void Expand(double dx, double dy, bool asRatio)
        {
            if (asRatio)
            {
                dx = (XMax - XMin) * (dx - 1) / 2;
                dy = (YMax - YMin) * (dy - 1) / 2;
            }
            PutCoords(XMin - dx, YMin - dy, XMax + dx, YMax + dy);
        }
    }

    /// <summary>
    /// Referencia espacial: el código EPSG de su autoridad, o 0, y el texto del .prj si lo hay.
    /// </summary>
    public class ReferenciaEspacial : ISpatialReference
    {
        public int FactoryCode { get; private set; }
        public string Prj { get; private set; }

        public ReferenciaEspacial(int codigo, string prj)
        {
            FactoryCode = codigo;
            Prj = prj;
            // La última AUTHORITY del WKT es la del sistema entero.
            MatchCollection autoridades = Regex.Matches(prj ?? "", "AUTHORITY\\[\"EPSG\",\\s*\"?(\\d+)");
            if (autoridades.Count > 0)
            {
                FactoryCode = int.Parse(autoridades[autoridades.Count - 1].Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
