// Sustituto de ArcGIS (ESRI.ArcGIS.DataSourcesFile): carpetas de shapefiles, leídos y escritos con
// NetTopologySuite.IO.Esri.Shapefile, y capas GML leídas como clases de entidades.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;
using NTS = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.DataSourcesFile
{
    public class ShapefileWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            return new EspacioCarpeta(fileName);
        }

        public IWorkspace Open(IPropertySet connectionProperties, int hWnd)
        {
            return new EspacioCarpeta(((Propiedades)connectionProperties).Ruta);
        }
    }

    /// <summary>
    /// Carpeta de shapefiles: cada clase es un .shp con su .shx, .dbf y .prj; los nombres de campo
    /// se cortan a 10 caracteres, como exige dBASE (el que ya esté tomado, ver Espacio.NombresCampos).
    /// </summary>
    internal class EspacioCarpeta : Espacio
    {
        private static readonly string[] Extensiones = { ".shp", ".shx", ".dbf", ".prj", ".cpg" };

        internal EspacioCarpeta(string ruta) : base(ruta) { }

        public override esriWorkspaceType Type { get { return esriWorkspaceType.esriFileSystemWorkspace; } }
        protected override string NombreOid { get { return "FID"; } }
        protected override string NombreForma { get { return "Shape"; } }

        internal override string NombreClase(string nombre)
        {
            return Path.GetFileNameWithoutExtension(nombre);
        }

        internal override string NombreCampo(string nombre)
        {
            return nombre.Length > 10 ? nombre.Substring(0, 10) : nombre;
        }

        private string Fichero(string nombre, string extension)
        {
            return Path.Combine(Ruta, Path.GetFileNameWithoutExtension(nombre) + extension);
        }

        internal override Tabla Abrir(string nombre)
        {
            string shp = Fichero(nombre, ".shp");
            if (!File.Exists(shp))
            {
                return null;
            }
            DataTable datos = new DataTable(Path.GetFileNameWithoutExtension(nombre));
            DataColumn oid = datos.Columns.Add(NombreOid, typeof(int));
            oid.AutoIncrement = true;
            // Row IDs here start at 1, while ArcGIS numbers shapefile FIDs from 0.
            oid.AutoIncrementSeed = 1;
            datos.Columns.Add(NombreForma, typeof(NTS.Geometry));
            string prj;
            using (var lector = Shapefile.OpenRead(shp))
            {
                prj = lector.Projection;
                foreach (DbfField campo in lector.Fields)
                {
                    datos.Columns.Add(campo.Name, TipoDe(campo));
                }
                while (lector.Read())
                {
                    DataRow registro = datos.NewRow();
                    registro[NombreForma] = lector.Geometry;
                    foreach (DbfField campo in lector.Fields)
                    {
                        registro[campo.Name] = campo.Value == null ? DBNull.Value : Convert.ChangeType(campo.Value, datos.Columns[campo.Name].DataType, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    datos.Rows.Add(registro);
                }
            }
            // The .prj text is kept with factory code 0. ArcGIS parses the .prj into a coordinate
            // system and reports its well-known ID as the factory code when it recognises one.
            return new Tabla(datos, this, FormaDe(Shapefile.GetShapeType(shp)), new ReferenciaEspacial(0, prj));
        }

        internal override void Guardar(Tabla tabla)
        {
            List<DbfField> campos = new List<DbfField>();
            foreach (DataColumn columna in tabla.Datos.Columns)
            {
                if (!columna.AutoIncrement && columna.DataType != typeof(NTS.Geometry))
                {
                    campos.Add(DbfField.Create(columna.ColumnName, columna.DataType == typeof(float) || columna.DataType == typeof(decimal) ? typeof(double) : columna.DataType));
                }
            }
            ShapefileWriterOptions opciones = new ShapefileWriterOptions(TipoShp(tabla.Forma), campos.ToArray());
            opciones.Projection = ((ReferenciaEspacial)tabla.Referencia).Prj;
            Borrar(tabla.Name);
            using (ShapefileWriter escritor = Shapefile.OpenWrite(Fichero(tabla.Name, ".shp"), opciones))
            {
                foreach (DataRow registro in tabla.Datos.Select())
                {
                    escritor.Geometry = (NTS.Geometry)registro[tabla.ShapeFieldName];
                    foreach (DbfField campo in campos)
                    {
                        escritor.Fields[campo.Name].Value = registro[campo.Name] == DBNull.Value ? null : registro[campo.Name];
                    }
                    escritor.Write();
                }
            }
        }

        internal override void Borrar(string nombre)
        {
            foreach (string extension in Extensiones)
            {
                File.Delete(Fichero(nombre, extension));
            }
        }

        private static Type TipoDe(DbfField campo)
        {
            if (campo is DbfNumericInt32Field) return typeof(int);
            if (campo is DbfNumericInt64Field) return typeof(long);
            if (campo is DbfNumericField) return typeof(double);
            if (campo is DbfDateField) return typeof(DateTime);
            if (campo is DbfLogicalField) return typeof(bool);
            return typeof(string);
        }

        private static esriGeometryType FormaDe(ShapeType tipo)
        {
            string nombre = tipo.ToString();
            if (nombre.StartsWith("MultiPoint")) return esriGeometryType.esriGeometryMultipoint;
            if (nombre.StartsWith("Point")) return esriGeometryType.esriGeometryPoint;
            if (nombre.StartsWith("PolyLine")) return esriGeometryType.esriGeometryPolyline;
            if (nombre.StartsWith("Polygon")) return esriGeometryType.esriGeometryPolygon;
            // A multipatch shapefile falls through to esriGeometryNull here, while ArcGIS reports
            // it as esriGeometryMultiPatch.
            return esriGeometryType.esriGeometryNull;
        }

        private static ShapeType TipoShp(esriGeometryType forma)
        {
            switch (forma)
            {
                case esriGeometryType.esriGeometryPoint: return ShapeType.Point;
                case esriGeometryType.esriGeometryMultipoint: return ShapeType.MultiPoint;
                case esriGeometryType.esriGeometryPolyline: return ShapeType.PolyLine;
                case esriGeometryType.esriGeometryPolygon: return ShapeType.Polygon;
                default: return ShapeType.NullShape;
            }
        }
    }

    /// <summary>
    /// Una capa GML (FeatureCollection) como clase de entidades de solo lectura: los featureMember de
    /// su primer tipo de entidad (el nombre del elemento es el de la clase), la geometría leída con
    /// el GMLReader de NetTopologySuite, los demás hijos como campos de texto con su nombre completo,
    /// más un campo gml_id (el gml:id o fid de la entidad, o vacío). Su espacio de trabajo es su carpeta.
    /// </summary>
    internal static class LectorGml
    {
        private static readonly XNamespace Gml = "http://www.opengis.net/gml";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        internal static Tabla Leer(string ruta)
        {
            XDocument documento = XDocument.Load(ruta);
            List<XElement> entidades = documento.Root.Elements(Gml + "featureMember").SelectMany(m => m.Elements().Take(1))
                .Concat(documento.Root.Elements(Gml + "featureMembers").SelectMany(m => m.Elements())).ToList();
            XName tipo = entidades.Count > 0 ? entidades[0].Name : (XName)Path.GetFileNameWithoutExtension(ruta);

            DataTable datos = new DataTable(tipo.LocalName);
            DataColumn oid = datos.Columns.Add("OBJECTID", typeof(int));
            oid.AutoIncrement = true;
            oid.AutoIncrementSeed = 1;
            datos.Columns.Add("Shape", typeof(NTS.Geometry));
            datos.Columns.Add("gml_id", typeof(string));
            int epsg = 0;
            foreach (XElement entidad in entidades.Where(e => e.Name == tipo))
            {
                DataRow registro = datos.NewRow();
                registro["gml_id"] = (string)entidad.Attribute(Gml + "id") ?? (string)entidad.Attribute("fid") ?? "";
                foreach (XElement hijo in entidad.Elements())
                {
                    XElement geometria = hijo.Elements().FirstOrDefault(e => e.Name.Namespace == Gml);
                    if (geometria != null)
                    {
                        registro["Shape"] = new NetTopologySuite.IO.GML2.GMLReader().Read(new XDocument(geometria));
                        Match codigo = Regex.Match((string)geometria.Attribute("srsName") ?? "", "EPSG\\D*(\\d+)$", RegexOptions.IgnoreCase);
                        epsg = codigo.Success ? int.Parse(codigo.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) : epsg;
                    }
                    else
                    {
                        if (!datos.Columns.Contains(hijo.Name.LocalName))
                        {
                            datos.Columns.Add(hijo.Name.LocalName, typeof(string));
                        }
                        registro[hijo.Name.LocalName] = (string)hijo.Attribute(Xsi + "nil") == "true" ? (object)DBNull.Value : hijo.Value;
                    }
                }
                datos.Rows.Add(registro);
            }
            DataRow primera = datos.Select().FirstOrDefault(r => r["Shape"] != DBNull.Value);
            esriGeometryType forma = primera == null ? esriGeometryType.esriGeometryNull : Geometria.Tipo((NTS.Geometry)primera["Shape"]);
            return new Tabla(datos, new EspacioCarpeta(Path.GetDirectoryName(ruta)), forma, new ReferenciaEspacial(epsg, null));
        }
    }
}
