/*
 * Reads GIS settings from CYTAVAN.xml in the directory of the executing assembly, keeps them in
 * static fields exposed as read-only properties, and finds standalone tables by name in the open
 * map document. Each Cargar method rebuilds the path, loads the whole file, and takes one setting,
 * or all four, from the children of the GIS_CONFIG root element through pedirValorXMLGml. A
 * missing file shows a message box and returns false. A load or parse failure is logged and
 * rethrown as ArgumentException, so callers must handle both a false result and an exception.
 * User-facing texts come from IdiomaBD.RM.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.ArcMapUI;
using System.Xml;
using RenmeVel.Log;

namespace RenmeVel.Utilidades
{
    /// <summary>
    /// Holds settings read from CYTAVAN.xml next to this assembly. Values stay null until the matching
    /// Cargar method has run successfully.
    /// </summary>
    public static class GeneralGml
    {
        /// <summary>
        /// These backing fields are shared by all Cargar methods. Each method overwrites only the
        /// fields it reads, so a later call replaces the earlier values of just those settings.
        /// </summary>
        private static String IdiomaGmlP;
        private static String RutaGmlP;
        private static String XsdExportP;
        private static String XsdValP;
                        
        public static String IdiomaGml
        {
            get { return IdiomaGmlP; }            
        }
        public static String RutaGml
        {
            get { return RutaGmlP; }            
        }
        public static String XsdExport
        {
            get { return XsdExportP; }            
        }
        public static String XsdVal
        {
            get { return XsdValP; }            
        }

        #region Config

        /// <summary>
        /// Loads all four settings in one pass. If an exception occurs after some assignments, the
        /// fields set before it keep their new values and the rest keep their old ones.
        /// </summary>
        public static Boolean CargarConfigXmlGml()
        {
            // The file is looked up beside the assembly's own location, not in the process working
            // directory.
            string sfichero = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "CYTAVAN.xml";
            XmlDocument xmlDocumento;
            Boolean toret;

            // A missing file is reported to the user rather than thrown, so callers learn of it
            // only through the false return value.
            if (File.Exists(sfichero))
            {
                try
                {
                    xmlDocumento = new XmlDocument();
                    xmlDocumento.Load(sfichero);
                    IdiomaGmlP = pedirValorXMLGml(xmlDocumento, "GIS_CONFIG", "", "IDIOMA_GML");
                    RutaGmlP = pedirValorXMLGml(xmlDocumento, "GIS_CONFIG", "", "RUTA_GML");
                    XsdExportP = pedirValorXMLGml(xmlDocumento, "GIS_CONFIG", "", "XSD_EXPORT");
                    XsdValP = pedirValorXMLGml(xmlDocumento, "GIS_CONFIG", "", "XSD_VAL");
                    toret = true;
                }
                catch (Exception ex)
                {
                    // Only the message of the original exception is carried into the
                    // ArgumentException; its type and stack trace are not.
                    Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorXml") + ex.Message + IdiomaBD.RM.GetString("params"));
                    throw new System.ArgumentException(ex.Message);
                }
            }
            else
            {
                MessageBox.Show(IdiomaBD.RM.GetString("xml"), IdiomaBD.RM.GetString("params"),
                                               MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign);
                return false;
            }

            // This is reached only after a successful read, because the catch always throws, so
            // toret is true here.
            return toret;

        }

        /// <summary>
        /// Reads only IDIOMA_GML; IdiomaBD.CargarIdioma calls this every time it loads the
        /// language, so the language setting is reread from disk each time.
        /// </summary>
        public static Boolean CargarIdiomaGml()
        {
            string sfichero = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "CYTAVAN.xml";
            XmlDocument xmlDocumento;
            Boolean toret;

            if (File.Exists(sfichero))
            {
                try
                {
                    xmlDocumento = new XmlDocument();
                    xmlDocumento.Load(sfichero);
                    IdiomaGmlP = pedirValorXMLGml(xmlDocumento, "GIS_CONFIG", "", "IDIOMA_GML");
                    toret = true;
                }
                catch (Exception ex)
                {
                    Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorXml") + ex.Message + IdiomaBD.RM.GetString("params"));
                    throw new System.ArgumentException(ex.Message);
                }
            }
            else
            {
                MessageBox.Show(IdiomaBD.RM.GetString("xml"), IdiomaBD.RM.GetString("params"),
                                               MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign);
                return false;
            }

            return toret;

        }

        /// <summary>
        /// Follows the same steps as CargarIdiomaGml but refreshes only RutaGml; the other settings
        /// keep whatever values they already had.
        /// </summary>
        public static Boolean CargarRutaGml()
        {
            string sfichero = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "CYTAVAN.xml";
            XmlDocument xmlDocumento;
            Boolean toret;

            if (File.Exists(sfichero))
            {
                try
                {
                    xmlDocumento = new XmlDocument();
                    xmlDocumento.Load(sfichero);
                    RutaGmlP = pedirValorXMLGml(xmlDocumento, "GIS_CONFIG", "", "RUTA_GML");
                    toret = true;
                }
                catch (Exception ex)
                {
                    Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorXml") + ex.Message + IdiomaBD.RM.GetString("params"));
                    throw new System.ArgumentException(ex.Message);
                }
            }
            else
            {
                MessageBox.Show(IdiomaBD.RM.GetString("xml"), IdiomaBD.RM.GetString("params"),
                                               MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign);
                return false;
            }

            return toret;

        }

        /// <summary>
        /// Refreshes only XsdExport, loading the whole file for this one value.
        /// </summary>
        public static Boolean CargarXsdExport()
        {
            string sfichero = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "CYTAVAN.xml";
            XmlDocument xmlDocumento;
            Boolean toret;

            if (File.Exists(sfichero))
            {
                try
                {
                    xmlDocumento = new XmlDocument();
                    xmlDocumento.Load(sfichero);
                    XsdExportP = pedirValorXMLGml(xmlDocumento, "GIS_CONFIG", "", "XSD_EXPORT");
                    toret = true;
                }
                catch (Exception ex)
                {
                    Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorXml") + ex.Message + IdiomaBD.RM.GetString("params"));
                    throw new System.ArgumentException(ex.Message);
                }
            }
            else
            {
                MessageBox.Show(IdiomaBD.RM.GetString("xml"), IdiomaBD.RM.GetString("params"),
                                               MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign);
                return false;
            }

            return toret;

        }

        /// <summary>
        /// Refreshes only XsdVal. Like the other single-value loaders, it rereads the file on every
        /// call, so later edits to CYTAVAN.xml show up on the next call.
        /// </summary>
        public static Boolean CargarXsdVal()
        {
            string sfichero = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "CYTAVAN.xml";
            XmlDocument xmlDocumento;
            Boolean toret;

            if (File.Exists(sfichero))
            {
                try
                {
                    xmlDocumento = new XmlDocument();
                    xmlDocumento.Load(sfichero);
                    XsdValP = pedirValorXMLGml(xmlDocumento, "GIS_CONFIG", "", "XSD_VAL");
                    toret = true;
                }
                catch (Exception ex)
                {
                    Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorXml") + ex.Message + IdiomaBD.RM.GetString("params"));
                    throw new System.ArgumentException(ex.Message);
                }
            }
            else
            {
                MessageBox.Show(IdiomaBD.RM.GetString("xml"), IdiomaBD.RM.GetString("params"),
                                               MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign);
                return false;
            }

            return toret;

        }


        /// <summary>
        /// Returns the text of the first child element, under the first node that the path selects,
        /// whose upper-cased name equals strClave. Only the element name is upper-cased, so
        /// strClave must be given in upper case: the key "RUTA_GML" matches &lt;ruta_gml&gt; and
        /// &lt;Ruta_Gml&gt;. A missing key or an element with no content both give an empty string.
        /// </summary>
        private static String pedirValorXMLGml(XmlDocument xmlDocumento, string strPrincipal, string strSeccion, string strClave)
        {
            XmlNodeList nodosPadre;
            string toret = "";

            if (xmlDocumento != null)
            {
                // With strSeccion empty the path is just "GIS_CONFIG", which, evaluated from the
                // document node, selects the root element when it has that name.
                nodosPadre = xmlDocumento.SelectNodes(strPrincipal + strSeccion);
                if (nodosPadre != null)
                {
                    // Only the first selected node is searched; any later matches are ignored.
                    foreach (XmlNode nodoHijo in nodosPadre.Item(0).ChildNodes)
                    {
                        if (nodoHijo.Name.ToUpperInvariant().Equals(strClave))
                        {
                            if (nodoHijo.HasChildNodes)
                            {
                                // For an element that holds only text, FirstChild is that text
                                // node, so <RUTA_GML>abc</RUTA_GML> gives "abc".
                                toret = nodoHijo.FirstChild.Value;
                            }
                            else
                            {
                                toret = "";
                            }
                            // The loop stops at the first element with the key, so a duplicated
                            // key yields its first occurrence.
                            break;
                        }
                    }
                }
            }
            return toret;
        }

#endregion

        /// <summary>
        /// Searches every map of the document, map by map and then table by table, for a standalone
        /// table whose name matches tableName case-insensitively, ignoring any qualifier before the
        /// last dot. Returns the first match, or null when none is found.
        /// </summary>
        public static ITable RecuperarTabla(string tableName, IMxDocument pMXDoc)
        {
            try
            {
                ITable pTable = null;
                IMaps pMaps = pMXDoc.Maps;
                if (pMaps != null)
                {
                    for (int i = 0; i < pMaps.Count; i++)
                    {
                        IMap pMap = pMaps[i];
                        IStandaloneTableCollection pStTbls = pMap as IStandaloneTableCollection;
                        if (pStTbls != null)
                        {
                            for (int j = 0; j < pStTbls.StandaloneTableCount; j++)
                            {
                                IStandaloneTable pStTbl = pStTbls.get_StandaloneTable(j);
                                // LastIndexOf gives -1 when the name has no dot, so Substring(0)
                                // keeps the whole name; "SCHEMA.TABLA" becomes "TABLA".
                                int pos = pStTbl.Name.LastIndexOf(".", StringComparison.OrdinalIgnoreCase);
                                string stTblName = pStTbl.Name.Substring(pos + 1);
                                // Upper-casing both sides with the invariant culture keeps the
                                // comparison independent of the thread culture, which IdiomaBD
                                // changes.
                                if (stTblName.ToUpperInvariant().Equals(tableName.ToUpperInvariant()))
                                {
                                    pTable = pStTbl.Table;
                                    return pTable;
                                }
                            }
                        }
                    }
                }

                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

    }
}
