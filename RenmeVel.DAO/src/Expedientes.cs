using System;
using System.Globalization;
using System.Text;
using ESRI.ArcGIS.Geodatabase;
using RenmeVel.DAO.Utilidades;
using ESRI.ArcGIS.ArcMapUI;
using RenmeVel.Negocio;
using RenmeVel.Utilidades;
using RenmeVel.Log;
using System.Windows.Forms;

namespace RenmeVel.DAO
{
    /// <summary>
    /// Data access for the CYTAVAN_EXPEDIENTES table. Each instance holds one table reference and
    /// reuses its cursor, row and filter fields across calls, so a single instance should not serve
    /// overlapping calls.
    /// </summary>
    public sealed class Expedientes
    {
        #region Atributos

        /// <summary>
        /// Reference to the Datatable to use for the Database
        /// <summary>
        private ITable PTable;
        /// <summary>
        /// Reference to the associated Editing workspace
        /// <summary>
        private IWorkspaceEdit WkspcEdit;
        /// <summary>
        /// Define the cursor for the search in the table
        /// <summary>
        private ICursor PCursor;
        /// <summary>
        ///  Reference the current Row.
        /// <summary>
        private IRow PRow;
        /// <summary>
        /// Define the filter used to search.
        /// <summary>
        private IQueryFilter PQueryFilter;
        /// <summary>
        /// Verifies that the editions open.
        /// <summary>
        private Boolean AbroEdicion;
        /// <summary>
        /// Gives callers the table resolved in the constructor. It is null when no table was found,
        /// and every method here then does nothing.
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
        public Expedientes(IMxDocument pMXDoc)
        {
            // RecuperarTabla resolves the table by name from the given map document. Any exception
            // is rethrown unchanged, so a failed lookup stops construction instead of being logged
            // here.
            try
            {
                //Get the datatable
                PTable = GeneralGml.RecuperarTabla("CYTAVAN_EXPEDIENTES", pMXDoc);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion Constructor

        #region Métodos públicos

        /// <summary>
        /// Adds one procurement file row inside an edit operation and returns the same object it
        /// was given. It is returned even when the table is null and nothing was stored.
        /// </summary>
        public Expediente Insertar(Expediente expediente)
        {
            try
            {
                //Table exists
                if (PTable != null) 
                {
                    //Associate the workspace editing
                    WkspcEdit = ((IDataset)PTable).Workspace as IWorkspaceEdit; 
                    // The flag is reset on every call, so it only records whether this call opened
                    // the session.
                    AbroEdicion = false; 

                    //Verify that the editions are open. If not, it starts editing.
                    if (!WkspcEdit.IsBeingEdited()) 
                    {
                        // The session is started without undo/redo support. If the session was
                        // already open, it is left open and owned by whoever opened it.
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }

                    // Grouping the row changes in one edit operation lets the session treat the
                    // insert as a single unit.
                    WkspcEdit.StartEditOperation();

                    //Create data record expedient
                    PRow = PTable.CreateRow();

                    //Load values editing new record
                    PRow.set_Value(PRow.Fields.FindField("COD_EXP"), expediente.CodExp);
                    // A missing date is written as DBNull so the field is stored as a database
                    // null rather than a default date.
                    if (!expediente.Fecha.HasValue)
                    {
                        PRow.set_Value(PRow.Fields.FindField("FECHA"), DBNull.Value);
                    }
                    else
                    {
                        PRow.set_Value(PRow.Fields.FindField("FECHA"), expediente.Fecha);
                    }
                    // These strings are written as they are, so a null property goes to the field
                    // as null.
                    PRow.set_Value(PRow.Fields.FindField("PROVEEDOR"), expediente.Proveedor);
                    PRow.set_Value(PRow.Fields.FindField("TITULO"), expediente.Titulo);
                    PRow.set_Value(PRow.Fields.FindField("DESCRIPCION"), expediente.Descripcion);

                    //Insert the new record
                    PRow.Store();

                    // The operation has to be closed before StopEditing. Otherwise saving the
                    // session would find an operation still in progress.
                    WkspcEdit.StopEditOperation();

                    //Close editing
                    if (AbroEdicion == true)
                    {
                        // Saves only a session this call opened. When the caller already had one
                        // open, the change stays pending in it.
                        WkspcEdit.StopEditing(true);
                    }
                }
                return expediente;
            }
            catch (Exception ex)
            {
                // The log line puts a localized prefix and suffix around the message. The rethrown
                // ArgumentException keeps only the message, not the original exception or its
                // stack.
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD17") + ex.Message + IdiomaBD.RM.GetString("insertarExpediente"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Overwrites date, supplier, title and description of the row whose COD_EXP matches. The
        /// code itself is the key and is never changed here.
        /// </summary>
        public void Actualizar(Expediente expediente)
        {
            try
            {
                //Table exists
                if (PTable != null)
                {
                    //Associate the workspace editing
                    WkspcEdit = ((IDataset)PTable).Workspace as IWorkspaceEdit;
                    // Cleared on every call so that only a session opened by this call gets saved
                    // and closed.
                    AbroEdicion = false;

                    //Verify that the editions are open. If not, it starts editing.
                    if (!WkspcEdit.IsBeingEdited())
                    {
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }

                    WkspcEdit.StartEditOperation();

                    //Define filter for the query
                    PQueryFilter = new QueryFilterClass();
                    // Quotes inside the code are doubled before it goes between the single quotes.
                    // For example, O'Neil becomes 'O''Neil'.
                    PQueryFilter.WhereClause = "COD_EXP = '" + EscaparComillas(expediente.CodExp) + "'";

                    // An update cursor without recycling, so the row returned can be edited and
                    // stored afterwards.
                    PCursor = PTable.Update(PQueryFilter, false);

                    //The result of the search in PRow.
                    PRow = PCursor.NextRow();
                    // Only the first matching row is changed. Any further rows with the same code
                    // are left as they are.
                    if (PRow != null)
                    {
                        if (!expediente.Fecha.HasValue)
                        {
                            PRow.set_Value(PRow.Fields.FindField("FECHA"), DBNull.Value);
                        }
                        else
                        {
                            PRow.set_Value(PRow.Fields.FindField("FECHA"), expediente.Fecha);
                        }
                        PRow.set_Value(PRow.Fields.FindField("PROVEEDOR"), expediente.Proveedor);
                        PRow.set_Value(PRow.Fields.FindField("TITULO"), expediente.Titulo);
                        PRow.set_Value(PRow.Fields.FindField("DESCRIPCION"), expediente.Descripcion);

                        //Save changes.
                        PRow.Store();
                    }

                    //Dissolve the cursor
                    Edicion.LiberarCursor(ref PCursor);

                    // Closes the edit operation before a possible StopEditing. The same order is
                    // used in every editing method.
                    WkspcEdit.StopEditOperation();

                    //Close editing
                    if (AbroEdicion == true)
                    {
                        WkspcEdit.StopEditing(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD18") + ex.Message + IdiomaBD.RM.GetString("actExpediente"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Method that deletes an expedient from the database
        /// <summary>
        public void Borrar(Expediente expediente)
        {
            try
            {
                //Table exists
                if (PTable != null)
                {
                    //Associate the workspace editing
                    WkspcEdit = ((IDataset)PTable).Workspace as IWorkspaceEdit;
                    AbroEdicion = false;

                    //Verify that the editions are open. If not, it starts editing.
                    if (!WkspcEdit.IsBeingEdited())
                    {
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }

                    WkspcEdit.StartEditOperation();

                    //Define filter for the query
                    PQueryFilter = new QueryFilterClass();
                    PQueryFilter.WhereClause = "COD_EXP = '" + EscaparComillas(expediente.CodExp) + "'";

                    PCursor = PTable.Update(PQueryFilter, false);

                    //The result of the search in PRow.
                    PRow = PCursor.NextRow();
                    // When no row matches, the operation is still opened and closed, with nothing
                    // deleted.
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
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD19") + ex.Message + IdiomaBD.RM.GetString("elExpediente"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(ex.Message);
            }
        }


        /// <summary>
        /// Returns every row matching a where clause supplied by the caller. The text is used as
        /// given, with no quoting. The result is null only when the table is null, and an empty
        /// collection when nothing matches.
        /// </summary>
        public System.Collections.ObjectModel.Collection<Expediente> Recuperar(string filtro)
        {
            System.Collections.ObjectModel.Collection<Expediente> expedientes = null;
            try
            {
                //The table exists.
                if (PTable != null)
                {
                    expedientes = new System.Collections.ObjectModel.Collection<Expediente>();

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
                            Expediente expediente = new Expediente();

                            //Insert the pK (COD_EXP)
                            expediente.CodExp = PRow.get_Value(PRow.Fields.FindField("COD_EXP")).ToString();

                            // A null FECHA becomes a null date. Otherwise the value is converted
                            // to text and parsed back in the current culture, so both steps use
                            // the same format.
                            if (!PRow.get_Value(PRow.Fields.FindField("FECHA")).Equals(DBNull.Value))
                            {
                                expediente.Fecha = DateTime.Parse(PRow.get_Value(PRow.Fields.FindField("FECHA")).ToString(), CultureInfo.CurrentCulture);
                            }
                            else
                            {
                                expediente.Fecha = null;
                            }
                            expediente.Proveedor = PRow.get_Value(PRow.Fields.FindField("PROVEEDOR")).ToString();
                            expediente.Titulo = PRow.get_Value(PRow.Fields.FindField("TITULO")).ToString();
                            expediente.Descripcion = PRow.get_Value(PRow.Fields.FindField("DESCRIPCION")).ToString();

                            // Insert the element into collection
                            expedientes.Add(expediente);
                            // Moves to the next row. A null row ends the loop.
                            PRow = PCursor.NextRow();
                        }
                    }
                    //Dissolve the cursor.
                    Edicion.LiberarCursor(ref PCursor);
                }
                return expedientes;
            }
            catch (Exception ex)
            {

                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD20") + ex.Message + IdiomaBD.RM.GetString("conExpediente"));
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Returns a new empty Expediente, not null, when the code is not found or the table is
        /// missing, so callers cannot tell a miss apart by null.
        /// </summary>
        public Expediente RecuperarPorCodigo(string codigo)
        {
            Expediente expediente = new Expediente();
            try
            {
                //The table exists.
                if (PTable != null)
                {
                    //Create the query filter.
                    PQueryFilter = new QueryFilterClass();
                    PQueryFilter.WhereClause = "COD_EXP = '" + EscaparComillas(codigo) + "'";

                    //Make the search.
                    PCursor = PTable.Search(PQueryFilter, false);

                    //Take the row.
                    PRow = PCursor.NextRow();

                    if (PRow != null)
                    {

                        //Insert the pK (COD_EXP)
                        expediente.CodExp = PRow.get_Value(PRow.Fields.FindField("COD_EXP")).ToString();

                        if (!PRow.get_Value(PRow.Fields.FindField("FECHA")).Equals(DBNull.Value))
                        {
                            expediente.Fecha = DateTime.Parse(PRow.get_Value(PRow.Fields.FindField("FECHA")).ToString(), CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            expediente.Fecha = null;
                        }
                        expediente.Proveedor = PRow.get_Value(PRow.Fields.FindField("PROVEEDOR")).ToString();
                        expediente.Titulo = PRow.get_Value(PRow.Fields.FindField("TITULO")).ToString();
                        expediente.Descripcion = PRow.get_Value(PRow.Fields.FindField("DESCRIPCION")).ToString();
                    }

                    //Dissolve the cursor.
                    Edicion.LiberarCursor(ref PCursor);
                }
                return expediente;
            }
            catch (Exception ex)
            {

                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD20") + ex.Message + IdiomaBD.RM.GetString("conExpediente"));
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// True only when at least one row has this exact COD_EXP. A missing table gives false.
        /// </summary>
        public bool ExisteCodigoExpediente(string codigo)
        {
            Boolean existeCodigoExpediente = false; 
            try
            {
                //The table exists.
                if (PTable != null)
                {
                    //Create the query filter.
                    PQueryFilter = new QueryFilterClass();
                    PQueryFilter.WhereClause = "COD_EXP = '" + EscaparComillas(codigo) + "'";

                    //Make the search.
                    PCursor = PTable.Search(PQueryFilter, false);

                    //Take the row.
                    PRow = PCursor.NextRow();

                    if (PRow != null)
                    {
                        existeCodigoExpediente = true; 
                    }

                    //Dissolve the cursor.
                    Edicion.LiberarCursor(ref PCursor);
                }
                return existeCodigoExpediente;
            }
            catch (Exception ex)
            {
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD20") + ex.Message + IdiomaBD.RM.GetString("conExpediente"));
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
            // Doubling single quotes keeps a value inside its quoted SQL literal. Null passes
            // through and ends up as empty quotes in the clause.
            return valor == null ? null : valor.Replace("'", "''");
        }
        #endregion Métodos privados
    }
}
