/*
 * Reads and writes rows of the CYTAVAN_INCIDENCIAS geodatabase table, mapping each row's columns
 * to and from Incidencia objects. The constructor resolves the table once through
 * GeneralGml.RecuperarTabla, and every other method does nothing when PTable is null. The three
 * write methods share one pattern. Each joins the workspace's edit session or opens one, and wraps
 * the change in an edit operation. Each then closes the operation and, only if it opened the
 * session, saves and stops it. Failures are logged, handed to Edicion together with the shared
 * edit and cursor fields, and rethrown as ArgumentException carrying only the original message.
 */
using System;
using System.Collections.ObjectModel;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.ArcMapUI;

using RenmeVel.Negocio;
using RenmeVel.Utilidades;
using RenmeVel.Log;
using RenmeVel.DAO.Utilidades;

namespace RenmeVel.DAO
{
    /// <summary>
    /// Implementa los servicios de acceso a datos para las incidencias
    /// </summary>
    public sealed class Incidencias
    {
        /// <summary>
        /// These are instance fields rather than locals so each catch block can reach the workspace
        /// and cursor its try block was using; every call overwrites them.
        /// </summary>
        ITable PTable;
        IWorkspaceEdit WkspcEdit;
        ICursor PCursor;
        IRow PRow;
        IQueryFilter PQueryFilter;
        IDataStatistics pDataStat;
        /// <summary>
        /// True only when the running write method started the edit session itself. It decides
        /// whether that method also saves and stops the session, and otherwise leaves a caller's
        /// session open.
        /// </summary>
        Boolean AbroEdicion;

        /// <summary>
        /// Returns the same table the methods use, which is null whenever the constructor's lookup
        /// gave null.
        /// </summary>
        public ITable DevolverPTable()
        {
            return PTable;
        }

