/*
 * Tests the map helpers in Funciones, which zoom to and flash geometries on a fresh document, and
 * the two form translators that read control texts from resource files. Geometries are parsed from
 * WKT with NetTopologySuite and wrapped as ArcObjects IGeometry through Geometria, so exact
 * extents and draw calls can be asserted.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using Infragistics.Win.Misc;
using NetTopologySuite.IO;
using RenmeVel.Utilidades;
using Xunit;

namespace RenmeVel.Tests
{
    public class VistaYFormulariosTests
    {
        private readonly IMxDocument doc = Documento.Nuevo();

        private static IGeometry Geometria(string wkt)
        {
            return new Geometria(new WKTReader().Read(wkt));
        }

        private static double[] Coordenadas(IEnvelope sobre)
        {
            return new[] { sobre.XMin, sobre.YMin, sobre.XMax, sobre.YMax };
        }

        [Fact]
        public void ZoomAPuntoAPoligonoYASobre()
        {
            // A point has no size, so the view is centered on it with a 6-unit extent, 10±3 by
            // 20±3; the map is also set to meters and a scale of 1000.
            Funciones.ZoomElemento(Geometria("POINT (10 20)"), doc);
            Assert.Equal(new[] { 7.0, 17, 13, 23 }, Coordenadas(doc.ActiveView.Extent));
            Assert.Equal(esriUnits.esriMeters, doc.FocusMap.MapUnits);
            Assert.Equal(1000, doc.FocusMap.MapScale);

            doc.FocusMap.MapScale = 5000;
            // The polygon spans 100 by 40, and the extent grows by one full width and height on
            // each side: 100−100=0 to 200+100=300 and 100−40=60 to 140+40=180. The scale set
            // earlier is kept.
            Funciones.ZoomElemento(Geometria("POLYGON ((100 100, 200 100, 200 140, 100 140, 100 100))"), doc);
            Assert.Equal(new[] { 0.0, 60, 300, 180 }, Coordenadas(doc.ActiveView.Extent));
            Assert.Equal(5000, doc.FocusMap.MapScale);

            IEnvelope sobre = new EnvelopeClass();
            sobre.PutCoords(0, 0, 200, 100);
            // ZoomEnvelopeElementos widens the given envelope in place by a quarter of its size on
            // each side, 200/4=50 and 100/4=25, and then sets that same object as the extent.
            Funciones.ZoomEnvelopeElementos(sobre, doc);
            Assert.Equal(new[] { -50.0, -25, 250, 125 }, Coordenadas(sobre));
            Assert.Same(sobre, doc.ActiveView.Extent);
        }

        [Fact]
        public void FlashDibujaDosVecesConSuSimbolo()
        {
            ScreenDisplayClass pantalla = (ScreenDisplayClass)doc.ActiveView.ScreenDisplay;
            string[] wkts = { "POLYGON ((0 0, 1 0, 1 1, 0 0))", "LINESTRING (0 0, 1 1)", "POINT (1 1)", "MULTIPOINT ((1 1), (2 2))" };

            // Each geometry is drawn twice with its matching Draw call, while the bare envelope
            // matches none of the shapes and adds no draws, which leaves eight.
            foreach (string wkt in wkts)
            {
                Funciones.FlashFeature(Geometria(wkt), doc);
            }
            IEnvelope sobre = new EnvelopeClass();
            Funciones.FlashFeature(sobre, doc);

            Assert.Equal(new[] { "DrawPolygon", "DrawPolygon", "DrawPolyline", "DrawPolyline", "DrawPoint", "DrawPoint", "DrawMultipoint", "DrawMultipoint" },
                pantalla.Dibujos.Select(d => d.Metodo));
            // NotXOrPen inverts against the screen, so the second identical draw restores what was
            // there and the flash disappears.
            Assert.All(pantalla.Dibujos, d => Assert.Equal(esriRasterOpCode.esriROPNotXOrPen, d.Simbolo.ROP2));
            Assert.Null(((ISimpleFillSymbol)pantalla.Dibujos[0].Simbolo).Outline);
            Assert.Equal(4, ((ISimpleLineSymbol)pantalla.Dibujos[2].Simbolo).Width);
            Assert.Equal(esriSimpleMarkerStyle.esriSMSCircle, ((ISimpleMarkerSymbol)pantalla.Dibujos[6].Simbolo).Style);
        }

        [Theory]
        [InlineData("LanguageUTI")]
        [InlineData("LanguageDAO")]
        public void TraduceTextosYTooltipsDeLosControles(string recursos)
        {
            // Writes a temporary es-ES resource file whose keys join the form name, the control
            // name and Text or Tooltip with underscores; the finally block deletes it so it does
            // not reach other tests.
            string fichero = Path.Combine(Documento.Carpeta, recursos + ".es-ES.resources");
            using (ResourceWriter escritor = new ResourceWriter(fichero))
            {
                escritor.AddResource("FrmIncidencia_lblNombre_Text", "Nombre:");
                escritor.AddResource("FrmIncidencia_btnAceptar_Text", "Aceptar");
                escritor.AddResource("FrmIncidencia_btnAceptar_Tooltip", "Guarda la incidencia");
            }
            try
            {
                using (Form formulario = new Form { Name = "FrmIncidencia" })
                using (ToolTip ayuda = new ToolTip())
                {
                    Panel panel = new Panel { Name = "pnlDatos" };
                    Label nombre = new Label { Name = "lblNombre", Text = "lblNombre" };
                    UltraButton aceptar = new UltraButton { Name = "btnAceptar", Text = "btnAceptar" };
                    Label sinClave = new Label { Name = "lblFecha", Text = "Fecha" };
                    // The controls sit inside a panel, so the translators must walk nested
                    // containers; lblFecha has no key and must keep its text.
                    panel.Controls.AddRange(new Control[] { nombre, aceptar, sinClave });
                    formulario.Controls.Add(panel);

                    // The translators in Utilidades and in DAO.Utilidades are each given their own
                    // resource file and must give the same result.
                    if (recursos == "LanguageUTI")
                    {
                        IdiomaBD.Traduce(formulario, ayuda, formulario);
                    }
                    else
                    {
                        RenmeVel.DAO.Utilidades.Idioma.Traduce(formulario, ayuda, formulario);
                    }

                    Assert.Equal("Nombre:", nombre.Text);
                    Assert.Equal("Aceptar", aceptar.Text);
                    Assert.Equal("Guarda la incidencia", ayuda.GetToolTip(aceptar));
                    Assert.Equal("Fecha", sinClave.Text);
                }
            }
            finally
            {
                File.Delete(fichero);
            }
        }
    }
}
