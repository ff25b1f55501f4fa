using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using ESRI.ArcGIS.ConversionTools;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using GeoAPI.Geometries;
using GisSharpBlog.NetTopologySuite.IO;
using ESRI.ArcGIS.ADF;
using RenmeVel.Log;

namespace CYTAVAN01Exportador
{
    /// <summary>
    /// The COM GUID and ProgId identify this tool to the geoprocessing framework, so changing
    /// either value detaches the tool from any toolbox that references it.
    /// </summary>
    [Guid("07d39d1b-1202-4423-abfa-e42b05d262f5")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("CYTAVAN01Exportador.CYTAVAN01ExportarGmlFunction")]
    public class CYTAVAN01ExportarGmlFunction : IGPFunction, IDisposable
    {

        //Declaraciones globales////////////////////////////
        private IFeature pFeatureCapaOrig;
        private int contadorBorrarShp;
        private int contadorEscribirShp;

        private IWorkspaceFactory tempWorkspaceFactory = null;
        private IFeatureWorkspace tempFeatureWorkspace = null;
        
        private static IGPMessages mensajesValidacion;
        private IGPUtilities GPUtils;
       
        // Guardamos el string con el sistema de referencia espacial (proyeccion)
        private string coordinateEspaciales = "";

        private string nombreCapaSalidaShape = "";
        private string rutaShp = "";

        private string pathDestino = "";

        private string rutaShpEntrada = "";

        private string rutaSalidaGml = "";

        private string rutaShape = "";

        private XmlDocument document;

        // Para guardar nombre de archivo XSD
        String nombreArchivoXsd = "";

        private String rutaXsd = "";

        // Declaramos un array para guardar los envelopes
        private GeoAPI.Geometries.IEnvelope[] arrayEnvelop = new GeoAPI.Geometries.IEnvelope[1];

        private Int32 contadorEnvelopes;

        private bool esArcSDE, esShp;

        // Contador de geometrías leídas para calcular los envelopes
        private int contador;
        private string[] arrayNombreCapaShp = new string[0];

        private IFeature[] arrayFeatures = new IFeature[1];

        //General

        private string m_description = "";
        private string m_category = "";
        private esriProductCode m_minESRIProductCode;
        private IGPFunctionFactory m_gpFunctionFactory = null;
        private Boolean m_verboseMessages = false;
        private IAoInitialize aoInitialize;
        string strNombreCapa = "";

        // Globalizacion y multi-idioma
        private ResourceManager rm = null;
        private CultureInfo objCI = null;
        private String ruta = "";

        private BindingList<string> ListCamposXSD = new BindingList<string>();

        private Geoprocessor GP;

        private bool todoOK = true;

        // para comprobar si el output es un workspace, validez de la salida a GML
        private IDEWorkspace pOutputWS;

        private XmlTextWriter w;

        private FileStream fs;

        private bool esLineaPoligono;

        // Declaramos un diccionario de atributos, la clave será el nombre de atributo en el shape temporal, el valor el de la capa original
        private Dictionary<string, string> diccionario = new Dictionary<string, string>();

        //View and Help Properties
        public UID DialogCLSID
        {            
            get { return null; }
        }

        public string DisplayName
        {
            get { return rm.GetString("exportarAGML"); }
        }
       
        #region [CONSTRUCTORES]
        /// <summary>
        /// Constructor of "CYTAVAN01ExportarGmlFunction"
        /// </summary>
        /// <remarks></remarks>
        public CYTAVAN01ExportarGmlFunction()
        {

            // Carga del fichero de configuración. Idioma
            Utilidades.General.cargarConfigXML();

            // Configuracion de la cultura de la aplicacion
            objCI = new CultureInfo(Utilidades.General.IdiomaEUES + "-ES");
            System.Threading.Thread.CurrentThread.CurrentCulture = objCI;
            System.Threading.Thread.CurrentThread.CurrentUICulture = objCI;

            // Configuracion de los archivos de recursos (idiomas)                 
            rm = ResourceManager.CreateFileBasedResourceManager(@"Language", System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), null);

            this.m_category = "GML";
            this.m_description = rm.GetString("descripcion"); // localized description.
            this.m_minESRIProductCode = esriProductCode.esriProductCodeBasic;
            this.m_verboseMessages = true;            
        }

        /// <summary>
        /// Destructor of "ExportarGmlFunction"
        /// </summary>
        /// <remarks></remarks>
        ~CYTAVAN01ExportarGmlFunction()
        {
            this.m_gpFunctionFactory = null;
            this.Dispose(false);
        }
        #endregion

        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            IGPParameter pGPParam;
            IGPValue gpEntradaValue = null;
            IGPValue gpSalidaValue = null;
            IGPValue rutaXsdValue = null;
            IGPMultiValue paramGpMultiValue = null;

            ICursor pCur = null;

            IFeatureClass pFeatClassInput;

            IDataset pDatastInput;
            IDataset pDatastPadre = null;

            IQueryFilter pQF;
            bool existsInMap = false;
            bool estaEnMapa = false;
            bool seleccionEnCapas = false;

            // Control de errores
            String rutaInputShp = "";

            todoOK = true;

            document = new System.Xml.XmlDocument();

            // Limpiamos el array que recibirá los nombres de shapes
            arrayNombreCapaShp = null;

            // Params Shapefile a GML v31
            contador = 0;
            contadorEscribirShp = 0;
            contadorBorrarShp = 0;

            contadorEnvelopes = 0;

            // Proceso GML v31
            if (m_verboseMessages)
            {
                message.AddMessage(rm.GetString("inicioProceso"));
            }

