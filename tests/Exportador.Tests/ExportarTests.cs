/*
 * Runs the exporter end to end on shapefiles or GML files written into fresh folders, against a
 * small schema whose feature types all extend an empty Entidad type, and reads the output back
 * with LINQ to XML. The tests cover several layers merged into one FeatureCollection with a common
 * envelope, element order taken from the schema, long field names and nil values from a GML
 * source, schema violations reported without stopping the write, empty layers, and cancellation at
 * two points. Success means that no message read through Datos.Mensajes starts with Error.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CYTAVAN01Exportador;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
using Pruebas;
using Xunit;

namespace Exportador.Tests
{
    public class ExportarTests
    {
        /// <summary>
        /// Namespace of the GML elements, such as FeatureCollection, featureMember, boundedBy and
        /// the geometries.
        /// </summary>
        private static readonly XNamespace Gml = "http://www.opengis.net/gml";
        /// <summary>
        /// Namespace of the feature and attribute elements. It must equal the targetNamespace that
        /// Xsd writes, or the Element lookups below find nothing.
        /// </summary>
        private static readonly XNamespace App = "http://www.valvator.es/gml";

        /// <summary>
        /// Projected CRS in WKT carrying EPSG authority 25830. The exporter must turn it into the
        /// code that appears in both srsName forms asserted later.
        /// </summary>
        private const string Prj = "PROJCS[\"ETRS89 / UTM zone 30N\",GEOGCS[\"ETRS89\",DATUM[\"ETRS89\",SPHEROID[\"GRS 1980\",6378137,298.257222101]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"],UNIT[\"metre\",1],AUTHORITY[\"EPSG\",\"25830\"]]";

        /// <summary>
        /// Writes the schema into the given folder, always under the same file name, with the empty
        /// Entidad base type followed by the layer types passed in tipos, and returns the schema's
        /// path.
        /// </summary>
        private static string Xsd(string carpeta, string tipos)
        {
            string ruta = Datos.Ruta(carpeta, "valvator.xsd");
            File.WriteAllText(ruta,
                "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.valvator.es/gml\" targetNamespace=\"http://www.valvator.es/gml\" elementFormDefault=\"qualified\">" +
                "<xs:complexType name=\"Entidad\"/>" + tipos + "</xs:schema>");
            return ruta;
        }

        /// <summary>
        /// Builds one layer's element and its type. Both names come from the layer name, the type
        /// extends Entidad, and its sequence always starts with the_geom, followed by the given
        /// elements in the order passed.
        /// </summary>
        private static string Tipo(string capa, params string[] elementos)
        {
            return "<xs:element name=\"" + capa + "\" type=\"" + capa + "_Type\"/>" +
                "<xs:complexType name=\"" + capa + "_Type\" abstract=\"false\"><xs:complexContent><xs:extension base=\"Entidad\"><xs:sequence>" +
                "<xs:element name=\"the_geom\" type=\"xs:anyType\"/>" + string.Concat(elementos) + "</xs:sequence></xs:extension></xs:complexContent></xs:complexType>";
        }

        [Fact]
        public void DosCapasEnUnaFeatureCollection()
        {
            string carpeta = Datos.CarpetaNueva();
            // The first parcel is a multipolygon of two squares and the second a plain polygon, so
            // both geometry kinds go through the same layer.
            string parcelas = Datos.Shapefile(carpeta, "parcelas", Prj,
                ("MULTIPOLYGON (((0 0, 10 0, 10 10, 0 10, 0 0)), ((0 20, 1 20, 1 21, 0 21, 0 20)))", Datos.Atributos(("codigo", 1), ("nombre", "Norte"))),
                ("POLYGON ((20 20, 30 20, 30 30, 20 30, 20 20))", Datos.Atributos(("codigo", 2), ("nombre", "Sur"))));
            string valvulas = Datos.Shapefile(carpeta, "valvulas", Prj,
                ("POINT (-5 40)", Datos.Atributos(("diametro", 150.5))));
            // The schema lists nombre before codigo, the reverse of the order in which the
            // shapefile attributes were given.
            string xsd = Xsd(carpeta, Tipo("parcelas", "<xs:element name=\"nombre\" type=\"xs:string\"/>", "<xs:element name=\"codigo\" type=\"xs:int\"/>") +
                Tipo("valvulas", "<xs:element name=\"diametro\" type=\"xs:double\"/>"));
            string gml = Datos.Ruta(carpeta, "salida.gml");
            CYTAVAN01ExportarGmlFunction funcion = new CYTAVAN01ExportarGmlFunction();
            IGPMessages mensajes = new GPMessagesClass();

            // Both shapefile paths travel in one value joined by a semicolon, the form the
            // multivalue layer parameter takes.
            funcion.Execute(Datos.Parametros(funcion, parcelas + ";" + valvulas, xsd, gml), new TrackCancelClass(), null, mensajes);

            XElement raiz = XDocument.Load(gml).Root;
            Assert.Equal(Gml + "FeatureCollection", raiz.Name);
            XElement sobre = raiz.Element(Gml + "boundedBy").Element(Gml + "Envelope");
            Assert.Equal("http://www.opengis.net/def/crs/EPSG/0/25830", (string)sobre.Attribute("srsName"));
            // The envelope covers both layers. The parcels span x 0 to 30 and y 0 to 30, and the
            // valve sits at (-5, 40), so the corners are -5 0 and 30 40.
            Assert.Equal("-5 0", (string)sobre.Element(Gml + "lowerCorner"));
            Assert.Equal("30 40", (string)sobre.Element(Gml + "upperCorner"));
            XElement[] entidades = raiz.Elements(Gml + "featureMember").Select(m => m.Elements().Single()).ToArray();
            Assert.Equal(new[] { "parcelas", "parcelas", "valvulas" }, entidades.Select(e => e.Name.LocalName));
            // Attribute order follows the schema sequence, not the source, so nombre comes out
            // ahead of codigo.
            Assert.Equal(new[] { "the_geom", "nombre", "codigo" }, entidades[0].Elements().Select(e => e.Name.LocalName));
            Assert.Equal("Sur", (string)entidades[1].Element(App + "nombre"));
            Assert.Equal(2, entidades[0].Element(App + "the_geom").Element(Gml + "MultiPolygon").Elements(Gml + "polygonMember").Count());
            XElement poligono = entidades[1].Element(App + "the_geom").Elements().Single();
            Assert.Equal(Gml + "Polygon", poligono.Name);
            // Each geometry carries the short EPSG:25830 form, while the envelope above uses the
            // URI form.
            Assert.Equal("EPSG:25830", (string)poligono.Attribute("srsName"));
            // GML 2 coordinates are x,y pairs separated by spaces. The expected ring runs the
            // opposite way round from the WKT written to the shapefile.
            Assert.Contains("20,20 20,30 30,30 30,20 20,20", poligono.Value);
            // The double 150.5 must be written with a point as its decimal separator.
            Assert.Equal("150.5", (string)entidades[2].Element(App + "diametro"));
            Assert.NotNull(entidades[2].Element(App + "the_geom").Element(Gml + "Point"));
            Assert.DoesNotContain(Datos.Mensajes(mensajes), m => m.StartsWith("Error"));
            // Only the inputs and the output may remain in the folder, so the exporter must leave
            // no other files there. The schema is not copied, because it already sits beside the
            // output.
            Assert.Equal(new[] { "parcelas.cpg", "parcelas.dbf", "parcelas.prj", "parcelas.shp", "parcelas.shx", "salida.gml", "valvator.xsd", "valvulas.cpg", "valvulas.dbf", "valvulas.prj", "valvulas.shp", "valvulas.shx" },
                Directory.GetFiles(carpeta).Select(Path.GetFileName).OrderBy(f => f));
        }
    
        [Fact]
        public void UnaCapaGmlRecuperaSusNombresLargosYEscribeNulosComoNil()
        {
            // Input and output go to different folders, which lets the last checks see the schema
            // copied next to the output.
            string entrada = Datos.CarpetaNueva();
            string salida = Datos.CarpetaNueva();
            string tramos = Datos.Ruta(entrada, "tramos.gml");
            // The source holds descripcion_larga and two names, direccion_calle and
            // direccion_numero, that are longer than ten characters and share their first ten. It
            // also holds observaciones with only spaces and material marked xsi:nil.
            File.WriteAllText(tramos,
                "<gml:FeatureCollection xmlns:gml=\"http://www.opengis.net/gml\" xmlns:app=\"http://www.valvator.es/gml\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<gml:featureMember><app:tramos gml:id=\"t1\"><app:the_geom><gml:LineString srsName=\"EPSG:25830\"><gml:coordinates>0,0 5,5</gml:coordinates></gml:LineString></app:the_geom>" +
                "<app:descripcion_larga>Tramo principal</app:descripcion_larga><app:observaciones>   </app:observaciones><app:material xsi:nil=\"true\"/><app:direccion_calle>Mayor</app:direccion_calle><app:direccion_numero>3</app:direccion_numero></app:tramos></gml:featureMember>" +
                "</gml:FeatureCollection>");
            string xsd = Xsd(entrada, Tipo("tramos", "<xs:element name=\"descripcion_larga\" type=\"xs:string\"/>",
                "<xs:element name=\"observaciones\" type=\"xs:string\" nillable=\"true\"/>", "<xs:element name=\"material\" type=\"xs:string\" nillable=\"true\"/>",
                "<xs:element name=\"direccion_calle\" type=\"xs:string\"/>", "<xs:element name=\"direccion_numero\" type=\"xs:string\"/>"));
            string gml = Datos.Ruta(salida, "tramos-salida.gml");
            CYTAVAN01ExportarGmlFunction funcion = new CYTAVAN01ExportarGmlFunction();
            IGPMessages mensajes = new GPMessagesClass();

            funcion.Execute(Datos.Parametros(funcion, tramos, xsd, gml), new TrackCancelClass(), null, mensajes);

            XElement tramo = XDocument.Load(gml).Root.Element(Gml + "featureMember").Element(App + "tramos");
            // Every name comes back whole and in schema order, with the_geom first.
            Assert.Equal(new[] { "the_geom", "descripcion_larga", "observaciones", "material", "direccion_calle", "direccion_numero" }, tramo.Elements().Select(e => e.Name.LocalName));
            Assert.NotNull(tramo.Element(App + "the_geom").Element(Gml + "LineString"));
            Assert.Equal(new[] { "Tramo principal", "Mayor", "3" }, new[] { "descripcion_larga", "direccion_calle", "direccion_numero" }.Select(c => (string)tramo.Element(App + c)));
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            // Both the whitespace-only value and the explicit nil come out with xsi:nil set to
            // true.
            Assert.Equal(new[] { "true", "true" }, new[] { "observaciones", "material" }.Select(c => (string)tramo.Element(App + c).Attribute(xsi + "nil")));
            // The schema is copied beside the output GML under its own file name.
            Assert.True(File.Exists(Path.Combine(salida, "valvator.xsd")));
            Assert.DoesNotContain(Datos.Mensajes(mensajes), m => m.StartsWith("Error"));
        }

        [Fact]
        public void UnValorQueRompeElXsdSeInformaComoError()
        {
            string carpeta = Datos.CarpetaNueva();
            string parcelas = Datos.Shapefile(carpeta, "parcelas", Prj, ("POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))", Datos.Atributos(("nombre", "Demasiado largo"))));
            // The limit of maxLength 5 cannot hold Demasiado largo, which has 15 characters.
            string xsd = Xsd(carpeta, Tipo("parcelas", "<xs:element name=\"nombre\"><xs:simpleType><xs:restriction base=\"xs:string\"><xs:maxLength value=\"5\"/></xs:restriction></xs:simpleType></xs:element>"));
            string gml = Datos.Ruta(carpeta, "salida.gml");
            CYTAVAN01ExportarGmlFunction funcion = new CYTAVAN01ExportarGmlFunction();
            IGPMessages mensajes = new GPMessagesClass();

            funcion.Execute(Datos.Parametros(funcion, parcelas, xsd, gml), new TrackCancelClass(), null, mensajes);

            // The violation is reported as a message that starts with Error: and names the field.
            Assert.Contains(Datos.Mensajes(mensajes), m => m.StartsWith("Error: ") && m.Contains("nombre"));
            // The file is still written with the offending value, so schema validation only
            // reports and never blocks the output.
            Assert.Equal("Demasiado largo", (string)XDocument.Load(gml).Descendants(App + "nombre").Single());
        }

        [Fact]
        public void UnaCapaVaciaSeInformaYLasDemasSeExportan()
        {
            string carpeta = Datos.CarpetaNueva();
            string vacia = Datos.Ruta(carpeta, "vacia.shp");
            // Writes a point shapefile that has a nombre field, no records and no projection. It
            // is disposed at once so that its files are closed before the exporter reads them.
            NetTopologySuite.IO.Esri.Shapefile.OpenWrite(vacia, new NetTopologySuite.IO.Esri.Shapefiles.Writers.ShapefileWriterOptions(
                NetTopologySuite.IO.Esri.ShapeType.Point, NetTopologySuite.IO.Esri.Dbf.Fields.DbfField.Create("nombre", typeof(string)))).Dispose();
            string valvulas = Datos.Shapefile(carpeta, "valvulas", Prj, ("POINT (1 2)", Datos.Atributos(("diametro", 80.0))));
            string xsd = Xsd(carpeta, Tipo("valvulas", "<xs:element name=\"diametro\" type=\"xs:double\"/>"));
            string gml = Datos.Ruta(carpeta, "salida.gml");
            CYTAVAN01ExportarGmlFunction funcion = new CYTAVAN01ExportarGmlFunction();
            IGPMessages mensajes = new GPMessagesClass();

            funcion.Execute(Datos.Parametros(funcion, vacia + ";" + valvulas, xsd, gml), new TrackCancelClass(), null, mensajes);

            Assert.Contains("La capa vacia está vacía", Datos.Mensajes(mensajes));
            // The other layer is still exported, and 80.0 is written as 80.
            Assert.Equal("80", (string)XDocument.Load(gml).Descendants(App + "diametro").Single());
        }

        [Fact]
        public void UnaEjecucionCanceladaLoInforma()
        {
            string carpeta = Datos.CarpetaNueva();
            string valvulas = Datos.Shapefile(carpeta, "valvulas", Prj, ("POINT (1 2)", Datos.Atributos(("diametro", 80.0))));
            string xsd = Xsd(carpeta, Tipo("valvulas", "<xs:element name=\"diametro\" type=\"xs:double\"/>"));
            CYTAVAN01ExportarGmlFunction funcion = new CYTAVAN01ExportarGmlFunction();
            IGPMessages mensajes = new GPMessagesClass();

            // El usuario cancela al empezar a escribir las entidades (tercera consulta).
            funcion.Execute(Datos.Parametros(funcion, valvulas, xsd, Datos.Ruta(carpeta, "salida.gml")), new Datos.CancelaTras(2), null, mensajes);

            // Cancellation is reported as an Abort-type message, not as an error.
            Assert.Contains(Enumerable.Range(0, mensajes.Count).Select(mensajes.GetMessage),
                m => m.Type == esriGPMessageType.esriGPMessageTypeAbort && m.Description == "Proceso cancelado por el usuario.");

            // Y mientras se valida el GML escrito (octava consulta).
            funcion = new CYTAVAN01ExportarGmlFunction();
            // A fresh message list makes the last-message check below see only this run's
            // messages.
            mensajes = new GPMessagesClass();
            funcion.Execute(Datos.Parametros(funcion, valvulas, xsd, Datos.Ruta(carpeta, "salida2.gml")), new Datos.CancelaTras(7), null, mensajes);

            // The cancel message must be the last one, so nothing is logged after cancellation is
            // noticed during validation.
            Assert.Equal("Proceso cancelado por el usuario.", mensajes.GetMessage(mensajes.Count - 1).Description);
        }
    }
}
