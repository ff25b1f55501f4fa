/*
 * Reads and writes rows of the CYTAVAN_ELEMENTOS_INCIDENCIAS table, where each row ties an ID_INCI
 * value to an element given by layer name (CAPA) and element number (ID_ELEM). The constructor
 * looks the table up once, and every later call works through that handle. Insertar and Borrar
 * wrap their change in one edit operation, joining an edit session that is already open or opening
 * and saving their own. The query methods open a search cursor, copy each row into a new
 * ElementoIncidencia and release the cursor. Every call overwrites the shared cursor, row, filter
 * and edit fields, and every failure is logged and rethrown as ArgumentException.
 */
using System;
using System.Text;
using ESRI.ArcGIS.Geodatabase;
using RenmeVel.DAO.Utilidades;
using RenmeVel.Negocio;
using RenmeVel.Utilidades;
using ESRI.ArcGIS.ArcMapUI;
using System.Collections.ObjectModel;
using System.Globalization;

namespace RenmeVel.DAO
{
    /// <summary>
    /// Clase que hace el mantenimiento de la tabla CYTAVAN_ELEMENTOS_INCIDENCIAS
    /// </summary> 
    public sealed class ElementosIncidencias
    {
        #region Variables

        /// <summary>
        /// Tabla que apunta a la tabla CYTAVAN_ELEMENTOS_INCIDENCIAS.
        ///  </summary>
        private ESRI.ArcGIS.Geodatabase.ITable PTable;

        /// <summary>
        /// Edición de la tabla CYTAVAN_ELEMENTOS_INCIDENCIAS.
        ///  </summary>
        private ESRI.ArcGIS.Geodatabase.IWorkspaceEdit WkspcEdit;

        /// <summary>
        /// Cursor de recorrido de la tabla CYTAVAN_ELEMENTOS_INCIDENCIAS.
        ///  </summary>
        private ESRI.ArcGIS.Geodatabase.ICursor PCursor;

        /// <summary>
        /// Fila de la tabla CYTAVAN_ELEMENTOS_INCIDENCIAS.
        ///  </summary>
        private ESRI.ArcGIS.Geodatabase.IRow PRow;

        /// <summary>
        /// Filtro para hacer consultas.
        ///  </summary>
        private ESRI.ArcGIS.Geodatabase.IQueryFilter PQueryFilter;

        /// <summary>
        /// Set to true only by a call that started the edit session itself, so that only that call
        /// saves and stops it; a session the user already had open is left running.
        /// </summary>
        private bool AbroEdicion;

        #endregion Variables

        #region Metodos

        /// <summary>
        /// Returns null when the lookup gave no table. Insertar and Borrar then do nothing, the
        /// collection queries return null rather than an empty collection, and Recuperar(int)
        /// returns an unfilled object.
        /// </summary>
        public ESRI.ArcGIS.Geodatabase.ITable DevolverPTable()
        {
            return PTable;
        }

        /// <summary>
        /// Looks up the table by name in the map document; any failure propagates unchanged.
        /// </summary>
        public ElementosIncidencias(IMxDocument pMXDoc)
        {
            try
            {
                
                // The handle is resolved only here; every method checks it for null before
                // touching the geodatabase.
                PTable = RenmeVel.Utilidades.GeneralGml.RecuperarTabla("CYTAVAN_ELEMENTOS_INCIDENCIAS", pMXDoc);

            }
            catch (Exception)
            {
                throw;
            }
        }

        #region INSERT