        public Incidencias(IMxDocument pMXDoc)
        {
            // The catch only rethrows, so any failure in the table lookup reaches the caller
            // unchanged.
            try
            {
                PTable = GeneralGml.RecuperarTabla("CYTAVAN_INCIDENCIAS", pMXDoc);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Inserta una nueva incidencia.
        /// </summary>
        /// <param name="incidencia">La incidencia.</param>
        /// <returns>La incidencia con su código asignado.</returns>
        public Incidencia Insertar(Incidencia incidencia)
        {
            try
            {
                if (PTable != null)
                {
                    // The edit workspace is taken from the table's own dataset, so edits go to the
                    // workspace that holds the table.
                    WkspcEdit = (PTable as IDataset).Workspace as IWorkspaceEdit;
                    AbroEdicion = false;
                    if (WkspcEdit.IsBeingEdited() == false)
                    {
                        // StartEditing(false) opens the session without undo/redo, and the flag
                        // records that this call owns it.
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }
                    // The edit operation groups the row creation and its field stores into one
                    // unit, which StopEditOperation closes.
                    WkspcEdit.StartEditOperation();

                    PRow = PTable.CreateRow();
                    PQueryFilter = new QueryFilterClass();
                    pDataStat = new DataStatisticsClass();

                    // The new ID_INCI is the current maximum plus one, taken from statistics over
                    // a search of every row (null filter). Example: if the largest ID_INCI is 41,
                    // Maximum gives 41, formatted invariantly as "41" and parsed, so the new
                    // incidence gets 42. An empty table reports Count 0 and gets 1.
                    pDataStat.Field = "ID_INCI";
                    PCursor = PTable.Search(null, false);
                    pDataStat.Cursor = PCursor;
                    if (pDataStat.Statistics.Count == 0)
                    {
                        incidencia.IdInci = 1;
                    }
                    else
                    {
                        incidencia.IdInci = Int32.Parse(pDataStat.Statistics.Maximum.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture) + 1;
                    }
                    // The statistics cursor is released before the row's fields are written.
                    Edicion.LiberarCursor(ref PCursor);
                    // The computed id is written both to the row and to the passed object, which
                    // is what the method returns.
                    PRow.set_Value(PRow.Fields.FindField("ID_INCI"), incidencia.IdInci);
                    PRow.set_Value(PRow.Fields.FindField("TIPO_RED"), incidencia.TipoRed);
                    PRow.set_Value(PRow.Fields.FindField("DESCRIPCION"), incidencia.Descripcion);

                    // A missing date is stored as DBNull, so the column is left null instead of
                    // receiving some default date.
                    if (incidencia.FApertura.HasValue == false)
                    {
                        PRow.set_Value(PRow.Fields.FindField("F_APERTURA"), DBNull.Value);
                    }
                    else
                    {
                        PRow.set_Value(PRow.Fields.FindField("F_APERTURA"), incidencia.FApertura);
                    }

                    if (incidencia.FCierre.HasValue == false)
                    {
                        PRow.set_Value(PRow.Fields.FindField("F_CIERRE"), DBNull.Value);
                    }
                    else
                    {
                        PRow.set_Value(PRow.Fields.FindField("F_CIERRE"), incidencia.FCierre);
                    }
                     
                    PRow.set_Value(PRow.Fields.FindField("ESTADO"), incidencia.Estado);
                    PRow.set_Value(PRow.Fields.FindField("OBSERVACIONES"), incidencia.Observaciones);

                    // Store writes the new row within the edit operation. It is saved below, or
                    // later by whoever owns an already open session.
                    PRow.Store();

                    WkspcEdit.StopEditOperation();
                    // StopEditing(true) saves the edits and runs only when this call opened the
                    // session.
                    if (AbroEdicion == true)
                    {
                        WkspcEdit.StopEditing(true);
                    }
                }

                // When PTable is null the incidence comes back unchanged, with no id assigned.
                return incidencia;
            }
            catch (Exception excepcion)
            {
                // The log line joins the current time, a localized prefix from IdiomaBD, the
                // exception message and a localized suffix.
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD13") + excepcion.Message + IdiomaBD.RM.GetString("insIncidencia"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                // Only the message survives; the original exception type and stack trace are not
                // passed on.
                throw new ArgumentException(excepcion.Message);
            }
        }

        /// <summary>
        /// Actualiza una incidencia existente.
        /// </summary>
        /// <param name="incidencia">La incidencia a actualizar.</param>
        public void Actualizar(Incidencia incidencia)
        {
            try
            {
                if (PTable != null)
                {
                    WkspcEdit = (PTable as IDataset).Workspace as IWorkspaceEdit;
                    AbroEdicion = false;
                    if (WkspcEdit.IsBeingEdited() == false)
                    {
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }
                    WkspcEdit.StartEditOperation();

                    PQueryFilter = new QueryFilterClass();
                    // The row is located by ID_INCI, which this method never changes. The id is
                    // concatenated into the where clause as a bare number.
                    PQueryFilter.WhereClause = "ID_INCI = " + incidencia.IdInci;
                    // This opens an update cursor over the matching rows, and only the first row
                    // it returns is modified.
                    PCursor = PTable.Update(PQueryFilter, false);

                    PRow = PCursor.NextRow();
                    // When no row matches, nothing is written, yet the operation and session are
                    // still closed normally, so the caller gets no signal.
                    if (PRow != null)
                    {
                        PRow.set_Value(PRow.Fields.FindField("TIPO_RED"), incidencia.TipoRed);
                        PRow.set_Value(PRow.Fields.FindField("DESCRIPCION"), incidencia.Descripcion);

                        if (incidencia.FApertura.HasValue == false)
                        {
                            PRow.set_Value(PRow.Fields.FindField("F_APERTURA"), DBNull.Value);
                        }
                        else
                        {
                            PRow.set_Value(PRow.Fields.FindField("F_APERTURA"), incidencia.FApertura);
                        }
                        if (incidencia.FCierre.HasValue == false)
                        {
                            PRow.set_Value(PRow.Fields.FindField("F_CIERRE"), DBNull.Value);
                        }
                        else
                        {
                            PRow.set_Value(PRow.Fields.FindField("F_CIERRE"), incidencia.FCierre);
                        }

                        // Every mapped column except ID_INCI is overwritten, and a date the object
                        // lacks clears the stored one.
                        PRow.set_Value(PRow.Fields.FindField("ESTADO"), incidencia.Estado);
                        PRow.set_Value(PRow.Fields.FindField("OBSERVACIONES"), incidencia.Observaciones);
                        PRow.Store();
                    }
                    // The update cursor is released before StopEditOperation closes the operation.
                    Edicion.LiberarCursor(ref PCursor);

                    WkspcEdit.StopEditOperation();
                    if (AbroEdicion == true)
                    {
                        WkspcEdit.StopEditing(true);
                    }
                }
            }
            catch (Exception excepcion)
            {
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD14") + excepcion.Message + IdiomaBD.RM.GetString("actIncidencia"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(excepcion.Message);
            }
        }

        /// <summary>
        /// Borra una incidencia existente.
        /// </summary>
        /// <param name="incidencia">La incidencia a borrar.</param>
        public void Borrar(Incidencia incidencia)
        {
            try
            {
                if (PTable != null)
                {
                    WkspcEdit = (PTable as IDataset).Workspace as IWorkspaceEdit;
                    AbroEdicion = false;
                    if (WkspcEdit.IsBeingEdited() == false)
                    {
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }
                    WkspcEdit.StartEditOperation();

                    PQueryFilter = new QueryFilterClass();
                    PQueryFilter.WhereClause = "ID_INCI = " + incidencia.IdInci;
                    PCursor = PTable.Update(PQueryFilter, false);

                    // Only the first matching row is deleted, and a code with no match deletes
                    // nothing without raising an error.
                    PRow = PCursor.NextRow();
                    if (PRow != null)
                    {
                        PRow.Delete();
                    }
                    Edicion.LiberarCursor(ref PCursor);

                    WkspcEdit.StopEditOperation();
                    if (AbroEdicion == true)
                    {
                        WkspcEdit.StopEditing(true);
                    }
                }
            }
            catch (Exception excepcion)
            {
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD15") + excepcion.Message + IdiomaBD.RM.GetString("elIncidencia"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(excepcion.Message);
            }
        }

        /// <summary>
        /// Recupera una Colección de incidencias según un filtro.
        /// </summary>
        /// <param name="filtro">El filtro.</param>
        /// <returns>La colección de incidencias.</returns>
        public Collection<Incidencia> Recuperar(String filtro)
        {
            // This stays null when PTable is null. Callers can therefore get null, or an empty
            // collection when no row matches.
            Collection<Incidencia> coIncidencias = null;
            try
            {
                if (PTable != null)
                {
                    coIncidencias = new Collection<Incidencia>();
                    PQueryFilter = new QueryFilterClass();
                    // filtro is used verbatim as the SQL where clause, in the syntax of the
                    // underlying workspace.
                    PQueryFilter.WhereClause = filtro;
                    PCursor = PTable.Search(PQueryFilter, false);
                    // The cursor is walked until NextRow returns null, adding one Incidencia per
                    // row in cursor order.
                    PRow = PCursor.NextRow();
                    while (PRow != null)
                    {
                        Incidencia incidencia = new Incidencia();

                        // ID_INCI is read through its text form and parsed with the invariant
                        // culture.
                        incidencia.IdInci = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("ID_INCI")).ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        incidencia.TipoRed = PRow.get_Value(PRow.Fields.FindField("TIPO_RED")).ToString();
                        incidencia.Descripcion = PRow.get_Value(PRow.Fields.FindField("DESCRIPCION")).ToString();
                        // Null dates become null properties. Others are converted to text and
                        // parsed back with the current culture, so both steps use the same date
                        // format.
                        if (PRow.get_Value(PRow.Fields.FindField("F_APERTURA")).Equals(DBNull.Value) == false)
                        {
                            incidencia.FApertura = DateTime.Parse(PRow.get_Value(PRow.Fields.FindField("F_APERTURA")).ToString(), System.Globalization.CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            incidencia.FApertura = null;
                        }
                        if (PRow.get_Value(PRow.Fields.FindField("F_CIERRE")).Equals(DBNull.Value) == false)
                        {
                            incidencia.FCierre = DateTime.Parse(PRow.get_Value(PRow.Fields.FindField("F_CIERRE")).ToString(), System.Globalization.CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            incidencia.FCierre = null;
                        }
                        // Text columns go through ToString, so a null ESTADO or OBSERVACIONES
                        // arrives as an empty string, not null.
                        incidencia.Estado = PRow.get_Value(PRow.Fields.FindField("ESTADO")).ToString();
                        incidencia.Observaciones = PRow.get_Value(PRow.Fields.FindField("OBSERVACIONES")).ToString();

                        coIncidencias.Add(incidencia);
                        PRow = PCursor.NextRow();
                    }
                    Edicion.LiberarCursor(ref PCursor);
                }

                return coIncidencias;
            }
            catch (Exception excepcion)
            {
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD16") + excepcion.Message + IdiomaBD.RM.GetString("consIncidencia"));
                // Reading opens no edit session, so the failure path only releases the cursor.
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(excepcion.Message);
            }
        }

        /// <summary>
        /// Recupera un Objeto de incidencia según el código.
        /// </summary>
        /// <param name="codigo">El código.</param>
        /// <returns>El objeto incidencia.</returns>
        public Incidencia Recuperar(Int32 codigo)
        {
            try
            {
                // This object is created before the lookup and returned even when no row matches
                // or PTable is null. A missing code therefore yields an Incidencia with only its
                // constructor's defaults, never null.
                Incidencia incidencia = new Incidencia();

                if (PTable != null)
                {
                    PQueryFilter = new QueryFilterClass();
                    PQueryFilter.WhereClause = "ID_INCI = " + codigo;
                    PCursor = PTable.Search(PQueryFilter, false);
                    PRow = PCursor.NextRow();
                    if (PRow != null)
                    {
                        incidencia.IdInci = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("ID_INCI")).ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        incidencia.TipoRed = PRow.get_Value(PRow.Fields.FindField("TIPO_RED")).ToString();
                        incidencia.Descripcion = PRow.get_Value(PRow.Fields.FindField("DESCRIPCION")).ToString();
                        if (PRow.get_Value(PRow.Fields.FindField("F_APERTURA")).Equals(DBNull.Value) == false)
                        {
                            incidencia.FApertura = DateTime.Parse(PRow.get_Value(PRow.Fields.FindField("F_APERTURA")).ToString(), System.Globalization.CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            incidencia.FApertura = null;
                        }
                        if (PRow.get_Value(PRow.Fields.FindField("F_CIERRE")).Equals(DBNull.Value) == false)
                        {
                            incidencia.FCierre = DateTime.Parse(PRow.get_Value(PRow.Fields.FindField("F_CIERRE")).ToString(), System.Globalization.CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            incidencia.FCierre = null;
                        }
                        incidencia.Estado = PRow.get_Value(PRow.Fields.FindField("ESTADO")).ToString();
                        incidencia.Observaciones = PRow.get_Value(PRow.Fields.FindField("OBSERVACIONES")).ToString();
                    }
                    Edicion.LiberarCursor(ref PCursor);
                }

                return incidencia;
            }
            catch (Exception excepcion)
            {
                // It uses the same resource keys as the collection lookup, so both read paths log
                // alike.
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD16") + excepcion.Message + IdiomaBD.RM.GetString("consIncidencia"));
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(excepcion.Message);
            }
        }
    }
}
