// Sustituto de ArcGIS (ESRI.ArcGIS.DataManagementTools): las herramientas Delete, Append y MultipartToSinglepart.
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessor;

namespace ESRI.ArcGIS.DataManagementTools
{
    /// <summary>Borra una clase de entidades (un shapefile con sus ficheros, o una clase de geodatabase).</summary>
    public class Delete : IGPProcess, IEjecutable
    {
        public object in_data { get; set; }

        void IEjecutable.Ejecutar()
        {
            string ruta = (string)in_data;
            Espacio espacio = Espacio.DeRuta(Path.GetDirectoryName(ruta));
            if (espacio.Abrir(Path.GetFileName(ruta)) == null)
            {
                throw new COMException("No existe " + ruta);
            }
            espacio.Borrar(Path.GetFileName(ruta));
        }
    }

    /// <summary>
    /// Añade las entidades de inputs (separadas por ';') a target; los campos se emparejan por nombre
    /// y los que no tienen pareja quedan vacíos.
    /// </summary>
    public class Append : IGPProcess, IEjecutable
    {
        public object inputs { get; set; }
        public object target { get; set; }
        public object schema_type { get; set; }

        void IEjecutable.Ejecutar()
        {
            Tabla destino = Espacio.AbrirClase((string)target);
            foreach (string entrada in ((string)inputs).Split(';'))
            {
                destino.Anexar(Espacio.AbrirClase(entrada), g => new[] { g });
            }
            ((Espacio)destino.Espacio).Guardar(destino);
        }
    }

    /// <summary>Escribe en out_feature_class una entidad por cada parte de cada entidad de in_features.</summary>
    public class MultipartToSinglepart : IGPProcess, IEjecutable
    {
        public object in_features { get; set; }
        public object out_feature_class { get; set; }

        void IEjecutable.Ejecutar()
        {
            Tabla entrada = Espacio.AbrirClase((string)in_features);
            string salida = (string)out_feature_class;
            Espacio destino = Espacio.DeRuta(Path.GetDirectoryName(salida));
            esriGeometryType forma = entrada.Forma == esriGeometryType.esriGeometryMultipoint ? esriGeometryType.esriGeometryPoint : entrada.Forma;
            Tabla partes = destino.Crear(Path.GetFileName(salida), entrada, forma);
            partes.Anexar(entrada, g => Enumerable.Range(0, g.NumGeometries).Select(g.GetGeometryN));
            destino.Guardar(partes);
        }
    }
}
