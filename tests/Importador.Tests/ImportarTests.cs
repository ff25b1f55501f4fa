/*
 * Runs the importer on GML files written into fresh folders and checks what lands in each kind of
 * destination. A plain folder receives shapefiles, read back with NetTopologySuite. A .gdb folder
 * and its subfolders receive one XML table per class, read with DataTable. A .sde file is refused
 * without a licence. Importing twice appends, multipoints are split when the target class holds
 * points, and cancellation stops before the next layer. Importar hands back the parameter array so
 * the derived output can be read after Execute.
 */
using System.Data;
using System.IO;
using System.Linq;
using CYTAVAN02Importador;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using Pruebas;
using Xunit;

namespace Importador.Tests
{
    public class ImportarTests
    {
        /// <summary>
        /// Each entity becomes one featureMember whose element is named after the layer. Its gml:id
        /// is the layer name, a dot and its index, such as tramos.0 and tramos.1.
        /// </summary>
        private static string Gml(string carpeta, string capa, params string[] entidades)
        {
            string ruta = Datos.Ruta(carpeta, capa + ".gml");
            File.WriteAllText(ruta,
                "<gml:FeatureCollection xmlns:gml=\"http://www.opengis.net/gml\" xmlns:app=\"http://www.valvator.es/gml\">" +
                string.Concat(entidades.Select((e, i) => "<gml:featureMember><app:" + capa + " gml:id=\"" + capa + "." + i + "\">" + e + "</app:" + capa + "></gml:featureMember>")) +
                "</gml:FeatureCollection>");
            return ruta;
        }

        private static string Tramos(string carpeta)
        {
            // Two line features with EPSG:25830 geometry. The second ends at (9, 0), which the
            // first test checks after the round trip.
            return Gml(carpeta, "tramos",
                "<app:the_geom><gml:LineString srsName=\"EPSG:25830\"><gml:coordinates>0,0 5,5</gml:coordinates></gml:LineString></app:the_geom><app:descripcion_larga>Principal</app:descripcion_larga>" + Direccion("Mayor", "3"),
                "<app:the_geom><gml:LineString srsName=\"EPSG:25830\"><gml:coordinates>5,5 9,0</gml:coordinates></gml:LineString></app:the_geom><app:descripcion_larga>Ramal</app:descripcion_larga>" + Direccion("Real", "7"));
        }

        /// <summary>Dos campos cuyos nombres comparten sus 10 primeros caracteres.</summary>
        private static string Direccion(string calle, string numero)
        {
            return "<app:direccion_calle>" + calle + "</app:direccion_calle><app:direccion_numero>" + numero + "</app:direccion_numero>";
        }

        private static IGPMessages Importar(string capas, string destino, ITrackCancel seguimiento, out IArray parametros)
        {
            CYTAVAN02ImportarGmlFunction funcion = new CYTAVAN02ImportarGmlFunction();
            IGPMessages mensajes = new GPMessagesClass();
            parametros = Datos.Parametros(funcion, capas, destino);
            funcion.Execute(parametros, seguimiento, null, mensajes);
            return mensajes;
        }

        [Fact]
        public void UnaCapaEnUnaCarpetaSeCreaYLuegoSeAnade()
        {
            string entrada = Datos.CarpetaNueva();
            string destino = Datos.CarpetaNueva();
            string tramos = Tramos(entrada);
            IArray parametros;

            Importar(tramos, destino, new TrackCancelClass(), out parametros);

            // The derived output is set to the path of the shapefile created in the destination,
            // named after the GML layer.
            Assert.Equal(Datos.Ruta(destino, "tramos.shp"), ((IGPParameter)parametros.get_Element(2)).Value.GetAsText());
            Feature[] leidas = NetTopologySuite.IO.Esri.Shapefile.ReadAllFeatures(Path.Combine(destino, "tramos.shp"));
            // Shapefile field names are cut to ten characters. descripcion_larga becomes
            // descripcio and direccion_calle becomes direccion_. direccion_numero would clash with
            // direccion_, so it becomes direccio_1.
            Assert.Equal(new[] { "Principal", "Ramal" }, leidas.Select(f => f.Attributes["descripcio"]));
            Assert.Equal(new[] { "Mayor", "Real" }, leidas.Select(f => f.Attributes["direccion_"]));
            Assert.Equal(new[] { "3", "7" }, leidas.Select(f => f.Attributes["direccio_1"]));
            // gml:id is not imported as an attribute.
            Assert.DoesNotContain("gml_id", leidas[0].Attributes.GetNames());
            Assert.Equal(new Coordinate(9, 0), leidas[1].Geometry.Coordinates.Last());

            // A second import into the same folder finds tramos.shp and appends to it rather than
            // replacing it.
            IGPMessages mensajes = Importar(tramos, destino, new TrackCancelClass(), out parametros);

            Assert.Contains("La capa ya existe en el destino: se añaden sus entidades.", Datos.Mensajes(mensajes));
            leidas = NetTopologySuite.IO.Esri.Shapefile.ReadAllFeatures(Path.Combine(destino, "tramos.shp"));
            // Appended records follow the existing ones in order, and the truncated-name mapping
            // is the same, so direccio_1 still holds the numbers.
            Assert.Equal(new[] { "Principal", "Ramal", "Principal", "Ramal" }, leidas.Select(f => f.Attributes["descripcio"]));
            Assert.Equal(new[] { "3", "7", "3", "7" }, leidas.Select(f => f.Attributes["direccio_1"]));
        }

