/*
 * Runs a console walkthrough of the libraries over one in-memory document. It calls the three
 * ObvaTra Dummy objects, then loads the language and GML settings. It builds an empty DataSet from
 * TablasCYTAVAN.xsd, wraps it in an MxDocumentClass, and passes that document to every
 * RenmeVel.Logica call: inserts, read-backs, an incident update and a file-record deletion.
 * Finally it zooms to a polygon and prints the active view extent.
 */
using System;
using System.Data;
using System.IO;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.IO;
using RenmeVel.Negocio;
using RenmeVel.Utilidades;

namespace Bibliotecas
{
    /// <summary>
    /// Ejemplo de las bibliotecas, en el lugar de la extensión de ArcMap que las llama: carga el idioma
    /// y los ajustes, entrega un documento con las tablas CYTAVAN_* y trabaja con ellas por RenmeVel.Logica.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // Each Dummy receives its own label through Execute, and the three Value properties
            // are printed together only after all three have run.
            ObvaTra.Logica.Dummy logica = new ObvaTra.Logica.Dummy();
            ObvaTra.DAO.Dummy dao = new ObvaTra.DAO.Dummy();
            ObvaTra.Negocio.Dummy negocio = new ObvaTra.Negocio.Dummy();
            logica.Execute("lógica");
            dao.Execute("datos");
            negocio.Execute("negocio");
            Console.WriteLine("ObvaTra: " + logica.Value + ", " + dao.Value + ", " + negocio.Value);

            // Both loads run before any GeneralGml property is read, so the language, GML path and
            // XSD names printed next are the loaded ones.
            IdiomaBD.CargarIdioma();
            GeneralGml.CargarConfigXmlGml();
            Console.WriteLine("CYTAVAN.xml: idioma " + GeneralGml.IdiomaGml + ", GML en " + GeneralGml.RutaGml + ", XSD " + GeneralGml.XsdExport + " y " + GeneralGml.XsdVal);

            DataSet tablas = new DataSet();
            // Only the schema is read, so every table starts with no rows. A missing
            // TablasCYTAVAN.xsd makes ReadXmlSchema throw before anything is inserted.
            tablas.ReadXmlSchema(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TablasCYTAVAN.xsd"));
            IMxDocument doc = new MxDocumentClass(tablas);

            RenmeVel.Logica.Estados.Insertar(new Estado { Descripcion = "Abierta" }, doc);
            // The returned SumiGest supplies the IdSumigest used for the element link and the
            // read-back below. The returned incident is used the same way.
            SumiGest sumiGest = RenmeVel.Logica.SumiGestores.Insertar(new SumiGest { Tipo = "Suministrador", Nombre = "Aguas del Norte", Telefono = "900100200" }, doc);
            Incidencia incidencia = RenmeVel.Logica.Incidencias.Insertar(new Incidencia { TipoRed = "Abastecimiento", Descripcion = "Fuga en la válvula", FApertura = DateTime.Today, Estado = "Abierta" }, doc);
            RenmeVel.Logica.Expedientes.Insertar(new Expediente { CodExp = "EXP-001", Fecha = DateTime.Today, Titulo = "Renovación de válvulas" }, doc);
            // Both links point at element 15 of layer Valvulas, the same pair later passed to
            // RecuperarPorElemento.
            RenmeVel.Logica.ElementosSumiGestores.Insertar(new ElementoSumiGest { IdSumigest = sumiGest.IdSumigest, Capa = "Valvulas", IdElem = 15 }, doc);
            RenmeVel.Logica.ElementosIncidencias.Insertar(new ElementoIncidencia { IdInci = incidencia.IdInci, Capa = "Valvulas", IdElem = 15 }, doc);

            Console.WriteLine("Estado 1: " + RenmeVel.Logica.Estados.Recuperar(1, doc).Descripcion);
            Console.WriteLine("SumiGest " + sumiGest.IdSumigest + ": " + RenmeVel.Logica.SumiGestores.Recuperar(sumiGest.IdSumigest, doc).Nombre);
            Incidencia leida = RenmeVel.Logica.Incidencias.Recuperar(incidencia.IdInci, doc);
            // When FCierre holds no value, "pendiente" is printed instead of a date.
            Console.WriteLine("Incidencia " + leida.IdInci + ": " + leida.Descripcion + ", abierta el " + leida.FApertura.Value.ToShortDateString() + ", cierre " + (leida.FCierre.HasValue ? leida.FCierre.ToString() : "pendiente"));
            Console.WriteLine("Expediente EXP-001: " + RenmeVel.Logica.Expedientes.RecuperarPorCodigo("EXP-001", doc).Titulo);
            foreach (ElementoSumiGest enlace in RenmeVel.Logica.ElementosSumiGestores.RecuperarPorElemento("Valvulas", 15, doc))
            {
                Console.WriteLine("Valvulas 15 -> SumiGest " + enlace.IdSumigest);
            }
            foreach (ElementoIncidencia enlace in RenmeVel.Logica.ElementosIncidencias.RecuperarPorElemento("Valvulas", 15, doc))
            {
                Console.WriteLine("Valvulas 15 -> Incidencia " + enlace.IdInci);
            }

            // The changes are made on the object that was read back. They reach the document only
            // through Actualizar, and the next Recuperar shows the new Estado.
            leida.FCierre = DateTime.Today;
            leida.Estado = "Cerrada";
            RenmeVel.Logica.Incidencias.Actualizar(leida, doc);
            Console.WriteLine("Incidencia " + leida.IdInci + " actualizada: " + RenmeVel.Logica.Incidencias.Recuperar(leida.IdInci, doc).Estado);
            // Borrar receives an Expediente with only CodExp filled in. ExisteCodigoExpediente
            // then reports whether that code is still present.
            RenmeVel.Logica.Expedientes.Borrar(new Expediente { CodExp = "EXP-001" }, doc);
            Console.WriteLine("Expediente EXP-001 borrado; ¿existe? " + RenmeVel.Logica.Expedientes.ExisteCodigoExpediente("EXP-001", doc));

            // The polygon spans x 100 to 200 and y 100 to 140. It is wrapped in Geometria for
            // ZoomElemento, and the extent printed next is read from doc.ActiveView afterwards.
            Funciones.ZoomElemento(new Geometria(new WKTReader().Read("POLYGON ((100 100, 200 100, 200 140, 100 140, 100 100))")), doc);
            IEnvelope extension = doc.ActiveView.Extent;
            Console.WriteLine("Extensión de la vista: " + extension.XMin + " " + extension.YMin + " " + extension.XMax + " " + extension.YMax);
        }
    }
}
