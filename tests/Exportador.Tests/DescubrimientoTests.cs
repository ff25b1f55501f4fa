/*
 * Checks how the exporter tool is discovered and described. Registering its factory must add the
 * CLSID key to GPFunctionFactories.Registradas, and unregistering must remove it. The factory must
 * expose exactly one tool with three parameters, validation must report an empty schema path as a
 * single error, and the licence check must fail against the stub server, which always refuses.
 */
using System.Linq;
using CYTAVAN01Exportador;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using Pruebas;
using Xunit;

namespace Exportador.Tests
{
    public class DescubrimientoTests
    {
        [Fact]
        public void SeRegistraYListaSuHerramientaConTresParametros()
        {
            // The GUID in this key is the factory's CLSID. The same string is checked after
            // registering and again after unregistering, so both steps must act on this exact key.
            string clave = "HKEY_CLASSES_ROOT\\CLSID\\{8dcf1618-d0ac-4570-97dc-c4bc9aa43d6d}";
            Datos.Registrar(typeof(CYTAVAN01ExportarGmlFactory), "RegisterFunction");
            Assert.Contains(clave, GPFunctionFactories.Registradas);

            IGPFunctionFactory factoria = new CYTAVAN01ExportarGmlFactory();
            IEnumGPName nombres = factoria.GetFunctionNames();
            IGPName nombre = nombres.Next();
            // A second Next giving null proves that the factory lists exactly one tool.
            Assert.Null(nombres.Next());
            Assert.Equal(new[] { "CYTAVAN01ExportarGmlFunction", "Exportar a GML", "GML" }, new[] { nombre.Name, nombre.DisplayName, nombre.Category });
            // Assert.Same requires repeated lookups by name to return the same function object
            // rather than a new one each time.
            Assert.Same(factoria.GetFunction("CYTAVAN01ExportarGmlFunction"), factoria.GetFunction(nombre.Name));
            // An unknown name yields null from both GetFunction and GetFunctionName rather than an
            // exception.
            Assert.Null(factoria.GetFunction("OtraHerramienta"));
            Assert.Null(factoria.GetFunctionName("OtraHerramienta"));

            IGPParameter[] parametros = Datos.Lista(factoria.GetFunction(nombre.Name).ParameterInfo);
            Assert.Equal(new[] { "capas", "fichero_xsd", "ruta_gml" }, parametros.Select(p => p.Name));
            Assert.Equal(new[] { esriGPParameterDirection.esriGPParameterDirectionInput, esriGPParameterDirection.esriGPParameterDirectionInput, esriGPParameterDirection.esriGPParameterDirectionOutput },
                parametros.Select(p => p.Direction).ToArray());
            Assert.Equal(new[] { "GPMultiValue:GPFeatureLayer", "DEFile", "DEFile" }, parametros.Select(p => p.DataType.Name));
            // Skip(1) leaves the two file parameters, whose domains must allow xsd and gml in that
            // order.
            Assert.Equal(new[] { "xsd", "gml" }, parametros.Skip(1).SelectMany(p => ((IGPFileDomain)p.Domain).FileTypes));

            Datos.Registrar(typeof(CYTAVAN01ExportarGmlFactory), "UnregisterFunction");
            Assert.DoesNotContain(clave, GPFunctionFactories.Registradas);
        }

        [Fact]
        public void ValidarUnValorVacioDaUnError()
        {
            CYTAVAN01ExportarGmlFunction funcion = new CYTAVAN01ExportarGmlFunction();

            // Only the XSD path is empty. The layer and output values are filled, so the single
            // expected error can only come from the schema parameter.
            IGPMessages mensajes = funcion.Validate(Datos.Parametros(funcion, "/tmp\\a.shp", "", "/tmp\\b.gml"), false, null);

            Assert.Equal("Esquema XSD: el valor es obligatorio.", mensajes.GetMessage(0).Description);
            Assert.Equal(esriGPMessageType.esriGPMessageTypeError, mensajes.GetMessage(0).Type);
            Assert.Equal(1, mensajes.Count);
        }

        [Fact]
        public void ElServidorDeLicenciasLaRechaza()
        {
            // This fails because the AoInitialize stub refuses every product.
            Assert.False(new CYTAVAN01ExportarGmlFunction().IsLicensed());
        }
    }
}