            try
            {
                this.GPUtils = new GPUtilitiesClass();
                this.GP = new Geoprocessor();
                this.GP.OverwriteOutput = true; //"true" si desea que las salidas temporales se sobreescriban
                this.GP.AddOutputsToMap = false;
                this.GP.LogHistory = false;
                this.GP.ClearMessages();
                try
                {
                    // Parametro 3
                    pGPParam = paramvalues.get_Element(2) as IGPParameter;
                    gpSalidaValue = pGPParam.Value;
                    // desempaqueta el valor si esta en variable
                    if (gpSalidaValue is IGPVariable)
                    {
                        gpSalidaValue = GPUtils.UnpackGPValue(gpSalidaValue as IGPVariable);
                    }
                    rutaSalidaGml = gpSalidaValue.GetAsText();
                }
                catch (Exception ex)
                {
                    // Escribimos en el log el error
                    this.todoOK = false;

                    Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message);
                    throw new ArgumentException(ex.Message);
                }
                try
                {

                    // Parametro 2
                    pGPParam = paramvalues.get_Element(1) as IGPParameter;
                    rutaXsdValue = pGPParam.Value;
                    // desempaqueta el valor si esta en variable
                    if (rutaXsdValue is IGPVariable)
                    {
                        rutaXsdValue = GPUtils.UnpackGPValue(rutaXsdValue as IGPVariable);
                    }
                    // aqui sale el nombre y el path del archivo
                    rutaXsd = rutaXsdValue.GetAsText();

                }
                catch (Exception ex)
                {
                    // Escribimos en el log el error
                    this.todoOK = false;

                    Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message);
                    throw new ArgumentException(ex.Message);
                }

                // Parametro 1
                pGPParam = paramvalues.get_Element(0) as IGPParameter;

                // Parametro 1: El de entrada
                gpEntradaValue = pGPParam.Value;
                // desempaqueta el valor si esta en variable
                if (gpEntradaValue is IGPVariable)
                {
                    gpEntradaValue = GPUtils.UnpackGPValue(gpEntradaValue as IGPVariable);
                }

                // La Carpeta donde está el XSD
                String rutaXsdRaiz = rutaXsd.Substring(0, rutaXsd.LastIndexOf("\\", System.StringComparison.OrdinalIgnoreCase));

                // la carpeta donde está el GML de salida
                pathDestino = rutaSalidaGml.Substring(0, rutaSalidaGml.LastIndexOf("\\", System.StringComparison.OrdinalIgnoreCase));
                
                // Obtenemos el nombre del archivo XSD de entrada
                int i = rutaXsd.LastIndexOf("\\", System.StringComparison.OrdinalIgnoreCase);
                if (i != -1)
                {
                    nombreArchivoXsd = rutaXsd.Substring(i + 1);
                }

                // Si el path de origen y destino del XSD NO son igual,
                //  copiamos el archivo XSD a la carpeta del GML
                if (!rutaXsdRaiz.Equals(pathDestino))
                {
                    try
                    {
                        string rutaXsdOrigen = System.IO.Path.Combine(rutaXsdRaiz, nombreArchivoXsd);
                        string rutaXsdDestino = System.IO.Path.Combine(pathDestino, nombreArchivoXsd);

                        if (!System.IO.Directory.Exists(pathDestino))
                        {
                            System.IO.Directory.CreateDirectory(pathDestino);
                        }

                        // y lo machacamos si ya existe
                        System.IO.File.Copy(rutaXsdOrigen, rutaXsdDestino, true);
                    }
                    catch (Exception ex)
                    {
                        // Escribimos en el log el error
                        this.todoOK = false;

                        Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message);
                        throw new ArgumentException(ex.Message);
                    }
                }

                // El array con las capas
                paramGpMultiValue = (IGPMultiValue)gpEntradaValue;

                // La variable que contiene la ruta completa donde va a crearse
                ruta = gpSalidaValue.GetAsText();                

                // Creamos el fichero vacío
                fs = new FileStream(ruta, FileMode.Create);
                // This first writer and stream only create or truncate the output file to zero
                // length. The stream is closed straight away, and the writer that is actually used
                // is built on a fresh stream in the next lines.
                w = new XmlTextWriter(fs, null);
                fs.Close();

                // Fichero y  writer
                fs = new FileStream(ruta, FileMode.Open);
                w = new XmlTextWriter(fs, Encoding.UTF8);

                WriteEscribirInicio(w, nombreArchivoXsd, message);               

                // This first pass exports every input layer to a temporary shapefile in
                // pathDestino and records the shapefile names in arrayNombreCapaShp in input
                // order. It also collects one envelope per non-empty layer. The writing loop below
                // relies on visiting the layers in the same order, because it reads those names
                // back by counter.
                arrayEnvelop = this.RecorrerCapasEnvelope(w, paramGpMultiValue, message, trackcancel);

                // Both start values are the first layer's envelope, so with a single layer the
                // loop below does nothing and that envelope is written as is.
                GeoAPI.Geometries.IEnvelope envelopeUnion = arrayEnvelop[0];
                GeoAPI.Geometries.IEnvelope envelopeBase = arrayEnvelop[0];

                try
                {
                    double xmin = 0.0, ymin = 0.0, xmax = 0.0, ymax = 0.0;

                    // Si todas las capas están vacías no hay envolvente ni boundedBy
                    if (envelopeBase != null)
                    {
                        xmin = envelopeBase.MinX;
                        xmax = envelopeUnion.MaxX;
                        ymin = envelopeBase.MinY;
                        ymax = envelopeUnion.MaxY;
                    }

                    // Buscamos el rectangulo envolvente
                    for (int j = 1; j < arrayEnvelop.Length; j++)
                    {

                        if (xmin > arrayEnvelop[j].MinX)
                        {
                            xmin = arrayEnvelop[j].MinX;
                        }

                        if (xmax < arrayEnvelop[j].MaxX)
                        {
                            xmax = arrayEnvelop[j].MaxX;
                        }

                        if (ymin > arrayEnvelop[j].MinY)
                        {
                            ymin = arrayEnvelop[j].MinY;
                        }

                        if (ymax < arrayEnvelop[j].MaxY)
                        {
                            ymax = arrayEnvelop[j].MaxY;
                        }
                    }


                    // The bounding box goes right after the root element and before any
                    // featureMember, because the writer is forward-only and the schema expects
                    // boundedBy first.
                    if (envelopeBase != null)
                    {
                        EscribirBounded(w, coordinateEspaciales, xmin, ymin, xmax, ymax);
                    }
                }
                catch (Exception ex)
                {
                    // Escribimos en el log el error
                    this.todoOK = false;

                    Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message);
                    throw new ArgumentException(ex.Message);
                }

                // Iteramos sobre las capas
                paramGpMultiValue = (IGPMultiValue)gpEntradaValue;
                // This second pass writes the features. It has to run after the envelope pass,
                // because it opens the temporary shapefiles that pass created.
                for (int j = 0; j < paramGpMultiValue.Count; j++)
                {
                    seleccionEnCapas =  false;
                    estaEnMapa =  false;
                    existsInMap =  false;

                    // Vemos si el usuario ha cancelado. De ser así rompemos el bucle.
                    if (!trackcancel.Continue())
                    {
                        this.todoOK = false;
                        break;
                    }

                    gpEntradaValue = paramGpMultiValue.get_Value(j);
                    rutaInputShp = gpEntradaValue.GetAsText();
                    this.rutaShpEntrada = rutaInputShp;

                    try
                    {
                        // A value that does not decode to a feature class is skipped without any
                        // message.
                        this.GPUtils.DecodeFeatureLayer(gpEntradaValue, out pFeatClassInput, out pQF);
                        ILayer pToc = null;

                        if (pFeatClassInput != null)
                        {
                            try
                            {
                                // Y además, si se puede obtener el MAP actual, compruebo si alguna capa tiene seleccion
                                if (this.GPUtils.CanAddToMap())
                                {
                                    IEnumLayer pEnumLayer = this.GPUtils.GetMapLayers();
                                    pToc = pEnumLayer.Next();

                                    // The table of contents is searched by layer name so that,
                                    // when the layer is in the map, only its selected features are
                                    // exported.
                                    while (pToc != null && !existsInMap)
                                    {
                                        estaEnMapa = true;

                                        // iteramos en las capas que hay en TOC y buscamos el nombre de la capa
                                        // tengo que comparar la ruta de la capa en TOC con la ruta de la capa seleccionada en la tool
                                        string nombreCapaEnMapa = gpEntradaValue.GetAsText();
                                        // obtengo la ruta de la capa , para sacar el nombre del nombre de capa
                                        int posicionDirectorio = nombreCapaEnMapa.LastIndexOf("\\", System.StringComparison.Ordinal);
                                        if (posicionDirectorio != -1)
                                        {
                                            nombreCapaEnMapa = nombreCapaEnMapa.Substring(posicionDirectorio + 1);
                                        }

                                        // ahora comparo, si es True, existe en el Map y además van a exportar unos pocos features seleccionados
                                        if (nombreCapaEnMapa.Equals(pToc.Name))
                                        {
                                            existsInMap = true;
                                        }

                                        pToc = pEnumLayer.Next();
                                    }

                                    // recorre capas query.
                                    if (estaEnMapa)
                                    {
                                        if (existsInMap)
                                        {
                                            // Comprueba si la capa seleccionada en parametros, tiene alguna instancia con selección
                                            pToc = this.GPUtils.DecodeLayer(gpEntradaValue);
                                            if (pToc != null)
                                            {
                                                IFeatureSelection pFeatsel = null;
                                                IFeatureLayer pFeatLayer = null;
                                                pFeatLayer = (IFeatureLayer)pToc;
                                                // declaro los featureCursor y FeatureSelection 
                                                ISelectionSet pSelection = null;                                      

                                                pFeatsel = (IFeatureSelection)pFeatLayer;
                                                pSelection = pFeatsel.SelectionSet;
                                                // guardo las features seleccionadas en el cursor
                                                pSelection.Search(null, false, out pCur);
                                                // The selection cursor is used only when the
                                                // selection has at least one feature. Otherwise
                                                // every feature in the class is exported.
                                                if (pSelection.Count > 0)
                                                {
                                                    seleccionEnCapas = true;
                                                }

                                            }
                                        }
                                    }
                                }
                                String shpPath = gpEntradaValue.GetAsText();
                                message.AddMessage("");
                                message.AddMessage("");

                                // Cogemos datos de nombre de capa
                                pDatastPadre = pFeatClassInput.FeatureDataset;
                                if (pDatastPadre == null)
                                {
                                    pDatastPadre = pFeatClassInput as IDataset;
                                }

                                pDatastInput = pFeatClassInput as IDataset;

                                if (pDatastPadre != null && pDatastPadre.Workspace != null)
                                {
                                    this.esLineaPoligono = false;

                                    // The workspace type sets esShp and esArcSDE.
                                    // ProcesoEscribirGml uses esArcSDE to strip the qualified
                                    // name, and workspace types not listed here write nothing.
                                    switch (pDatastPadre.Workspace.Type)
                                    {
                                        case esriWorkspaceType.esriFileSystemWorkspace:
                                            this.esShp = true;
                                            this.esArcSDE = false;
                                            this.ProcesoEscribirGml(seleccionEnCapas, pCur, rutaXsd, gpSalidaValue, pDatastInput, pFeatClassInput, message, trackcancel);                                            
                                            break;
                                        case esriWorkspaceType.esriLocalDatabaseWorkspace:
                                            this.esShp = false;
                                            this.esArcSDE = false;
                                            this.ProcesoEscribirGml(seleccionEnCapas, pCur, rutaXsd, gpSalidaValue, pDatastInput, pFeatClassInput, message, trackcancel);                                            
                                            break;
                                        case esriWorkspaceType.esriRemoteDatabaseWorkspace:
                                            this.esArcSDE = true;
                                            this.esShp = false;
                                            this.ProcesoEscribirGml(seleccionEnCapas, pCur, rutaXsd, gpSalidaValue, pDatastInput, pFeatClassInput, message, trackcancel);                                            
                                            break;
                                    }
                                }

                                // Liberamos memoria de los objetos COM
                                System.GC.Collect();
                                System.GC.WaitForPendingFinalizers();
                                System.GC.Collect();

                                // Borramos el shp temporal que hayamos creado de cada fichero de entrada
                                if (esLineaPoligono == true)
                                {
                                    // usamos funcion DELETE
                                    string nombreCapaEntrada = string.Empty;
                                    // tomamos el valor para borrar de la posicion actual del array de nombres
                                    nombreCapaSalidaShape = arrayNombreCapaShp[contadorBorrarShp];
                                    nombreCapaEntrada = pathDestino + "\\" + nombreCapaSalidaShape;
                                    ESRI.ArcGIS.DataManagementTools.Delete deleteProcess = new Delete();
                                    // usamos funcion DELETE
                                    deleteProcess.in_data = nombreCapaEntrada;

                                    // incrementamos el contador de shp a borrar 
                                    contadorBorrarShp++;
                                    this.RunTool(deleteProcess, ref trackcancel);
                                }
                                System.GC.Collect();
                                System.GC.WaitForPendingFinalizers();
                                System.GC.Collect();
                            }
                            catch (Exception ex)
                            {
                                message.AddError(0, "");
                                message.AddError(0, rm.GetString("errorExportacion"));
                                this.todoOK = false;

                                // Se escribe en el Log la excepcion
                                Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message);
                                throw new ArgumentException(ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.todoOK = false;

                        // Escribimos en el log el error
                        Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message);
                        throw new ArgumentException(ex.Message);
                    }
                    pDatastPadre = null;
                    pDatastInput = null;
                    pFeatClassInput = null;

                    //Liberamos la memoria y forzamos recolector de basura de .NET
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                    System.GC.Collect();

                    if (trackcancel.Continue())
                    {
                        // if para mensajes de aviso en progreso de proceso
                        if (this.todoOK)
                        {
                            message.AddMessage("");
                            message.AddMessage(rm.GetString("Proceso") + " " + strNombreCapa + " " + rm.GetString("FinOK"));
                        }
                        else
                        {
                            message.AddMessage("");
                            message.AddError(0, rm.GetString("Proceso") + " " + strNombreCapa + " " + rm.GetString("FinMal"));
                        }
                    }
                    else
                    {                        
                        message.AddMessage("");
                        message.AddAbort(rm.GetString("ProcesoCancelado"));
                    }
                }

                // Esta funcion escribe el final del documento GML v31 y lo valida
                this.EscribirFinalGml(message, gpSalidaValue, trackcancel);

                // Liberamos los IGPValue.
                gpSalidaValue = null;
                gpEntradaValue = null;
                GPUtils = null;
                GP = null;

                // Finalization is suppressed here because the instance has finished its work. The
                // finalizer would otherwise call Dispose(false).
                System.GC.SuppressFinalize(this);
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
            }
            catch (Exception ex)
            {
                this.todoOK = false;

                // Cerramos el GML de salida para no dejarlo bloqueado
                if (w != null)
                {
                    w.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }

                // Escribimos en el log el error
                Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message);
                throw new ArgumentException(ex.Message);
            }
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
        }
              
        #region métodos para el proceso de exportar a shape, leer bounds y escribir XML

        public void EscribirFinalGml(IGPMessages message, IGPValue gpValueSalida, ITrackCancel trackcancel)
        {
            // ValidationCallBack is static, so the message sink is passed to it through this
            // static field. Concurrent runs share this field.
            mensajesValidacion = message;


            // esta función debe lanzarse al final de todas las operaciones            
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            XmlSchemaSet schema = new XmlSchemaSet();
            settings.Schemas = schema;

            // Añadimos el xsd para validar
            schema.Add(null, rutaXsd);
            // Schema errors are reported to the user as messages rather than thrown, so an invalid
            // GML file still counts as written.
            settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(ValidationCallBack);

            // En la última iteración escribo el final del XML
            message.AddMessage(rm.GetString("finGML"));
            // The writer must be closed before the file is reopened for reading. Otherwise the
            // last elements are still buffered and the file is held open.
            WriteEscribirFin(w);

            fs = new FileStream(gpValueSalida.GetAsText(), FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
            XmlReader reader = XmlReader.Create(fs, settings);
            try
            {
                // Reading to the end triggers the validation callbacks. A cancel stops the read
                // early, so the rest of the document is not checked.
                while (reader.Read() && trackcancel.Continue())
                {
                }
            }
            catch (XmlException ex)
            {
                message.AddMessage(rm.GetString("error") + ex.Message);
            }
            finally
            {
                // Tras una cancelación no se cargan los nodos que quedan por leer
                if (trackcancel.Continue())
                {
                    document.Load(reader);
                }
               
                reader.Close();
            }
            fs.Close();

            if (trackcancel.Continue())
            {
                if (this.todoOK)
                {
                    message.AddMessage("");
                    message.AddMessage(rm.GetString("procesoFinalizado"));
                }
                else
                {
                    message.AddMessage("");
                    message.AddError(0, rm.GetString("Proceso") + " " + rm.GetString("FinMal"));
                }
            }
            else
            {               
                message.AddMessage("");
                message.AddAbort(rm.GetString("ProcesoCancelado"));
            }
        }

        /// <summary>
        /// This returns the application namespace URI from the gmlSchema node of Configuracion.xml
        /// next to the assembly, or an empty string if that file does not exist. It is called once
        /// per feature and per field, so the file is read many times on each run.
        /// </summary>
        public string CargarConfigXmlSchema
                        (IGPMessages message)
        {
            // Guardamos el NameSpace Prefijo, necesario para la operación con XSD y configuracion
            string cadenaNameSpace = (System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + System.IO.Path.DirectorySeparatorChar + "Configuracion.xml");

            if (File.Exists(cadenaNameSpace))
            {
                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // The resolver is set to null so that loading the configuration never fetches
                    // any external DTD or entity.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(cadenaNameSpace);

                    string nameSpaceCodPrefijo = pedirValorXMLSchema(xmlDocument, "GML", "", "gmlSchema", message);
                    return nameSpaceCodPrefijo;
                }
                catch (Exception ex)
                {
                    Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message);
                    throw;
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// This returns the text of the first child of strPrincipal+strSeccion whose name matches
        /// strClave, ignoring case. It returns an empty string if that element has no child nodes
        /// or no element matches. Item(0) requires at least one node to match the path.
        /// </summary>
        private static string pedirValorXMLSchema(System.Xml.XmlDocument xmlDocumento, string strPrincipal, string strSeccion, string strClave, IGPMessages message)
        {
            // Buscamos el nodo strPrincipal + strSeccion, y dentro de él el nodo que tenga de nombre "clave" y devolvemos el valor

            string strResultado = "";
            if (xmlDocumento != null)
            {
                XmlNodeList xmlNodoLista;

                xmlNodoLista = xmlDocumento.SelectNodes(strPrincipal + strSeccion);

                if (xmlNodoLista != null)
                {
                    foreach (XmlNode xmlNodoHijo in xmlNodoLista.Item(0).ChildNodes)
                    {
                        if ((xmlNodoHijo.Name.ToUpperInvariant().Equals(strClave.ToUpperInvariant())))
                        {
                            if (xmlNodoHijo.HasChildNodes)
                            {
                                strResultado = xmlNodoHijo.FirstChild.Value;
                                break;
                            }
                            strResultado = "";
                            break;
                        }
                    }
                }
            }
            return strResultado;
        }

        /// <summary>
        /// This closes the gml:FeatureCollection opened in WriteEscribirInicio and closes the
        /// underlying stream as well. It must be the last write.
        /// </summary>
        public void WriteEscribirFin(System.Xml.XmlWriter writer)
        {
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
        }

        private static void ValidationCallBack(object sender, ValidationEventArgs e)
        {
            if (e.Severity == XmlSeverityType.Warning)
            {
                mensajesValidacion.AddWarning("Warning: " + e.Message);
            }
            else if (e.Severity == XmlSeverityType.Error)
            {
                mensajesValidacion.AddMessage("Error: " + e.Message);
            }
        }

        // Escribe en el GML los features de la capa a partir del shapefile temporal exportado.

        public void ProcesoEscribirGml(bool haySeleccionENCapas, ICursor pCur, string rutaXsd, IGPValue gpValueSalida, IDataset pDatastInput, IFeatureClass pFeatClassInput, IGPMessages message, ITrackCancel trackcancel)
        {
            IFeatureCursor pFcursor;
            IFeature pFeat;
            
            int count;

            ITopologicalOperator pTopOper = null;
            ITopologicalOperator4 pTopOper4 = null;

            IFeatureClass featClass = null;

            todoOK = true;
            try
            {
                int contadorGeometrias = 0;
                AoInitialize m_AoInitialize = new AoInitializeClass();
                // The Basic license level matches the minimum product code declared in the
                // constructor.
                m_AoInitialize.Initialize(esriLicenseProductCode.esriLicenseProductCodeBasic);
                IGeometryEnvironment pGeometryDef = new GeometryEnvironmentClass();

                // En la clase IO de NTS es donde encontramos el XML Writer
                // Solo necesario Write Geometry --> El bloq FeatureMembers debe ser construido por el usuario
                GmlWriter gmlWriter = new GmlWriter();

                // Se usa para escribir el nombre del feature en el mensaje
                strNombreCapa = pDatastInput.BrowseName;                

                // Si es ArcSDE, tenemos que eliminar desde la instancia(SDE.SP.Capa) hasta (Capa), ya que la variable viene con el nombre largo.
                if (this.esArcSDE)
                {                    
                    int i = strNombreCapa.LastIndexOf(".", System.StringComparison.OrdinalIgnoreCase);
                    if (i != -1)
                    {
                        strNombreCapa = strNombreCapa.Substring( i + 1);
                    }
                }

                message.AddMessage(rm.GetString("inicioExport") + " " + strNombreCapa + " " + rm.GetString("aGML"));

                // The full-class cursor is replaced by the selection cursor when there is a
                // selection. Only its first feature is read, into pFeatureCapaOrig.
                pFcursor = pFeatClassInput.Search(null, false);

                // Si hay selección en la capa, usamos el cursor de la selección
                if (haySeleccionENCapas)
                {               
                    pFcursor = (IFeatureCursor)pCur;                
                }
                
                pFeat = pFcursor.NextFeature();
                
                // Variables para el writer bloque FeatureMember
                ESRI.ArcGIS.Geometry.IGeometry gisITgeom = null;
                GeoAPI.Geometries.IGeometry[] geomArray = new GeoAPI.Geometries.IGeometry[1];
                
                esLineaPoligono = true;

                // Añadimos seguimiento de shapes temporales,  
                // incrementaremos contador de shapefiles temporales
                contadorEscribirShp++;

                // El nombre del shape final 
                nombreCapaSalidaShape = arrayNombreCapaShp[contadorEscribirShp - 1];

                // The path uses the same folder and name that ExportToShp used in the first pass.
                rutaShp = pathDestino + "\\" + nombreCapaSalidaShape;

                // Abrimos la feature class temporal                   
                featClass = OpenShapefile(rutaShp);

                // Liberamos la memoria y forzamos recolector basura de .NET  
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();

                // Para poder capturar los campos de la capa y comparar con el XSD
                pFeatureCapaOrig = pFeat;


                pFcursor = featClass.Search(null, false);
                pFeat = pFcursor.NextFeature();
               
                GeoAPI.Geometries.IGeometry gisGeom = null;

                try
                {
                    // contador 
                    count = 0;
                    ListCamposXSD.Clear();

                    // Seleccionamos atributos del XSD
                    ListCamposXSD = LeerCamposCapasXSD(strNombreCapa);

                    while (pFeat != null && trackcancel.Continue())
                    {
                        count++;
                        // ShapeCopy lets the geometry be simplified without changing the stored
                        // shape.
                        gisITgeom = pFeat.ShapeCopy;

                        //Simplifies the geometry.
                        pTopOper = gisITgeom as ITopologicalOperator;
                        pTopOper.Simplify();

                        if (gisITgeom.GeometryType == esriGeometryType.esriGeometryPolygon)
                        {
                            // Forzamos que el poligono tenga todos los vertices en la posicion correcta
                            pTopOper4 = pTopOper as ITopologicalOperator4;
                            // Clearing IsKnownSimple forces the second Simplify to actually
                            // reorient rings and fix vertex order. If the flag were left as it is,
                            // it could be skipped.
                            pTopOper4.IsKnownSimple = false;
                            pTopOper4.Simplify();
                        }
                       
                        IGeometryFactory3 gf = new GeometryEnvironmentClass() as IGeometryFactory3;
                        // WKB is the bridge from the ArcObjects geometry to the NTS geometry that
                        // GmlWriter can serialize.
                        byte[] pWkBva = gf.CreateWkbVariantFromGeometry(gisITgeom) as byte[];

                        if (!trackcancel.Continue())
                        {
                            break;
                        }

                        WKBReader wkReader = new WKBReader();

                        gisGeom = wkReader.Read(pWkBva);

                        // Primero creamos el featureMember
                        EscribirInicioFeature(w, message);

                        //Write GML
                        gmlWriter.Write(gisGeom, w, coordinateEspaciales);

                        //Write GML
                        EscribirFinFeature(w, pFeat, message);                                                          

                        contadorGeometrias++;

                        // redimensionamos el array
                        Array.Resize(ref geomArray, contadorGeometrias);
                        geomArray[contadorGeometrias - 1] = gisGeom;

                        // arrayFeatures is grown by one element per feature, so memory grows
                        // linearly with the size of the layer.
                        Array.Resize(ref arrayFeatures, contadorGeometrias);
                        arrayFeatures[contadorGeometrias - 1] = pFeat;

                        pFeat = pFcursor.NextFeature();                   
                    }
                }
                catch (Exception ex)
                {
                    this.todoOK = false;
                    message.AddError(0, rm.GetString("errorExportGML"));

                    Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message);
                    throw new ArgumentException(ex.Message);
                }

                message.AddMessage(rm.GetString("finProceso") + " " + strNombreCapa);

                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();                
            }
            catch (Exception ex)
            {
                this.todoOK = false;

                Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message);
                throw new ArgumentException(ex.Message);
            }
        }    

        // Esta es la función para abrir el dataset de Shapefile temporal
        public IFeatureClass OpenShapefile(string shapefilePath)
        {
            // Buscamos la capa que vamos a exportar como shape 
            //   a través del path que nos han pasado
            if (string.IsNullOrEmpty(shapefilePath))
            {
                // The path is passed as the parameter-name argument, so the exception's ParamName
                // holds the path.
                throw new System.ArgumentNullException(shapefilePath, rm.GetString("noAbrirShp"));
            }

            // Antes de abrirlo comprobamos que el path recibido es un shapefile
            if (shapefilePath.ToUpperInvariant().EndsWith(".SHP").Equals(false))
            {
                throw new System.ArgumentException(
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, 
                    rm.GetString("shpNoValido"), shapefilePath), shapefilePath);
            }

            //Abrimos el shapefile a través de una FeatureClass
            string directoryName = System.IO.Path.GetDirectoryName(shapefilePath);
            string fileName = System.IO.Path.GetFileNameWithoutExtension(shapefilePath);

            tempWorkspaceFactory = new ShapefileWorkspaceFactoryClass();
            tempFeatureWorkspace = (IFeatureWorkspace)tempWorkspaceFactory.OpenFromFile(directoryName, 0);

            return tempFeatureWorkspace.OpenFeatureClass(fileName);
        }

        // Recorremos capas para el envelope
        public GeoAPI.Geometries.IEnvelope[] RecorrerCapasEnvelope(XmlTextWriter writer, IGPMultiValue gpValoresOrigen, IGPMessages message, ITrackCancel trackcancel)
        {

            IFeatureClass pInputShapefile = null;

            bool validFeaturePath = false;

            IFeatureCursor pFeatureCursor;
            IFeature pFeature;
            int fieldIndexShape;
            string shapeFieldName;
            IFields pFields;
            IField pField;
            ICursor pCur = null;
            ISpatialReference pSpatialReference;
            GeoAPI.Geometries.IGeometry[] geomArray = new GeoAPI.Geometries.IGeometry[1];
            GeoAPI.Geometries.IGeometryCollection coleccionGeometrias = null;
            ITopologicalOperator pTopOper = null;
            ESRI.ArcGIS.Geometry.IGeometry gisITgeom = null;
            GeoAPI.Geometries.IGeometry gisGeom = null;
            ITopologicalOperator4 pTopOper4 = null;
            GeoAPI.Geometries.IEnvelope envelopInterno = null;

            contador = 0;

            IGPValue featureLayerGPValue = null;
            IQueryFilter queryFilter;
            IFeatureClass pFeatureClassEntrada;

            IDataset pDatastInput;

            bool seleccionEnCapa = false;
            bool estaEnMapa = false;
            bool existsInMap = false;

            // Número de shapes temporales generados
            int contadorNombresShp = 0;

            for (int j = 0; j < gpValoresOrigen.Count; j++)
            {
                estaEnMapa = false;
                existsInMap = false;
                validFeaturePath = false;

                featureLayerGPValue = gpValoresOrigen.get_Value(j);

                // RUTA de la capa input             
                rutaShpEntrada = featureLayerGPValue.GetAsText();

                try
                {
                    this.GPUtils.DecodeFeatureLayer(featureLayerGPValue, out pFeatureClassEntrada, out queryFilter);
                    if (pFeatureClassEntrada != null)
                    {
                        ILayer pTOC = null;

                        // Y además, si se puede obtener el MAP actual, compruebo si alguna capa tiene seleccion
                        if (this.GPUtils.CanAddToMap())
                        {
                            IEnumLayer pEnumLayer = this.GPUtils.GetMapLayers();
                            pTOC = pEnumLayer.Next();

                            while (pTOC != null && !existsInMap)
                            {
                                estaEnMapa = true;

                                // iteramos en las capas que hay en TOC y buscamos el nombre de la capa
                                // tengo que comparar la ruta de la capa en TOC con la ruta de la capa seleccionada en la tool
                                string nombreCapaEnMapa = featureLayerGPValue.GetAsText();
                                // obtengo la ruta de la capa , para sacar el nombre del nombre de capa
                                int posicionDirectorio = nombreCapaEnMapa.LastIndexOf("\\", System.StringComparison.Ordinal);
                                if (posicionDirectorio != -1)
                                {
                                    nombreCapaEnMapa = nombreCapaEnMapa.Substring(posicionDirectorio + 1);
                                }

                                // ahora comparo, si es True, existe en el Map y además van a exportar unos pocos features seleccionados
                                if (nombreCapaEnMapa.Equals(pTOC.Name))
                                {
                                    existsInMap = true;
                                }

                                pTOC = pEnumLayer.Next();
                            }


                            // recorre capas query.
                            if (estaEnMapa)
                            {
                                if (existsInMap)
                                {
                                    // Comprueba si la capa seleccionada en parametros, tiene alguna instancia con selección
                                    pTOC = this.GPUtils.DecodeLayer(featureLayerGPValue);
                                    if (pTOC != null)
                                    {
                                        IFeatureSelection pFeatsel = null;
                                        IFeatureLayer pFeatLayer = null;
                                        pFeatLayer = (IFeatureLayer)pTOC;
                                        // declaro los featureCursor y FeatureSelection 
                                        ISelectionSet pSelection = null;

                                        pFeatsel = (IFeatureSelection)pFeatLayer;
                                        pSelection = pFeatsel.SelectionSet;
                                        // guardo las features seleccionadas en el cursor
                                        pSelection.Search(null, false, out pCur);
                                        if (pSelection.Count > 0)
                                        {
                                            seleccionEnCapa = true;
                                        }

                                    }
                                }
                            }
                        }

                        // Datos capa origen
                        pDatastInput = (IDataset)pFeatureClassEntrada;

                        strNombreCapa = pDatastInput.BrowseName;

                        #region Comprobando el tipo de Workspace
                        switch (pDatastInput.Workspace.Type)
                        {
                            case esriWorkspaceType.esriFileSystemWorkspace:
                                this.esShp = true;
                                this.esArcSDE = false;
                                break;
                            case esriWorkspaceType.esriLocalDatabaseWorkspace:
                                this.esShp = false;
                                this.esArcSDE = false;
                                break;
                            case esriWorkspaceType.esriRemoteDatabaseWorkspace:
                                this.esArcSDE = true;
                                this.esShp = false;
                                break;
                        }
                        #endregion

                        // Si es ArcSDE debemos reformular el nombre de capa
                        if (this.esArcSDE)
                        {                            
                            int i = strNombreCapa.LastIndexOf(".", System.StringComparison.Ordinal);
                            if (i != -1)
                            {
                                strNombreCapa = strNombreCapa.Substring(i + 1);
                            }
                        }


                        pInputShapefile = (IFeatureClass)pDatastInput;

                        // variable de entrada fieldName
                        shapeFieldName = pInputShapefile.ShapeFieldName;

                        pFields = pInputShapefile.Fields;
                        fieldIndexShape = pFields.FindField(shapeFieldName);
                        pField = pFields.get_Field(fieldIndexShape);
                        pSpatialReference = pField.GeometryDef.SpatialReference;

                        // The EPSG factory code of each layer overwrites this field, so the last
                        // layer's code is the one used for every geometry's srsName and for the
                        // bounding box. A layer with no known code gives "0".
                        coordinateEspaciales = pSpatialReference.FactoryCode + "";

                        pFeatureCursor = pInputShapefile.Search(null, false);
                        // The selection cursor replaces the full cursor only when the layer was
                        // matched in the map, the same rule as in Execute. seleccionEnCapa is not
                        // reset for each layer.
                        if (seleccionEnCapa)
                        {
                            if (existsInMap)
                            {
                                pFeatureCursor = (IFeatureCursor)pCur;
                            }
                        }

                        pFeature = pFeatureCursor.NextFeature();

                        // Cada Vez que generemos un SHP temporal, incrementamos contador
                        contadorNombresShp++;

                        Array.Resize(ref arrayNombreCapaShp, contadorNombresShp);                        

                        // Para no pisar capas, añadimos su número, fecha y hora, salida sin espacios
                        nombreCapaSalidaShape = strNombreCapa.Replace(" ", "") + "_" + contadorNombresShp + "_" + System.DateTime.Now.ToString().Replace(" ", "").Replace(":", "_").Replace("/", "_") + ".shp";

                        message.AddMessage("");

                        // Forzamos ejecucion siguiente codigo
                        validFeaturePath = true;

                        // Guardamos nombre de la capa en el array 
                        arrayNombreCapaShp[contadorNombresShp - 1] = nombreCapaSalidaShape;

                        rutaShape = ExportToShp(rutaShpEntrada, nombreCapaSalidaShape, ref trackcancel);

                        try
                        {
                            IFeatureClass pNewShapefile = OpenShapefile(rutaShape + "\\" + nombreCapaSalidaShape);
                            // An empty layer adds no envelope but still takes its slot in the name
                            // array, so the indexes stay aligned with the input list.
                            if (pNewShapefile.FeatureCount(null) == 0)
                            {
                                // Si las capas estan vacías, indicamos al usuario y saltamos a la siguiente.

                                message.AddMessage("");
                                message.AddMessage("La capa " + strNombreCapa.Replace(" ", "") + " está vacía");
                                message.AddMessage("");
                            }
                            else // Solo acepto capas candidatas que superen el test anterior
                            {
                                if (validFeaturePath == true)
                                {
                                    rutaShp = pathDestino + "\\" + nombreCapaSalidaShape;
                                    pInputShapefile = OpenShapefile(rutaShp);

                                    // Liberamos la memoria y forzamos recolector basura de .NET
                                    System.GC.Collect();
                                    System.GC.WaitForPendingFinalizers();
                                    System.GC.Collect();
                                    // Cerramos el cursor 
                                    if (Marshal.IsComObject(pFeatureCursor)) Marshal.ReleaseComObject(pFeatureCursor);
                                    pFeatureCursor = null;
                                    pCur = null;
                                    pFeature = null;

                                    // volvemos a llamar para reabrir el cursor
                                    pFeatureCursor = pInputShapefile.Search(null, false);
                                    pFeature = pFeatureCursor.NextFeature();

                                    while (pFeature != null && trackcancel.Continue())
                                    {
                                        // The stream is kept at its end while geometries are read;
                                        // nothing is written to the file in this pass.
                                        fs.Seek(0, SeekOrigin.End);

                                        gisITgeom = pFeature.Shape;

                                        //Simplifies the geometry.
                                        pTopOper = gisITgeom as ITopologicalOperator;
                                        pTopOper.Simplify();

                                        if (gisITgeom.GeometryType == esriGeometryType.esriGeometryPolygon)
                                        {
                                            // Forzamos que el poligono tenga todos los vertices en la posicion correcta
                                            pTopOper4 = pTopOper as ITopologicalOperator4;
                                            pTopOper4.IsKnownSimple = false;
                                            pTopOper4.Simplify();
                                        }

                                        IGeometryFactory3 gf = new GeometryEnvironmentClass() as IGeometryFactory3;
                                        byte[] pWkBva = gf.CreateWkbVariantFromGeometry(gisITgeom) as byte[];

                                        WKBReader wkReader = new WKBReader();
                                        gisGeom = wkReader.Read(pWkBva);

                                        contador++;

                                        // redimensionamos el array
                                        Array.Resize(ref geomArray, contador);
                                        geomArray[contador - 1] = gisGeom;

                                        // guardamos el siguiente feature del cursor
                                        pFeature = pFeatureCursor.NextFeature();
                                    }

                                    // liberamos
                                    if (Marshal.IsComObject(pFeatureCursor)) Marshal.ReleaseComObject(pFeatureCursor);

                                    // Creamos un envelope y 
                                    coleccionGeometrias = new GisSharpBlog.NetTopologySuite.Geometries.GeometryCollection(geomArray);
                                    envelopInterno = coleccionGeometrias.EnvelopeInternal;

                                    contadorEnvelopes++;
                                    Array.Resize(ref arrayEnvelop, contadorEnvelopes);
                                    arrayEnvelop[contadorEnvelopes - 1] = envelopInterno;
                                    
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Escribimos en el log el error
                            Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message);
                            throw new ArgumentException(ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // mandamos mensaje
                    message.AddMessage(ex.Message);
                    message.AddMessage(ex.StackTrace);
                    this.todoOK = false;

                    // Escribimos en el log el error
                    Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message);
                    throw new ArgumentException(ex.Message);
                }
            }
            pSpatialReference = null;

            return arrayEnvelop;
        }

        // Conversor DE a Workspace
        private IWorkspace convert_DEworkspace_to_workspace(IDEWorkspace myDEWorkspace, IGPMessages message)
        {
            IWorkspaceFactory myWorkspaceFactory = null;

            // Ruta de salida
            if (myDEWorkspace.WorkspaceType == esriWorkspaceType.esriLocalDatabaseWorkspace)
            {
                if (myDEWorkspace.WorkspaceFactoryProgID == "esriDataSourcesGDB.FileGDBWorkspaceFactory.1")
                {
                    myWorkspaceFactory = new FileGDBWorkspaceFactoryClass();
                }
                else
                {
                    myWorkspaceFactory = new AccessWorkspaceFactoryClass();
                }
            }
            else
            {
                myWorkspaceFactory = new SdeWorkspaceFactoryClass();
            }

            return myWorkspaceFactory.Open(myDEWorkspace.ConnectionProperties, 0);
        }

        // Metodo que escribe comienzo del GML.
        public void WriteEscribirInicio(XmlTextWriter writer, String nombreEsquema,
            IGPMessages message)
        {
            // Cargamos el Namespace desde Configuracion.xml
            string configNamespace = CargarConfigXmlSchema(message);

            writer.Namespaces = true;
            writer.WriteStartDocument();
            writer.WriteStartElement(GMLElements.gmlPrefix, "FeatureCollection", GMLElements.gmlNS);
            writer.WriteAttributeString("xmlns:app", configNamespace);
            writer.WriteAttributeString("xmlns:xsi", GMLElements.gmlXmlInstance);
            writer.WriteAttributeString("xmlns:xlink", GMLElements.gmlXLink);
            writer.WriteAttributeString("xsi:schemaLocation", configNamespace + " " + configNamespace + "/" + nombreEsquema);
            // Indentation is set after the root start tag, so it applies only from the child
            // elements onwards.
            writer.Formatting = Formatting.Indented;
        }

        public string ExportToShp(string rutaShapeEntrada, string nombreCapaSalida, ref ITrackCancel trackcancel)
        {
            // The layer is copied to a shapefile in the GML folder, with its selection or
            // definition query applied by the tool. The feature writer and the envelope pass read
            // this copy.
            FeatureClassToFeatureClass process = new FeatureClassToFeatureClass();

            process.in_features = rutaShapeEntrada;
            process.out_path = pathDestino;
            process.out_name = nombreCapaSalida;


            this.RunTool(process, ref trackcancel);

            // Regresamos el valor como string
            return (string)process.out_path;
        }

        private void RunTool(IGPProcess process, ref ITrackCancel TC)
        {
            try
            {
                // The tool runs with the cancel tracker of the main process, and any tool failure
                // marks the run as failed and is rethrown.
                GP.Execute(process, TC);
                GP.ClearMessages();
            }
            catch (Exception ex)
            {
                this.todoOK = false;

                Logger.EscribirLog(System.DateTime.Now + "  -  " + ex.Message);
                throw new ArgumentException(ex.Message);
            }
        }

        public void EscribirBounded(System.Xml.XmlWriter writer, string coordinateEspacial,
                                double minX, double minY, double maxX, double maxY)
        {
            // Escribimos inicio del bloq <gml boundedBy>
            writer.WriteStartElement("boundedBy", GMLElements.gmlNS);

            // Escribimos <gml Envelope>
            writer.WriteStartElement("Envelope", GMLElements.gmlNS);

            // Escribimos el atributo SRS
            writer.WriteAttributeString(GMLElements.srsName, "http://www.opengis.net/def/crs/EPSG/0/" + coordinateEspacial);


            // Pasamos los datos a string
            String cadenaXmin = minX.ToString(System.Globalization.CultureInfo.InvariantCulture);
            String cadenaYmin = minY.ToString(System.Globalization.CultureInfo.InvariantCulture);
            String cadenaXmax = maxX.ToString(System.Globalization.CultureInfo.InvariantCulture);
            String cadenaYmax = maxY.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // lowerCorner and upperCorner are "x y" pairs separated by a space, as GML requires.
            writer.WriteElementString(GMLElements.gmlPrefix, "lowerCorner", GMLElements.gmlNS, cadenaXmin.Replace(",", ".") + " " + cadenaYmin.Replace(",", "."));
            writer.WriteElementString(GMLElements.gmlPrefix, "upperCorner", GMLElements.gmlNS, cadenaXmax.Replace(",", ".") + " " + cadenaYmax.Replace(",", "."));

            // Cerramos bloq <gml enevelope>
            writer.WriteEndElement();

            // Cerramos bloq boundedBy
            writer.WriteEndElement();
        }

        public void EscribirInicioFeature(System.Xml.XmlWriter writer, IGPMessages message)
        {
            string configNamespace = CargarConfigXmlSchema(message);

            // Escribimos inicio del bloq featureMember
            writer.WriteStartElement("featureMember", GMLElements.gmlNS);

            // Escribimos el elemento de Features con el nombre de la capa
            writer.WriteStartElement(GMLElements.gmlCampos, strNombreCapa, configNamespace);

            // Bloqueo the_geom
            writer.WriteStartElement("the_geom", configNamespace);
        }

        /// <summary>
        /// This closes the_geom, rebuilds the map from truncated shapefile field names to original
        /// field names for this feature, writes the attributes, and closes the layer and
        /// featureMember elements.
        /// </summary>
        public void EscribirFinFeature(System.Xml.XmlWriter writer, IFeature pFeat, IGPMessages message)
        {
            // Cerramos el bloque the_geom
            writer.WriteEndElement();

            // Limpiamos la lista                       
            diccionario.Clear();

            string clave, valor;

            IField fieldShp = null;
            IField fieldOrig = null;

            // Esta es la posicion del campo en la capa original
            int posicionListCampoXSD = -1;

            // Buscamos el primer campo de atributos de la capa original
            for (int j = 0; j < pFeatureCapaOrig.Fields.FieldCount; j++)
            {

                if ((!(pFeatureCapaOrig.Fields.get_Field(j).Type == esriFieldType.esriFieldTypeGeometry) && !(pFeatureCapaOrig.Fields.get_Field(j).Type == esriFieldType.esriFieldTypeOID)))
                {
                    posicionListCampoXSD = j;
                    break;
                }
            }



            for (int j = 0; j < pFeat.Fields.FieldCount; j++)
            {


                // Comprobamos que los campos no sean Geometry u OID, ya que el XSD no suele llevarlos
                // y es necesario omitirlos para que no fallen
                fieldShp = pFeat.Fields.get_Field(j);
                if ((!(fieldShp.Type == esriFieldType.esriFieldTypeGeometry) && !(fieldShp.Type == esriFieldType.esriFieldTypeOID)))
                {
                    if (pFeatureCapaOrig.Fields.get_Field(posicionListCampoXSD) != null)
                    {
                        fieldOrig = pFeatureCapaOrig.Fields.get_Field(posicionListCampoXSD);

                        // Clave es el nombre del campo en el shape (truncado), valor es el nombre del campo original
                        if (fieldShp.Name.Length >= 8)
                        {
                            if (fieldOrig.Name.Contains(fieldShp.Name.Substring(0, 8)))
                            {
                                clave = fieldShp.Name;
                                valor = fieldOrig.Name;
                                // The map is cleared for each feature, and a class has unique
                                // field names, so Add never sees a repeated key.
                                diccionario.Add(clave, valor);
                            }
                        }
                        else
                        {
                            if (fieldOrig.Name.Contains(fieldShp.Name))
                            {
                                clave = fieldShp.Name;
                                valor = fieldOrig.Name;
                                diccionario.Add(clave, valor);
                            }
                        }
                    }
                    // This advances only for attribute fields, to keep the pairing aligned. If the
                    // original layer has fewer attribute fields, get_Field goes past its end.
                    posicionListCampoXSD++;

                }
            }


            CargarCampos(pFeat, writer, message);

            // Cerramos el bloque
            writer.WriteEndElement();

            // Cerramos el bloque feature
            writer.WriteEndElement();
        }

        // Escribe los atributos del feature que aparecen en el XSD, en el orden del XSD
        protected void CargarCampos(IFeature pFeat, System.Xml.XmlWriter writer, IGPMessages message)
        {
            IField campo = null;

            // The outer loop runs over the XSD field list, so the attributes come out in XSD
            // sequence order, which the schema requires. Fields not named in the XSD are never
            // written.
            for (int h = 0; h < ListCamposXSD.Count; h++)
            {
                for (int i = 0; i < pFeat.Fields.FieldCount; i++)
                {
                    campo = pFeat.Fields.get_Field(i);
                    if (campo.Type == esriFieldType.esriFieldTypeGeometry || campo.Type == esriFieldType.esriFieldTypeOID)
                    {
                        continue;
                    }

                    // Nombre del campo en el shape y, si se truncó, nombre en la capa original
                    string nombreCampo = campo.Name;
                    string nombreLargo;
                    string nombreComparar;
                    // A truncated shapefile name is compared against the XSD using the original
                    // long name. Names that were not truncated are compared as they are.
                    if (diccionario.TryGetValue(nombreCampo, out nombreLargo))
                    {
                        nombreComparar = nombreLargo;
                    }
                    else
                    {
                        nombreLargo = "";
                        nombreComparar = nombreCampo;
                    }

                    if (!ListCamposXSD[h].Equals(nombreComparar))
                    {
                        continue;
                    }

                    string configNamespace = CargarConfigXmlSchema(message);
                    esriFieldType tipo = campo.Type;
                    int indice = pFeat.Fields.FindField(nombreCampo);
                    if (indice == -1)
                    {
                        continue;
                    }

                    object valorCampo = pFeat.get_Value(indice);
                    bool esNulo = valorCampo == DBNull.Value;
                    // The element uses the long original name only when it is longer than 10
                    // characters, meaning it was actually truncated. Otherwise it uses the
                    // shapefile name.
                    string nombreElemento = (nombreLargo == "" || nombreLargo.Length <= 10) ? nombreCampo : nombreLargo;

                    switch (tipo)
                    {
                        case esriFieldType.esriFieldTypeDouble:
                            // Los campos de longitud y área calculados no se escriben
                            if (nombreElemento.Equals("Shape_Length") || nombreElemento.Equals("Shape_Area"))
                            {
                                break;
                            }
                            writer.WriteStartElement(nombreElemento, configNamespace);
                            // A null double produces an empty element without xsi:nil, unlike the
                            // integer, date and string cases.
                            if (!esNulo)
                            {
                                writer.WriteValue(Convert.ToDouble(valorCampo, CultureInfo.InvariantCulture));
                            }
                            writer.WriteEndElement();
                            break;

                        case esriFieldType.esriFieldTypeInteger:
                        case esriFieldType.esriFieldTypeSmallInteger:
                            writer.WriteStartElement(nombreElemento, configNamespace);
                            if (!esNulo)
                            {
                                writer.WriteValue(Convert.ToInt32(valorCampo, CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                writer.WriteAttributeString("xsi:nil", "true");
                            }
                            writer.WriteEndElement();
                            break;

                        case esriFieldType.esriFieldTypeDate:
                            writer.WriteStartElement(nombreElemento, configNamespace);
                            if (!esNulo)
                            {
                                writer.WriteValue(Convert.ToDateTime(valorCampo, CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                writer.WriteAttributeString("xsi:nil", "true");
                            }
                            writer.WriteEndElement();
                            break;

                        case esriFieldType.esriFieldTypeString:
                            writer.WriteStartElement(nombreElemento, configNamespace);
                            // Blank or whitespace-only strings are written as xsi:nil, the same as
                            // nulls.
                            if (!esNulo && !valorCampo.ToString().Trim().Equals(""))
                            {
                                writer.WriteValue(Convert.ToString(valorCampo, CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                writer.WriteAttributeString("xsi:nil", "true");
                            }
                            writer.WriteEndElement();
                            break;
                    }
                }
            }
        }
        #endregion

        #region methods to implement IGPFunction interface
        
        /// <summary>
        /// Identificador del producto de Functions
        /// </summary>
        public IName FullName
        {
            // The factory is created each time the full name is requested and is passed with the
            // category and description.
            get
            {
                // Asigna la factoria
                m_gpFunctionFactory = new CYTAVAN01ExportarGmlFactory();

                // Crea el nombre de la funcion
                return (IName)Utilidades.Functions.CreateFunctionName(this, m_category, m_description, m_minESRIProductCode, m_gpFunctionFactory);


            }
        }

        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }

        public int HelpContext
        {
            get { return 0; }
        }

        public string HelpFile
        {
            get { return null; }
        }

        /// <summary>
        ///Identificador de si tiene licencia
        /// </summary>
        public Boolean IsLicensed()
        {
            aoInitialize = new AoInitializeClass();
            ILicenseInformation pLicenseInformation = (ILicenseInformation)aoInitialize;

            string licenseType = pLicenseInformation.GetLicenseProductName(aoInitialize.InitializedProduct());

            // The license is taken from the first level available, in order from Basic to
            // Advanced. Only the first available level is initialized.
            if (aoInitialize.IsProductCodeAvailable(esriLicenseProductCode.esriLicenseProductCodeBasic) == esriLicenseStatus.esriLicenseAvailable)
            {
                aoInitialize.Initialize(esriLicenseProductCode.esriLicenseProductCodeBasic);
                return true;
            }
            else if (aoInitialize.IsProductCodeAvailable(esriLicenseProductCode.esriLicenseProductCodeStandard) == esriLicenseStatus.esriLicenseAvailable)
            {
                aoInitialize.Initialize(esriLicenseProductCode.esriLicenseProductCodeStandard);
                return true;
            }
            else if (aoInitialize.IsProductCodeAvailable(esriLicenseProductCode.esriLicenseProductCodeAdvanced) == esriLicenseStatus.esriLicenseAvailable)
            {
                aoInitialize.Initialize(esriLicenseProductCode.esriLicenseProductCodeAdvanced);
                return true;
            }


            return false;
        }

        /// <summary>
        /// Metadatos del proceso
        /// </summary>
        public string MetadataFile
        {
            get { return null; }
        }

        /// <summary>
        /// Nombre del proceso
        /// </summary>
        public string Name
        {
            // The type name is the tool name used by the factory, so renaming the class changes
            // how the tool is identified.
            get { return GetType().Name; }
        }

        /// <summary>
        /// Parámetros de string que se ve en la caja de herramientas geoproceso
        /// </summary>
        public IArray ParameterInfo
        {
            // The parameter order here fixes the indexes used in Execute: 0 for the input layers,
            // 1 for the XSD file, and 2 for the output GML.
            get
            {
                IGPUtilities pGPUtil = new GPUtilitiesClass();
                // Creamos el array de parámetros de entrada

                // Creamos un array para guardar los parámetros
                IArray paramArray = new ArrayClass();

                #region Create new GP Parameter

                // Creamos un parámetro
                IGPParameterEdit3 gpParameter = new GPParameterClass();

                // Creamos un tipo de composite para guardar los tipos
                IGPCompositeDataType paramDataTypeComp = new GPCompositeDataTypeClass();

                // Clase de tipo de entrada fc lyr featurelayer
                // Ver en MSDN IGPFeatureLayerType                
                paramDataTypeComp.AddDataType(new GPFeatureLayerTypeClass());

                // Ver en MSDN IGPMultivalueType                
                IGPMultiValueType paramMultivalueType = new GPMultiValueTypeClass();

                // Guardamos el tipo de dato en el multivalor
                paramMultivalueType.MemberDataType = paramDataTypeComp as IGPDataType;

                // Guardamos el tipo de multivalor en el multivalor.
                gpParameter.DataType = paramMultivalueType as IGPDataType;

                //Nos guardamos la direccion 
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;

                //Display alias.
                gpParameter.DisplayName = (rm.GetString("entrada"));

                gpParameter.Enabled = true;

                // Le asignamos un nombre como si se tratara de una property
                gpParameter.Name = (rm.GetString("capas"));

                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                #endregion


                // Añadimos el multivalor
                paramArray.Add(gpParameter);


                //Schema XSD
                #region Create new GP Parameter

                gpParameter = new GPParameterClass();

                // IGPDataType tratamiento de ficheros. Fichero de entrada.
                IDEFileType deFileType = new DEFileTypeClass();

                gpParameter.DataType = deFileType as IGPDataType;


                // The file domain limits the picker to .xsd files.
                IGPFileDomain pFileDomain = new GPFileDomainClass();
                pFileDomain.AddType("xsd");
                gpParameter.Domain = pFileDomain as IGPDomain;

                //Nos guardamos la direccion 
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;

                //Display alias.
                gpParameter.DisplayName = (rm.GetString("xsd"));

                gpParameter.Enabled = true;

                // Le asignamos un nombre como si se tratara de una property
                gpParameter.Name = (rm.GetString("Fichero"));

                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                #endregion

                // Añadimos el nuevo alias de entrada 
                paramArray.Add(gpParameter);


                #region Create new GP Parameter

                gpParameter = new GPParameterClass();

                // IGPDataType tratamiento de ficheros. Fichero de salida.
                IDEFileType rutaFileType = new DEFileTypeClass();

                gpParameter.DataType = rutaFileType as IGPDataType;

                // Domain Str
                IGPFileDomain pFileDomainGml = new GPFileDomainClass();
                // The output picker is limited to .gml files.
                pFileDomainGml.AddType("gml");
                gpParameter.Domain = pFileDomainGml as IGPDomain;

                //Nos guardamos la direccion 
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;

                //Display alias.
                gpParameter.DisplayName = (rm.GetString("rutaGML"));

                gpParameter.Enabled = true;

                // Le asignamos un nombre como si se tratara de una property
                gpParameter.Name = (rm.GetString("Ruta"));

                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                #endregion

                // Añadimos el nuevo alias de entrada 
                paramArray.Add(gpParameter);


                return paramArray;
            }
        }

        public void UpdateMessages(IArray paramvalues, IGPEnvironmentManager pEnvMgr, IGPMessages messages)
        {
        }

        public void UpdateParameters(IArray paramvalues, IGPEnvironmentManager pEnvMgr)
        {
        }

        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            IGPMessages message = new GPMessagesClass();

            IGPUtilities pGPUtil = new GPUtilitiesClass();

            IGPParameter param;
            IGPValue gpValue;

            IGPValue gpOutputValue = null;

            try
            {
                // de entrada
                param = paramvalues.get_Element(0) as IGPParameter;

                // Primer parámetro de entrada
                gpValue = param.Value;

                if (gpValue is IGPVariable)
                {
                    gpValue = pGPUtil.UnpackGPValue(gpValue);
                    // When a parameter holds a variable, it is validated with the flag that allows
                    // unpacked values. Each call replaces the previous messages, so only the last
                    // result is returned.
                    message = pGPUtil.InternalValidate(paramvalues, paramvalues, false, true, envMgr);
                }
                else
                {
                    message = pGPUtil.InternalValidate(paramvalues, paramvalues, false, false, envMgr);
                }

                // segundo parámetro
                param = paramvalues.get_Element(1) as IGPParameter;

                gpOutputValue = param.Value;

                if (gpOutputValue is IGPVariable)
                {
                    gpOutputValue = pGPUtil.UnpackGPValue(gpOutputValue);
                    message = pGPUtil.InternalValidate(paramvalues, paramvalues, false, true, envMgr);
                }
                else
                {
                    message = pGPUtil.InternalValidate(paramvalues, paramvalues, false, false, envMgr);
                }
            }
            catch (Exception ex)
            {
                this.todoOK = false;

                throw new ArgumentException(ex.Message);
            }
            return message;
        }
        #endregion

        /// <summary>
        /// Funcion que comprueba la existencia de una ruta.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool IsFolder(string path, IGPMessages message)
        {
            //Obtener la ruta absoluta
            string fullPath = System.IO.Path.GetFullPath(path);

            //Comprobar la existencia del path
            return System.IO.Directory.Exists(fullPath) && (System.IO.File.GetAttributes(path) & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory;

        }


        //Destructor.
        #region IDisposable Members

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }


        /// <summary>
        /// No unmanaged resources are freed here; this only records that the instance has been
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                this.IsDisposed = true;
            }
        }
        #endregion

        /// <summary>
        /// This adds to ListCamposXSD the names of the elements in the sequence of the complexType
        /// named "&lt;layer&gt;_Type" (case ignored). It expects the nesting complexType,
        /// complexContent, extension, sequence, with complexContent as the last child. If the file
        /// does not exist, the list stays empty and no attributes are written.
        /// </summary>
        private BindingList<string> LeerCamposCapasXSD(string nombreCapa)
        {
            if (File.Exists(rutaXsd))
            {

                // Fichero XSD cargado en xmlDocument
                System.Xml.XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(rutaXsd);

                // Buscamos los complexType, y entre ellos el que se llama como la capa (p. ej. vtm_Type)
                XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("complexType", "http://www.w3.org/2001/XMLSchema");

                // buscamos
                XmlNode xmlNodoHijo = null;
                XmlNode xmlNodo = null;
                XmlNode xmlNodoNieto = null;
                XmlNode xmlNodoBisnieto = null;
                XmlNodeList xmlNodoListaAtributosNieto = null;

                for (int i = 0; i < xmlNodeList.Count; i++)
                {

                    xmlNodoHijo = xmlNodeList[i];

                    // Only complexTypes with more than one attribute are checked, and the "name"
                    // attribute must be one of them.
                    if (xmlNodoHijo.Attributes.Count > 1)
                    {
                        //cojo para comprobar 
                        string nombreAtributo = xmlNodoHijo.Attributes.GetNamedItem("name").Value;

                        // Pedimos <capa>_Type:
                        if (nombreAtributo.Equals(nombreCapa + "_Type", StringComparison.OrdinalIgnoreCase))
                        {
                            // Pedimos xsd:complexContent                                                
                            xmlNodo = xmlNodoHijo.LastChild;

                            // Pedimos xsd:extension
                            xmlNodoNieto = xmlNodo.FirstChild;

                            // Pedimos xsd:sequence
                            xmlNodoBisnieto = xmlNodoNieto.FirstChild;

                            // Sacamos la lista de elements del sequence
                            xmlNodoListaAtributosNieto = xmlNodoBisnieto.ChildNodes;

                            // Recorremos campos en el xsd sequence,
                            // y los añadimos a la lista listCamposXSD
                            for (int j = 0; j < xmlNodoListaAtributosNieto.Count; j++)
                            {
                                // Every child of the sequence must be an element with a name
                                // attribute. A comment node, for example, has no attributes and
                                // fails here.
                                string nombreCampoXSD = xmlNodoListaAtributosNieto[j].Attributes.GetNamedItem("name").Value;

                                this.ListCamposXSD.Add(nombreCampoXSD);
                            }
                            break;
                        }
                    }
                }
            }
            return ListCamposXSD;
        }
    }

}
