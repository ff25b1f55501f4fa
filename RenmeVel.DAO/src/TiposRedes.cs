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
    /// Acceso a datos de los todos los TiposRedes.
    /// </summary>
    public sealed class TiposRedes
    {
        //declaraciones necesarias para los métodos de acceso a datos.
        private ITable PTable;                                
        private IWorkspaceEdit WkspcEdit;          
        private ICursor PCursor;
        private IRow PRow;
        private IQueryFilter PQueryFilter;        
        private bool AbroEdicion;

        /// <summary>
        /// Gives callers the same table this instance edits; it is null when the lookup in the
        /// constructor found nothing.
        /// </summary>
        public ITable DevolverPTable()
        {
            return PTable;
        }

        #region Constructor

        /// <summary>
        /// Constructor por defecto.
        /// </summary>
        /// <param name="pMXDoc">documento mxd.</param>
        public TiposRedes(IMxDocument pMXDoc)
        {
            // A failure while fetching the table propagates unchanged; it is not logged here,
            // unlike the data methods.
            try
            {
                PTable = GeneralGml.RecuperarTabla("CYTAVAN_TIPO_RED", pMXDoc);                                            
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Metodos

        /// <summary>
        /// Inserta la tabla del TipoRed que recibe como parametro.
        /// </summary>
        /// <param name="tipoRed">TipoRed</param>
        public void Insertar(TipoRed tipoRed)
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

                    // Joins an edit session that is already open and only opens one of its own
                    // when none exists, so the caller's session is never closed here.
                    if (!WkspcEdit.IsBeingEdited())
                    {
                        WkspcEdit.StartEditing(false);
                        // Records ownership of the session; only the session opened here is saved
                        // and closed at the end.
                        AbroEdicion = true;
                    }

                    WkspcEdit.StartEditOperation();
                    
                    //preparo fila en memoria
                    PRow = this.PTable.CreateRow();

                    // OBJECTID lo asigna la geodatabase: no es editable
                    PRow.set_Value(PRow.Fields.FindField("DESCRIPCION"), tipoRed.Descripcion);

                    //almacena cambios en la fila pero sin grabarla en la tabla todavia
                    PRow.Store();

                    //Finalizar transacción (Transacciones de SIGdb pag 123)
                    WkspcEdit.StopEditOperation();

                    // When the session belongs to the caller, the edit stays pending until the
                    // caller stops editing.
                    if (AbroEdicion)
                    {
                        WkspcEdit.StopEditing(true);
                    }
                }
            }
            catch (Exception ex)
            {                
                // On any failure the log line joins the time, the localized prefix, the message and
                // the localized suffix; the edit operation is aborted and a session opened here is
                // discarded.
                Logger.EscribirLog(DateTime.Now + "  -  " +
                    IdiomaBD.RM.GetString("errorBD9")+ ex.Message + IdiomaBD.RM.GetString("insTipoRed"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);

                // Callers only receive ArgumentException carrying the original message; the
                // original type and stack trace are lost.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Actualiza un TipoRed.
        /// </summary>
        /// <param name="tipoRed"></param>
        public void Actualizar(TipoRed tipoRed)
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
                    // The identifier is an int, so the concatenated clause holds just a number,
                    // for example "OBJECTID = 7".
                    PQueryFilter.WhereClause = "OBJECTID = " + tipoRed.ObjectId;

                    //recupero la fila por puntero, ya no puedo recorrer el bucle por que todo el rato me pilla la fila que estoy actualizando
                    PCursor = PTable.Update(PQueryFilter, false);
                    // Only the first match is used; with no match nothing changes and no error is
                    // raised.
                    PRow = PCursor.NextRow();

                    //si existe la fila con el valor que debe tener
                    if (PRow != null)
                    {
                        //actualizo los campos
                        PRow.set_Value(PRow.Fields.FindField("DESCRIPCION"), tipoRed.Descripcion);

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
                    IdiomaBD.RM.GetString("errorBD10")+ ex.Message + IdiomaBD.RM.GetString("actTipoRed"));

                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Borra un TipoRed que recibe como parametro.
        /// </summary> 
        /// <param name="tipoRed">TipoRed.</param>
        public void Borrar(TipoRed tipoRed)                                       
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
                    PQueryFilter.WhereClause = "OBJECTID = " + tipoRed.ObjectId;

                    //recupero la fila por puntero
                    PCursor = PTable.Update(PQueryFilter, false);
                    // Deleting an OBJECTID that does not exist does nothing and reports nothing.
                    PRow = PCursor.NextRow();

                    //si existe la fila que quiero borrar
                    if (PRow != null)
                    {
                        // The row is deleted through the row object even though it came from an
                        // update cursor.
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
                    IdiomaBD.RM.GetString("errorBD11") + ex.Message + IdiomaBD.RM.GetString("elTipoRed"));

                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(ex.Message);                
            }            
        }

        /// <summary>
        /// Recuperar la lista de TipoRed.
        /// </summary>            
        /// <param name="filtro">cláusula where de la consulta.</param>
        public Collection<TipoRed> Recuperar(string filtro)
        {                                       
            // Stays null when the table is missing, so callers must tell a null result apart from
            // an empty collection.
            Collection<RenmeVel.Negocio.TipoRed> enumTipoRed = null;

            try
            {
                if (this.PTable != null)
                {
                    //crear el enumerador para devolver
                    enumTipoRed = new Collection<TipoRed>();

                    //inicializo el query filter con la clausula where
                    PQueryFilter = new QueryFilter();
                    // The caller's text becomes the where clause verbatim; null or an empty string
                    // lists every row.
                    PQueryFilter.WhereClause = filtro;

                    //busco los tipos de red en la tabla
                    PCursor = this.PTable.Search(PQueryFilter, false);

                    PRow = PCursor.NextRow();                    
                    while (PRow != null)
                    {
                        //creo un nuevo tipo de red y paso sus datos al enumerador
                        TipoRed miTipoRed = new TipoRed();

                        // Parsed with the invariant culture so the integer text reads the same
                        // under any regional settings.
                        miTipoRed.ObjectId = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("OBJECTID")).ToString(), CultureInfo.InvariantCulture);
                        // A null DESCRIPCION would make ToString throw, which the catch reports as
                        // a query error.
                        miTipoRed.Descripcion = PRow.get_Value(PRow.Fields.FindField("DESCRIPCION")).ToString();

                        //y lo anyado a la col. de objetos.
                        enumTipoRed.Add(miTipoRed);

                        //siguiente fila
                        PRow = PCursor.NextRow();
                    }

                    //libero memoria
                    Edicion.LiberarCursor(ref PCursor);
                }

                return enumTipoRed;
            }
            catch (Exception ex)
            {
                Logger.EscribirLog(DateTime.Now + "  -  " +
                    IdiomaBD.RM.GetString("errorBD12") + ex.Message + IdiomaBD.RM.GetString("consTipoRed"));

                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);                                
            }
        }

        /// <summary>
        /// Recuperar el TipoRed con el código indicado.
        /// </summary>            
        /// <param name="codigo">código del TipoRed.</param>
        public TipoRed Recuperar(int codigo)
        {
            // The instance is created before the search, so a missing row returns an empty TipoRed
            // instead of null.
            TipoRed miTipoRed = new TipoRed();                                                                                

            try
            {
                if (this.PTable != null)
                {
                    PQueryFilter = new QueryFilter();
                    PQueryFilter.WhereClause = "OBJECTID = " + codigo;

                    //busco el tipo de red en la tabla
                    PCursor = this.PTable.Search(PQueryFilter, false);

                    PRow = PCursor.NextRow();                    
                    // Only the first matching row is read.
                    if (PRow != null)
                    {
                        //paso los datos de la fila al tipo de red
                        miTipoRed.ObjectId = Int32.Parse(PRow.get_Value(PRow.Fields.FindField("OBJECTID")).ToString(), CultureInfo.InvariantCulture);
                        miTipoRed.Descripcion = PRow.get_Value(PRow.Fields.FindField("DESCRIPCION")).ToString();
                    }

                    //libero memoria
                    Edicion.LiberarCursor(ref PCursor);
                }

                return miTipoRed;
            }
            catch (Exception ex)
            {
                Logger.EscribirLog(DateTime.Now + "  -  " +
                    IdiomaBD.RM.GetString("errorBD12") + ex.Message + IdiomaBD.RM.GetString("consTipoRed"));

                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);
            }
        }
        #endregion
    }
}
