/*
 * Reads and writes rows of the CYTAVAN_SUMI_GEST table through one table handle found by name in
 * the map document when the object is built. Each write method opens an edit session on the
 * table's workspace only if none is active, puts its change inside one edit operation, and saves
 * and closes the session only if it opened it. The cursor, row, filter and edit objects live in
 * instance fields shared by every method, so one instance should run one call at a time. On
 * failure, writes log the error, pass the workspace, the session flag and the cursor to
 * Edicion.Deshacer, and rethrow. Reads release the cursor and rethrow. If the table was not found,
 * no method touches the database.
 */
using System;
using System.Text;
using ESRI.ArcGIS.Geodatabase;
using RenmeVel.DAO.Utilidades;
using RenmeVel.Negocio;
using ESRI.ArcGIS.ArcMapUI;
using System.Collections.ObjectModel;
using System.Globalization;

namespace RenmeVel.DAO
{
    /// <summary>
    /// Data access for the CYTAVAN_SUMI_GEST table: insert, update, delete and query of suppliers and
    /// managers, each write wrapped in its own edit operation.
    /// </summary>
    public sealed class SumiGestores
    {

        #region Variables

        /// <summary>
        /// Tabla que apunta a la tabla CYTAVAN_SUMI_GEST.
        ///  </summary>
        private ESRI.ArcGIS.Geodatabase.ITable PTable;

        /// <summary>
        /// Edición de la tabla CYTAVAN_SUMI_GEST.
        ///  </summary>
        private ESRI.ArcGIS.Geodatabase.IWorkspaceEdit WkspcEdit;

        /// <summary>
        /// Cursor de recorrido de la tabla CYTAVAN_SUMI_GEST.
        ///  </summary>
        private ESRI.ArcGIS.Geodatabase.ICursor PCursor;

        /// <summary>
        /// Fila de la tabla CYTAVAN_SUMI_GEST.
        ///  </summary>
        private ESRI.ArcGIS.Geodatabase.IRow PRow;

        /// <summary>
        /// Filtro para hacer consultas.
        ///  </summary>
        private ESRI.ArcGIS.Geodatabase.IQueryFilter PQueryFilter;

        /// <summary>
        /// Para estadísticas y obtener el máximo.
        ///  </summary>
        private ESRI.ArcGIS.Geodatabase.IDataStatistics pDataStat;

        /// <summary>
        /// True only when the current write call started the edit session itself. It decides
        /// whether that call saves and closes the session at its end, and it is passed to
        /// Edicion.Deshacer on failure, so a session opened by outer code is left open.
        /// </summary>
        private bool AbroEdicion;

        #endregion Variables

        #region Metodos

        /// <summary>
        /// Gives other code the same table handle this class uses; it can be null, which is why
        /// every method checks it first.
        /// </summary>
        public ESRI.ArcGIS.Geodatabase.ITable DevolverPTable()
        {
            return this.PTable;
        }

        /// <summary>
        /// Looks up the table by name in the given map document; the catch rethrows the original
        /// exception unchanged.
        /// </summary>
        public SumiGestores(IMxDocument pMXDoc)
        {
            try
            {
                PTable = RenmeVel.Utilidades.GeneralGml.RecuperarTabla("CYTAVAN_SUMI_GEST",pMXDoc);

            }
            catch (Exception)
            {
                throw;
            }
        }

