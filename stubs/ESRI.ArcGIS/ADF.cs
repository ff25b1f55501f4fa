// Sustituto de ArcGIS (ESRI.ArcGIS.ADF.CATIDs): la categoría de factorías de funciones de
// geoproceso; guarda las claves CLSID registradas.
using System.Collections.Generic;

namespace ESRI.ArcGIS.ADF.CATIDs
{
    public static class GPFunctionFactories
    {
        private static readonly List<string> claves = new List<string>();

        /// <summary>Las claves registradas, como HKEY_CLASSES_ROOT\CLSID\{guid}.</summary>
        public static IEnumerable<string> Registradas
        {
            get { return claves.ToArray(); }
        }

        public static void Register(string regKey)
        {
            if (!claves.Contains(regKey))
            {
                claves.Add(regKey);
            }
        }

        public static void Unregister(string regKey)
        {
            claves.Remove(regKey);
        }
    }
}
