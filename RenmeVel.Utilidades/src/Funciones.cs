/*
 * Provides static ArcMap display helpers: zooming the active view to a geometry or an envelope,
 * and flashing a geometry on screen by drawing it twice with an inverting raster operation. The
 * zoom methods change the view extent, then refresh and pump window messages so the new extent is
 * painted before they return. FlashFeature opens a drawing session on the active view's screen
 * display, hands the geometry to the Flash method that matches its type, and closes the session;
 * the individual Flash methods draw straight to the display and rely on that session being open.
 * ModelessDialog wraps a raw window handle as a WinForms owner window.
 */
using System;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using System.Threading;
using System.Windows.Forms;

namespace RenmeVel.Utilidades
{
    /// <summary>
    /// Exposes a native window handle through IWin32Window, the type that WinForms calls such as
    /// Form.Show and MessageBox.Show accept as an owner.
    /// </summary>
    public class ModelessDialog : IWin32Window
    {
      private IntPtr _hwnd;

      public IntPtr Handle
      {
         get { return _hwnd; }
      }

      /// <summary>
      /// The handle is stored as given, and nothing checks that it refers to a live window.
      /// </summary>
      public ModelessDialog(IntPtr handle)
      {
         _hwnd = handle;
      }
   }   

    
    public static class Funciones
    {
        #region Zoom objeto
        /// <summary>
        /// Zooms the active view to pGeom. Points and multipoints get a fixed additive margin and a
        /// fixed 1:1000 scale, because their envelope can have no size. Other geometries are framed
        /// by their envelope, tripled around its centre.
        /// </summary>
        public static void ZoomElemento(IGeometry pGeom, IMxDocument pMXDoc)
        {
            IActiveView pAV = pMXDoc.ActiveView;
            IEnvelope pEnvelope = pGeom.Envelope;

            if (pGeom.GeometryType == esriGeometryType.esriGeometryPoint || pGeom.GeometryType == esriGeometryType.esriGeometryMultipoint)
            {
                // Additive expansion adds 3 map units on each side, so a single point's zero-size
                // envelope becomes 6 by 6 units.
                pEnvelope.Expand(3, 3, false);
                pAV.Extent = pEnvelope;

                // The scale can only be applied when the map knows its units, so unknown units are
                // set to meters first.
                if (pMXDoc.FocusMap.MapUnits == esriUnits.esriUnknownUnits)
                {
                    pMXDoc.FocusMap.MapUnits = esriUnits.esriMeters;
                }
                // The final zoom level comes from this scale rather than from the small extent set
                // just above.
                pMXDoc.FocusMap.MapScale = 1000;
            }
            else
            {
                // Ratio expansion multiplies width and height by 3 about the centre, e.g. a 100 by
                // 40 envelope becomes 300 by 120.
                pEnvelope.Expand(3, 3, true);
                pAV.Extent = pEnvelope;
            }

            // DoEvents lets the refresh be processed now, so the new extent is painted before
            // control returns to the caller.
            pMXDoc.ActiveView.Refresh();
            Application.DoEvents();
        }

        /// <summary>
        /// Frames an envelope with a 1.5 ratio margin, e.g. 200 by 100 becomes 300 by 150. Expand
        /// changes the passed envelope object itself, so the caller's envelope is enlarged as well.
        /// </summary>
        public static void ZoomEnvelopeElementos(IEnvelope pEnvelope, IMxDocument pMXDoc)
        {
            IActiveView pAV = pMXDoc.ActiveView;
             
            pEnvelope.Expand(1.5, 1.5, true);
            pAV.Extent = pEnvelope;

            pMXDoc.ActiveView.Refresh();
            Application.DoEvents();
        }
        #endregion 
        