        #region INSERT
        /// <summary>
        /// Gives the argument the next free ID, writes all its fields as a new row and returns the
        /// same object with IdSumigest set.
        /// </summary>
        public SumiGest Insertar(SumiGest sumiGest)
        {
            try
            {
                if (PTable != null)
                {
                    WkspcEdit = ((IDataset)PTable).Workspace as IWorkspaceEdit;
                    AbroEdicion = false;

                    // Joins an edit session that is already running, or starts one.
                    // StartEditing(false) starts it without undo/redo.
                    if (!WkspcEdit.IsBeingEdited())
                    {
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }//end-if

                    // Row creation, the ID calculation and Store all fall inside this one edit
                    // operation.
                    WkspcEdit.StartEditOperation();

                    PRow = PTable.CreateRow();

                    //Calcular el ID del SUMI/GEST.
                    PQueryFilter = new QueryFilterClass();
                    // The new ID is the current maximum of ID_SUMIGEST plus one, taken from
                    // statistics over a cursor on every row, since the filter is null.
                    pDataStat = new DataStatisticsClass();
                    pDataStat.Field = "ID_SUMIGEST";
                    PCursor = PTable.Search(null, false);
                    pDataStat.Cursor = PCursor;

                    // A count of zero means no rows have a value, so numbering starts at 1.
                    if (pDataStat.Statistics.Count == 0)
                    {
                        sumiGest.IdSumigest= 1;
                    }//end-if
                    else
                    {
                        // Maximum comes back as a number, and its invariant text is parsed as an
                        // int. Example: if the highest ID is 7, Maximum gives "7" and the new ID
                        // is 8.
                        sumiGest.IdSumigest= int.Parse(pDataStat.Statistics.Maximum.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture) + 1;
                    }//end-else
                    // The statistics cursor is released before the row is stored.
                    Edicion.LiberarCursor(ref PCursor);

					PRow.set_Value(PRow.Fields.FindField("ID_SUMIGEST"),sumiGest.IdSumigest);
					PRow.set_Value(PRow.Fields.FindField("TIPO"),sumiGest.Tipo);
					PRow.set_Value(PRow.Fields.FindField("NOMBRE"),sumiGest.Nombre);
					PRow.set_Value(PRow.Fields.FindField("CONTACTO"),sumiGest.Contacto);
					PRow.set_Value(PRow.Fields.FindField("TELEFONO"),sumiGest.Telefono);
					PRow.set_Value(PRow.Fields.FindField("MAIL"),sumiGest.Mail);
					PRow.set_Value(PRow.Fields.FindField("OBSERVACIONES"),sumiGest.Observaciones);
                    PRow.Store();

                    WkspcEdit.StopEditOperation();

                    // Saves and closes the session only if this call opened it; an outer session
                    // stays open for its owner to save.
                    if (AbroEdicion )
                    {
                        WkspcEdit.StopEditing(true);
                    }//end-if

                }//end-if
                // When the table is missing, the input comes back untouched, with no ID assigned.
                return sumiGest;
            }
            catch (Exception ex)
            {
                RenmeVel.Log.Logger.EscribirLog(System.DateTime.Now + "  -  " +
                RenmeVel.Utilidades.IdiomaBD.RM.GetString("errorBD21") +
                 ex.Message + RenmeVel.Utilidades.IdiomaBD.RM.GetString("insertarSumi"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);

                // Only the message is kept, so the caller gets an ArgumentException and not the
                // original exception type or stack trace.
                throw new ArgumentException(ex.Message);
            }//end-catch
        }//end-method
        #endregion INSERT

        #region UPDATE
        /// <summary>
        /// Finds the row whose ID matches the argument and overwrites every field except the ID. If
        /// no row matches, nothing changes and no error is raised.
        /// </summary>
        public void Actualizar(SumiGest sumiGest)
        {
            try
            {
                if (PTable != null)
                {
                    WkspcEdit = ((IDataset)PTable).Workspace as IWorkspaceEdit;
                    AbroEdicion = false;

                    if (!WkspcEdit.IsBeingEdited())
                    {
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }//end-if

                    WkspcEdit.StartEditOperation();

                    //Preparando la sentencia de actualización
                    PQueryFilter = new QueryFilterClass();
                    // The ID is an integer and is not quoted. Example: ID 12 gives "ID_SUMIGEST =
                    // 12".
                    PQueryFilter.WhereClause = "ID_SUMIGEST" + " = " + sumiGest.IdSumigest;
                    
                    PCursor = PTable.Update(PQueryFilter, false);
                    //Actualizando el articulo seleccionado
                    PRow = PCursor.NextRow();

                    // Only the first matching row is changed; any further rows with the same ID
                    // are left as they are.
                    if (PRow != null)
                    {
						PRow.set_Value(PRow.Fields.FindField("TIPO"),sumiGest.Tipo);
						PRow.set_Value(PRow.Fields.FindField("NOMBRE"),sumiGest.Nombre);
						PRow.set_Value(PRow.Fields.FindField("CONTACTO"),sumiGest.Contacto);
						PRow.set_Value(PRow.Fields.FindField("TELEFONO"),sumiGest.Telefono);
						PRow.set_Value(PRow.Fields.FindField("MAIL"),sumiGest.Mail);
						PRow.set_Value(PRow.Fields.FindField("OBSERVACIONES"),sumiGest.Observaciones);
                        PRow.Store();
                    }//end-if
                    //Eliminando el cursor
                    Edicion.LiberarCursor(ref PCursor);
                    WkspcEdit.StopEditOperation();

                    if (AbroEdicion )
                    {
                        WkspcEdit.StopEditing(true);
                    }//end-if
                }//end-if
            }
            catch (Exception ex)
            {
                RenmeVel.Log.Logger.EscribirLog(System.DateTime.Now + "  -  " +
                RenmeVel.Utilidades.IdiomaBD.RM.GetString("errorBD22") +
                 ex.Message + RenmeVel.Utilidades.IdiomaBD.RM.GetString("actSumi"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(ex.Message);
            }//end-catch
        }//end-method
        #endregion UPDATE

        #region DELETE
        /// <summary>
        /// Deletes the first row whose ID matches the argument; the argument's other fields are not
        /// used, and a missing ID is ignored without error.
        /// </summary>
        public void Borrar(SumiGest sumiGest)
        {
            try
            {
                if (PTable != null)
                {
                    WkspcEdit = ((IDataset)PTable).Workspace as IWorkspaceEdit;
                    AbroEdicion = false;

                    if (!WkspcEdit.IsBeingEdited())
                    {
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }//end-if

                    WkspcEdit.StartEditOperation();

                    PQueryFilter = new QueryFilterClass();
                    PQueryFilter.WhereClause = "ID_SUMIGEST" + " = " + sumiGest.IdSumigest;

                    // An update cursor is opened so the row it returns can be deleted.
                    PCursor = PTable.Update(PQueryFilter, false);
                    PRow = PCursor.NextRow();
                    if (PRow != null)
                    {
                        PRow.Delete();
                    }//end-if

                    // The cursor is released in both cases, deleted or not found, before the
                    // operation ends.
                    Edicion.LiberarCursor(ref PCursor);

                    WkspcEdit.StopEditOperation();

                    if (AbroEdicion )
                    {
                        WkspcEdit.StopEditing(true);
                    }//end-if

                }//end-if

            }
            catch (Exception ex)
            {
                RenmeVel.Log.Logger.EscribirLog(DateTime.Now + "  -  " +
                RenmeVel.Utilidades.IdiomaBD.RM.GetString("errorBD23") +
                 ex.Message + RenmeVel.Utilidades.IdiomaBD.RM.GetString("elSumi"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(ex.Message);
            }//end-catch
        }//end-method
        #endregion DELETE

        #region Querys

        /// <summary>
        /// Recuperar lista de SUMI/GEST que cumplan la query.
        /// </summary>
        /// <param name="filtro">SQL.</param>
        /// <returns>Lista de SUMI/GEST</returns>
        public Collection<SumiGest> Recuperar(string filtro)
        {
            Collection<SumiGest> listaSumigest = null;

            try
            {

                if (PTable != null)
                {
                    // The list is created only when the table exists, so a missing table returns
                    // null while no matches returns an empty collection.
                    listaSumigest = new Collection<SumiGest>();

                    PQueryFilter = new QueryFilterClass()
                    {
                        WhereClause = filtro
                    };

                    PCursor = PTable.Search(PQueryFilter, false);
                    PRow = PCursor.NextRow();

                    while (PRow != null)
                    {
                        SumiGest sumiGest = new SumiGest();
						// The ID is read back through its text form and parsed as an int. The text
						// fields use ToString, so a null database value (DBNull) becomes an empty
						// string.
						sumiGest.IdSumigest= int.Parse(PRow.get_Value(PRow.Fields.FindField("ID_SUMIGEST")).ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        sumiGest.Tipo= PRow.get_Value(PRow.Fields.FindField("TIPO")).ToString();
                        sumiGest.Nombre= PRow.get_Value(PRow.Fields.FindField("NOMBRE")).ToString();
                        sumiGest.Contacto= PRow.get_Value(PRow.Fields.FindField("CONTACTO")).ToString();
                        sumiGest.Telefono= PRow.get_Value(PRow.Fields.FindField("TELEFONO")).ToString();
                        sumiGest.Mail= PRow.get_Value(PRow.Fields.FindField("MAIL")).ToString();
                        sumiGest.Observaciones= PRow.get_Value(PRow.Fields.FindField("OBSERVACIONES")).ToString();

                        listaSumigest.Add(sumiGest);
                        PRow = PCursor.NextRow();
                    }//end-while

                    Edicion.LiberarCursor(ref PCursor);

                }//end-if

                return listaSumigest;
            }
            catch (Exception ex)
            {
                RenmeVel.Log.Logger.EscribirLog(DateTime.Now + "  -  " +
                RenmeVel.Utilidades.IdiomaBD.RM.GetString("errorBD24") +
                 ex.Message + RenmeVel.Utilidades.IdiomaBD.RM.GetString("conSumi"));
                // Reads never open an edit session, so failure cleanup only releases the cursor.
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);
            }//end-catch
        }//end-method

        /// <summary>
        /// Always returns an object. When no row has the code or the table is missing, it is a new
        /// SumiGest with default values, so callers cannot test for null to detect "not found".
        /// </summary>
        public SumiGest Recuperar(int codigo)
        {
            try
            {
                SumiGest sumiGest = new SumiGest();

                if (PTable != null)
                {
                    PQueryFilter = new QueryFilterClass()
                    {
                        WhereClause = "ID_SUMIGEST" + " = " + codigo
                    };

                    // Only the first matching row is read.
                    PCursor = PTable.Search(PQueryFilter, false);
                    PRow = PCursor.NextRow();

                    if (PRow != null)
                    {

                        sumiGest.IdSumigest = int.Parse(PRow.get_Value(PRow.Fields.FindField("ID_SUMIGEST")).ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        sumiGest.Tipo = PRow.get_Value(PRow.Fields.FindField("TIPO")).ToString();
                        sumiGest.Nombre = PRow.get_Value(PRow.Fields.FindField("NOMBRE")).ToString();
                        sumiGest.Contacto = PRow.get_Value(PRow.Fields.FindField("CONTACTO")).ToString();
                        sumiGest.Telefono = PRow.get_Value(PRow.Fields.FindField("TELEFONO")).ToString();
                        sumiGest.Mail = PRow.get_Value(PRow.Fields.FindField("MAIL")).ToString();
                        sumiGest.Observaciones = PRow.get_Value(PRow.Fields.FindField("OBSERVACIONES")).ToString();

                    }//end-if

                    Edicion.LiberarCursor(ref PCursor);

                }//end-if

                return sumiGest;
            }
            catch (Exception ex)
            {
                RenmeVel.Log.Logger.EscribirLog(DateTime.Now + "  -  " +
                RenmeVel.Utilidades.IdiomaBD.RM.GetString("errorBD24") +
                 ex.Message + RenmeVel.Utilidades.IdiomaBD.RM.GetString("conSumi"));
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);
            }//end-catch
        }//end-method

        #endregion Querys

        #endregion Metodos
    }//end-class
}//end-namespace
