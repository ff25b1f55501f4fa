using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;

namespace Geoproceso
{
    /// <summary>
    /// La parte del marco de geoproceso de ArcGIS, y nada más: registra la factoría como lo haría
    /// regasm, la crea desde su CLSID, lista su herramienta y sus parámetros, les da valor, valida y
    /// pregunta por la licencia. Sin licencia no ejecuta nada.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0 || (args[0] != "exportar" && args[0] != "importar"))
            {
                Console.WriteLine("Uso: Geoproceso.exe exportar|importar [valor del parámetro]...");
                return 2;
            }

            // Como regasm: cargar el ensamblado y llamar a su función de registro COM.
            string ruta = typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == args[0]).Value;
            Assembly herramienta = Assembly.LoadFrom(ruta);
            foreach (Type tipo in herramienta.GetExportedTypes())
            {
                foreach (MethodInfo metodo in tipo.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.IsDefined(typeof(ComRegisterFunctionAttribute))))
                {
                    metodo.Invoke(null, new object[] { tipo });
                }
            }

            // Crear la factoría desde el CLSID registrado en la categoría de factorías de funciones.
            string clave = GPFunctionFactories.Registradas.Last();
            Guid clsid = new Guid(clave.Substring(clave.LastIndexOf('{')));
            IGPFunctionFactory factoria = (IGPFunctionFactory)Activator.CreateInstance(herramienta.GetExportedTypes().Single(t => t.GUID == clsid));
            Console.WriteLine("Factoría " + factoria.Name + " (" + clave + ")");

            IEnumGPName nombres = factoria.GetFunctionNames();
            IGPFunction funcion = null;
            for (IGPName nombre = nombres.Next(); nombre != null; nombre = nombres.Next())
            {
                Console.WriteLine("Herramienta " + nombre.Name + ": " + nombre.DisplayName + " [" + nombre.Category + "]");
                Console.WriteLine("  " + nombre.Description);
                funcion = factoria.GetFunction(nombre.Name);
            }

            IArray parametros = funcion.ParameterInfo;
            for (int i = 0; i < parametros.Count; i++)
            {
                IGPParameterEdit3 parametro = (IGPParameterEdit3)parametros.get_Element(i);
                IGPFileDomain dominio = parametro.Domain as IGPFileDomain;
                Console.WriteLine("Parámetro " + i + ": " + parametro.Name + " (" + parametro.DisplayName + "), " + parametro.Direction + ", " + parametro.ParameterType + ", " + parametro.DataType.Name
                    + (dominio != null ? ", ficheros " + string.Join(" ", dominio.FileTypes) : ""));
                if (i + 1 < args.Length)
                {
                    parametro.Value = parametro.DataType.CreateValue(args[i + 1]);
                }
            }

            IGPMessages mensajes = funcion.Validate(parametros, false, null);
            Console.WriteLine("Validación: " + mensajes.Count + " mensajes");
            for (int i = 0; i < mensajes.Count; i++)
            {
                Console.WriteLine("  " + mensajes.GetMessage(i).Type + ": " + mensajes.GetMessage(i).Description);
            }

            if (!funcion.IsLicensed())
            {
                Console.WriteLine("La herramienta " + funcion.DisplayName + " no tiene licencia: no se ejecuta.");
                return 1;
            }
            funcion.Execute(parametros, new TrackCancelClass(), null, mensajes);
            return 0;
        }
    }
}
