// Sustituto de ArcGIS (ESRI.ArcGIS.DataSourcesGDB): la geodatabase de archivos es una carpeta .gdb
// donde cada clase es un fichero XML de DataTable con su esquema (nombres y tipos completos, la
// geometría como WKT); un conjunto de datos es una subcarpeta.
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using NTS = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.DataSourcesGDB
{
    public class FileGDBWorkspaceFactoryClass : IWorkspaceFactory2
    {
        public IWorkspaceName Create(string workspaceDirectory, string name, IPropertySet connectionProperties, int hWnd)
        {
            if (!Directory.Exists(workspaceDirectory))
            {
                throw new COMException("No existe la carpeta " + workspaceDirectory);
            }
            string ruta = Path.Combine(workspaceDirectory, name.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase) ? name : name + ".gdb");
            // An existing .gdb folder is reused without error, whereas ArcGIS refuses to create a
            // file geodatabase that already exists.
            Directory.CreateDirectory(ruta);
            return new EspacioGdb(ruta);
        }

        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            return new EspacioGdb(fileName);
        }

        public IWorkspace Open(IPropertySet connectionProperties, int hWnd)
        {
            return new EspacioGdb(((Propiedades)connectionProperties).Ruta);
        }
    }

    /// <summary>
    /// Geodatabase personal: no se puede tener aquí.
    /// </summary>
    public class AccessWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            throw new NotSupportedException("No hay geodatabases personales (.mdb) en este sustituto");
        }

        public IWorkspace Open(IPropertySet connectionProperties, int hWnd)
        {
            throw new NotSupportedException("No hay geodatabases personales (.mdb) en este sustituto");
        }
    }

    /// <summary>
    /// Conexión a una base de datos remota: el servidor no se puede tener aquí.
    /// </summary>
    public class SdeWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            // No connection is made: any path gives a workspace whose classes never open. ArcGIS
            // connects here and fails at once if the connection cannot be made.
            return new EspacioRemoto(fileName);
        }

        public IWorkspace Open(IPropertySet connectionProperties, int hWnd)
        {
            return new EspacioRemoto(((Propiedades)connectionProperties).Ruta);
        }
    }

    internal class EspacioGdb : Espacio
    {
        internal EspacioGdb(string ruta) : base(ruta) { }

        public override esriWorkspaceType Type { get { return esriWorkspaceType.esriLocalDatabaseWorkspace; } }
        protected override string NombreOid { get { return "OBJECTID"; } }
        protected override string NombreForma { get { return "SHAPE"; } }

        /// <summary>En una geodatabase el nombre de una clase empieza por una letra y solo lleva letras, cifras y _.</summary>
        internal override string NombreClase(string nombre)
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(nombre, "^[A-Za-z][A-Za-z0-9_]*$"))
            {
                throw new COMException("Nombre de clase no válido en la geodatabase: " + nombre);
            }
            return nombre;
        }

        private string Fichero(string nombre)
        {
            return Path.Combine(Ruta, nombre + ".xml");
        }

        internal override Tabla Abrir(string nombre)
        {
            if (!File.Exists(Fichero(nombre)))
            {
                return null;
            }
            DataTable leida = new DataTable();
            leida.ReadXml(Fichero(nombre));
            DataTable datos = leida.Clone();
            datos.Columns[NombreForma].DataType = typeof(NTS.Geometry);
            foreach (DataRow registro in leida.Rows)
            {
                object[] valores = registro.ItemArray;
                int forma = leida.Columns[NombreForma].Ordinal;
                valores[forma] = valores[forma] == DBNull.Value ? valores[forma] : new NetTopologySuite.IO.WKTReader().Read((string)valores[forma]);
                datos.Rows.Add(valores);
            }
            datos.AcceptChanges();
            Tabla tabla = new Tabla(datos, this, (esriGeometryType)Convert.ToInt32(leida.ExtendedProperties["forma"]),
                new ReferenciaEspacial(Convert.ToInt32(leida.ExtendedProperties["epsg"]), (string)leida.ExtendedProperties["prj"]));
            if (EsConjunto(Ruta))
            {
                tabla.Conjunto = new ConjuntoDatos(Name, new EspacioGdb(Path.GetDirectoryName(Ruta)));
            }
            return tabla;
        }

        internal override void Guardar(Tabla tabla)
        {
            DataTable copia = tabla.Datos.Clone();
            int forma = tabla.Datos.Columns[tabla.ShapeFieldName].Ordinal;
            copia.Columns[forma].DataType = typeof(string);
            foreach (DataRow registro in tabla.Datos.Select())
            {
                object[] valores = registro.ItemArray;
                valores[forma] = valores[forma] == DBNull.Value ? valores[forma] : ((NTS.Geometry)valores[forma]).AsText();
                copia.Rows.Add(valores);
            }
            ReferenciaEspacial referencia = (ReferenciaEspacial)tabla.Referencia;
            copia.ExtendedProperties["forma"] = ((int)tabla.Forma).ToString(System.Globalization.CultureInfo.InvariantCulture);
            copia.ExtendedProperties["epsg"] = referencia.FactoryCode.ToString(System.Globalization.CultureInfo.InvariantCulture);
            copia.ExtendedProperties["prj"] = referencia.Prj ?? "";
            copia.WriteXml(Fichero(tabla.Name), XmlWriteMode.WriteSchema);
        }

        internal override void Borrar(string nombre)
        {
            File.Delete(Fichero(nombre));
        }
    }
}