        /// <summary>
        /// Inserts one link; OBJECTID is assigned by the geodatabase, so it is not set here and no
        /// duplicate check is made.
        /// </summary>
        public void Insertar(ElementoIncidencia elementoIncidencia)
        {
            try
            {
                if (PTable != null)
                {

                    // The workspace is read again on each call and kept in a field so that the
                    // catch block can pass it to Edicion.Deshacer.
                    WkspcEdit = ((IDataset)PTable).Workspace as IWorkspaceEdit;
                    // Reset on every call so a true left over from an earlier call cannot make
                    // this call stop a session it did not open.
                    AbroEdicion = false;

                    // An edit session already open is reused and left open; only a session started
                    // here is saved and stopped.
                    if (!WkspcEdit.IsBeingEdited())
                    {
                        WkspcEdit.StartEditing(false);
                        AbroEdicion = true;
                    }//end-if

                    // The row creation and Store below form a single edit operation, so they are
                    // committed or undone together.
                    WkspcEdit.StartEditOperation();

                    // Columns not set below keep whatever default the new row has when it is
                    // stored.
                    PRow = PTable.CreateRow();

                    // FindField returns -1 for a name the table lacks; set_Value then throws and
                    // the catch block handles it like any other failure.
                    PRow.set_Value(PRow.Fields.FindField("ID_INCI"), elementoIncidencia.IdInci);
                    PRow.set_Value(PRow.Fields.FindField("CAPA"), elementoIncidencia.Capa);
                    PRow.set_Value(PRow.Fields.FindField("ID_ELEM"), elementoIncidencia.IdElem);
                    // Store writes the row into the edit session. Inside a session the user
                    // opened, it stays pending until that session is saved.
                    PRow.Store();

                    // The operation must be closed before StopEditing, because a session cannot be
                    // stopped while an operation is still open.
                    WkspcEdit.StopEditOperation();

                    if (AbroEdicion )
                    {
                        // Passing true saves the edits to the geodatabase. A session that was
                        // already open is left running, and saving it is left to its owner.
                        WkspcEdit.StopEditing(true);
                    }//end-if
                }//end-if

            }
            catch (Exception ex)
            {
                // The log line is the current time, a localized message from the IdiomaBD
                // resources, the exception text and a second localized message naming the action.
                RenmeVel.Log.Logger.EscribirLog(System.DateTime.Now + "  -  " +
                    RenmeVel.Utilidades.IdiomaBD.RM.GetString("errorBD") +
                     ex.Message + RenmeVel.Utilidades.IdiomaBD.RM.GetString("asociarEle"));
                // Edicion.Deshacer receives the workspace, the flag saying whether this call
                // opened the session, and the cursor field by reference.
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                // Only the message survives. The original exception type and stack trace are not
                // attached, so callers see ArgumentException for every failure.
                throw new ArgumentException(ex.Message);
            }//end-catch
        }//end-method
        #endregion INSERT

        #region DELETE

        /// <summary>
        /// Deletes by OBJECTID, so the link must have been read from the table first; an unknown ID
        /// deletes nothing.
        /// </summary>
        public void Borrar(ElementoIncidencia elementoIncidencia)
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
                    // ObjectId is numeric, so the clause is a plain comparison such as OBJECTID =
                    // 17 with no quoting.
                    PQueryFilter.WhereClause = "OBJECTID" + " = " + elementoIncidencia.ObjectId;

                    // An update cursor lets Delete act on the row the cursor is on. Because
                    // OBJECTID is unique, at most one row matches.
                    PCursor = PTable.Update(PQueryFilter, false);
                    PRow = PCursor.NextRow();

