using System;
using System.Collections.ObjectModel;
using System.Globalization;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.ArcMapUI;

using RenmeVel.Negocio;
using RenmeVel.Utilidades;
using RenmeVel.Log;
using RenmeVel.DAO.Utilidades;

namespace RenmeVel.DAO
{
    /// <summary>
    /// Acceso a datos de los todos los estados.
    /// </summary>
    public sealed class Estados
    {
        //declaraciones necesarias para los métodos de acceso a datos.
        private ITable PTable;                                //tabla
        /// <summary>
        /// Shared by every edit method; it holds the workspace of the table, taken again on each
        /// call.
        /// </summary>
        private IWorkspaceEdit WkspcEdit;       //edición
        private ICursor PCursor;
        private IRow PRow;
        private IQueryFilter PQueryFilter;        
        /// <summary>
        /// True only while the current call owns the edit session it opened.
        /// </summary>
        private bool AbroEdicion;

        public ITable DevolverPTable()
        {
            return PTable;
        }

        #region Constructor

        /// <summary>
        /// Constructor por defecto.
        /// </summary>
        /// <param name="pMXDoc">documento mxd.</param>
        public Estados(IMxDocument pMXDoc)
        {
            // A failure while fetching the CYTAVAN_ESTADO table is rethrown without a log entry.
            try
            {
                //recupero y abro la tabla de estados 
                PTable = GeneralGml.RecuperarTabla("CYTAVAN_ESTADO", pMXDoc);                                    
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Metodos

        /// <summary>
        /// Inserta la tabla de estados (pTable en la BD geográfica.
        /// </summary>
        /// <param name="estado">estado</param>
        public void Insertar(Estado estado)
        {
            try
            {
                //si tengo la tabla abierta
                if (this.PTable != null)
                {
                    //Comenzar transacción (Transacciones de SIGdb pag 123)
                    WkspcEdit = ((IDataset)PTable).Workspace as IWorkspaceEdit;

                    //controlar ciclos de edición (insert, delete,etc)
                    AbroEdicion = false;

                    // Edits made inside a session the caller already opened do not save here; the
                    // caller must stop editing to keep them.
                    if (!WkspcEdit.IsBeingEdited())
                    {
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }
                    WkspcEdit.StartEditOperation();

                    //preparo fila en memoria
                    PRow = this.PTable.CreateRow();

                    // OBJECTID lo asigna la geodatabase: no es editable
                    PRow.set_Value(PRow.Fields.FindField("DESCRIPCION"), estado.Descripcion);

                    //almacena cambios en la fila pero sin grabarla en la tabla todavia
                    PRow.Store();
                                        
                    //Finalizar transacción (Transacciones de SIGdb pag 123)
                    WkspcEdit.StopEditOperation();

                    // Saves and closes only the session this call opened.
                    if (AbroEdicion)
                    {
                        WkspcEdit.StopEditing(true);
                    }
                }
            }
            catch (Exception ex)
            {                
                Logger.EscribirLog(DateTime.Now + "  -  " +
                    IdiomaBD.RM.GetString("errorBD5") + ex.Message + IdiomaBD.RM.GetString("insertarEstado"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);

                // Every failure is rethrown as ArgumentException holding only the message text.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Actualiza un estado.
        /// </summary>
        /// <param name="estado"></param>
        public void Actualizar(Estado estado)
        {
            try
            {
                if (this.PTable != null)
                {
                    WkspcEdit = ((IDataset)PTable).Workspace as IWorkspaceEdit;

                    //controlar ciclos de edición (insert, delete,etc)
                    AbroEdicion = false;

                    if (!WkspcEdit.IsBeingEdited())
                    {
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }

                    WkspcEdit.StartEditOperation();
                   
                    //busco la fila en la tabla que quiero actualizar
                    PQueryFilter = new QueryFilter();
                    // A numeric identifier gives a clause such as "OBJECTID = 3".
                    PQueryFilter.WhereClause = "OBJECTID = " + estado.ObjectId;

                    //recupero la fila por puntero, ya no puedo recorrer el bucle por que todo el rato me pilla la fila que estoy actualizando
                    PCursor = PTable.Update(PQueryFilter, false);
                    // Only the first row matched by the identifier is updated; a missing row
                    // changes nothing without an error.
                    PRow = PCursor.NextRow();

                    //si existe la fila con el valor que debe tener
                    if (PRow != null)
                    {
                        //actualizo los campos
                        PRow.set_Value(PRow.Fields.FindField("DESCRIPCION"), estado.Descripcion);

                        //actualizo el item
                        PRow.Store();
                    }
                    //libero memoria
                    Edicion.LiberarCursor(ref PCursor);

                    //Finalizar transacción (Transacciones de SIGdb pag 123)
                    WkspcEdit.StopEditOperation();

                    if (AbroEdicion)
                    {
                        WkspcEdit.StopEditing(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.EscribirLog(DateTime.Now + "  -  " +
                    IdiomaBD.RM.GetString("errorBD6") + ex.Message + IdiomaBD.RM.GetString("actEsta"));
                
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Borra un estado.
        /// </summary> 
        /// <param name="estado"></param>
        public void Borrar(Estado estado)                                       
        {
            try
            {                
                if (this.PTable != null)
                {
                    //Comenzar transacción (Transacciones de SIGdb pag 123)
                    WkspcEdit = ((IDataset)PTable).Workspace as IWorkspaceEdit;

                    //controlar ciclos de edición (insert, delete,etc)
                    AbroEdicion = false;

                    if (!WkspcEdit.IsBeingEdited())
                    {
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }

                    WkspcEdit.StartEditOperation();

                    //busco la fila en la tabla que quiero borrar
                    PQueryFilter = new QueryFilter();
                    PQueryFilter.WhereClause = "OBJECTID = " + estado.ObjectId;

                    //recupero la fila por puntero
                    PCursor = PTable.Update(PQueryFilter, false);
                    // If no row matches, the edit operation still opens and closes with no change.
                    PRow = PCursor.NextRow();

                    //si existe la fila que quiero borrar
                    if (PRow != null)
                    {
                        PRow.Delete();
                    }
                    //libero memoria
                    Edicion.LiberarCursor(ref PCursor);

                    //Finalizar transacción (Transacciones de SIGdb pag 123)
                    WkspcEdit.StopEditOperation();

                    if (AbroEdicion)
                    {
                        WkspcEdit.StopEditing(true);
                    }
                }                        

            }
            catch (Exception ex)
            {
                Logger.EscribirLog(DateTime.Now + "  -  " +
                    IdiomaBD.RM.GetString("errorBD7") + ex.Message + IdiomaBD.RM.GetString("elimEsta"));

                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(ex.Message);                
            }            
        }

        /// <summary>
        /// Recuperar la lista de Estados.
        /// </summary>            
        /// <param name="filtro">cláusula where de la consulta.</param>
        public Collection<Estado> Recuperar(string filtro)
        {                                       
            // Null is returned when the table is not available, and an empty collection when
            // nothing matches.
            Collection<RenmeVel.Negocio.Estado> enumEstado = null;

            try
            {
                if (this.PTable != null)
                {
                    //crear el enumerador para devolver
                    enumEstado = new Collection<Estado>();

                    //inicializo el query filter con la clausula where
                    this.PQueryFilter = new QueryFilter();
                    // The filter is applied as given; null or empty returns all states.
                    this.PQueryFilter.WhereClause = filtro;

                    //busco los estados en la tabla
                    this.PCursor = this.PTable.Search(this.PQueryFilter, false);

                    this.PRow = this.PCursor.NextRow();
                    
                    while (PRow != null)
                    {
                        //creo un nuevo estado y paso sus datos al enumerador
                        Estado miEstado = new Estado();

                        // The invariant culture keeps the parse independent of regional settings.
                        miEstado.ObjectId = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("OBJECTID")).ToString(), CultureInfo.InvariantCulture);
                        miEstado.Descripcion = PRow.get_Value(PRow.Fields.FindField("DESCRIPCION")).ToString();

                        //y lo anyado a la col. de objetos.
                        enumEstado.Add(miEstado);

                        //siguiente fila
                        PRow = PCursor.NextRow();
                    }

                    //libero memoria
                    Edicion.LiberarCursor(ref PCursor);
                }

                return enumEstado;
            }
            catch (Exception ex)
            {
                Logger.EscribirLog(DateTime.Now + "  -  " +
                    IdiomaBD.RM.GetString("errorBD8") + ex.Message + IdiomaBD.RM.GetString("consEsta"));

                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Recuperar el estado con el código indicado.
        /// </summary>            
        /// <param name="codigo">código del estado.</param>
        public Estado Recuperar(int codigo)
        {
            // When no row matches, the caller receives a default Estado instead of null.
            Estado miEstado = new Estado();                                                                                

            try
            {
                if (this.PTable != null)
                {
                    PQueryFilter = new QueryFilter();
                    PQueryFilter.WhereClause = "OBJECTID = " + codigo;

                    //busco el estado en la tabla
                    PCursor = this.PTable.Search(PQueryFilter, false);

                    PRow = PCursor.NextRow();
                    
                    if (PRow != null)
                    {
                        miEstado.ObjectId = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("OBJECTID")).ToString(), CultureInfo.InvariantCulture);
                        miEstado.Descripcion = PRow.get_Value(PRow.Fields.FindField("DESCRIPCION")).ToString();
                    }

                    //libero memoria
                    Edicion.LiberarCursor(ref PCursor);
                }

                return miEstado;
            }
            catch (Exception ex)
            {
                // Shares its log message keys with the list query, so the log does not show which
                // lookup failed.
                Logger.EscribirLog(DateTime.Now + "  -  " +
                    IdiomaBD.RM.GetString("errorBD8") + ex.Message + IdiomaBD.RM.GetString("consEsta"));

                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);
            }
        }        
        #endregion
    }
}
