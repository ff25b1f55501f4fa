using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
using NetTopologySuite.Features;
using NetTopologySuite.IO;
using NetTopologySuite.IO.Esri;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Pruebas
{
    /// <summary>
    /// Carpetas, capas y parámetros de prueba, como los daría el marco de geoproceso.
    /// </summary>
    internal static class Datos
    {
        internal static string CarpetaNueva()
        {
            string carpeta = Path.Combine(Path.GetTempPath(), "cytavan-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(carpeta);
            return carpeta;
        }

        /// <summary>La ruta de un fichero como la escribe el código: con \ antes del nombre.</summary>
        internal static string Ruta(string carpeta, string nombre)
        {
            return carpeta + "\\" + nombre;
        }

        /// <summary>Un shapefile con una entidad por WKT y los atributos dados.</summary>
        internal static string Shapefile(string carpeta, string nombre, string prj, params (string Wkt, Dictionary<string, object> Atributos)[] entidades)
        {
            string ruta = Ruta(carpeta, nombre + ".shp");
            NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(entidades.Select(e => (IFeature)new Feature(new WKTReader().Read(e.Wkt), new AttributesTable(e.Atributos))), ruta, prj);
            return ruta;
        }

        internal static Dictionary<string, object> Atributos(params (string, object)[] pares)
        {
            return pares.ToDictionary(p => p.Item1, p => p.Item2);
        }

        /// <summary>Los parámetros de la herramienta con un valor hecho de cada texto.</summary>
        internal static IArray Parametros(IGPFunction funcion, params string[] textos)
        {
            IArray parametros = funcion.ParameterInfo;
            for (int i = 0; i < textos.Length; i++)
            {
                IGPParameterEdit3 parametro = (IGPParameterEdit3)parametros.get_Element(i);
                parametro.Value = parametro.DataType.CreateValue(textos[i]);
            }
            return parametros;
        }

        internal static IGPParameter[] Lista(IArray parametros)
        {
            return Enumerable.Range(0, parametros.Count).Select(i => (IGPParameter)parametros.get_Element(i)).ToArray();
        }

        /// <summary>Llama, como regasm, al método de registro COM (o de baja) de la factoría.</summary>
        internal static void Registrar(Type factoria, string metodo)
        {
            factoria.GetMethod(metodo, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { factoria });
        }

        internal static IEnumerable<string> Mensajes(IGPMessages mensajes)
        {
            return Enumerable.Range(0, mensajes.Count).Select(i => mensajes.GetMessage(i).Description);
        }

        /// <summary>Un seguimiento que el usuario cancela tras el número de consultas dado.</summary>
        internal class CancelaTras : ITrackCancel
        {
            private int restantes;

            internal CancelaTras(int consultas)
            {
                restantes = consultas;
            }

            public bool Continue()
            {
                return restantes-- > 0;
            }

            public void Cancel()
            {
                restantes = 0;
            }
        }
    }
}
