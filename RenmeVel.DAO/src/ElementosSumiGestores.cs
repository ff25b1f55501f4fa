using System;
using System.Globalization;
using System.Text;
using ESRI.ArcGIS.Geodatabase;
using RenmeVel.DAO.Utilidades;
using RenmeVel.Negocio;
using RenmeVel.Utilidades;
using RenmeVel.Log;
using ESRI.ArcGIS.ArcMapUI;

namespace RenmeVel.DAO
{
    /// <summary>
    /// Data access for CYTAVAN_ELEMENTOS_SUMIGEST, which links a map feature (layer name CAPA plus
    /// ID_ELEM) to an ID_SUMIGEST. The cursor, row and filter fields are shared by all calls on the
    /// instance.
    /// </summary>
    public sealed class ElementosSumiGestores
    {
        #region Atributos

        /// <summary>
        /// Reference to the Table use for the Database
        /// <summary>
        private ITable PTable;
        /// <summary>
        /// Reference to the associated workspace editing
        /// <summary>
        private IWorkspaceEdit WkspcEdit;
        /// <summary>
        /// Define the cursor for the search in the table
        /// <summary>
        private ICursor PCursor;
        /// <summary>
        /// Reference the current Row.
        /// <summary>
        private IRow PRow;
        /// <summary>
        /// Define the filter to use in the search.
        /// <summary>
        private IQueryFilter PQueryFilter;
        /// <summary>
        /// Checks if the editions open.
        /// <summary>
        private Boolean AbroEdicion;
        /// <summary>
        /// Exposes the table resolved at construction. It may be null, in which case every method
        /// here does nothing.
        /// </summary>
        public ITable DevolverPTable()
        {
            return PTable;
        }
        #endregion Atributos

        #region Constructor

        /// <summary>
        /// Constructor
        /// <summary>
        public ElementosSumiGestores(IMxDocument pMXDoc)
        {
            // Resolves the link table by name from the map document and rethrows any error
            // unchanged.
            try
            {
                //Get the datatable
                PTable = GeneralGml.RecuperarTabla("CYTAVAN_ELEMENTOS_SUMIGEST", pMXDoc);
            }
            catch (Exception)
            {
                throw;
            }
            
        }
        #endregion Constructor

        #region Métodos públicos