        #region flasheado
        /// <summary>
        /// Flashea el elemento que se le pasa como parámetro
        /// </summary>
        /// <param name="pGeom">el elemento geográfico</param>
        public static void FlashFeature(IGeometry pGeom, IMxDocument pMXDoc)
        {
            // The Flash helpers draw directly on the screen display, so they have to run between
            // this call and FinishDrawing.
            pMXDoc.ActiveView.ScreenDisplay.StartDrawing(0, -1);

            // Geometry types without a case draw nothing, but the drawing session is still closed.
            switch (pGeom.GeometryType)
            {
                case esriGeometryType.esriGeometryPoint:
                    FlashPoint(pMXDoc.ActiveView.ScreenDisplay, pGeom);
                    break;
                case esriGeometryType.esriGeometryPolyline:
                case esriGeometryType.esriGeometryLine:
                    FlashLine(pMXDoc.ActiveView.ScreenDisplay, pGeom);
                    break;
                case esriGeometryType.esriGeometryPolygon:
                    FlashPolygon(pMXDoc.ActiveView.ScreenDisplay, pGeom);
                    break;
                case esriGeometryType.esriGeometryMultipoint:
                    FlashMultipoint(pMXDoc.ActiveView.ScreenDisplay, pGeom);
                    break;
            }

            pMXDoc.ActiveView.ScreenDisplay.FinishDrawing();
        }

        /// <summary>
        /// Muestra el flasheado en linea
        /// </summary>
        /// <param name="pDisplay">el display activo</param>
        /// <param name="pGeometry">la geometria</param>
        public static void FlashLine(IScreenDisplay pDisplay, IGeometry pGeometry)
        {
            ISimpleLineSymbol pLineSym = new SimpleLineSymbolClass();
            pLineSym.Width = 4;
            ISymbol pSymbol = (ISymbol)pLineSym;
            IRgbColor pColor = new RgbColorClass();
            pColor.Green = 128;

            pSymbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;
            pDisplay.SetSymbol(pSymbol);

            // The two identical draws must stay paired, because a single draw would leave the
            // inverted line on screen.
            pDisplay.DrawPolyline(pGeometry);
            //time pause
            Thread.Sleep(800);
            //undraw--remove that polyline
            pDisplay.DrawPolyline(pGeometry);
        }

        /// <summary>
        /// Muestra el flasheado de poligono
        /// </summary>
        /// <param name="pDisplay"></param>
        /// <param name="pGeometry"></param>
        public static void FlashPolygon(IScreenDisplay pDisplay, IGeometry pGeometry)
        {
            ISimpleFillSymbol pFillSymbol = new SimpleFillSymbolClass();
            ISymbol pSymbol = (ISymbol)pFillSymbol;
            // With no outline, only the interior is inverted, so the flash covers just the filled
            // area.
            pFillSymbol.Outline = null;
            IRgbColor pColor = new RgbColorClass();
            pColor.Green = 128;

            pSymbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;
            pDisplay.SetSymbol(pSymbol);

            pDisplay.DrawPolygon(pGeometry);
            // The calling thread is blocked for 800 ms while the inverted shape stays visible.
            Thread.Sleep(800);
            pDisplay.DrawPolygon(pGeometry);
        }

        /// <summary>
        /// Muestra el flasheado de punto
        /// </summary>
        /// <param name="pDisplay"></param>
        /// <param name="pGeometry"></param>
        public static void FlashPoint(IScreenDisplay pDisplay, IGeometry pGeometry)
        {
            ISimpleMarkerSymbol pMarkerSymbol = new SimpleMarkerSymbolClass();
            pMarkerSymbol.Style = esriSimpleMarkerStyle.esriSMSCircle;
            ISymbol pSymbol = (ISymbol)pMarkerSymbol;
            IRgbColor pColor = new RgbColorClass();
            pColor.Green = 128;

            pSymbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;
            pDisplay.SetSymbol(pSymbol);

            pDisplay.DrawPoint(pGeometry);
            Thread.Sleep(800);
            pDisplay.DrawPoint(pGeometry);
        }

        /// <summary>
        /// Muestra el flasheado en multipunto
        /// </summary>
        /// <param name="pDisplay"></param>
        /// <param name="pGeometry"></param>
        public static void FlashMultipoint(IScreenDisplay pDisplay, IGeometry pGeometry)
        {
            ISimpleMarkerSymbol pMarkerSymbol = new SimpleMarkerSymbolClass();
            pMarkerSymbol.Style = esriSimpleMarkerStyle.esriSMSCircle;
            ISymbol pSymbol = (ISymbol)pMarkerSymbol;
            IRgbColor pColor = new RgbColorClass();
            pColor.Green = 128;

            pSymbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;
            pDisplay.SetSymbol(pSymbol);

            pDisplay.DrawMultipoint(pGeometry);
            Thread.Sleep(800);
            pDisplay.DrawMultipoint(pGeometry);
        }
        #endregion
    }
}
