/*
 * Reads the language setting from an idioma.xml file in the folder of the running assembly and
 * keeps it in a static field. cargarConfigXML loads the file and asks pedirValorXML for the IDIOMA
 * child of the CULTURE element; IdiomaEUES then returns that value, or an empty string if loading
 * never happened.
 */
namespace CYTAVAN01Exportador.Utilidades
{
    using System;
    using System.Xml;
    using System.IO;
    using System.Reflection;
    using RenmeVel.Log;

    static class General
    {
        static private string Idioma = "";
        static public string IdiomaEUES
        {
            get { return Idioma; }
        }

        static public bool cargarConfigXML()
        {
            // The file must be in the same folder as the assembly, not the working directory.
            string strRutaRecurso = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "idioma.xml";

            if (File.Exists(strRutaRecurso))
            {
                try
                {
                    XmlDocument oXmlDoc = new XmlDocument();
                    // With no resolver, external resources such as DTDs referenced by the file are
                    // not fetched during Load.
                    oXmlDoc.XmlResolver = null;
                    oXmlDoc.Load(strRutaRecurso);
                    Idioma = pedirValorXML(oXmlDoc, "CULTURE", "", "IDIOMA");
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.EscribirLog(DateTime.Now + "  -  " + ex.Message);
                    // The exception is logged and then rethrown, so a malformed file reaches the
                    // caller instead of returning false.
                    throw;
                }

            }
            else
            {
                // A missing file leaves Idioma unchanged and returns false.
                return false;
            }
        }

        static private string pedirValorXML(XmlDocument xmlDocumento, string strPrincipal, string strSeccion, string strClave)
        {
            XmlNodeList nodes;
            string value = "";

            if (xmlDocumento != null)
            {
                // With an empty section the XPath is just the principal name, which selects a root
                // element with that name.
                nodes = xmlDocumento.SelectNodes(strPrincipal + strSeccion);
                if (nodes != null && nodes.Count > 0)
                {
                    foreach (XmlNode node in nodes.Item(0).ChildNodes)
                    {
                        // The key is passed in upper case, so matching child names in any letter
                        // case works: <CULTURE><Idioma>es</Idioma></CULTURE> yields "es".
                        if (node.Name.ToUpperInvariant().Equals(strClave))
                        {
                            if (node.HasChildNodes)
                            {
                                // Takes the Value of the first child node, which is its text when
                                // that child is a text node.
                                value = node.FirstChild.Value;
                                break;
                            }
                            else
                            {
                                value = "";
                                break;
                            }
                        }
                    }
                }
            }
            return value;
        }
    }
}
