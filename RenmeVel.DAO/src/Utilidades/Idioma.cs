/*
 * Sets the current thread's culture from the language code loaded by GeneralGml, and loads the
 * "LanguageDAO" resource files from the folder of this assembly into RM. Traduce then walks a
 * form's control tree and replaces texts and button tooltips with strings whose keys are the form
 * name, the control name and "Text" or "Tooltip", joined by underscores. A key missing from the
 * resources leaves that control as it was.
 */
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.IO;
using Infragistics.Win.Misc;

namespace RenmeVel.DAO.Utilidades
{
    public static class Idioma
    {
        #region Variables

        #region Base

        /// <summary>
        /// Resource para acceso por defecto al lenguaje resources.
        /// </summary>
        public static System.Resources.ResourceManager RM { get; set; }

        #endregion Base

        /// <summary>
        /// Información de locales.
        /// </summary>
        private static CultureInfo ObjCI;

        #endregion Variables

        #region Metodos

        public static void CargarIdioma()
        {

            RenmeVel.Utilidades.GeneralGml.CargarIdiomaGml();

            // The culture name is the loaded language code with "-ES" appended; for example, code
            // "en" gives "en-US" only if the code carries it, and plain "es" gives "es-ES". Both
            // formatting and resource lookup follow it.
            ObjCI = new CultureInfo(RenmeVel.Utilidades.GeneralGml.IdiomaGml + "-ES");
            Thread.CurrentThread.CurrentCulture = ObjCI;
            Thread.CurrentThread.CurrentUICulture = ObjCI;
            // Resources are read from disk beside the executing assembly, not from embedded
            // resources; the previous manager closes its files first.
            if (RM != null)
            {
                RM.ReleaseAllResources();
            }
            RM = ResourceManager.CreateFileBasedResourceManager("LanguageDAO", System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), null);

        }

        /// <summary>
        /// CargarIdioma runs at every call, recursive ones included, so the culture and resource
        /// manager are rebuilt once for each visited control.
        /// </summary>
        public static void Traduce(Form oForm, ToolTip oTooltTip, Control oControl)
        {
            
            CargarIdioma();
            
            string strKey = "";
            System.Windows.Forms.Control ctlObjeto = null;
            System.Windows.Forms.Control ctlObjetoContenedor = null;
            UltraButton ultraButton = null;

            //Obtener el control.
            if (oControl is Infragistics.Win.Misc.UltraButton)
            {
                ultraButton = (oControl as UltraButton);

                if (ultraButton != null)
                {
                    //Tooltip.
                    strKey = oForm.Name + "_" + ultraButton.Name + "_" + "Tooltip";

                    // GetString returns null for a missing key, which leaves the current tooltip
                    // as it is.
                    if (RM.GetString(strKey) != null)
                    {
                        oTooltTip.SetToolTip(ultraButton, RM.GetString(strKey));
                    }//end-if

                    //Texto.
                    strKey = oForm.Name + "_" + ultraButton.Name + "_" + "Text";

                    if (RM.GetString(strKey) != null)
                    {
                        ultraButton.Text = RM.GetString(strKey);
                    }//end-if

                    return;
                }//end-if

            }
            else if (oControl != null)
            {
                ctlObjeto = oControl;

                //Obtener clave búsqueda.
                strKey = oForm.Name + "_" + ctlObjeto.Name + "_" + "Text";
                if (RM.GetString(strKey) != null)
                {
                    //Actualizar propiedad.
                    ctlObjeto.Text = RM.GetString(strKey);
                }//end-if

                //Recorrer recursivamente todos los controles dentro del contenedor.
                if (ctlObjeto.HasChildren)
                {
                    ctlObjetoContenedor = ctlObjeto;    
                    
                    foreach (Control ctl in ctlObjetoContenedor.Controls)
                    {
                        RenmeVel.DAO.Utilidades.Idioma.Traduce(oForm, oTooltTip, ctl);
                    }//end for

                }//end-if
            }//end-if

        }//end-method

        #endregion Metodos
    }//end-class
}//end-namespace
