/*
 * Loads the interface language and uses it to translate WinForms controls. CargarIdioma reads
 * IDIOMA_GML through GeneralGml, sets the thread cultures from it, and creates RM, the resource
 * manager that the rest of the library reads its strings from. Traduce walks a control tree and
 * replaces texts and tooltips whose keys it finds in those resources.
 */
using System.IO;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Windows.Forms;
using Infragistics.Win.Misc;

namespace RenmeVel.Utilidades
{
    public enum ModoMensaje
    {
        Ninguno,
        Warning,
        Confirm,
        Error
    }

    public static class IdiomaBD
    {
        private static CultureInfo ObjCI;

        /// <summary>
        /// Other classes, GeneralGml included, read their messages through this manager; it is null
        /// until CargarIdioma first runs.
        /// </summary>
        public static ResourceManager RM { get; set; } 
         
        public static void CargarIdioma()
        {
            GeneralGml.CargarIdiomaGml();
            
            // The culture name is the configured code plus "-ES", e.g. "es" gives "es-ES".
            ObjCI = new CultureInfo(GeneralGml.IdiomaGml + "-ES");

            System.Threading.Thread.CurrentThread.CurrentCulture = ObjCI;
            System.Threading.Thread.CurrentThread.CurrentUICulture = ObjCI;

            // RM is replaced on every call, and Traduce calls this for every control it visits, so
            // the config file is reread once per control; the previous manager closes its files first.
            if (RM != null)
            {
                RM.ReleaseAllResources();
            }
            // Reads the LanguageUTI resource files in the assembly's directory and picks the
            // culture-specific file according to CurrentUICulture.
            RM = ResourceManager.CreateFileBasedResourceManager("LanguageUTI", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), null);
        }

        /// <summary>
        /// Keys are FormName_ControlName_Text, plus FormName_ControlName_Tooltip for UltraButton
        /// only; e.g. button btnOk on form frmMain uses frmMain_btnOk_Text. A missing key leaves
        /// the current text unchanged.
        /// </summary>
        public static void Traduce(Form oForm, ToolTip oTooltTip, Control oControl)
        {
            CargarIdioma();
            string Clave = "";
            Control oChildControl = null;
            Control oChildControlDevolver = null;
            UltraButton oChildBoton = null;
            
            // UltraButton is handled on its own, and its child controls are not visited.
            if (oControl is Infragistics.Win.Misc.UltraButton)
            {
                //Para los UltraButton
                oChildBoton = oControl as Infragistics.Win.Misc.UltraButton;
                if (oChildBoton != null)
                {
                    Clave = oForm.Name + "_" + oChildBoton.Name + "_Tooltip";
                    if (RM.GetString(Clave) != null)
                    {
                        oTooltTip.SetToolTip(oChildBoton, RM.GetString(Clave));
                    }
                    Clave = oForm.Name + "_" + oChildBoton.Name + "_Text";
                    if (RM.GetString(Clave) != null)
                    {
                        oChildBoton.Text = RM.GetString(Clave);
                    }
                }
            }
            else
            {
                if (oControl != null)
                {
                    oChildControl = oControl;
                    Clave = oForm.Name + "_" + oChildControl.Name + "_Text";
                    if (RM.GetString(Clave) != null)
                    {
                        oChildControl.Text = RM.GetString(Clave);
                    }
                    // Each recursive call passes the same form, so nested controls are still keyed
                    // by the form's name, not by their parent's.
                    if (oChildControl.HasChildren)
                    {
                        oChildControlDevolver = oChildControl;
                        foreach (Control oCP in oChildControlDevolver.Controls)
                        {
                            IdiomaBD.Traduce(oForm, oTooltTip, oCP);
                        }
                    }
                }
            }
        }
    }
}
