/*
 * Reads and writes rows of the CYTAVAN_TIPO_SUMI_GEST geodatabase table, mapping its OBJECTID and
 * DESCRIPCION columns to TipoSumiGest objects. The constructor resolves the table once through
 * GeneralGml.RecuperarTabla, and every method is skipped when it came back null. Insert, update
 * and delete join an open edit session or start one, wrap the change in an edit operation, and
 * save and stop the session only if they started it. Rows are addressed by OBJECTID. Errors are
 * logged, handed to Edicion and rethrown as ArgumentException with the original message.
 */
using System;
using System.Collections.ObjectModel;
using ESRI.ArcGIS.Geodatabase;

using RenmeVel.Negocio;
using ESRI.ArcGIS.ArcMapUI;
using RenmeVel.Utilidades;
using RenmeVel.Log;
using RenmeVel.DAO.Utilidades;

namespace RenmeVel.DAO
{
    /// <summary>
    /// Implementa los servicios de acceso a datos para los tipos de suministro del gestor
    /// </summary>
	public sealed class TiposSumiGests
	{
		/// <summary>
		/// These are per-instance state reused by every call. The catch blocks read WkspcEdit,
		/// AbroEdicion and PCursor as the try block left them.
		/// </summary>
		ITable PTable;
        IWorkspaceEdit WkspcEdit;
        ICursor PCursor;
        IRow PRow;
        IQueryFilter PQueryFilter;
        /// <summary>
        /// Set only when the running method opened the edit session, so only that method saves and
        /// stops it.
        /// </summary>
        Boolean AbroEdicion;

        public ITable DevolverPTable()
        {
            return PTable;
        }

        public TiposSumiGests(IMxDocument pMXDoc)
        {
            try
            {
                // The constructor only resolves the table, and the catch rethrows any lookup
                // failure unchanged.
                PTable = GeneralGml.RecuperarTabla("CYTAVAN_TIPO_SUMI_GEST", pMXDoc);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Inserta un nuevo tipo de suministro del gestor.
        /// </summary>
        /// <param name="tipoSumiGest">tipo de suministro.</param>
        public void Insertar(TipoSumiGest tipoSumiGest)
        {
            try
            {
                if (PTable != null)
                {
                    WkspcEdit = (PTable as IDataset).Workspace as IWorkspaceEdit;
                    AbroEdicion = false;
                    // If another edit session is already open, the row is added inside it and
                    // saved only when that session's owner saves.
                    if (WkspcEdit.IsBeingEdited() == false)
                    {
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }
                    WkspcEdit.StartEditOperation();

                    // OBJECTID lo asigna la geodatabase: no es editable
                    PRow = PTable.CreateRow();
                    PRow.set_Value(PRow.Fields.FindField("DESCRIPCION"), tipoSumiGest.Descripcion);
                    // The geodatabase-assigned OBJECTID is not copied back into tipoSumiGest, so
                    // callers cannot learn it from this method.
                    PRow.Store();

                    WkspcEdit.StopEditOperation();
                    if (AbroEdicion == true)
                    {
                        WkspcEdit.StopEditing(true);
                    }
                }
            }
            catch (Exception excepcion)
            {
                // Logging, the Edicion call and the rethrow have the same shape in every write
                // method; only the resource keys differ.
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD28") + excepcion.Message + IdiomaBD.RM.GetString("insTipoSumi"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(excepcion.Message);
            }
        }

        /// <summary>
        /// Actualiza un tipo de suministro existente del gestor.
        /// </summary>
        /// <param name="tipoSumiGest">tipo de suministro.</param>
        public void Actualizar(TipoSumiGest tipoSumiGest)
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
                    // OBJECTID is concatenated as a number into the where clause. Only the first
                    // matching row, if any, gets the new description.
                    PQueryFilter.WhereClause = "OBJECTID = " + tipoSumiGest.ObjectId;
                    PCursor = PTable.Update(PQueryFilter, false);

                    PRow = PCursor.NextRow();
                    if (PRow != null)
                    {
                        PRow.set_Value(PRow.Fields.FindField("DESCRIPCION"), tipoSumiGest.Descripcion);
                        PRow.Store();
                    }
                    // The update cursor is released before the operation stops. With no match, the
                    // operation still closes with nothing changed.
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
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD29") + excepcion.Message + IdiomaBD.RM.GetString("actTipoSumi"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(excepcion.Message);
            }
        }

