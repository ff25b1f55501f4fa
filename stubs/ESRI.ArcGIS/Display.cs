// Sustituto de ArcGIS (ESRI.ArcGIS.Display). La pantalla es un renderizador: aquí solo anota cada
// geometría que se dibuja entre StartDrawing y FinishDrawing, con el símbolo puesto para ella.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Display
{
    public enum esriRasterOpCode { esriROPCopyPen = 13, esriROPNotXOrPen = 10 }
    public enum esriSimpleMarkerStyle { esriSMSCircle = 0, esriSMSSquare = 1 }

    public interface ISymbol
    {
        esriRasterOpCode ROP2 { get; set; }
    }

    public interface ILineSymbol
    {
        double Width { get; set; }
    }

    public interface ISimpleLineSymbol : ILineSymbol { }

    public interface ISimpleFillSymbol
    {
        ILineSymbol Outline { get; set; }
    }

    public interface ISimpleMarkerSymbol
    {
        esriSimpleMarkerStyle Style { get; set; }
    }

    public interface IRgbColor
    {
        int Green { get; set; }
    }

    public class SimpleLineSymbolClass : ISimpleLineSymbol, ISymbol
    {
        public double Width { get; set; }
        public esriRasterOpCode ROP2 { get; set; }
    }

    public class SimpleFillSymbolClass : ISimpleFillSymbol, ISymbol
    {
        public ILineSymbol Outline { get; set; } = new SimpleLineSymbolClass();
        public esriRasterOpCode ROP2 { get; set; }
    }

    public class SimpleMarkerSymbolClass : ISimpleMarkerSymbol, ISymbol
    {
        public esriSimpleMarkerStyle Style { get; set; }
        public esriRasterOpCode ROP2 { get; set; }
    }

    public class RgbColorClass : IRgbColor
    {
        public int Green { get; set; }
    }

    public interface IScreenDisplay
    {
        void StartDrawing(int hDC, short cacheID);
        void FinishDrawing();
        void SetSymbol(ISymbol sym);
        void DrawPoint(IGeometry geometry);
        void DrawMultipoint(IGeometry geometry);
        void DrawPolyline(IGeometry geometry);
        void DrawPolygon(IGeometry geometry);
    }

    /// <summary>Lo que se dibujó: con qué método, qué geometría y con qué símbolo.</summary>
    public class Dibujo
    {
        public string Metodo { get; internal set; }
        public IGeometry Geometria { get; internal set; }
        public ISymbol Simbolo { get; internal set; }
    }

    public class ScreenDisplayClass : IScreenDisplay
    {
        private bool dibujando;
        private ISymbol simbolo;

        public List<Dibujo> Dibujos { get; } = new List<Dibujo>();

        /// <summary>
        /// hDC and cacheID are ignored and nothing is drawn; only the flag checked by Anotar is
        /// set. ArcGIS draws into the given device context and display cache.
        /// </summary>
        public void StartDrawing(int hDC, short cacheID)
        {
            dibujando = true;
        }

        public void FinishDrawing()
        {
            dibujando = false;
        }

        public void SetSymbol(ISymbol sym)
        {
            simbolo = sym;
        }

        private void Anotar(string metodo, IGeometry geometria)
        {
            if (!dibujando)
            {
                throw new InvalidOperationException("Se dibuja fuera de StartDrawing y FinishDrawing");
            }
            Dibujos.Add(new Dibujo { Metodo = metodo, Geometria = geometria, Simbolo = simbolo });
        }

        public void DrawPoint(IGeometry geometry) { Anotar("DrawPoint", geometry); }
        public void DrawMultipoint(IGeometry geometry) { Anotar("DrawMultipoint", geometry); }
        public void DrawPolyline(IGeometry geometry) { Anotar("DrawPolyline", geometry); }
        public void DrawPolygon(IGeometry geometry) { Anotar("DrawPolygon", geometry); }
    }
}
