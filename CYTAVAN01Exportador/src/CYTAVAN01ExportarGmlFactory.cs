/*
 * Exposes the GML export geoprocessing function to ArcGIS through a COM-registered function
 * factory. At COM registration, the class's CLSID key is added to the geoprocessing function
 * factory category. ArcGIS can then create the factory, whose constructor stores one function
 * instance in a hashtable under its name string. GetFunction, GetFunctionName and GetFunctionNames
 * each match only the name "CYTAVAN01ExportarGmlFunction" and return that instance or its IGPName,
 * or null when nothing matches.
 */
namespace CYTAVAN01Exportador
{
    using System;
    using System.Runtime.InteropServices;
    using ESRI.ArcGIS.esriSystem;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.Geoprocessing;
    using NetTopologySuite.Geometries;
    using Utilidades;
    using RenmeVel.Log;
   

    [ProgId("CYTAVAN01Exportador.CYTAVAN01ExportarGmlFactory")]
    [Guid("8dcf1618-d0ac-4570-97dc-c4bc9aa43d6d")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CYTAVAN01ExportarGmlFactory : IGPFunctionFactory
    {
        /// <summary>
        /// Each key is a function instance and each value is its name string, so finding a function
        /// by name means scanning the entries and comparing values.
        /// </summary>
        private System.Collections.Hashtable m_gpFunctionCollection;

        #region Constructor y destructor

        public CYTAVAN01ExportarGmlFactory()
        {
            m_gpFunctionCollection = new System.Collections.Hashtable();
            // One function is created here and the same instance is returned on every lookup for
            // the life of the factory.
            m_gpFunctionCollection.Add(new CYTAVAN01ExportarGmlFunction(), "CYTAVAN01ExportarGmlFunction");
        }

        /// <summary>
        /// The finalizer only drops the reference to the table; it releases nothing else.
        /// </summary>
        ~CYTAVAN01ExportarGmlFactory()
        {
            m_gpFunctionCollection = null;
        }

        #endregion
        #region COM Registration Function
        /// <summary>
        /// Required method for ArcGIS Function Factory Component Category registration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        [ComVisible(false)]
        [ComRegisterFunction()]
        static void RegisterFunction(System.Type registerType)
        {
            ArcGISCategoryRegistration(registerType);
        }

        /// <summary>
        /// Required method for ArcGIS Function Factory Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        [ComVisible(false)]
        [ComUnregisterFunction()]
        static void UnregisterFunction(System.Type registerType)
        {
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(System.Type registerType)
        {
            // The doubled braces in the format string are literal braces, giving a key such as
            // HKEY_CLASSES_ROOT\CLSID\{8dcf1618-d0ac-4570-97dc-c4bc9aa43d6d}.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Adds the class key to the geoprocessing function factory component category, where
            // ArcGIS looks for factories; unregistration removes it from the same category.
            ESRI.ArcGIS.ADF.CATIDs.GPFunctionFactories.Register(regKey);
        }
        private static void ArcGISCategoryUnregistration(System.Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            ESRI.ArcGIS.ADF.CATIDs.GPFunctionFactories.Unregister(regKey);
        }

        #endregion

        #region IGpFunctionFactory interface implementation

        /// <summary>
        /// This is a function factory which implements the IGPFunctionFactory interface to
        /// provide the GML export tool
        /// </summary>	
        public string Name
        {
            // The factory name returned to geoprocessing, which is separate from the Alias below.
            get { return "Herramientas VALVATOR"; }
        }

        public string Alias
        {
            get { return "CYTAVAN01ExportarGmlFactory"; }
        }

        public UID CLSID
        {
            get
            {
                IUID clsid = new UIDClass();
                // The value is the ProgId given in the attribute on the class, so the UID resolves
                // back to this factory.
                clsid.Value = "CYTAVAN01Exportador.CYTAVAN01ExportarGmlFactory";
                return clsid as UID;
            }
        }

        public IGPFunction GetFunction(string Name)
        {
            // Any other name skips the scan and gets null.
            if (Name == "CYTAVAN01ExportarGmlFunction")
            {
                foreach (System.Collections.DictionaryEntry e in m_gpFunctionCollection)
                {
                    // The match is on the stored value, because the keys are function objects
                    // rather than names.
                    if (e.Value.ToString() == "CYTAVAN01ExportarGmlFunction")
                    {
                        return (IGPFunction)e.Key;
                    }
                }
            }

            return null;
        }

        public IGPName GetFunctionName(string Name)
        {
            if (Name == "CYTAVAN01ExportarGmlFunction")
            {
                foreach (System.Collections.DictionaryEntry e in m_gpFunctionCollection)
                {
                    if (e.Value.ToString() == "CYTAVAN01ExportarGmlFunction")
                    {
                        // The IGPName comes from the function's FullName, through the helper in
                        // Utilidades.Functions.
                        return CYTAVAN01Exportador.Utilidades.Functions.GetFunctionName((IGPFunction)e.Key);
                    }
                }
            }

            return null;
        }

        public IEnumGPName GetFunctionNames()
        {
            // The enumeration class is filled through IArray and then returned through its
            // IEnumGPName interface.
            IArray pGPNameArray = new EnumGPNameClass();
            
            foreach (System.Collections.DictionaryEntry e in m_gpFunctionCollection)
            {
                if (e.Value.ToString() == "CYTAVAN01ExportarGmlFunction")
                {
                    Object gpName = CYTAVAN01Exportador.Utilidades.Functions.GetFunctionName((IGPFunction)e.Key);
                    pGPNameArray.Add(gpName);
                    // Returns on the first match, so the enumeration holds one name; if no entry
                    // matches, the caller gets null instead of an empty enumeration.
                    return pGPNameArray as IEnumGPName;
                }
            }

            return null;
        }

        public IEnumGPEnvironment GetFunctionEnvironments()
        {
            // Null means the factory supplies no environment settings of its own.
            return null;
        }

        #endregion
    }
}
