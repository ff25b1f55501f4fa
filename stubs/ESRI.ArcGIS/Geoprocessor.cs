// Sustituto de ArcGIS (ESRI.ArcGIS.Geoprocessor): ejecuta de verdad las herramientas que usa el
// código (FeatureClassToFeatureClass, Delete, Append, MultipartToSinglepart); un fallo es una COMException.
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geoprocessor
{
    public interface IGPProcess
    {
    }

    internal interface IEjecutable
    {
        void Ejecutar();
    }

    public class Geoprocessor
    {
        public bool OverwriteOutput { get; set; }
        public bool AddOutputsToMap { get; set; }
        public bool LogHistory { get; set; }

        public void ClearMessages()
        {
        }

        public object Execute(IGPProcess process, ITrackCancel trackCancel)
        {
            try
            {
                ((IEjecutable)process).Ejecutar();
            }
            catch (Exception ex) when (!(ex is COMException))
            {
                throw new COMException(ex.Message, ex);
            }
            return null;
        }
    }
}
