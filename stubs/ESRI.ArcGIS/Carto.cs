// Sustituto de ArcGIS (ESRI.ArcGIS.Carto): el mapa del documento con sus tablas independientes y su
// vista activa; solo lo que usa el código.
using System.Collections.Generic;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    public interface ILayer
    {
        string Name { get; }
    }

    public interface IEnumLayer
    {
        ILayer Next();
    }

    public interface IFeatureLayer : ILayer { }

    public interface ISelectionSet
    {
        int Count { get; }
        void Search(IQueryFilter queryFilter, bool recycling, out ICursor cursor);
    }

    public interface IFeatureSelection
    {
        ISelectionSet SelectionSet { get; }
    }

    public interface IStandaloneTable
    {
        string Name { get; }
        ITable Table { get; }
    }

    public interface IStandaloneTableCollection
    {
        int StandaloneTableCount { get; }
        IStandaloneTable get_StandaloneTable(int index);
        void AddStandaloneTable(IStandaloneTable table);
    }

    public interface IActiveView
    {
        IEnvelope Extent { get; set; }
        IScreenDisplay ScreenDisplay { get; }
        void Refresh();
    }

    public interface IMap
    {
        esriUnits MapUnits { get; set; }
        double MapScale { get; set; }
    }

    public interface IMaps
    {
        int Count { get; }
        IMap this[int index] { get; }
    }

    internal class TablaIndependiente : IStandaloneTable
    {
        internal TablaIndependiente(ITable tabla)
        {
            Table = tabla;
        }

        public string Name { get { return ((IDataset)Table).Name; } }
        public ITable Table { get; private set; }
    }

    /// <summary>
    /// El mapa, que es también su vista de datos: extensión, unidades, escala y la pantalla donde se dibuja.
    /// </summary>
    public class MapClass : IMap, IActiveView, IStandaloneTableCollection
    {
        private readonly List<IStandaloneTable> tablas = new List<IStandaloneTable>();
        private readonly ScreenDisplayClass pantalla = new ScreenDisplayClass();

        public esriUnits MapUnits { get; set; }
        /// <summary>
        /// Scale and Extent are separate stored values here, so setting one leaves the other
        /// unchanged. In ArcGIS, a new MapScale changes the visible extent and a new Extent changes
        /// the scale.
        /// </summary>
        public double MapScale { get; set; }
        public IEnvelope Extent { get; set; }

        public IScreenDisplay ScreenDisplay
        {
            get { return pantalla; }
        }

        /// <summary>Aquí no hay ventana que redibujar.</summary>
        public void Refresh()
        {
        }

        public int StandaloneTableCount
        {
            get { return tablas.Count; }
        }

        public IStandaloneTable get_StandaloneTable(int index)
        {
            return tablas[index];
        }

        public void AddStandaloneTable(IStandaloneTable table)
        {
            tablas.Add(table);
        }
    }
}