        /// <summary>
        /// Borra un tipo de suministro existente del gestor.
        /// </summary>
        /// <param name="tipoSumiGest">tipo de suministro.</param>
        public void Borrar(TipoSumiGest tipoSumiGest)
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
                    PQueryFilter.WhereClause = "OBJECTID = " + tipoSumiGest.ObjectId;
                    PCursor = PTable.Update(PQueryFilter, false);

                    // A missing OBJECTID deletes nothing and raises no error.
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
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD30") + excepcion.Message + IdiomaBD.RM.GetString("elTipoSumi"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(excepcion.Message);
            }
        }

        /// <summary>
        /// Recupera una Colección de tipos de suministros del gestor según un filtro.
        /// </summary>
        /// <param name="filtro">El filtro.</param>
        /// <returns>La colección de tipos de suministro del gestor.</returns>
        public Collection<TipoSumiGest> Recuperar(String filtro)
        {
            // Null is returned when PTable is null; otherwise the collection may be empty.
            Collection<TipoSumiGest> coTiposSumiGest = null;
            try
            {
                if (PTable != null)
                {
                    coTiposSumiGest = new Collection<TipoSumiGest>();
                    PQueryFilter = new QueryFilterClass();
                    // filtro becomes the where clause exactly as given, and rows are added in the
                    // order the search cursor yields them.
                    PQueryFilter.WhereClause = filtro;
                    PCursor = PTable.Search(PQueryFilter, false);
                    PRow = PCursor.NextRow();
                    while (PRow != null)
                    {
                        TipoSumiGest tipoSumiGest = new TipoSumiGest();

                        // OBJECTID is parsed from its text form with the invariant culture, and a
                        // null DESCRIPCION becomes an empty string through ToString.
                        tipoSumiGest.ObjectId = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("OBJECTID")).ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        tipoSumiGest.Descripcion = PRow.get_Value(PRow.Fields.FindField("DESCRIPCION")).ToString();

                        coTiposSumiGest.Add(tipoSumiGest);
                        PRow = PCursor.NextRow();
                    }
                    Edicion.LiberarCursor(ref PCursor);
                }

                return coTiposSumiGest;
            }
            catch (Exception excepcion)
            {
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD31") + excepcion.Message + IdiomaBD.RM.GetString("consTipoSumi"));
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(excepcion.Message);
            }
        }

        /// <summary>
        /// Recupera un Objeto de tipo de suministro del gestor según el código.
        /// </summary>
        /// <param name="codigo">El código.</param>
        /// <returns>El tipo de suministro del gestor.</returns>
        public TipoSumiGest Recuperar(Int32 codigo)
        {
            // This object is built outside the try and returned as is when no row matches or
            // PTable is null. Callers therefore receive a default object, never null.
            TipoSumiGest tipoSumiGest = new TipoSumiGest();

            try
            {
                if (PTable != null)
                {
                    PQueryFilter = new QueryFilterClass();
                    PQueryFilter.WhereClause = "OBJECTID = " + codigo;
                    PCursor = PTable.Search(PQueryFilter, false);
                    PRow = PCursor.NextRow();
                    if (PRow != null)
                    {
                        tipoSumiGest.ObjectId = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("OBJECTID")).ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        tipoSumiGest.Descripcion = PRow.get_Value(PRow.Fields.FindField("DESCRIPCION")).ToString();
                    }
                    Edicion.LiberarCursor(ref PCursor);
                }

                return tipoSumiGest;
            }
            catch (Exception excepcion)
            {
                // It uses the same resource keys as the collection lookup. Only the cursor needs
                // releasing, since reads open no edit session.
                Logger.EscribirLog(DateTime.Now + "  -  " + IdiomaBD.RM.GetString("errorBD31") + excepcion.Message + IdiomaBD.RM.GetString("consTipoSumi"));
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(excepcion.Message);
            }
        }
	}
}
