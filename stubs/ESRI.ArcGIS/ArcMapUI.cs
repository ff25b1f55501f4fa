// Sustituto de ArcGIS (ESRI.ArcGIS.ArcMapUI): el documento de mapa que la extensión de ArcMap entrega
// a la biblioteca. Se hace con un DataSet: cada DataTable es una tabla independiente del único mapa.
using System.Data;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.ArcMapUI
{
    public interface IMxDocument
    {
        IMaps Maps { get; }
        IActiveView ActiveView { get; }
        IMap FocusMap { get; }
    }

    public class MxDocumentClass : IMxDocument, IMaps
    {
        private readonly MapClass mapa = new MapClass();

        public MxDocumentClass(DataSet tablas)
        {
            EspacioMemoria espacio = new EspacioMemoria(tablas);
            foreach (DataTable tabla in tablas.Tables)
            {
                mapa.AddStandaloneTable(new TablaIndependiente(new Tabla(tabla, espacio, esriGeometryType.esriGeometryNull, null)));
            }
        }

        public IMaps Maps { get { return this; } }
        public IActiveView ActiveView { get { return mapa; } }
        public IMap FocusMap { get { return mapa; } }

        public int Count { get { return 1; } }
        public IMap this[int index] { get { return new[] { mapa }[index]; } }
    }
}
