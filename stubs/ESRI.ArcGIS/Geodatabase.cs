// Sustituto de ArcGIS (ESRI.ArcGIS.Geodatabase): solo lo que usa el código. Cada tabla o clase de
// entidades es un System.Data.DataTable; las cláusulas where se evalúan con DataTable.Select.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using NTS = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriFieldType
    {
        esriFieldTypeSmallInteger = 0, esriFieldTypeInteger = 1, esriFieldTypeDouble = 3, esriFieldTypeString = 4,
        esriFieldTypeDate = 5, esriFieldTypeOID = 6, esriFieldTypeGeometry = 7
    }

    public enum esriWorkspaceType { esriFileSystemWorkspace = 0, esriLocalDatabaseWorkspace = 1, esriRemoteDatabaseWorkspace = 2 }

    public interface IGeometryDef
    {
        ISpatialReference SpatialReference { get; }
    }

    public interface IField
    {
        string Name { get; }
        esriFieldType Type { get; }
        IGeometryDef GeometryDef { get; }
    }

    public interface IFields
    {
        int FieldCount { get; }
        IField get_Field(int index);
        int FindField(string name);
    }

    public interface IFieldsEdit : IFields
    {
        int FieldCount_2 { set; }
        void set_Field(int index, IField field);
    }

    public interface IIndex
    {
    }

    public interface IIndexEdit : IIndex
    {
        IFields Fields_2 { set; }
        string Name_2 { set; }
    }

    public interface IQueryFilter
    {
        string WhereClause { get; set; }
    }

    public interface IRow
    {
        IFields Fields { get; }
        object get_Value(int index);
        void set_Value(int index, object value);
        void Store();
        void Delete();
    }

    public interface IFeature : IRow
    {
        IGeometry Shape { get; }
        IGeometry ShapeCopy { get; }
    }

    public interface ICursor
    {
        IRow NextRow();
    }

    public interface IFeatureCursor
    {
        IFeature NextFeature();
    }

    public interface IWorkspace
    {
        esriWorkspaceType Type { get; }
    }

    public interface IWorkspaceName
    {
    }

    public interface IDataset
    {
        string Name { get; }
        string BrowseName { get; }
        IWorkspace Workspace { get; }
    }

    public interface IFeatureDataset : IDataset
    {
    }

    public interface ITable
    {
        IFields Fields { get; }
        int FindField(string name);
        IRow CreateRow();
        ICursor Search(IQueryFilter queryFilter, bool recycling);
        ICursor Update(IQueryFilter queryFilter, bool recycling);
    }

    public interface IFeatureClass
    {
        IFields Fields { get; }
        int FindField(string name);
        string ShapeFieldName { get; }
        esriGeometryType ShapeType { get; }
        string AliasName { get; }
        IFeatureDataset FeatureDataset { get; }
        IFeatureCursor Search(IQueryFilter filter, bool recycling);
        int FeatureCount(IQueryFilter filter);
        void AddIndex(IIndex index);
        void DeleteField(IField field);
    }

    public interface IFeatureWorkspace
    {
        IFeatureClass OpenFeatureClass(string name);
    }

    public interface IWorkspaceEdit
    {
        bool IsBeingEdited();
        void StartEditing(bool withUndoRedo);
        void StartEditOperation();
        void StopEditOperation();
        void AbortEditOperation();
        void StopEditing(bool saveEdits);
    }

    public interface IWorkspaceEdit2 : IWorkspaceEdit
    {
        bool IsInEditOperation { get; }
    }

    public interface IWorkspaceFactory
    {
        IWorkspace OpenFromFile(string fileName, int hWnd);
        IWorkspace Open(IPropertySet connectionProperties, int hWnd);
    }

    public interface IWorkspaceFactory2 : IWorkspaceFactory
    {
        IWorkspaceName Create(string workspaceDirectory, string name, IPropertySet connectionProperties, int hWnd);
    }

    public interface IStatisticsResults
    {
        int Count { get; }
        double Maximum { get; }
    }

    public interface IDataStatistics
    {
        string Field { get; set; }
        ICursor Cursor { set; }
        IStatisticsResults Statistics { get; }
    }

    /// <summary>
    /// Un espacio de trabajo del catálogo (carpeta, geodatabase, conexión) tal como lo ve un parámetro.
    /// </summary>
    public interface IDEWorkspace
    {
        esriWorkspaceType WorkspaceType { get; }
        string WorkspaceFactoryProgID { get; }
        IPropertySet ConnectionProperties { get; }
    }

    public interface IGPName
    {
        string Category { get; set; }
        string Description { get; set; }
        string DisplayName { get; set; }
        string Name { get; set; }
        Geoprocessing.IGPFunctionFactory Factory { get; set; }
    }

    public interface IEnumGPName
    {
        void Reset();
        IGPName Next();
    }

    public class EnumGPNameClass : ArrayClass, IEnumGPName
    {
        private int siguiente;

        public void Reset()
        {
            siguiente = 0;
        }

        public IGPName Next()
        {
            return siguiente < elementos.Count ? (IGPName)elementos[siguiente++] : null;
        }
    }

    public class QueryFilter : IQueryFilter
    {
        public string WhereClause { get; set; }
    }

    public class QueryFilterClass : QueryFilter
    {
    }

    public class FieldsClass : IFieldsEdit
    {
        private IField[] campos = new IField[0];

        internal FieldsClass(IEnumerable<IField> campos)
        {
            this.campos = campos.ToArray();
        }

        public FieldsClass()
        {
        }

        public int FieldCount
        {
            get { return campos.Length; }
        }

        public int FieldCount_2
        {
            set { Array.Resize(ref campos, value); }
        }

        public IField get_Field(int index)
        {
            return campos[index];
        }

        public void set_Field(int index, IField field)
        {
            campos[index] = field;
        }

        public int FindField(string name)
        {
            return Array.FindIndex(campos, c => c != null && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class IndexClass : IIndexEdit
    {
        internal IFields Campos;
        internal string Nombre;

        public IFields Fields_2 { set { Campos = value; } }
        public string Name_2 { set { Nombre = value; } }
    }

    /// <summary>
    /// Estadísticas de un campo sobre las filas de un cursor: cuántas tienen valor y el máximo.
    /// </summary>
    public class DataStatisticsClass : IDataStatistics, IStatisticsResults
    {
        private readonly List<double> valores = new List<double>();

        public string Field { get; set; }

        public ICursor Cursor
        {
            set
            {
                valores.Clear();
                for (IRow fila = value.NextRow(); fila != null; fila = value.NextRow())
                {
                    object v = fila.get_Value(fila.Fields.FindField(Field));
                    if (v != DBNull.Value)
                    {
                        valores.Add(Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        public IStatisticsResults Statistics
        {
            get { return this; }
        }

        public int Count
        {
            get { return valores.Count; }
        }

        public double Maximum
        {
            get { return valores.Max(); }
        }
    }

    internal class Campo : IField, IGeometryDef
    {
        private readonly DataColumn columna;
        private readonly Tabla tabla;

        internal Campo(DataColumn columna, Tabla tabla)
        {
            this.columna = columna;
            this.tabla = tabla;
        }

        public string Name
        {
            get { return columna.ColumnName; }
        }

        public esriFieldType Type
        {
            get
            {
                Type tipo = columna.DataType;
                if (columna.AutoIncrement) return esriFieldType.esriFieldTypeOID;
                if (tipo == typeof(NTS.Geometry)) return esriFieldType.esriFieldTypeGeometry;
                if (tipo == typeof(int) || tipo == typeof(long)) return esriFieldType.esriFieldTypeInteger;
                if (tipo == typeof(short)) return esriFieldType.esriFieldTypeSmallInteger;
                if (tipo == typeof(double) || tipo == typeof(float) || tipo == typeof(decimal)) return esriFieldType.esriFieldTypeDouble;
                if (tipo == typeof(DateTime)) return esriFieldType.esriFieldTypeDate;
                return esriFieldType.esriFieldTypeString;
            }
        }

        public IGeometryDef GeometryDef
        {
            get { return this; }
        }

        public ISpatialReference SpatialReference
        {
            get { return tabla.Referencia; }
        }
    }

    internal class Fila : IFeature
    {
        internal readonly DataRow Registro;
        private readonly Tabla tabla;

        internal Fila(Tabla tabla, DataRow registro)
        {
            this.tabla = tabla;
            Registro = registro;
        }

        public IFields Fields
        {
            get { return tabla.Fields; }
        }

        public object get_Value(int index)
        {
            object valor = Registro[index];
            return valor is NTS.Geometry ? new Geometria((NTS.Geometry)valor) : valor;
        }

        public void set_Value(int index, object value)
        {
            if (Registro.Table.Columns[index].AutoIncrement)
            {
                throw new COMException("El campo " + Registro.Table.Columns[index].ColumnName + " no es editable");
            }
            // The value goes straight into the DataRow, so for a row already in the table it is
            // visible to later searches even if Store is never called. In ArcGIS, an edit reaches
            // the table only through Store.
            Registro[index] = value is Geometria ? ((Geometria)value).Base : (value ?? DBNull.Value);
        }

        public void Store()
        {
            if (Registro.RowState == DataRowState.Detached)
            {
                tabla.Datos.Rows.Add(Registro);
            }
        }

        public void Delete()
        {
            Registro.Delete();
        }

        public IGeometry Shape
        {
            get { return new Geometria((NTS.Geometry)Registro[tabla.ShapeFieldName]); }
        }

        public IGeometry ShapeCopy
        {
            get { return new Geometria(((NTS.Geometry)Registro[tabla.ShapeFieldName]).Copy()); }
        }
    }

    internal class Cursor : ICursor, IFeatureCursor
    {
        private readonly Tabla tabla;
        private readonly Queue<DataRow> filas;

        internal Cursor(Tabla tabla, IEnumerable<DataRow> filas)
        {
            this.tabla = tabla;
            this.filas = new Queue<DataRow>(filas);
        }

        public IRow NextRow()
        {
            while (filas.Count > 0)
            {
                DataRow registro = filas.Dequeue();
                if (registro.RowState != DataRowState.Deleted && registro.RowState != DataRowState.Detached)
                {
                    return new Fila(tabla, registro);
                }
            }
            return null;
        }

        public IFeature NextFeature()
        {
            return (IFeature)NextRow();
        }
    }

    /// <summary>
    /// Tabla o clase de entidades sobre un DataTable. El campo OID es la columna autonumérica y el
    /// de geometría la columna de tipo NetTopologySuite Geometry.
    /// </summary>
    internal class Tabla : ITable, IFeatureClass, IDataset
    {
        internal DataTable Datos;
        internal IWorkspace Espacio;
        internal esriGeometryType Forma;
        internal ISpatialReference Referencia;
        internal IFeatureDataset Conjunto;
        private readonly List<string> indices = new List<string>();

        internal Tabla(DataTable datos, IWorkspace espacio, esriGeometryType forma, ISpatialReference referencia)
        {
            Datos = datos;
            Espacio = espacio;
            Forma = forma;
            Referencia = referencia ?? new ReferenciaEspacial(0, null);
        }

        public IFields Fields
        {
            get { return new FieldsClass(Datos.Columns.Cast<DataColumn>().Select(c => (IField)new Campo(c, this))); }
        }

        public int FindField(string name)
        {
            return Fields.FindField(name);
        }

        public string ShapeFieldName
        {
            get { return Datos.Columns.Cast<DataColumn>().Where(c => c.DataType == typeof(NTS.Geometry)).Select(c => c.ColumnName).FirstOrDefault(); }
        }

        public esriGeometryType ShapeType
        {
            get { return Forma; }
        }

        public string Name
        {
            get { return Datos.TableName; }
        }

        public string BrowseName
        {
            get { return Datos.TableName; }
        }

        public string AliasName
        {
            get { return Datos.TableName; }
        }

        public IWorkspace Workspace
        {
            get { return Espacio; }
        }

        public IFeatureDataset FeatureDataset
        {
            get { return Conjunto; }
        }

        public IRow CreateRow()
        {
            return new Fila(this, Datos.NewRow());
        }

        internal DataRow[] Seleccionar(IQueryFilter filtro)
        {
            string donde = filtro == null ? null : filtro.WhereClause;
            // The clause is evaluated with DataTable expression syntax, which has no SQL functions
            // such as UPPER or LOWER. A clause that works against an ArcGIS data source can
            // therefore throw here or match differently.
            return string.IsNullOrEmpty(donde) ? Datos.Select() : Datos.Select(donde);
        }

        /// <summary>
        /// recycling is ignored: every NextRow returns a new Fila, whereas an ArcGIS recycling
        /// cursor hands back the same row object each time.
        /// </summary>
        public ICursor Search(IQueryFilter queryFilter, bool recycling)
        {
            return new Cursor(this, Seleccionar(queryFilter));
        }

        public ICursor Update(IQueryFilter queryFilter, bool recycling)
        {
            return new Cursor(this, Seleccionar(queryFilter));
        }

        IFeatureCursor IFeatureClass.Search(IQueryFilter filter, bool recycling)
        {
            return new Cursor(this, Seleccionar(filter));
        }

        public int FeatureCount(IQueryFilter filter)
        {
            return Seleccionar(filter).Length;
        }

        public void AddIndex(IIndex index)
        {
            string nombre = ((IndexClass)index).Nombre;
            if (indices.Contains(nombre))
            {
                throw new COMException("Ya existe el índice " + nombre);
            }
            // Only the name is recorded. No index is built, and the fields set on the IndexClass
            // are never used, while ArcGIS builds the index on those fields.
            indices.Add(nombre);
        }

        public void DeleteField(IField field)
        {
            Datos.Columns.Remove(field.Name);
            ((Espacio)Espacio).Guardar(this);
        }

        /// <summary>
        /// Añade las filas de otra clase: la geometría y los campos del mismo nombre (el nombre que
        /// tendrían en una clase nueva de este espacio); los demás quedan vacíos.
        /// </summary>
        internal void Anexar(Tabla origen, Func<NTS.Geometry, IEnumerable<NTS.Geometry>> partes)
        {
            List<KeyValuePair<DataColumn, string>> campos = ((Espacio)Espacio).NombresCampos(origen);
            foreach (DataRow registro in origen.Datos.Select())
            {
                NTS.Geometry geometria = registro[origen.ShapeFieldName] as NTS.Geometry;
                foreach (NTS.Geometry parte in geometria == null ? new NTS.Geometry[] { null } : partes(geometria))
                {
                    DataRow nuevo = Datos.NewRow();
                    nuevo[ShapeFieldName] = (object)parte ?? DBNull.Value;
                    foreach (KeyValuePair<DataColumn, string> campo in campos)
                    {
                        DataColumn destino = Datos.Columns[campo.Value];
                        if (destino != null && !destino.AutoIncrement && destino.DataType != typeof(NTS.Geometry) && registro[campo.Key] != DBNull.Value)
                        {
                            nuevo[destino] = Convert.ChangeType(registro[campo.Key], destino.DataType, System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    Datos.Rows.Add(nuevo);
                }
            }
        }
    }

    internal class ConjuntoDatos : IFeatureDataset
    {
        internal ConjuntoDatos(string nombre, IWorkspace espacio)
        {
            Name = nombre;
            Workspace = espacio;
        }

        public string Name { get; private set; }
        public string BrowseName { get { return Name; } }
        public IWorkspace Workspace { get; private set; }
    }

    /// <summary>
    /// Espacio de trabajo en ficheros (carpeta de shapefiles, geodatabase de archivos, conexión remota).
    /// </summary>
    internal abstract class Espacio : IWorkspace, IFeatureWorkspace, IWorkspaceName, IDataset
    {
        internal readonly string Ruta;

        protected Espacio(string ruta)
        {
            Ruta = ruta;
        }

        public abstract esriWorkspaceType Type { get; }

        public string Name { get { return Path.GetFileName(Ruta); } }
        public string BrowseName { get { return Name; } }
        public IWorkspace Workspace { get { return this; } }

        /// <summary>La clase de ese nombre, o null si no existe.</summary>
        internal abstract Tabla Abrir(string nombre);
        internal abstract void Guardar(Tabla tabla);
        internal abstract void Borrar(string nombre);
        protected abstract string NombreOid { get; }
        protected abstract string NombreForma { get; }

        /// <summary>El nombre que toma una clase en este espacio.</summary>
        internal virtual string NombreClase(string nombre)
        {
            return nombre;
        }

        /// <summary>El nombre que toma un campo en este espacio.</summary>
        internal virtual string NombreCampo(string nombre)
        {
            return nombre;
        }

        public IFeatureClass OpenFeatureClass(string name)
        {
            Tabla tabla = Abrir(name);
            if (tabla == null)
            {
                throw new COMException("No existe la clase " + name + " en " + Ruta);
            }
            return tabla;
        }

        /// <summary>
        /// Crea (o reemplaza) una clase vacía con los campos de atributos del modelo.
        /// </summary>
        internal Tabla Crear(string nombre, Tabla modelo, esriGeometryType forma)
        {
            DataTable datos = new DataTable(NombreClase(nombre));
            DataColumn oid = datos.Columns.Add(NombreOid, typeof(int));
            oid.AutoIncrement = true;
            oid.AutoIncrementSeed = 1;
            datos.Columns.Add(NombreForma, typeof(NTS.Geometry));
            foreach (KeyValuePair<DataColumn, string> campo in NombresCampos(modelo))
            {
                datos.Columns.Add(campo.Value, campo.Key.DataType);
            }
            return new Tabla(datos, this, forma, modelo.Referencia);
        }

        /// <summary>
        /// Los campos de atributos de una clase, en su orden, con el nombre que toman en una clase nueva
        /// de este espacio: el de NombreCampo o, si ya está tomado, sus 8 primeros caracteres seguidos
        /// de _1, _2, … (el primero libre).
        /// </summary>
        internal List<KeyValuePair<DataColumn, string>> NombresCampos(Tabla modelo)
        {
            List<KeyValuePair<DataColumn, string>> campos = new List<KeyValuePair<DataColumn, string>>();
            HashSet<string> tomados = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataColumn columna in modelo.Datos.Columns)
            {
                if (!columna.AutoIncrement && columna.DataType != typeof(NTS.Geometry))
                {
                    string corto = NombreCampo(columna.ColumnName);
                    string nombre = corto;
                    for (int n = 1; tomados.Contains(nombre); n++)
                    {
                        nombre = corto.Substring(0, Math.Min(8, corto.Length)) + "_" + n;
                    }
                    tomados.Add(nombre);
                    campos.Add(new KeyValuePair<DataColumn, string>(columna, nombre));
                }
            }
            return campos;
        }

        internal static bool EsGdb(string ruta)
        {
            return ruta.IndexOf(".gdb", StringComparison.OrdinalIgnoreCase) != -1;
        }

        /// <summary>Si la ruta es un conjunto de datos dentro de una geodatabase (no la geodatabase misma).</summary>
        internal static bool EsConjunto(string ruta)
        {
            return EsGdb(ruta) && !ruta.TrimEnd('/', '\\').EndsWith(".gdb", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// El espacio de trabajo de una ruta: una conexión .sde, una geodatabase (o un conjunto de
        /// datos dentro de ella) o una carpeta de shapefiles.
        /// </summary>
        internal static Espacio DeRuta(string ruta)
        {
            if (ruta.EndsWith(".sde", StringComparison.OrdinalIgnoreCase))
            {
                return new EspacioRemoto(ruta);
            }
            if (EsGdb(ruta))
            {
                return new DataSourcesGDB.EspacioGdb(ruta);
            }
            return new DataSourcesFile.EspacioCarpeta(ruta);
        }

        /// <summary>
        /// La clase de entidades de una ruta: un fichero GML, un shapefile o una clase de geodatabase.
        /// </summary>
        internal static Tabla AbrirClase(string ruta)
        {
            if (ruta.EndsWith(".gml", StringComparison.OrdinalIgnoreCase))
            {
                if (!File.Exists(ruta))
                {
                    throw new COMException("No existe " + ruta);
                }
                return DataSourcesFile.LectorGml.Leer(ruta);
            }
            return (Tabla)DeRuta(Path.GetDirectoryName(ruta)).OpenFeatureClass(Path.GetFileName(ruta));
        }
    }

    /// <summary>
    /// Conexión a una base de datos remota: el servidor no se puede tener aquí, así que no guarda ninguna clase.
    /// </summary>
    internal class EspacioRemoto : Espacio
    {
        internal EspacioRemoto(string ruta) : base(ruta) { }

        public override esriWorkspaceType Type { get { return esriWorkspaceType.esriRemoteDatabaseWorkspace; } }
        protected override string NombreOid { get { return "OBJECTID"; } }
        protected override string NombreForma { get { return "SHAPE"; } }

        internal override Tabla Abrir(string nombre)
        {
            return null;
        }

        internal override void Guardar(Tabla tabla)
        {
            throw new COMException("No hay conexión con la base de datos remota " + Ruta);
        }

        internal override void Borrar(string nombre)
        {
            throw new COMException("No hay conexión con la base de datos remota " + Ruta);
        }
    }

    /// <summary>
    /// Las tablas de un documento de mapa, en un DataSet: StopEditing(true) guarda los cambios y
    /// StopEditing(false) los descarta; AbortEditOperation deshace solo los de la operación en curso,
    /// y no se empieza una operación mientras haya otra en curso.
    /// </summary>
    internal class EspacioMemoria : IWorkspace, IWorkspaceEdit2
    {
        private readonly DataSet datos;
        private bool editando;
        private DataSet antesDeLaOperacion;

        internal EspacioMemoria(DataSet datos)
        {
            this.datos = datos;
        }

        public esriWorkspaceType Type
        {
            get { return esriWorkspaceType.esriLocalDatabaseWorkspace; }
        }

        public bool IsBeingEdited()
        {
            return editando;
        }

        public bool IsInEditOperation
        {
            get { return antesDeLaOperacion != null; }
        }

        public void StartEditing(bool withUndoRedo)
        {
            editando = true;
        }

        public void StartEditOperation()
        {
            // Only a running operation is checked, so an operation can start here without
            // StartEditing having been called, which ArcGIS refuses.
            if (IsInEditOperation)
            {
                throw new COMException("Ya hay una operación de edición en curso");
            }
            antesDeLaOperacion = datos.Copy();
        }

        public void StopEditOperation()
        {
            antesDeLaOperacion = null;
        }

        public void AbortEditOperation()
        {
            datos.Clear();
            datos.Merge(antesDeLaOperacion);
            antesDeLaOperacion = null;
        }

        public void StopEditing(bool saveEdits)
        {
            if (saveEdits)
            {
                datos.AcceptChanges();
            }
            else
            {
                datos.RejectChanges();
            }
            editando = false;
        }
    }
}
