/*
 * Checks registration and description of the importer tool. Its factory's CLSID key must appear in
 * GPFunctionFactories.Registradas after registering and vanish after unregistering. The factory
 * must list one tool whose third parameter is a derived output, an empty input must give one
 * validation error, and the stub licence server must refuse the tool.
 */
using System.Linq;
using CYTAVAN02Importador;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using Pruebas;
using Xunit;

namespace Importador.Tests
{
    public class DescubrimientoTests
    {
        [Fact]
        public void SeRegistraYListaSuHerramientaConTresParametros()
        {
            // The importer factory's CLSID, checked after registering and again after
            // unregistering.
            string clave = "HKEY_CLASSES_ROOT\\CLSID\\{dac11538-9e2d-4846-a851-9d7bcb50a8ae}";
            Datos.Registrar(typeof(CYTAVAN02ImportarGmlFactory), "RegisterFunction");
            Assert.Contains(clave, GPFunctionFactories.Registradas);

            IGPFunctionFactory factoria = new CYTAVAN02ImportarGmlFactory();
            IEnumGPName nombres = factoria.GetFunctionNames();
            IGPName nombre = nombres.Next();
            // Exactly one tool is listed, since the second Next gives null.
            Assert.Null(nombres.Next());
            Assert.Equal(new[] { "CYTAVAN02ImportarGmlFunction", "Importar GML", "GML" }, new[] { nombre.Name, nombre.DisplayName, nombre.Category });
            Assert.Null(factoria.GetFunction("OtraHerramienta"));
            Assert.Null(factoria.GetFunctionName("OtraHerramienta"));

            IGPParameter[] parametros = Datos.Lista(factoria.GetFunction(nombre.Name).ParameterInfo);
            Assert.Equal(new[] { "capas_gml", "destino", "out_featureclass" }, parametros.Select(p => p.Name));
            Assert.Equal(new[] { esriGPParameterDirection.esriGPParameterDirectionInput, esriGPParameterDirection.esriGPParameterDirectionInput, esriGPParameterDirection.esriGPParameterDirectionOutput },
                parametros.Select(p => p.Direction).ToArray());
            // The destination accepts either a workspace or a feature dataset, and the output is a
            // feature layer.
            Assert.Equal(new[] { "GPMultiValue:GPFeatureLayer", "DEWorkspace|DEFeatureDataset", "GPFeatureLayer" }, parametros.Select(p => p.DataType.Name));
            // The output is derived: it depends on capas_gml and, because CloneDependency is set,
            // takes its schema from that input.
            Assert.Equal(esriGPParameterType.esriGPParameterTypeDerived, parametros[2].ParameterType);
            Assert.Equal("capas_gml", parametros[2].Dependencies.get_Element(0));
            Assert.True(parametros[2].Schema.CloneDependency);

            Datos.Registrar(typeof(CYTAVAN02ImportarGmlFactory), "UnregisterFunction");
            Assert.DoesNotContain(clave, GPFunctionFactories.Registradas);
        }

        [Fact]
        public void ValidarUnValorVacioDaUnError()
        {
            CYTAVAN02ImportarGmlFunction funcion = new CYTAVAN02ImportarGmlFunction();

            // Only two values are given, leaving out the derived output. The empty first value is
            // the only fault, so exactly one error names the input layers.
            IGPMessages mensajes = funcion.Validate(Datos.Parametros(funcion, "", "/tmp"), false, null);

            Assert.Equal("Capas GML de entrada: el valor es obligatorio.", mensajes.GetMessage(0).Description);
            Assert.Equal(1, mensajes.Count);
        }

        [Fact]
        public void ElServidorDeLicenciasLaRechaza()
        {
            // The tool is refused because the AoInitialize stub answers NotLicensed for every
            // product.
            Assert.False(new CYTAVAN02ImportarGmlFunction().IsLicensed());
        }
    }
}
