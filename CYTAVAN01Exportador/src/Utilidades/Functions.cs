namespace CYTAVAN01Exportador.Utilidades
{
    using System;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.Geoprocessing;
    using ESRI.ArcGIS.esriSystem;
    using RenmeVel.Log;

    /// <summary>
    /// Static helpers for describing geoprocessing tools and preparing output feature classes.
    /// </summary>
    class Functions
    {

        public static esriExtensionState estadoExtension;
        /// <summary>
        /// Create the function name, which provides the metadata for the function
        /// </summary>
        /// <param name="gpFunction">IGPFunction</param>
        /// <param name="sCategory">String</param>
        /// <param name="sDescription">String</param>
        /// <param name="minProductCode">esriProductCode</param>
        /// <param name="pFunctionFactory">IGPFunctionFactory</param>
        /// <returns>IGPFunctionName</returns>
        public static IGPFunctionName CreateFunctionName(IGPFunction gpFunction, string sCategory, string sDescription, esriProductCode minProductCode, IGPFunctionFactory pFunctionFactory)
        {
            IGPFunctionName functionName = new GPFunctionNameClass();
            functionName.MinimumProduct = minProductCode;

            IGPName gpName = functionName as IGPName;
            gpName.Category = sCategory;
            gpName.Description = sDescription;
            gpName.DisplayName = gpFunction.DisplayName;
            gpName.Name = gpFunction.Name;
            gpName.Factory = pFunctionFactory;

            return functionName;
        }

        /// <summary>
        /// Get the IGPName interface to return a reference to the GPFunction
        /// </summary>
        /// <param name="gpFunction">IGPFunction</param>
        /// <returns>IGPName</returns>
        public static IGPName GetFunctionName(IGPFunction gpFunction)
        {
            // Null when the FullName does not implement IGPName.
            IName name = gpFunction.FullName;
            IGPName gpName = name as ESRI.ArcGIS.Geodatabase.IGPName;
            return gpName;
        }

        // -------------------------------------------------------------
        // Helper to add a spatial index on the shape field of the output feature class
        public static void AddSpatialIndex(ref IFeatureClass pOutFeatureClass, ref IGPMessages message)
        {
            try
            {
                // Shape field
                string shpFieldName = pOutFeatureClass.ShapeFieldName;
                // FindField returns -1 for a missing field. get_Field then throws, and the catch
                // below rethrows it.
                int findex = pOutFeatureClass.FindField(shpFieldName);
                IField xfield = pOutFeatureClass.Fields.get_Field(findex);

                IFields ftsfields = new FieldsClass();
                IFieldsEdit pfieldsE = (IFieldsEdit)ftsfields;

                // The count must be set before slot 0 can be assigned.
                pfieldsE.FieldCount_2 = 1;
                pfieldsE.set_Field(0, xfield);

                IIndex pIndex = new IndexClass();
                IIndexEdit indexE = (IIndexEdit)pIndex;

                indexE.Fields_2 = ftsfields;
                // The name is fixed, so adding the index twice to the same class fails and is
                // rethrown.
                indexE.Name_2 = "Idx_1";

                pOutFeatureClass.AddIndex(pIndex);
            }
            catch (Exception e)
            {
                // Every failure is logged and rethrown as ArgumentException with only the message,
                // so the original type and stack are lost.
                Logger.EscribirLog(DateTime.Now + "  -  " + e.Message);
                throw new System.ArgumentException(e.Message);
            }
        }
    }
}