                    if (PRow != null)
                    {
                        PRow.Delete();

                    }//end-if
                    // The cursor is released before the operation closes, and the catch path hands
                    // the same field to Deshacer.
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
                    RenmeVel.Utilidades.IdiomaBD.RM.GetString("errorBD2") +
                     ex.Message + RenmeVel.Utilidades.IdiomaBD.RM.GetString("desasociarEle"));
                Edicion.Deshacer(WkspcEdit, AbroEdicion, ref PCursor);
                throw new ArgumentException(ex.Message);
            }//end-catch
        }//end-method
        #endregion DELETE

        #region Querys

        /// <summary>
        /// Devuelve una lista con todos los elementos incidencia.
        /// </summary>
        /// <param name="filtro"></param>
        /// <returns>La lista con los distintos elementos</returns>
        public Collection<ElementoIncidencia> Recuperar(string filtro)
        {
            // Stays null when the table is missing, so callers must handle a null result as well
            // as an empty one.
            Collection<ElementoIncidencia> listaElementosIncidencias = null;

            try
            {
                if (PTable != null)
                {
                    listaElementosIncidencias = new Collection<ElementoIncidencia>();

                    // The caller's text becomes the where clause unchanged, so it must be valid
                    // SQL for this table's columns. An empty filter matches every row.
                    PQueryFilter = new QueryFilterClass()
                    {
                        WhereClause = filtro
                    };

                    // With recycling false, each NextRow returns its own row object. The values
                    // are copied into a new ElementoIncidencia anyway.
                    PCursor = PTable.Search(PQueryFilter, false);
                    PRow = PCursor.NextRow();

                    while (PRow != null)
                    {
                        ElementoIncidencia elementoIncidencia = new ElementoIncidencia();
                        
                        // The ID columns are turned into text and parsed with the invariant
                        // culture. A null value gives an empty string, int.Parse throws, and the
                        // whole query fails with ArgumentException.
                        elementoIncidencia.ObjectId = int.Parse(PRow.get_Value(PRow.Fields.FindField("OBJECTID")).ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        elementoIncidencia.IdInci = int.Parse(PRow.get_Value(PRow.Fields.FindField("ID_INCI")).ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        // A null CAPA becomes an empty string, because DBNull converts to "".
                        elementoIncidencia.Capa = PRow.get_Value(PRow.Fields.FindField("CAPA")).ToString();
                        // ID_ELEM is held as a double and converted with the invariant culture.
                        elementoIncidencia.IdElem = Convert.ToDouble(PRow.get_Value(PRow.Fields.FindField("ID_ELEM")), System.Globalization.CultureInfo.InvariantCulture);

                        listaElementosIncidencias.Add(elementoIncidencia);
                        
                        // The loop ends when NextRow returns null after the last matching row.
                        PRow = PCursor.NextRow();
                    }//end-while

                    // The cursor is released only after every row is read. On failure the catch
                    // block releases it instead.
                    Edicion.LiberarCursor(ref PCursor);
                }//end-if

                return listaElementosIncidencias;
            }
            catch (Exception ex)
            {
                RenmeVel.Log.Logger.EscribirLog(System.DateTime.Now + "  -  " +
                    RenmeVel.Utilidades.IdiomaBD.RM.GetString("errorBD3") +
                     ex.Message + RenmeVel.Utilidades.IdiomaBD.RM.GetString("consultar"));
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);
            }//end-catch
        }//end-method

        /// <summary>
        /// Devuelve un <code>ElementoIncidencia</code> encontrado por su ID.
        /// </summary>
        /// <param name="codigo"></param>
        /// <returns>El <code>ElementoIncidencia</code>.</returns>
        public ElementoIncidencia Recuperar(int codigo)
        {
            try
            {
                // Created before the table check so that a non-null object is always returned.
                // With no matching OBJECTID, its properties keep the defaults of
                // ElementoIncidencia.
                ElementoIncidencia elementoIncidencia = new ElementoIncidencia();
                if (PTable != null)
                {
                    PQueryFilter = new QueryFilterClass()
                    {
                        WhereClause = "OBJECTID" + " = " + codigo
                    };

                    // Any row NextRow returns after the first is ignored, though OBJECTID should
                    // match at most one row.
                    PCursor = PTable.Search(PQueryFilter, false);
                    PRow = PCursor.NextRow();

                    if (PRow != null)
                    {

                        elementoIncidencia.ObjectId = int.Parse(PRow.get_Value(PRow.Fields.FindField("OBJECTID")).ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        elementoIncidencia.IdInci = int.Parse(PRow.get_Value(PRow.Fields.FindField("ID_INCI")).ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        elementoIncidencia.Capa = PRow.get_Value(PRow.Fields.FindField("CAPA")).ToString();
                        elementoIncidencia.IdElem = Convert.ToDouble(PRow.get_Value(PRow.Fields.FindField("ID_ELEM")), System.Globalization.CultureInfo.InvariantCulture);


                    }//end-if

                    Edicion.LiberarCursor(ref PCursor);


                }//end-if

                // The caller cannot tell "not found" from a real row except by checking the
                // properties against their defaults.
                return elementoIncidencia;
            }
            catch (Exception ex)
            {
                RenmeVel.Log.Logger.EscribirLog(System.DateTime.Now + "  -  " +
                    RenmeVel.Utilidades.IdiomaBD.RM.GetString("errorBD3") +
                     ex.Message + RenmeVel.Utilidades.IdiomaBD.RM.GetString("consultar"));
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);
            }//end-catch
        }//end-method

        /// <summary> 
        /// Devuelve la lista de <code>ElementosIncidencias</code> pertenecientes a la capa y id de elemento
        /// proporcionados.
        /// </summary>
        /// <param name="capa">La capa de los <code>ElementosIncidencias</code>.</param>
        /// <param name="idElem">El id de elemento de los <code>ElementosIncidencias</code>.</param>
        /// <returns>La lista de <code>ElementosIncidencias</code> pertenecientes
        /// a la capa y id de elemento proporcionados.</returns>
        public Collection<ElementoIncidencia> ObtenerPorElemento(String capa, double idElem)
        {
            Collection<ElementoIncidencia> oListaElementos = null;
            try
            {
                if (PTable != null)
                {
                    oListaElementos = new Collection<ElementoIncidencia>();

                    // A null capa is treated as empty and single quotes are doubled. idElem is
                    // formatted with the invariant culture, so capa A'B and idElem 12.5 give CAPA
                    // = 'A''B' AND ID_ELEM = 12.5 even where the current culture writes 12,5.
                    PQueryFilter = new QueryFilterClass
                    {
                        WhereClause = "CAPA = '" + (capa ?? string.Empty).Replace("'", "''") + "' AND ID_ELEM = " + idElem.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    };

                    // Every row for that layer and element is returned, one ElementoIncidencia per
                    // matching row.
                    PCursor = PTable.Search(PQueryFilter, false);
                    PRow = PCursor.NextRow();

                    while (PRow != null)
                    {
                        ElementoIncidencia elementoIncidencia = new ElementoIncidencia();

                        elementoIncidencia.ObjectId = int.Parse(PRow.get_Value(PRow.Fields.FindField("OBJECTID")).ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        elementoIncidencia.IdInci = int.Parse(PRow.get_Value(PRow.Fields.FindField("ID_INCI")).ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        elementoIncidencia.Capa = PRow.get_Value(PRow.Fields.FindField("CAPA")).ToString();
                        elementoIncidencia.IdElem = Convert.ToDouble(PRow.get_Value(PRow.Fields.FindField("ID_ELEM")), System.Globalization.CultureInfo.InvariantCulture);


                        oListaElementos.Add(elementoIncidencia);
                        PRow = PCursor.NextRow();
                    }//end-while

                    Edicion.LiberarCursor(ref PCursor);
                }//end-if

                return oListaElementos;
            }//end-try

            catch (Exception ex)
            {
                RenmeVel.Log.Logger.EscribirLog(System.DateTime.Now + "  -  " +
                    RenmeVel.Utilidades.IdiomaBD.RM.GetString("errorBD4") +
                     ex.Message + RenmeVel.Utilidades.IdiomaBD.RM.GetString("consultarIn"));
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);
            }//end-catch
        }//end-method

        /// <summary>
        /// Devuelve la lista de <code>ElementosIncidencias</code> pertenecientes a la incidencia con
        /// ID proporcionado.
        /// </summary>
        /// <param name="idInci">El código de incidencia al que están relacionados los <code>ElementosIncidencias</code> .</param>
        /// <returns>La lista de <code>ElementosIncidencias</code> pertenecientes a la incidencia.</returns>
        public Collection<ElementoIncidencia> ObtenerPorIncidencia(int idInci)
        {
            Collection<ElementoIncidencia> listaElementosIncidencia = null;

            try
            {
                if (PTable != null)
                {
                    listaElementosIncidencia = new Collection<ElementoIncidencia>();

                    // idInci is an int, so the clause is a numeric comparison such as ID_INCI = 7.
                    PQueryFilter = new QueryFilterClass()
                    {
                        WhereClause = "ID_INCI" + " = " + idInci
                    };

                    // Each incidence can have many rows, so the loop collects all of them in the
                    // order the cursor returns them.
                    PCursor = PTable.Search(PQueryFilter, false);
                    PRow = PCursor.NextRow();

                    while (PRow != null)
                    {
                        ElementoIncidencia elementoIncidencia = new ElementoIncidencia();

                        elementoIncidencia.ObjectId = int.Parse(PRow.get_Value(PRow.Fields.FindField("OBJECTID")).ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        elementoIncidencia.IdInci = int.Parse(PRow.get_Value(PRow.Fields.FindField("ID_INCI")).ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        elementoIncidencia.Capa = PRow.get_Value(PRow.Fields.FindField("CAPA")).ToString();
                        elementoIncidencia.IdElem = Convert.ToDouble(PRow.get_Value(PRow.Fields.FindField("ID_ELEM")), System.Globalization.CultureInfo.InvariantCulture);


                        listaElementosIncidencia.Add(elementoIncidencia);

                        PRow = PCursor.NextRow();
                    }//end-while

                    Edicion.LiberarCursor(ref PCursor);
                }//end-if

                // An empty collection means no rows matched, while null means the table handle is
                // missing.
                return listaElementosIncidencia;
            }
            catch (Exception ex)
            {
                RenmeVel.Log.Logger.EscribirLog(System.DateTime.Now + "  -  " +
                    RenmeVel.Utilidades.IdiomaBD.RM.GetString("errorBD3") +
                     ex.Message + RenmeVel.Utilidades.IdiomaBD.RM.GetString("consultar"));
                // The cursor is released even when reading a row fails, and then the error is
                // rethrown.
                Edicion.LiberarCursor(ref PCursor);
                throw new ArgumentException(ex.Message);
            }//end-catch
        }//end-method 

        #endregion Querys

        #endregion Metodos
    }//end-class

}//end-namespace