        /// <summary>
        /// Insert a new element association in the database.
        /// <summary>
        public void Insertar(ElementoSumiGest elementoSumiGest)
        {
            try
            {
                //Talbe exists
                if (PTable != null) 
                {
                    //Associate the editing workspace
                    WkspcEdit = ((IDataset)PTable).Workspace as IWorkspaceEdit; 
                    // Records only whether this call started the session, so an outer session is
                    // never saved or closed here.
                    AbroEdicion = false; 

                    //Checks if the editions open. If not, it starts editing.
                    if (!WkspcEdit.IsBeingEdited()) 
                    {
                        // Starts editing without undo/redo when nobody else has a session open.
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }

                    WkspcEdit.StartEditOperation();

                    //Create datarow association.
                    PRow = PTable.CreateRow();

                    //Load values in the new row editing
                    PRow.set_Value(PRow.Fields.FindField("ID_SUMIGEST"), elementoSumiGest.IdSumigest);
                    // The layer is stored as a name, and the feature is identified only through
                    // the layer name and ID_ELEM together.
                    PRow.set_Value(PRow.Fields.FindField("CAPA"), elementoSumiGest.Capa);
                    PRow.set_Value(PRow.Fields.FindField("ID_ELEM"), elementoSumiGest.IdElem);

                    //Insert the new record
                    PRow.Store();

                    // The operation must end before the session is saved below.
                    WkspcEdit.StopEditOperation();

                    //Close editing
                    if (AbroEdicion == true)
                    {
                        // Saves the edits only when this call opened the session. An already open
                        // session keeps them pending.
                        WkspcEdit.StopEditing(true);
                    }
                }
            }
            catch (Exception ex)
            {

                // Logs with localized texts, then rethrows an ArgumentException that keeps only
                // the message.
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD27") + ex.Message + IdiomaBD.RM.GetString("asociarEle"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Removes a link by its OBJECTID. Only ObjectId on the argument is read, so the other
        /// properties need not be filled.
        /// </summary>
        public void Borrar(ElementoSumiGest elementoSumiGest)
        {
            try
            {
                //Talbe exists
                if (PTable != null)
                {
                    //Associate the editing workspace
                    WkspcEdit = ((IDataset)PTable).Workspace as IWorkspaceEdit;
                    AbroEdicion = false;

                    //Checks if the editions open. If not, it starts editing.
                    if (!WkspcEdit.IsBeingEdited())
                    {
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }

                    WkspcEdit.StartEditOperation();

                    //Define filter for the query
                    PQueryFilter = new QueryFilterClass();
                    // The integer is added without quotes, because OBJECTID is numeric.
                    PQueryFilter.WhereClause = "OBJECTID = " + elementoSumiGest.ObjectId ;

                    PCursor = PTable.Update(PQueryFilter, false);

                    //The result of the search in PRow.
                    PRow = PCursor.NextRow();
                    // When no row has that OBJECTID, nothing is deleted and no error is raised.
                    if (PRow != null)
                    {
                        PRow.Delete();
                    }

                    //Dissolve the cursor
                    Edicion.LiberarCursor(ref PCursor);

                    WkspcEdit.StopEditOperation();

                    //Close editing
                    if (AbroEdicion == true)
                    {
                        WkspcEdit.StopEditing(true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD26") + ex.Message + IdiomaBD.RM.GetString("desasociarEle"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(ex.Message);
            }

        }


        /// <summary>
        /// Runs a caller-supplied where clause as is. It returns null only when the table is
        /// missing, and an empty collection when there are no matches.
        /// </summary>
        public System.Collections.ObjectModel.Collection<ElementoSumiGest> Recuperar(string filtro)
        {
            System.Collections.ObjectModel.Collection<ElementoSumiGest> elementosSumiGest = null;
            try
            {
                //The table exists.
                if (PTable != null)
                {
                    elementosSumiGest = new System.Collections.ObjectModel.Collection<ElementoSumiGest>();

                    //Create the query filter.
                    PQueryFilter = new QueryFilterClass();
                    PQueryFilter.WhereClause = filtro;

                    //Make the search.
                    PCursor = PTable.Search(PQueryFilter, false);

                    //Take the row.
                    PRow = PCursor.NextRow();

                    if (PRow != null)
                    {
                        while (PRow != null)
                        {
                            ElementoSumiGest elementoSumiGest = new ElementoSumiGest();

                            //Insert the pK
                            elementoSumiGest.ObjectId = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("OBJECTID")).ToString(),CultureInfo.InvariantCulture);
                            elementoSumiGest.IdSumigest = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("ID_SUMIGEST")).ToString(),CultureInfo.InvariantCulture);
                            elementoSumiGest.Capa = PRow.get_Value(PRow.Fields.FindField("CAPA")).ToString();
                            // ID_ELEM is held as a double, so the value is converted with invariant
                            // rules. For example, 12.5 stays twelve and a half.
                            elementoSumiGest.IdElem = Convert.ToDouble(PRow.get_Value(PRow.Fields.FindField("ID_ELEM")),CultureInfo.InvariantCulture);

                            // Insert the element into collection
                            elementosSumiGest.Add(elementoSumiGest);
                            PRow = PCursor.NextRow();

                        }
                    }
                    //Dissolve the cursor.
                    Edicion.LiberarCursor(ref PCursor);
                }
                return elementosSumiGest;
            }
            catch (Exception ex)
            {

                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD25") + ex.Message + IdiomaBD.RM.GetString("consultar"));
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Looks up one link by OBJECTID. When nothing matches, it returns an ElementoSumiGest with
        /// default values instead of null.
        /// </summary>
        public ElementoSumiGest Recuperar(int codigo)
        {
            try
            {
                ElementoSumiGest elementoSumiGest = new ElementoSumiGest();

                //The table exists.
                if (PTable != null)
                {
                    //Create the query filter.
                    PQueryFilter = new QueryFilterClass();
                    PQueryFilter.WhereClause = "OBJECTID = " + codigo;

                    //Make the search.
                    PCursor = PTable.Search(PQueryFilter, false);

                    //Take the row.
                    PRow = PCursor.NextRow();

                    if (PRow != null)
                    {

                        //Insert the pK
                        elementoSumiGest.ObjectId = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("OBJECTID")).ToString(),CultureInfo.InvariantCulture);
                        elementoSumiGest.IdSumigest = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("ID_SUMIGEST")).ToString(), CultureInfo.InvariantCulture);
                        elementoSumiGest.Capa = PRow.get_Value(PRow.Fields.FindField("CAPA")).ToString();
                        elementoSumiGest.IdElem = Convert.ToDouble(PRow.get_Value(PRow.Fields.FindField("ID_ELEM")),CultureInfo.InvariantCulture);
                    }
                    //Dissolve the cursor.
                    Edicion.LiberarCursor(ref PCursor);
                }
                return elementoSumiGest;
            }
            catch (Exception ex)
            {

                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD25") + ex.Message + IdiomaBD.RM.GetString("consultar"));
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Lists every link of one map feature. The layer name is quoted with its quotes doubled.
        /// The id is appended as text in the invariant culture.
        /// </summary>
        public System.Collections.ObjectModel.Collection<ElementoSumiGest> ObtenerPorElemento(string capa, double idElem)
        {
            System.Collections.ObjectModel.Collection<ElementoSumiGest> elementosSumiGest = null;
            try
            {
                //The table exists.
                if (PTable != null)
                {
                    elementosSumiGest = new System.Collections.ObjectModel.Collection<ElementoSumiGest>();

                    //Create the query filter.
                    PQueryFilter = new QueryFilterClass();
                    PQueryFilter.WhereClause = "CAPA = '" + EscaparComillas(capa) + "' AND ID_ELEM = " + idElem.ToString(CultureInfo.InvariantCulture);

                    //Make the search.
                    PCursor = PTable.Search(PQueryFilter, false);

                    //Take the row.
                    PRow = PCursor.NextRow();

                    if (PRow != null)
                    {
                        while (PRow != null)
                        {
                            ElementoSumiGest elementoSumiGest = new ElementoSumiGest();

                            //Insert the pK
                            elementoSumiGest.ObjectId = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("OBJECTID")).ToString(),CultureInfo.InvariantCulture);
                            elementoSumiGest.IdSumigest = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("ID_SUMIGEST")).ToString(),CultureInfo.InvariantCulture);
                            elementoSumiGest.Capa = PRow.get_Value(PRow.Fields.FindField("CAPA")).ToString();
                            elementoSumiGest.IdElem = Convert.ToDouble(PRow.get_Value(PRow.Fields.FindField("ID_ELEM")),CultureInfo.InvariantCulture);

                            // Insert the element into collection
                            elementosSumiGest.Add(elementoSumiGest);
                            PRow = PCursor.NextRow();

                        }
                    }
                    //Dissolve the cursor.
                    Edicion.LiberarCursor(ref PCursor);
                }
                return elementosSumiGest;
            }
            catch (Exception ex)
            {
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD24") + ex.Message + IdiomaBD.RM.GetString("conSumi"));
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Lists every feature linked to one ID_SUMIGEST, which is compared numerically without
        /// quotes.
        /// </summary>
        public System.Collections.ObjectModel.Collection<ElementoSumiGest> ObtenerPorSumiGest(int idSumigest)
        {
            System.Collections.ObjectModel.Collection<ElementoSumiGest> elementosSumiGest = null;
            try
            {
                //The table exists.
                if (PTable != null)
                {
                    elementosSumiGest = new System.Collections.ObjectModel.Collection<ElementoSumiGest>();

                    //Create the query filter.
                    PQueryFilter = new QueryFilterClass();
                    PQueryFilter.WhereClause = "ID_SUMIGEST = " + idSumigest;

                    //Make the search.
                    PCursor = PTable.Search(PQueryFilter, false);

                    //Take the row.
                    PRow = PCursor.NextRow();

                    if (PRow != null)
                    {
                        while (PRow != null)
                        {
                            ElementoSumiGest elementoSumiGest = new ElementoSumiGest();

                            //Insert the pK
                            elementoSumiGest.ObjectId = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("OBJECTID")).ToString(),CultureInfo.InvariantCulture);
                            elementoSumiGest.IdSumigest = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("ID_SUMIGEST")).ToString(),CultureInfo.InvariantCulture);
                            elementoSumiGest.Capa = PRow.get_Value(PRow.Fields.FindField("CAPA")).ToString();
                            elementoSumiGest.IdElem = Convert.ToDouble(PRow.get_Value(PRow.Fields.FindField("ID_ELEM")),CultureInfo.InvariantCulture);

                            // Insert the element into collection
                            elementosSumiGest.Add(elementoSumiGest);
                            PRow = PCursor.NextRow();

                        }
                    }
                    //Dissolve the cursor.
                    Edicion.LiberarCursor(ref PCursor);
                }
                return elementosSumiGest;
            }
            catch (Exception ex)
            {

                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD25") + ex.Message + IdiomaBD.RM.GetString("consultar"));
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);
            }
        }
        #endregion Métodos públicos

        #region Métodos privados

        /// <summary>
        /// Doubles the single quotes of a text value used inside a where clause.
        /// <summary>
        private static string EscaparComillas(string valor)
        {
            // Doubles single quotes so the value stays inside its quoted literal. A null value
            // stays null.
            return valor == null ? null : valor.Replace("'", "''");
        }
        #endregion Métodos privados
    }
}
