// Sustituto de ArcGIS (ESRI.ArcGIS.ConversionTools): la herramienta FeatureClassToFeatureClass.
using System.IO;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessor;

namespace ESRI.ArcGIS.ConversionTools
{
    /// <summary>
    /// Copia una clase de entidades a una nueva clase out_name en out_path (carpeta de shapefiles o geodatabase).
    /// </summary>
    public class FeatureClassToFeatureClass : IGPProcess, IEjecutable
    {
        public object in_features { get; set; }
        public object out_path { get; set; }
        public object out_name { get; set; }
        public object out_feature_class { get; set; }

        public FeatureClassToFeatureClass()
        {
        }

        public FeatureClassToFeatureClass(object in_features, object out_path, object out_name)
        {
            this.in_features = in_features;
            this.out_path = out_path;
            this.out_name = out_name;
        }

        void IEjecutable.Ejecutar()
        {
            Tabla entrada = Espacio.AbrirClase((string)in_features);
            Espacio destino = Espacio.DeRuta((string)out_path);
            Tabla salida = destino.Crear((string)out_name, entrada, entrada.Forma);
            salida.Anexar(entrada, g => new[] { g });
            destino.Guardar(salida);
            out_feature_class = Path.Combine((string)out_path, (string)out_name);
        }
    }
}