        [Fact]
        public void EnUnaGeodatabaseYEnSusConjuntosLaClaseConservaLosNombresLargos()
        {
            string entrada = Datos.CarpetaNueva();
            string gdb = Datos.Ruta(Datos.CarpetaNueva(), "destino.gdb");
            // A subfolder inside the .gdb folder is the destination of the second import, as a
            // feature dataset.
            Directory.CreateDirectory(Path.Combine(gdb, "red"));

            Importar(Tramos(entrada), gdb, new TrackCancelClass(), out _);
            Importar(Tramos(entrada), Datos.Ruta(gdb, "red"), new TrackCancelClass(), out _);

            // Each class is stored as tramos.xml. Inside the geodatabase the long names survive,
            // after the OBJECTID and SHAPE columns.
            foreach (string clase in new[] { Path.Combine(gdb, "tramos.xml"), Path.Combine(gdb, "red", "tramos.xml") })
            {
                DataTable tabla = new DataTable();
                tabla.ReadXml(clase);
                Assert.Equal(new[] { "OBJECTID", "SHAPE", "descripcion_larga", "direccion_calle", "direccion_numero" }, tabla.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new[] { "Principal", "Ramal" }, tabla.Rows.Cast<DataRow>().Select(r => r["descripcion_larga"]));
            }
        }

        [Fact]
        public void LosMultipuntosLleganComoPuntosAUnaClaseDePuntos()
        {
            string entrada = Datos.CarpetaNueva();
            string destino = Datos.CarpetaNueva();
            // An existing point shapefile, holding P0 at (100, 100) and no projection, makes the
            // target class a point class.
            Datos.Shapefile(destino, "pozos", null, ("POINT (100 100)", Datos.Atributos(("nombre", "P0"))));
            string pozos = Gml(entrada, "pozos",
                "<app:the_geom><gml:MultiPoint><gml:pointMember><gml:Point><gml:coordinates>1,1</gml:coordinates></gml:Point></gml:pointMember>" +
                "<gml:pointMember><gml:Point><gml:coordinates>2,2</gml:coordinates></gml:Point></gml:pointMember></gml:MultiPoint></app:the_geom><app:nombre>P1</app:nombre>");

            Importar(pozos, destino, new TrackCancelClass(), out _);

            Feature[] leidas = NetTopologySuite.IO.Esri.Shapefile.ReadAllFeatures(Path.Combine(destino, "pozos.shp"));
            Assert.Equal(new[] { "P0", "P1", "P1" }, leidas.Select(f => f.Attributes["nombre"]));
            Assert.All(leidas, f => Assert.IsType<Point>(f.Geometry));
            // The two-point multipoint became two point features, each with nombre P1, appended
            // after P0.
            Assert.Equal(new[] { 100.0, 1, 2 }, leidas.Select(f => f.Geometry.Coordinate.X));
        }

        [Fact]
        public void UnaBaseDeDatosRemotaSinLicenciaSeRechaza()
        {
            string entrada = Datos.CarpetaNueva();
            string carpeta = Datos.CarpetaNueva();
            // An empty file with the .sde extension is passed as the destination.
            File.WriteAllText(Path.Combine(carpeta, "conexion.sde"), "");

            IGPMessages mensajes = Importar(Tramos(entrada), Datos.Ruta(carpeta, "conexion.sde"), new TrackCancelClass(), out _);

            IGPMessage error = mensajes.GetMessage(mensajes.Count - 1);
            Assert.Equal(esriGPMessageType.esriGPMessageTypeError, error.Type);
            // Without a licence, the import ends with this error as its last message.
            Assert.Equal("No se dispone de licencia (ArcEditor o ArcInfo) para escribir en una base de datos remota.", error.Description);
            // Nothing is written beside the connection file.
            Assert.Equal(new[] { "conexion.sde" }, Directory.GetFiles(carpeta).Select(Path.GetFileName));
        }

        [Fact]
        public void UnaEjecucionCanceladaNoPasaALaSiguienteCapa()
        {
            string entrada = Datos.CarpetaNueva();
            string destino = Datos.CarpetaNueva();
            string pozos = Gml(entrada, "pozos", "<app:the_geom><gml:Point><gml:coordinates>1,1</gml:coordinates></gml:Point></app:the_geom>");

            // The run is cancelled after tramos has started. Its shapefile exists, but the
            // importer does not go on to pozos.
            Importar(Tramos(entrada) + ";" + pozos, destino, new Datos.CancelaTras(1), out _);

            Assert.True(File.Exists(Path.Combine(destino, "tramos.shp")));
            Assert.False(File.Exists(Path.Combine(destino, "pozos.shp")));
        }
    }
}
