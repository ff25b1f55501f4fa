#region Namespaces

using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.ConversionTools;
using ESRI.ArcGIS.DataManagementTools;

using CYTAVAN01Exportador.Utilidades;

#endregion

namespace CYTAVAN02Importador
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("dac11538-9e2d-4846-a851-9d7bcb50a8ae")]
    [ProgId("CYTAVAN02Importador.CYTAVAN02ImportarGmlFactory")]
    public class CYTAVAN02ImportarGmlFactory : IGPFunctionFactory
    {
        /// <summary>
        /// The key is the function object and the value is its name, so lookups scan by value
        /// instead of indexing.
        /// </summary>
        private Hashtable m_gpFunctionCollection = null;

        public CYTAVAN02ImportarGmlFactory()
        {
            m_gpFunctionCollection = new Hashtable();
            // One shared function instance is handed out for every request.
            m_gpFunctionCollection.Add(new CYTAVAN02ImportarGmlFunction(), "CYTAVAN02ImportarGmlFunction");
        }

        ~CYTAVAN02ImportarGmlFactory()
        {
            m_gpFunctionCollection = null;
        }

        #region Component Category Registration

        [ComRegisterFunction]
        [ComVisible(false)]
        private static void RegisterFunction(Type registerType)
        {
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction]
        [ComVisible(false)]
        private static void UnregisterFunction(Type registerType)
        {
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // GPFunctionFactories registers the factory under its CLSID key so the geoprocessing
            // framework can find it. These methods run when the assembly is registered or
            // unregistered for COM.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            GPFunctionFactories.Register(regKey);
        }
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            GPFunctionFactories.Unregister(regKey);

        }

        #endregion

        #region IGPFunctionFactory Implementation
        public string Alias
        {
            get { return "CYTAVAN02ImportarGmlFactory"; }
        }

        public UID CLSID
        {
            get 
            {
                IUID uid = new UIDClass();
                // The UID value is the ProgId declared on this class and has to match it.
                uid.Value = "CYTAVAN02Importador.CYTAVAN02ImportarGmlFactory";
                return (UID)uid;
            }
        }
        /// <summary>
        /// Returns null for any name other than the one function this factory holds.
        /// </summary>
        public IGPFunction GetFunction(string Name)
        {
            if (Name == "CYTAVAN02ImportarGmlFunction")
            {

                IDictionaryEnumerator etKeys = m_gpFunctionCollection.GetEnumerator();
                while (etKeys.MoveNext())
                {
                    if (etKeys.Value.ToString() == "CYTAVAN02ImportarGmlFunction")
                        return (IGPFunction)etKeys.Key;
                }
            }
            return null;
        }

        public IEnumGPEnvironment GetFunctionEnvironments()
        {
            // No extra environments are offered.
            return null;
        }

        public IGPName GetFunctionName(string Name)
        {
            if (Name == "CYTAVAN02ImportarGmlFunction")
            {

                IDictionaryEnumerator etKeys = m_gpFunctionCollection.GetEnumerator();
                while (etKeys.MoveNext())
                {
                    if (etKeys.Value.ToString() == "CYTAVAN02ImportarGmlFunction")
                        return Functions.GetFunctionName((IGPFunction)etKeys.Key);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns after the first match. If no match is found the result is null, not an empty
        /// enumeration.
        /// </summary>
        public IEnumGPName GetFunctionNames()
        {
            IArray gpNameArray = new EnumGPNameClass();
            IDictionaryEnumerator etKeys = m_gpFunctionCollection.GetEnumerator();
            while (etKeys.MoveNext())
            {
                if (etKeys.Value.ToString() == "CYTAVAN02ImportarGmlFunction")
                {
                    object gpName = Functions.GetFunctionName((IGPFunction)etKeys.Key);
                    gpNameArray.Add(gpName);
                    return (IEnumGPName)gpNameArray;
                }
            }
            return null;
        }

        public string Name
        {
            get
            {
                return ("Herramientas VALVATOR");
            }
        }
        #endregion
    }

    [ClassInterface(ClassInterfaceType.None)]
    [Guid("9b73557e-133a-4984-8431-0ee94a549700")]
    [ProgId("CYTAVAN02Importador.CYTAVAN02ImportarGmlFunction")]
    public class CYTAVAN02ImportarGmlFunction : IGPFunction, IDisposable
    {
        //INICIO PROPIEDADES DE CLASE
        private String licencia = "";
        private int posicionSHP;
        private IFeatureClass outputFeatureClass;
        private IDEWorkspace pOutputWS;
        private string nombreCapaSalidaShape = "";
        //FIN PROPIEDADES DE CLASE

        //****************************
        //Variables globales
        private IGPUtilities GPUtils;
        private ESRI.ArcGIS.Geoprocessor.Geoprocessor GP;
        private IAoInitialize aoInitialize;
        private esriProductCode m_minESRIProductCode;
        private string m_category = "";
        private string m_description = "";
        private IGPFunctionFactory m_gpFunctionFactory;
        private bool m_verboseMessages;
        private bool todoOK = false;
        private ResourceManager rm;
        private System.Globalization.CultureInfo objCI;

        /// <summary> 
        /// Constructor.
        /// </summary>
        public CYTAVAN02ImportarGmlFunction()
        {
            // The configuration must be loaded first because it supplies General.IdiomaEUES for
            // the culture below.
            General.cargarConfigXML();
            //INICIO DEL MÉTODO
            // The culture name is the configured value followed by "-ES". An unknown name
            // throws, so construction fails.
            objCI =
            new System.Globalization.CultureInfo(General.IdiomaEUES + "-ES");
            Thread.CurrentThread.CurrentCulture = objCI;
            Thread.CurrentThread.CurrentUICulture = objCI;
            // Resources come from "Language" files beside the assembly. rm has to exist before
            // the description below is read and before any display name or parameter is built.
            rm = ResourceManager.CreateFileBasedResourceManager("Language", System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), null);
            //****************************
            //Inicio Variables 
            m_category = "GML";
            // Needs a "descripcion" entry in the resource files for the culture set above.
            m_description = rm.GetString("descripcion");
            //Licencia necesaria para que esté operativa la herramienta
            m_minESRIProductCode = esriProductCode.esriProductCodeAdvanced;
            //Fin Variables
            //****************************

            m_verboseMessages = true; 
        }

        /// <summary> 
        /// Destructor.
        /// </summary>
        ~CYTAVAN02ImportarGmlFunction()
        {
            m_gpFunctionFactory = null;
            // The finalizer only marks the instance as disposed. Nothing else is released.
            Dispose(false);
        }

        /// <summary>
        /// Devuelve la clase del diálogo de la función.
        /// </summary>
        public UID DialogCLSID
        {
            //INICIO DEL MÉTODO
            get { return null; }
            //FIN DEL MÉTODO
        }

        /// <summary>
        /// Devuelve el nombre que aparece al lado de las herramientas (en el listado de herramientas.
        /// </summary>
        public string DisplayName
        {
            get { return rm.GetString("importarGML"); }
        }

        /// <summary>
        /// Ejecuta el código de procesado geoespacial
        /// </summary>
        /// <param name="paramvalues">Conjunto de parámetros dados (obtenidos a través de IGPParameter)</param>
        /// <param name="trackcancel">Control de eventos del proceso</param>
        /// <param name="envMgr">Variables de entorno de la herramienta</param>
        /// <param name="message">Contenedor de los mensajes</param>
        /// <remarks></remarks>
        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            bool existe = false;
            bool existeCapaEnMapa = false;
            bool flagActualizable = false;
            bool existeCapaEnDestino = false;
            string nombreTabla = "";
            IGPValue outWorkspaceEnUso = null;                      //Ruta física del espacio de trabajo de salida (fichero)
            IDataset outWorkspaceFromDB = null;                     //Espacio de trabajo de salida (base de datos)
            IGPValue outValue = null;                               //Dataset de salida (ruta física del espacio de trabajo de salida + nombre del dataset de salida)
            IGPParameter gpParam;
            IGPValue inCapas = null;
            IGPValue inNombreFeatureClass = null;
            IFeatureClass inputFeatureClassOpen;
            IQueryFilter queryFilter;
            IGPMultiValue gpMultiValues = null;                     //Parámetro de entrada de tipo multivalor (Lista de FeatureLayers de entrada)
            bool flagRutaSalidaCorrecta = false;
            // Only read inside this block. The map search below just fills the cursor.
            ICursor cursorFeaturesMapa = null;                      //Si se necesita actualizar alguna capa existente en el mapa, este cursor almacenará los features de DICHA CAPA en el mapa actual.
            IFeatureClass featureClassDestino = null;
            bool COI22 = true;
            IWorkspace espacioTrabajoSalida = null;


            if (m_verboseMessages)
                message.AddMessage(rm.GetString("inicioProceso")); //INICIO DE LA EJECUCIÓN

            //INICIO DEL MÉTODO
            try
            {
                //****************************
                //Inicio Variables 
                GPUtils = new GPUtilitiesClass();
                GP = new ESRI.ArcGIS.Geoprocessor.Geoprocessor();
                // OverwriteOutput lets FeatureClassToFeatureClass replace an existing output with
                // the same name, and AddOutputsToMap keeps the tool's results out of the map.
                GP.OverwriteOutput = true;
                GP.AddOutputsToMap = false;
                GP.LogHistory = true;
                GP.ClearMessages();
                //Fin Variables
                //****************************

                try
                {
                    #region outWorkspace: espacio de trabajo destino.
                    // 0) Coge el parámetro de salida (con su descripción, valor, etc.)
                    gpParam = paramvalues.get_Element(1) as IGPParameter;

                    // 1) Coge el valor del parámetro
                    outWorkspaceEnUso = gpParam.Value;
                    if (outWorkspaceEnUso is IGPVariable)
                        outWorkspaceEnUso = GPUtils.UnpackGPValue(outWorkspaceEnUso);

                    // 2) Determina cual es el tipo del espacio de trabajo de salida
                    pOutputWS = outWorkspaceEnUso as IDEWorkspace;

                    // A null pOutputWS means the value is not a DEWorkspace (the parameter also
                    // accepts a feature dataset), so the dataset is opened to reach its workspace.
                    // flagRutaSalidaCorrecta records which of the two objects the licence check
                    // reads.
                    if (pOutputWS == null)
                    {
                        flagRutaSalidaCorrecta = true;
                        outWorkspaceFromDB = GPUtils.OpenDataset(outWorkspaceEnUso);  //Objeto para ver en que SGBD estamos trabajando
                    }
                    else
                        flagRutaSalidaCorrecta = false;


                    #endregion

                }
                catch (Exception ex)
                {
                    RenmeVel.Log.Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message); //GENERACIÓN LOG.
                    // Only the message is kept when the exception is wrapped, so the original type
                    // and stack trace are lost. Each nested level logs again, so one failure can
                    // write several log lines.
                    throw new ArgumentException(ex.Message);
                }

                #region inputLayers: capas de entrada.
                //// 0) Coge el parámetro de entrada (con su descripción, valor, etc.)
                gpParam = paramvalues.get_Element(0) as IGPParameter;

                //// 1) Coge el valor del parámetro
                inCapas = gpParam.Value;
                if (inCapas is IGPVariable)
                    inCapas = GPUtils.UnpackGPValue(inCapas);

                #endregion

                #region outFeatureClass: capa de salida.
                //// 0) Coge el parámetro de salida (con su descripción, valor, etc.)
                gpParam = paramvalues.get_Element(2) as IGPParameter;

                //// 1) Coge el valor del parámetro
                outValue = gpParam.Value;
                if (outValue is IGPVariable)
                    outValue = GPUtils.UnpackGPValue(outValue);


                #endregion

                //Código que valida que aquellos espacios de trabajo de salida que sean bases de datos remotas, el usuario tenga licencia para poder escribir en ellos. 
                if (flagRutaSalidaCorrecta) // si es una BBDD determina si el espacio de trabajo de salida es un fichero gdb o una sde.
                {
                    espacioTrabajoSalida = outWorkspaceFromDB.Workspace;
                    // Remote database output needs licencia to be "ArcEditor" or "ArcInfo".
                    // licencia is only filled by IsLicensed, so while it is still "" every remote
                    // destination is refused.
                    if (espacioTrabajoSalida.Type == esriWorkspaceType.esriRemoteDatabaseWorkspace && this.licencia != "ArcEditor" && this.licencia != "ArcInfo")
                    {
                        message.AddError(0, rm.GetString("licencia")); //ERROR DE LICENCIA.
                        COI22 = false;
                    }
                }
                else
                {
                    // In this branch the value is a DEWorkspace, so its own WorkspaceType is
                    // checked instead of opening a dataset.
                    if (pOutputWS.WorkspaceType == esriWorkspaceType.esriRemoteDatabaseWorkspace && this.licencia != "ArcEditor" && this.licencia != "ArcInfo")
                    {
                        message.AddError(0, rm.GetString("licencia")); //ERROR DE LICENCIA.
                        COI22 = false;
                    }
                }


                // After a licence error no layer is processed. The error is already in message,
                // and Execute returns without throwing.
                if (COI22)
                {

                    // ParameterInfo declares parameter 0 as a multivalue of feature layers, which
                    // is why this cast holds.
                    gpMultiValues = (IGPMultiValue)inCapas;

                    //Bucle que permite repetir la operación con todas las capas de entrada.
                    for (int j = 0; j < gpMultiValues.Count; j++)
                    {
                        // Cancelling is checked before each layer. Layers already written stay in
                        // the destination.
                        if (!trackcancel.Continue())
                        {
                            todoOK = false;
                            break;
                        }
                     
                        inNombreFeatureClass = gpMultiValues.get_Value(j);
                        
                        //OBTIENE LA RUTA FÍSICA DE LA CAPA.
                        string rutaLogica = inNombreFeatureClass.GetAsText();

                        try
                        {
                            GPUtils.DecodeFeatureLayer(inNombreFeatureClass, out inputFeatureClassOpen,
                                                       out queryFilter);

                            ILayer pMapLayer = null;

                            if (inputFeatureClassOpen != null)
                            {
                                try
                                {
                                    // The map is only inspected when the tool runs with a map to
                                    // add layers to.
                                    if (GPUtils.CanAddToMap())
                                    {
                                        IEnumLayer pEnumLayers = GPUtils.GetMapLayers();
                                        pMapLayer = pEnumLayers.Next();

                                        // The loop stops at the first layer whose name matches.
                                        // existe becomes true as soon as the map holds any layer
                                        // at all.
                                        while (pMapLayer != null && !existeCapaEnMapa)
                                        {
                                            existe = true;
                                            string nombreCapa = inNombreFeatureClass.GetAsText();
                                            int posicionDirectorio = nombreCapa.LastIndexOf("\\", StringComparison.Ordinal);
                                            if (posicionDirectorio != -1)
                                                nombreCapa = nombreCapa.Substring(posicionDirectorio + 1);

                                            // Equals is case-sensitive and ordinal, so names that
                                            // differ only in case do not match.
                                            if (nombreCapa.Equals(pMapLayer.Name))      //Comprobar que la capa de salida existe en el mapa, si es así, devolverá true.
                                                existeCapaEnMapa = true;

                                            pMapLayer = pEnumLayers.Next();
                                        }

                                        //Si existe, entonces ALMACENAR los features de ESA capa existente en el mapa ACTUAL
                                        if (existe)
                                        {
                                            if (existeCapaEnMapa)
                                            {
                                                pMapLayer = GPUtils.DecodeLayer(inNombreFeatureClass);
                                                if (pMapLayer != null)
                                                {
                                                    IFeatureSelection featureSelectionActual = null;
                                                    IFeatureLayer featureLayerActual = null;
                                                    featureLayerActual = (IFeatureLayer)pMapLayer;
                                                    ISelectionSet selectionSetPorDefecto = null;

                                                    featureSelectionActual = (IFeatureSelection)featureLayerActual;
                                                    selectionSetPorDefecto = featureSelectionActual.SelectionSet;
                                                    // The cursor covers the layer's current selection
                                                    // set. With nothing selected it returns no rows.
                                                    selectionSetPorDefecto.Search(null, false, out cursorFeaturesMapa);
                                                    if (Marshal.IsComObject(cursorFeaturesMapa)) Marshal.ReleaseComObject(cursorFeaturesMapa);
                                                }
                                            }
                                        }
                                        //*****************************
                                        //FIN COMPROBAR EL MAPA ACTUAL.
                                    }

                                    //*****************************************************
                                    //INICIO PARTE 2: "APPEND": AÑADIR LOS FEATURES DE LA CAPA ACTUAL A LAYEROUTPUT
                                    IDataset datasetPadre = inputFeatureClassOpen.FeatureDataset;

                                    // A stand-alone feature class has no FeatureDataset, so the
                                    // class itself supplies the workspace.
                                    if (datasetPadre == null)
                                        datasetPadre = (IDataset)inputFeatureClassOpen;

                                    #region appendFeatures
                                    if (datasetPadre != null && datasetPadre.Workspace != null)
                                    {
                                        try
                                        {
                                            // The alias, not the dataset name, gives the
                                            // destination table name.
                                            nombreTabla = inputFeatureClassOpen.AliasName;

                                            //INICIO: LIMPIAR NOMBRE ARCHIVO
                                            int posicionExtensionShape = nombreTabla.LastIndexOf(" ", StringComparison.Ordinal);
                                            if (posicionExtensionShape != -1)
                                                nombreTabla = nombreTabla.Substring(0, posicionExtensionShape);
                                            //FIN: LIMPIAR NOMBRE ARCHIVO

                                            //INICIO: COMPROBAR SI LA CAPA "nombreTabla" EXISTE EN EL WORKSPACE DE SALIDA,
                                            //SI EXISTE => EXISTE = TRUE
                                            //SI NO EXISTE => EXISTE = FALSE

                                            //COMPROBAR QUE LA CAPA DE SALIDA A CREAR SEA SHAPE, SI ES ASÍ, COMPROBAR QUE EL NOMBRE DE LA CAPA ES CORRECTO.
                                            String outputPath = outWorkspaceEnUso.GetAsText();                 //obtener path de salida
                                            // A destination counts as a shapefile folder only when
                                            // it is an existing directory whose path has no
                                            // ".gdb", in any letter case. ".shp" is then added so
                                            // the open and append target the shapefile itself.
                                            if (IsFolder(outWorkspaceEnUso.GetAsText(), message) && outputPath.IndexOf(".gdb", System.StringComparison.OrdinalIgnoreCase) == -1)     //si es shape (carpeta completa y sin ".gdb").
                                            {
                                                flagActualizable = true; //con shape siempre conviene actualizar, 
                                                nombreTabla = nombreTabla + ".shp";
                                            }

                                            // OpenFeatureClassFromString throws a COMException
                                            // when the class is not in the destination. The catch
                                            // below turns that into "does not exist", and any
                                            // other exception type goes to the outer handler
                                            // instead.
                                            featureClassDestino = this.GPUtils.OpenFeatureClassFromString(outWorkspaceEnUso.GetAsText() + @"\" + nombreTabla);
                                            existeCapaEnDestino = true;
                                            message.AddMessage(rm.GetString("existeCapa")); //MENSAJE DE CAPA EXISTENTE EN DESTINO.
                                        }
                                        //Si el nombre de la capa NO existe en el destino: EXISTE = FALSE.
                                        catch (COMException)
                                        {
                                            existeCapaEnDestino = false;
                                        }

                                        //Si existeCapaEnDestino es igual a falso, indicará que esa capa no existe en el sistema, por lo que copiará el contenido del featureclass con los campos
                                        if (!existeCapaEnDestino)
                                        {
                                            try
                                            {
                                                this.ExportFeatureClass(inNombreFeatureClass.GetAsText(), outWorkspaceEnUso.GetAsText(), nombreTabla, ref trackcancel, ref message);
                                                // posicionSHP stays -1 unless the name carries
                                                // ".shp", and EliminarCampos reads it to pick the
                                                // shapefile spelling of the geometry field, so it
                                                // must be set before that call.
                                                posicionSHP = nombreTabla.LastIndexOf(".shp", StringComparison.Ordinal);

                                                // EliminarCampos works on the outputFeatureClass
                                                // field rather than a parameter, so this field must
                                                // point at the class just exported before that call.
                                                outputFeatureClass = this.GPUtils.OpenFeatureClassFromString(outWorkspaceEnUso.GetAsText() + @"\" + nombreTabla);

                                                //INICIO BORRAR DE LA CAPA CREADA LOS CAMPOS QUE NO NOS INTERESAN, GML_ID Y GML_GEOMETRY_PROPERTY
                                                this.EliminarCampos(message);
                                                // FIN BORRAR CAMPOS INUTILES.
                                            }
                                            catch (Exception)
                                            {
                                                // Any failure while exporting, opening or removing
                                                // fields is reported with this message and then
                                                // rethrown to the handlers above.
                                                message.AddError(0, rm.GetString("errorExiste")); //MENSAJE SI EL TIPO DE GEOMETRÍA ES DIFERENTE
                                                throw;
                                            }
                                        }
                                        if (existeCapaEnDestino == true)
                                        {                    
                                            //PARTE 3: "APPEND" : Añade los campos en común de la capa de entrada en la capa de salida
                                            if (inputFeatureClassOpen.ShapeType == featureClassDestino.ShapeType)
                                            {
                                                //SON DEL MISMO TIPO:     APPEND/
                                                if (flagActualizable)
                                                {
                                                    //Si es con shapes => Copiar features de inputShape,      luego    Append_Management(MapaAnterior, inputShape, Test)
                                                    this.nombreCapaSalidaShape = nombreTabla.Replace(".shp", "") + System.DateTime.Now.ToString().Replace(" ", "").Replace(":", "_").Replace("/", "_") + ".shp";
                                                    // For shapefiles the input is first exported to a
                                                    // separate shapefile in the same folder, and that
                                                    // copy, not the layer, is what gets appended.
                                                    this.ExportFeatureClass(inNombreFeatureClass.GetAsText(), outWorkspaceEnUso.GetAsText(), this.nombreCapaSalidaShape, ref trackcancel, ref message); //copiar shape

                                                    Append appen = new Append();

                                                    // The time-stamped copy is the source, and the
                                                    // existing shapefile is the target.
                                                    appen.inputs = outWorkspaceEnUso.GetAsText() + @"\" + this.nombreCapaSalidaShape; //shape anterior
                                                    appen.target = outWorkspaceEnUso.GetAsText() + @"\" + nombreTabla;       //COPIA DE EDITOR (EL ACTUAL)

                                                    // NO_TEST lets the append run when the field schemas
                                                    // differ. Fields are matched by name, and the ones
                                                    // with no match are left empty.
                                                    appen.schema_type = "NO_TEST";
                                                    this.RunTool(appen, ref trackcancel);

                                                    // Borramos la copia ya añadida
                                                    Delete borrarCopia = new Delete();
                                                    borrarCopia.in_data = outWorkspaceEnUso.GetAsText() + @"\" + this.nombreCapaSalidaShape;
                                                    this.RunTool(borrarCopia, ref trackcancel);
                                                }
                                                else
                                                {
                                                    //Si es FC => Append_Management(inputFC, capaEnMapa, Test)
                                                    Append appen = new Append();

                                                    // Outside the shapefile case the input layer is
                                                    // appended straight into the destination class.
                                                    appen.inputs = inNombreFeatureClass.GetAsText();
                                                    appen.target = outWorkspaceEnUso.GetAsText() + @"\" + nombreTabla;

                                                    appen.schema_type = "NO_TEST";
                                                    this.RunTool(appen, ref trackcancel);
                                                }
                                            }

                                            //***********************************************
                                            if (inputFeatureClassOpen.ShapeType != featureClassDestino.ShapeType && inputFeatureClassOpen.ShapeType == ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryMultipoint && featureClassDestino.ShapeType == ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPoint)
                                            {
                                                // The intermediate folder under the temp path is
                                                // removed and created again on every such layer. If
                                                // the delete fails it is skipped, and
                                                // CreateDirectory then succeeds on the folder that
                                                // is already there.
                                                String rutaGdbIntermedia = System.IO.Path.GetTempPath() + @"Importacion";
                                                EliminarGdb(rutaGdbIntermedia);
                                                System.IO.Directory.CreateDirectory(rutaGdbIntermedia);
                                                // crearGDB gives the geodatabase a time-stamped
                                                // name, so a geodatabase left in the folder by an
                                                // earlier run does not clash with the new one.
                                                String gdbCreada = this.crearGDB(rutaGdbIntermedia);   //GDB INTERMEDIA

                                                //Transformar los multipuntos a puntos
                                                MultipartToSinglepart multiToPoint = new MultipartToSinglepart();
                                                multiToPoint.in_features = inNombreFeatureClass.GetAsText();
                                                // The exploded points go into a file geodatabase,
                                                // and the append reads them from there.
                                                multiToPoint.out_feature_class = gdbCreada + @"\" + nombreTabla.Replace(".shp", "") + "_tmp";                         //Metemos esa capa en una GDB intermedia para poder hacer el append posteriormente.
                                                this.RunTool(multiToPoint, ref trackcancel);

                                                //Append en base de datos
                                                Append appen = new Append();

                                                appen.inputs = gdbCreada + @"\" + nombreTabla.Replace(".shp", "") + "_tmp";
                                                appen.target = outWorkspaceEnUso.GetAsText() + @"\" + nombreTabla;

                                                appen.schema_type = "NO_TEST";
                                                this.RunTool(appen, ref trackcancel);
                                            }
                                            //FIN PARTE 3.
                                        }

                                        // The derived output always points at the destination
                                        // class, whether it was just created or appended to.
                                        outValue.SetAsText(outWorkspaceEnUso.GetAsText() + @"\" + nombreTabla);
                                    }
                                    #endregion //Fin de realizar el append.
                                }
                                catch (Exception ex)
                                {
                                    todoOK = false;                                
                                    RenmeVel.Log.Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message); //GENERACIÓN LOG.
                                    throw new ArgumentException(ex.Message);
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            todoOK = false;
                            RenmeVel.Log.Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message); //GENERACIÓN LOG.
                            throw new ArgumentException(ex.Message);
                        }
                    } //fin bucle para cada capa de entrada
                }
            }
            catch (Exception ex)
            {
                RenmeVel.Log.Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message);
                throw new ArgumentException(ex.Message);
            }
        }



        private String crearGDB(string rutaGdbIntermedia)
        {
            // The name holds DateTime.Now in the thread culture, with spaces, ':' and '/' replaced
            // by '_', so it is a valid folder name.
            String nombreGDB = "Exportacion" + System.DateTime.Now.ToString().Replace(" ", "_").Replace(":", "_").Replace("/", "_") +  ".gdb";

            IWorkspaceFactory2 varCreateWS = new FileGDBWorkspaceFactoryClass();
            // The geodatabase is created inside rutaGdbIntermedia, which must already exist. The
            // caller creates it first.
            varCreateWS.Create(rutaGdbIntermedia, nombreGDB, null, 0);

            string espacioTrabajoGDB = rutaGdbIntermedia + "\\" + nombreGDB;

            return espacioTrabajoGDB;
        }

        /// <summary>
        /// Elimina la base de datos indicada en el parámetro rutaGdbIntermedia.
        /// </summary>
        /// <param name="rutaGdbIntermedia"></param>
        private void EliminarGdb(string rutaGdbIntermedia)
        {
            // The folder is deleted recursively. An IOException, such as a file still locked,
            // leaves it in place and is ignored. Other exception types are not caught.
            if (System.IO.Directory.Exists(rutaGdbIntermedia))
            {
                try
                {
                    System.IO.Directory.Delete(rutaGdbIntermedia, true);
                }
                catch (System.IO.IOException)
                {
                }
            }
        }

        public void EliminarCampos(IGPMessages message)
        {
            try
            {
                IField fieldPart;
                IField fieldPart1;
                int posicionCampo;

                //PARA CUANDO LA SALIDA SEAN GMLS O GPE, BORRAR CAMPOS
                //Campo 1, gml_id.
                posicionCampo = outputFeatureClass.Fields.FindField("gml_id");
                if (posicionCampo != -1)
                {
                    fieldPart = outputFeatureClass.Fields.get_Field(posicionCampo);
                    outputFeatureClass.DeleteField(fieldPart);
                }


                // The full name is looked up first and replaced by the truncated one only for
                // shapefile outputs.
                posicionCampo = outputFeatureClass.Fields.FindField("gml_geometry_property");
                // Shapefile (dBase) field names are cut to 10 characters, so
                // "gml_geometry_property" shows up as "gml_geomet" in a shapefile output.
                if (posicionSHP != -1)
                    posicionCampo = outputFeatureClass.Fields.FindField("gml_geomet");
                
                if (posicionCampo != -1)
                {
                    fieldPart1 = outputFeatureClass.Fields.get_Field(posicionCampo);
                    outputFeatureClass.DeleteField(fieldPart1);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Crea el featureclass de salida a partir de la capa indicada.
        /// </summary>
        /// <param name="strCapa">Nombre de la capa actual.</param>
        /// <param name="stPathDatos">Path donde la capa se va a guardar físicamente.</param>
        /// <param name="strCapaSalida">Nombre de la capa que se va a crear.</param>
        /// <param name="trackcancel">Control de eventos del proceso</param>
        /// <returns>Ruta de salida del fichero.</returns>
        public string ExportFeatureClass(string strCapa, string stPathDatos, string strCapaSalida, ref ITrackCancel trackcancel, ref IGPMessages message)
        {
            // The output goes to stPathDatos under the name strCapaSalida. With OverwriteOutput
            // set, an existing class of that name is replaced.
            FeatureClassToFeatureClass Fcfc = new FeatureClassToFeatureClass(strCapa, stPathDatos, strCapaSalida);
            RunTool(Fcfc, ref trackcancel);
            return (string)Fcfc.out_feature_class;
        }

        /// <summary>
        /// Ejecuta una herramienta de geoprocesado concreta pasada en el parámetro process.
        /// Comprueba cancelación del proceso, problemas en herramientas de geoprocesado, etc.
        /// </summary>
        /// <param name="process">Herramienta de geoprocesado a ejecutar.</param>
        /// <param name="TC">Control de eventos del proceso</param>
        private void RunTool(ESRI.ArcGIS.Geoprocessor.IGPProcess process, ref ITrackCancel TC)
        {
            try
            {
                GP.Execute(process, TC);
                // Messages are cleared after each tool so they do not pile up across layers.
                GP.ClearMessages();
            }

            catch (Exception ex)
            {
                RenmeVel.Log.Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message); //GENERACIÓN LOG.
                throw new ArgumentException(ex.Message);
            }
        }

        #region IGPFunction Members

        public IName FullName
        {
            //INICIO DEL MÉTODO
            get
            {
                // A new factory is created on each call and passed as the owner of the function
                // name.
                m_gpFunctionFactory = new CYTAVAN02ImportarGmlFactory();
                return (IName)Functions.CreateFunctionName(this, m_category, m_description, m_minESRIProductCode, m_gpFunctionFactory);
            }
            //FIN DEL MÉTODO
        }


        public object GetRenderer(IGPParameter pParam)
        {
            //INICIO DEL MÉTODO
            return null;
            //FIN DEL MÉTODO
        }

        public int HelpContext
        {
            //INICIO DEL MÉTODO
            get
            {
                return 0;
            }
            //FIN DEL MÉTODO
        }

        public string HelpFile
        {
            //INICIO DEL MÉTODO
            get
            {
                return null;
            }
            //FIN DEL MÉTODO
        }
        //****************************
        //Inicio Variables
        public bool IsLicensed()
        {
            //INICIO DEL MÉTODO
            aoInitialize = new AoInitializeClass();
            // The product is read from the licence already initialised in the process.
            ILicenseInformation ss = (ILicenseInformation)aoInitialize;
            string licenseInfo = ss.GetLicenseProductName(aoInitialize.InitializedProduct());
            
            // Only ArcInfo, ArcEditor and ArcView count as licensed. The name is also stored for
            // the remote database check in Execute, and that check refuses ArcView.
            if (licenseInfo == "ArcInfo")
            {
                this.licencia = licenseInfo;
                return true;
            }

            if (licenseInfo == "ArcEditor")
            {
                this.licencia = licenseInfo;
                return true;
            }

            if (licenseInfo == "ArcView")
            {
                this.licencia = licenseInfo;
                return true;
            }
            return false;
            //FIN DEL MÉTODO
        }
        //Fin Variables
        //****************************

        public string MetadataFile
        {
            //INICIO DEL MÉTODO
            get
            {
                return null;
            }
            //FIN DEL MÉTODO
        }

        public string Name
        {
            //INICIO DEL MÉTODO
            get
            {
                return "CYTAVAN02ImportarGmlFunction";
            }
            //FIN DEL MÉTODO
        }
        //****************************
        //Inicio Parametros
        public IArray ParameterInfo
        {
            //INICIO DEL MÉTODO
            get
            {
                // Parameter order is a contract: Execute reads element 0 as the input layers, 1 as
                // the destination and 2 as the derived output.
                IGPUtilities pGPUtil = new GPUtilitiesClass();
                IArray esriParameters = new ArrayClass();

                #region inputParameters
                //Parámetro 1: input
                IGPParameterEdit3 pInputParam = new GPParameterClass();

                IGPCompositeDataType pFeatureLayerCompType = new GPCompositeDataTypeClass();
                pFeatureLayerCompType.AddDataType(new GPFeatureLayerTypeClass());
                IGPMultiValueType pMultiValueType = new GPMultiValueTypeClass();
                pMultiValueType.MemberDataType = (IGPDataType)pFeatureLayerCompType;
                pInputParam.DataType = (IGPDataType)pMultiValueType;

                pInputParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pInputParam.DisplayName = rm.GetString("capasGML");
                pInputParam.Enabled = true;
                // This name is reused by AddDependency below, so both must come from the same
                // resource key.
                pInputParam.Name = rm.GetString("capas");
                pInputParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                esriParameters.Add(pInputParam);

                //Parámetro 2: output workspace
                pInputParam = new GPParameterClass();
                IGPCompositeDataType outWorkspace = new GPCompositeDataTypeClass();
                // Both workspaces and feature datasets are accepted, and Execute handles either
                // case.
                outWorkspace.AddDataType(new DEWorkspaceTypeClass());
                outWorkspace.AddDataType(new DEFeatureDatasetTypeClass());
                pInputParam.DataType = outWorkspace as IGPDataType;

                pInputParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pInputParam.DisplayName = rm.GetString("salida");
                pInputParam.Enabled = true;
                pInputParam.Name = rm.GetString("Geodatabase");
                pInputParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                esriParameters.Add(pInputParam);

                #endregion

                #region output
                //Parámetro de salida
                IGPParameterEdit3 pOutputParam = new GPParameterClass();
                pOutputParam.DataType = new GPFeatureLayerTypeClass();
                pOutputParam.Value = new DEFeatureClassClass();
                pOutputParam.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                pOutputParam.DisplayName = rm.GetString("featureSalida");
                pOutputParam.Name = @"out_featureclass";
                // The output is derived, so the user never types it. Execute fills it through
                // SetAsText.
                pOutputParam.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;

                IGPFeatureSchema pFeatureSchema = new GPFeatureSchemaClass();
                IGPSchema schema = (IGPSchema)pFeatureSchema;
                // CloneDependency gives the derived output the schema of the parameter it depends
                // on.
                schema.CloneDependency = true;
                pOutputParam.Schema = pFeatureSchema as IGPSchema;

                //Comprobar si la capa de salida tiene que actualizarse
                pOutputParam.AddDependency(rm.GetString("capas"));

                //SALIDA
                esriParameters.Add(pOutputParam);
                #endregion
                //FIN DEL MÉTODO
                return esriParameters;
            }
        }

        public void UpdateMessages(IArray paramvalues, IGPEnvironmentManager pEnvMgr, IGPMessages messages)
        {
            //INICIO DEL MÉTODO

            //FIN DEL MÉTODO
        }
        //Fin Parámetros
        //****************************

        public void UpdateParameters(IArray paramvalues, IGPEnvironmentManager pEnvMgr)
        {
            //INICIO DEL MÉTODO

            //FIN DEL MÉTODO
        }

        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            //INICIO DEL MÉTODO
            IGPMessages message = new GPMessagesClass();
            IGPUtilities pGPUtil = new GPUtilitiesClass();
            IGPParameter paramGPInput;
            IGPValue inValue;
            IGPValue inValueGeodatabase = null;
            esriWorkspaceType workspaceType = esriWorkspaceType.esriFileSystemWorkspace;
            try
            {
                //comprobar input y comprobar licencias
                paramGPInput = paramvalues.get_Element(0) as IGPParameter;
                inValue = paramGPInput.Value;
                if (inValue is IGPVariable)
                {
                    inValue = pGPUtil.UnpackGPValue(inValue);
                    // Both calls validate the whole parameter array. The message from the later
                    // call replaces the earlier one.
                    message = pGPUtil.InternalValidate(paramvalues, paramvalues, false, true, envMgr);
                }
                else
                {
                    message = pGPUtil.InternalValidate(paramvalues, paramvalues, false, false, envMgr);
                }

                //comprobar output y comprobar licencias
                paramGPInput = paramvalues.get_Element(1) as IGPParameter;
                inValueGeodatabase = paramGPInput.Value;
                if (inValueGeodatabase is IGPVariable)
                {
                    inValueGeodatabase = pGPUtil.UnpackGPValue(inValueGeodatabase);
                    message = pGPUtil.InternalValidate(paramvalues, paramvalues, false, true, envMgr);
                }
                else
                {
                    message = pGPUtil.InternalValidate(paramvalues, paramvalues, false, false, envMgr);
                }

                switch (workspaceType)
                {
                    case esriWorkspaceType.esriFileSystemWorkspace:
                        break;
                    case esriWorkspaceType.esriLocalDatabaseWorkspace:
                        break;
                    case esriWorkspaceType.esriRemoteDatabaseWorkspace:
                        CYTAVAN01Exportador.LicenseInitializer licenseInit_3 = new CYTAVAN01Exportador.LicenseInitializer();
                        if (!licenseInit_3.InitializeApplication(new esriLicenseProductCode[] { esriLicenseProductCode.esriLicenseProductCodeStandard, esriLicenseProductCode.esriLicenseProductCodeAdvanced }, new esriLicenseExtensionCode[] { }))
                        {
                            message.AddError(0, paramGPInput.DisplayName + ": No se dispone de licencia necesaria para exportar a este formato de almacenamiento.");
                        }
                        licenseInit_3 = null;
                        break;
                }
            }
            catch (Exception ex)
            {
                RenmeVel.Log.Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message); //GENERACIÓN LOG.
                throw new ArgumentException(ex.Message);
            }
            //FIN DEL MÉTODO
            return message;
        }

        /// <summary>
        /// Comprueba si el parámetro path es un directorio.
        /// </summary>
        /// <param name="path">Cadena con la ruta física a comprobar si es directorio válido o no.</param>
        /// <param name="message">Mensaje a retornar si existe algún error en la ejecución.</param>
        /// <returns>True en caso de ser directorio, false en caso contrario.</returns>
        public bool IsFolder(string path, IGPMessages message)
        {
            string f = Path.GetFullPath(path);
            // A path that does not exist returns false before File.GetAttributes is reached.
            // GetFullPath throws on a path it cannot parse.
            return Directory.Exists(f) && (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory;
        }

        #endregion

        #region Disposable

        /// <summary>
        /// Gets a value indicating whether or not the name has been disposed
        /// </summary>
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only sets IsDisposed. No resources are held to free.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                IsDisposed = true;
            }
        }

        #endregion
    }
}
