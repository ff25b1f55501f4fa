using System.Data;
using System.IO;
using ESRI.ArcGIS.ArcMapUI;
using RenmeVel.Utilidades;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RenmeVel.Tests
{
    /// <summary>
    /// Lo que hace la extensión de ArcMap antes de llamar a la biblioteca: carga el idioma y entrega
    /// un documento con las tablas CYTAVAN_* del esquema de RenmeVel.DAO.
    /// </summary>
    internal static class Documento
    {
        internal static string Carpeta
        {
            get { return Path.GetDirectoryName(typeof(Documento).Assembly.Location); }
        }

        internal static IMxDocument Nuevo()
        {
            IdiomaBD.CargarIdioma();
            DataSet tablas = new DataSet();
            tablas.ReadXmlSchema(Path.Combine(Carpeta, "TablasCYTAVAN.xsd"));
            return new MxDocumentClass(tablas);
        }
    }
}
