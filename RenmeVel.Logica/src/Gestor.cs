/*
 * Static facades give the add-in create, read, update, delete and query operations for several
 * kinds of record: SumiGest, TipoSumiGest, Incidencia, ElementoSumiGest, Expediente, TipoRed,
 * Estado and ElementoIncidencia. Each call builds a matching RenmeVel.DAO object from the
 * IMxDocument passed in, forwards its arguments, and returns the DAO's result unchanged, so
 * control runs from caller to facade to a new DAO and back. The facades have no fields, so they
 * impose no order of calls. Batch operations reuse a single DAO inside a TransactionScope, so that
 * work enlisted in the ambient transaction commits only if every item succeeds. Every class also
 * has an ExisteConexion method that turns the DAO's DevolverPTable result into a boolean.
 */
using RenmeVel.Negocio;
using System.Collections.ObjectModel;
using ESRI.ArcGIS.ArcMapUI;
using System.Transactions;

namespace RenmeVel.Logica
{
    /// <summary>
    /// Business facade over RenmeVel.DAO.SumiGestores. Each call builds a fresh data object from
    /// the map document, so no state is kept between calls and every method needs a valid pMXDoc.
    /// </summary>
    public static class SumiGestores
    {
        /// <summary>
        /// Returns true exactly when the DAO built from pMXDoc gives a non-null result from
        /// DevolverPTable, so a missing table reads as false. An exception from the DAO constructor
        /// is not caught here and still reaches the caller.
        /// </summary>
        public static bool ExisteConexion(IMxDocument pMXDoc)
        {
            RenmeVel.DAO.SumiGestores sumiGestsDAL = new RenmeVel.DAO.SumiGestores(pMXDoc);
            if (sumiGestsDAL.DevolverPTable() != null)
                return true;
            else
                return false;
           
        }

        /// <summary>
        /// Returns the object produced by the DAO's Insertar, which need not be the instance passed
        /// in. Callers that need the stored state should keep the return value rather than their
        /// argument.
        /// </summary>
        public static SumiGest Insertar(SumiGest sumigest, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.SumiGestores sumiGestsDAL = new RenmeVel.DAO.SumiGestores(pMXDoc);
            return sumiGestsDAL.Insertar(sumigest);
        }

        /// <summary>
        /// Has no return value, so a failed update can only show up as an exception raised by the
        /// DAO.
        /// </summary>
        public static void Actualizar(SumiGest sumigest, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.SumiGestores sumiGestsDAL = new RenmeVel.DAO.SumiGestores(pMXDoc);
            sumiGestsDAL.Actualizar(sumigest);
        }

        /// <summary>
        /// A single delete runs outside any TransactionScope opened here, so it depends only on the
        /// DAO's own handling.
        /// </summary>
        public static void Borrar(SumiGest sumigest, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.SumiGestores sumiGestsDAL = new RenmeVel.DAO.SumiGestores(pMXDoc);
            sumiGestsDAL.Borrar(sumigest);
        }

        /// <summary>
        /// Deletes a sequence as one unit, unlike calling the single Borrar repeatedly, which would
        /// give each item its own DAO and no shared scope.
        /// </summary>
        public static void Borrar(System.Collections.Generic.IEnumerable<SumiGest> sumigestores, IMxDocument pMXDoc)
        {
            // The scope creates or joins the ambient transaction. If any Borrar throws, Complete
            // is skipped, and disposing the scope at the closing brace rolls back the enlisted
            // work.
            using (TransactionScope tran = new TransactionScope())
            {
                // One DAO serves the whole batch. It is created inside the scope, so it is
                // constructed while the ambient transaction is current.
                RenmeVel.DAO.SumiGestores sumiGestsDAL = new RenmeVel.DAO.SumiGestores(pMXDoc);
                // An empty sequence skips the loop, and Complete then commits nothing. A null
                // sequence throws NullReferenceException before any delete. A duplicate item is
                // passed to the DAO twice.
                foreach (SumiGest sumigest in sumigestores)
                {
                    sumiGestsDAL.Borrar(sumigest);
                }

                // This line is reached only after every item has been deleted without an
                // exception. Without it, disposing the scope would roll back even a fully
                // successful batch.
                tran.Complete();
            }
        }

        /// <summary>
        /// The filter string is forwarded untouched. Its syntax, and what an empty or null filter
        /// returns, are decided by the DAO.
        /// </summary>
        public static Collection<SumiGest> Recuperar(string filtro, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.SumiGestores sumiGestsDAL = new RenmeVel.DAO.SumiGestores(pMXDoc);
            Collection<SumiGest> sumiGestores = sumiGestsDAL.Recuperar(filtro);
            return sumiGestores;
        }

        /// <summary>
        /// Looks up a single record by its integer id. The result for an id that does not exist is
        /// whatever the DAO returns.
        /// </summary>
        public static SumiGest Recuperar(int idSumiGest, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.SumiGestores sumiGestsDAL = new RenmeVel.DAO.SumiGestores(pMXDoc);
            SumiGest sumigest = sumiGestsDAL.Recuperar(idSumiGest);
            return sumigest;
        }

	}

    /// <summary>
    /// Facade over RenmeVel.DAO.TiposSumiGests, following the same one-data-object-per-call pattern
    /// as SumiGestores.
    /// </summary>
    public static class TipoSumiGests
    {
        /// <summary>
        /// The same check as SumiGestores.ExisteConexion, made against the TiposSumiGests table
        /// object.
        /// </summary>
        public static bool ExisteConexion(IMxDocument pMXDoc)
        {
            RenmeVel.DAO.TiposSumiGests tipoSumiGestsDAL = new RenmeVel.DAO.TiposSumiGests(pMXDoc);
            if (tipoSumiGestsDAL.DevolverPTable() != null)
                return true;
            else
                return false;

        }

        /// <summary>
        /// Unlike SumiGestores.Insertar this returns nothing, so any state the DAO sets while
        /// inserting is seen only through the argument object, if at all.
        /// </summary>
        public static void Insertar(TipoSumiGest tipoSumiGest, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.TiposSumiGests tipoSumiGestsDAL = new RenmeVel.DAO.TiposSumiGests(pMXDoc);
            tipoSumiGestsDAL.Insertar(tipoSumiGest);
        }

        public static void Actualizar(TipoSumiGest tipoSumiGest, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.TiposSumiGests tipoSumiGestsDAL = new RenmeVel.DAO.TiposSumiGests(pMXDoc);
            tipoSumiGestsDAL.Actualizar(tipoSumiGest);
        }

        public static void Borrar(TipoSumiGest tipoSumiGest, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.TiposSumiGests tipoSumiGestsDAL = new RenmeVel.DAO.TiposSumiGests(pMXDoc);
            tipoSumiGestsDAL.Borrar(tipoSumiGest);
        }

        /// <summary>
        /// An all-or-nothing batch delete, built the same way as SumiGestores.Borrar over a
        /// sequence.
        /// </summary>
        public static void Borrar(System.Collections.Generic.IEnumerable<TipoSumiGest> tiposSumiGests, IMxDocument pMXDoc)
        {
            // An exception from any item leaves the scope uncompleted, so enlisted deletes are
            // rolled back when it is disposed.
            using (TransactionScope tran = new TransactionScope())
            {
                RenmeVel.DAO.TiposSumiGests tipoSumiGestsDAL = new RenmeVel.DAO.TiposSumiGests(pMXDoc);
                foreach (TipoSumiGest tipoSumiGest in tiposSumiGests)
                {
                    tipoSumiGestsDAL.Borrar(tipoSumiGest);
                }

                // Commits only after the loop has finished; an empty sequence commits nothing.
                tran.Complete();
            }
        }

        public static Collection<TipoSumiGest> Recuperar(string filtro, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.TiposSumiGests tipoSumiGestsDAL = new RenmeVel.DAO.TiposSumiGests(pMXDoc);
            Collection<TipoSumiGest> tiposSumiGests = tipoSumiGestsDAL.Recuperar(filtro);
            return tiposSumiGests;
        }

        /// <summary>
        /// The DAO resolves idTipo to a single TipoSumiGest; a missing id is handled by the DAO.
        /// </summary>
        public static TipoSumiGest Recuperar(int idTipo, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.TiposSumiGests tipoSumiGestsDAL = new RenmeVel.DAO.TiposSumiGests(pMXDoc);
            TipoSumiGest tipoSumiGest = tipoSumiGestsDAL.Recuperar(idTipo);
            return tipoSumiGest;
        }

    }

    /// <summary>
    /// Facade over RenmeVel.DAO.Incidencias; each method opens its own data object from the map
    /// document.
    /// </summary>
    public static class Incidencias
    {
        /// <summary>
        /// True when DevolverPTable on a fresh Incidencias DAO is non-null, and false otherwise.
        /// </summary>
        public static bool ExisteConexion(IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Incidencias incidenciasDAL = new RenmeVel.DAO.Incidencias(pMXDoc);
            if (incidenciasDAL.DevolverPTable() != null)
                return true;
            else
                return false;

        }

        /// <summary>
        /// Returns the DAO's Incidencia rather than the argument. Callers should use the returned
        /// object after inserting.
        /// </summary>
        public static Incidencia Insertar(Incidencia incidencia, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Incidencias incidenciasDAL = new RenmeVel.DAO.Incidencias(pMXDoc);
            return incidenciasDAL.Insertar(incidencia);
        }

        public static void Actualizar(Incidencia incidencia, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Incidencias incidenciasDAL = new RenmeVel.DAO.Incidencias(pMXDoc);
            incidenciasDAL.Actualizar(incidencia);
        }

        public static void Borrar(Incidencia incidencia, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Incidencias incidenciasDAL = new RenmeVel.DAO.Incidencias(pMXDoc);
            incidenciasDAL.Borrar(incidencia);
        }

        /// <summary>
        /// Deletes a sequence of incidents as one unit, with one shared DAO inside a
        /// TransactionScope.
        /// </summary>
        public static void Borrar(System.Collections.Generic.IEnumerable<Incidencia> incidencias, IMxDocument pMXDoc)
        {
            using (TransactionScope tran = new TransactionScope())
            {
                // Because the DAO is built inside the scope, a constructor failure also leaves
                // Complete uncalled.
                RenmeVel.DAO.Incidencias incidenciasDAL = new RenmeVel.DAO.Incidencias(pMXDoc);
                foreach (Incidencia incidencia in incidencias)
                {
                    incidenciasDAL.Borrar(incidencia);
                }

                // Skipped when any delete throws, which rolls back the enlisted work.
                tran.Complete();
            }
        }

        public static Collection<Incidencia> Recuperar(string filtro, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Incidencias incidenciasDAL = new RenmeVel.DAO.Incidencias(pMXDoc);
            Collection<Incidencia> incidencias = incidenciasDAL.Recuperar(filtro);
            return incidencias;
        }

        /// <summary>
        /// Looks up an incident by idInci; the DAO decides what a missing id yields.
        /// </summary>
        public static Incidencia Recuperar(int idInci, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Incidencias incidenciasDAL = new RenmeVel.DAO.Incidencias(pMXDoc);
            Incidencia incidencia = incidenciasDAL.Recuperar(idInci);
            return incidencia;
        }

    }

    /// <summary>
    /// Facade over RenmeVel.DAO.ElementosSumiGestores. Unlike the classes above, it has no
    /// Actualizar, so its records are only inserted, deleted and queried, and inserts can also be
    /// batched.
    /// </summary>
    public static class ElementosSumiGestores
    {
        public static bool ExisteConexion(IMxDocument pMXDoc)
        {
            RenmeVel.DAO.ElementosSumiGestores elementosSumiGestoresDAL = new RenmeVel.DAO.ElementosSumiGestores(pMXDoc);
            if (elementosSumiGestoresDAL.DevolverPTable() != null)
                return true;
            else
                return false;

        }

        /// <summary>
        /// A single insert with its own DAO and no scope opened here.
        /// </summary>
        public static void Insertar(ElementoSumiGest elementoSumiGest, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.ElementosSumiGestores elementosSumiGestoresDAL = new RenmeVel.DAO.ElementosSumiGestores(pMXDoc);
            elementosSumiGestoresDAL.Insertar(elementoSumiGest);
        }

        /// <summary>
        /// A batch insert built like the batch deletes: one DAO, one TransactionScope, and Complete
        /// only after every item has been inserted.
        /// </summary>
        public static void Insertar(System.Collections.Generic.IEnumerable<ElementoSumiGest> elementosSumiGestores, IMxDocument pMXDoc)
        {
            using (TransactionScope tran = new TransactionScope())
            {
                RenmeVel.DAO.ElementosSumiGestores elementosSumiGestoresDAL = new RenmeVel.DAO.ElementosSumiGestores(pMXDoc);
                // An empty sequence commits nothing, a null sequence throws before any insert, and
                // duplicates are inserted once per occurrence as far as this loop goes.
                foreach (ElementoSumiGest elementoSumiGest in elementosSumiGestores)
                {
                    elementosSumiGestoresDAL.Insertar(elementoSumiGest);
                }

                // Skipped if any Insertar throws, so enlisted inserts from earlier items are
                // rolled back.
                tran.Complete();
            }
        }

        public static void Borrar(ElementoSumiGest elementoSumiGest, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.ElementosSumiGestores elementosSumiGestoresDAL = new RenmeVel.DAO.ElementosSumiGestores(pMXDoc);
            elementosSumiGestoresDAL.Borrar(elementoSumiGest);
        }

        /// <summary>
        /// Deletes a sequence of ElementoSumiGest records under one scope and one DAO.
        /// </summary>
        public static void Borrar(System.Collections.Generic.IEnumerable<ElementoSumiGest> elementosSumiGestores, IMxDocument pMXDoc)
        {
            using (TransactionScope tran = new TransactionScope())
            {
                RenmeVel.DAO.ElementosSumiGestores elementosSumiGestoresDAL = new RenmeVel.DAO.ElementosSumiGestores(pMXDoc);
                foreach (ElementoSumiGest elementoSumiGest in elementosSumiGestores)
                {
                    elementosSumiGestoresDAL.Borrar(elementoSumiGest);
                }

                tran.Complete();
            }
        }

        /// <summary>
        /// The filter is forwarded unchanged to the DAO's Recuperar.
        /// </summary>
        public static Collection<ElementoSumiGest> Recuperar(string filtro, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.ElementosSumiGestores elementosSumiGestoresDAL = new RenmeVel.DAO.ElementosSumiGestores(pMXDoc);
            Collection<ElementoSumiGest> elementosSumiGestores = elementosSumiGestoresDAL.Recuperar(filtro);
            return elementosSumiGestores;
        }

        /// <summary>
        /// Looks up a single record by objectId, forwarded as given.
        /// </summary>
        public static ElementoSumiGest Recuperar(int objectId, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.ElementosSumiGestores elementosSumiGestoresDAL = new RenmeVel.DAO.ElementosSumiGestores(pMXDoc);
            ElementoSumiGest elementoSumiGest = elementosSumiGestoresDAL.Recuperar(objectId);
            return elementoSumiGest;
        }

        /// <summary>
        /// Forwards to the DAO's ObtenerPorElemento, the method name differing from this one.
        /// idElem is a double, so a whole-number id such as 42 travels as 42.0 together with the
        /// capa string.
        /// </summary>
        public static Collection<ElementoSumiGest> RecuperarPorElemento(string capa, double idElem, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.ElementosSumiGestores elementosSumiGestoresDAL = new RenmeVel.DAO.ElementosSumiGestores(pMXDoc);
            Collection<ElementoSumiGest> elementosSumiGestores = elementosSumiGestoresDAL.ObtenerPorElemento(capa, idElem);
            return elementosSumiGestores;
        }

        /// <summary>
        /// Forwards idSumiGest to the DAO's ObtenerPorSumiGest and returns its collection as is.
        /// </summary>
        public static Collection<ElementoSumiGest> RecuperarPorSumiGest(int idSumiGest, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.ElementosSumiGestores elementosSumiGestoresDAL = new RenmeVel.DAO.ElementosSumiGestores(pMXDoc);
            Collection<ElementoSumiGest> elementosSumiGestores = elementosSumiGestoresDAL.ObtenerPorSumiGest(idSumiGest);
            return elementosSumiGestores;
        }

    }

    /// <summary>
    /// Facade over RenmeVel.DAO.Expedientes. Case files are also looked up by their code, not only
    /// by filter.
    /// </summary>
    public static class Expedientes
    {
        /// <summary>
        /// True only when the Expedientes DAO gives a non-null table from DevolverPTable.
        /// </summary>
        public static bool ExisteConexion(IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Expedientes expedientesDAL = new RenmeVel.DAO.Expedientes(pMXDoc);
            if (expedientesDAL.DevolverPTable() != null)
                return true;
            else
                return false;

        }

        /// <summary>
        /// Returns the DAO's Expediente, which callers should prefer over their argument after
        /// inserting.
        /// </summary>
        public static Expediente Insertar(Expediente expediente, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Expedientes expedientesDAL = new RenmeVel.DAO.Expedientes(pMXDoc);
            return expedientesDAL.Insertar(expediente);
        }

        public static void Actualizar(Expediente expediente, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Expedientes expedientesDAL = new RenmeVel.DAO.Expedientes(pMXDoc);
            expedientesDAL.Actualizar(expediente);
        }

        public static void Borrar(Expediente expediente, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Expedientes expedientesDAL = new RenmeVel.DAO.Expedientes(pMXDoc);
            expedientesDAL.Borrar(expediente);
        }

        /// <summary>
        /// All-or-nothing batch delete of Expediente records, with one DAO reused inside a
        /// TransactionScope.
        /// </summary>
        public static void Borrar(System.Collections.Generic.IEnumerable<Expediente> expedientes, IMxDocument pMXDoc)
        {
            using (TransactionScope tran = new TransactionScope())
            {
                RenmeVel.DAO.Expedientes expedientesDAL = new RenmeVel.DAO.Expedientes(pMXDoc);
                foreach (Expediente expediente in expedientes)
                {
                    expedientesDAL.Borrar(expediente);
                }

                // Reached only when every Borrar has returned normally.
                tran.Complete();
            }
        }

        /// <summary>
        /// Forwards the filter to the DAO unchanged; parsing and empty-filter behaviour belong to
        /// the DAO.
        /// </summary>
        public static Collection<Expediente> Recuperar(string filtro, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Expedientes expedientesDAL = new RenmeVel.DAO.Expedientes(pMXDoc);
            Collection<Expediente> expedientes = expedientesDAL.Recuperar(filtro);
            return expedientes;
        }

        /// <summary>
        /// Looks up a record by its code string instead of by a numeric id. The match rules, such
        /// as case or whitespace, are the DAO's.
        /// </summary>
        public static Expediente RecuperarPorCodigo(string codigoExpediente, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Expedientes expedientesDAL = new RenmeVel.DAO.Expedientes(pMXDoc);
            Expediente expediente = expedientesDAL.RecuperarPorCodigo(codigoExpediente);
            return expediente;
        }


        /// <summary>
        /// Returns the DAO's answer unchanged. A check here followed by a call to Insertar uses two
        /// separate DAO instances and two separate calls.
        /// </summary>
        public static bool ExisteCodigoExpediente(string codigoExpediente, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Expedientes expedientesDAL = new RenmeVel.DAO.Expedientes(pMXDoc);
            bool r = expedientesDAL.ExisteCodigoExpediente(codigoExpediente);
            return r;
        }
    }

    /// <summary>
    /// Facade over RenmeVel.DAO.TiposRedes, following the same per-call pattern.
    /// </summary>
    public static class TiposRedes
    {
        /// <summary>
        /// True when a fresh TiposRedes DAO yields a non-null table, and false otherwise.
        /// </summary>
        public static bool ExisteConexion(IMxDocument pMXDoc)
        {
            RenmeVel.DAO.TiposRedes tipoRedesDAL = new RenmeVel.DAO.TiposRedes(pMXDoc);
            if (tipoRedesDAL.DevolverPTable() != null)
                return true;
            else
                return false;

        }

        /// <summary>
        /// Returns nothing, like the other lookup-table inserts, and relies on the DAO to raise
        /// errors.
        /// </summary>
        public static void Insertar(TipoRed tipoRed, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.TiposRedes tipoRedesDAL = new RenmeVel.DAO.TiposRedes(pMXDoc);
            tipoRedesDAL.Insertar(tipoRed);
        }

        public static void Actualizar(TipoRed tipoRed, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.TiposRedes tipoRedesDAL = new RenmeVel.DAO.TiposRedes(pMXDoc);
            tipoRedesDAL.Actualizar(tipoRed);
        }

        public static void Borrar(TipoRed tipoRed, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.TiposRedes tipoRedesDAL = new RenmeVel.DAO.TiposRedes(pMXDoc);
            tipoRedesDAL.Borrar(tipoRed);
        }

        /// <summary>
        /// Batch delete under one TransactionScope with a single shared DAO.
        /// </summary>
        public static void Borrar(System.Collections.Generic.IEnumerable<TipoRed> tiposRedes, IMxDocument pMXDoc)
        {
            using (TransactionScope tran = new TransactionScope())
            {
                RenmeVel.DAO.TiposRedes tipoRedesDAL = new RenmeVel.DAO.TiposRedes(pMXDoc);
                foreach (TipoRed tipoRed in tiposRedes)
                {
                    tipoRedesDAL.Borrar(tipoRed);
                }

                // Not reached if any delete throws, so the enlisted deletes are rolled back.
                tran.Complete();
            }
        }

        public static Collection<TipoRed> Recuperar(string filtro, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.TiposRedes tipoRedesDAL = new RenmeVel.DAO.TiposRedes(pMXDoc);
            Collection<TipoRed> tiposRedes = tipoRedesDAL.Recuperar(filtro);
            return tiposRedes;
        }

        /// <summary>
        /// Looks up a network type by idTipo through the DAO.
        /// </summary>
        public static TipoRed Recuperar(int idTipo, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.TiposRedes tipoRedesDAL = new RenmeVel.DAO.TiposRedes(pMXDoc);
            TipoRed tipoRed = tipoRedesDAL.Recuperar(idTipo);
            return tipoRed;
        }

    }

    /// <summary>
    /// Facade over RenmeVel.DAO.Estados, following the same per-call pattern.
    /// </summary>
    public static class Estados
    {
        /// <summary>
        /// True when a fresh Estados DAO yields a non-null table from DevolverPTable.
        /// </summary>
        public static bool ExisteConexion(IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Estados estadosDAL = new RenmeVel.DAO.Estados(pMXDoc);
            if (estadosDAL.DevolverPTable() != null)
                return true;
            else
                return false;

        }

        public static void Insertar(Estado estado, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Estados estadosDAL = new RenmeVel.DAO.Estados(pMXDoc);
            estadosDAL.Insertar(estado);
        }

        public static void Actualizar(Estado estado, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Estados estadosDAL = new RenmeVel.DAO.Estados(pMXDoc);
            estadosDAL.Actualizar(estado);
        }

        public static void Borrar(Estado estado, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Estados estadosDAL = new RenmeVel.DAO.Estados(pMXDoc);
            estadosDAL.Borrar(estado);
        }

        /// <summary>
        /// Batch delete under one TransactionScope with a shared Estados DAO.
        /// </summary>
        public static void Borrar(System.Collections.Generic.IEnumerable<Estado> estados, IMxDocument pMXDoc)
        {
            using (TransactionScope tran = new TransactionScope())
            {
                RenmeVel.DAO.Estados estadosDAL = new RenmeVel.DAO.Estados(pMXDoc);
                foreach (Estado estado in estados)
                {
                    estadosDAL.Borrar(estado);
                }

                // Marks the batch as complete only after every delete has succeeded.
                tran.Complete();
            }
        }

        public static Collection<Estado> Recuperar(string filtro, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Estados estadosDAL = new RenmeVel.DAO.Estados(pMXDoc);
            Collection<Estado> estados = estadosDAL.Recuperar(filtro);
            return estados;
        }

        /// <summary>
        /// Looks up a state by idEstado; a missing id yields whatever the DAO returns.
        /// </summary>
        public static Estado Recuperar(int idEstado, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.Estados estadosDAL = new RenmeVel.DAO.Estados(pMXDoc);
            Estado estado = estadosDAL.Recuperar(idEstado);
            return estado;
        }

	}

    /// <summary>
    /// Facade over RenmeVel.DAO.ElementosIncidencias, shaped like ElementosSumiGestores: it has no
    /// Actualizar, offers single and batch insert and delete, and has lookups by element and by
    /// incident.
    /// </summary>
    public static class ElementosIncidencias
    {
        public static bool ExisteConexion(IMxDocument pMXDoc)
        {
            RenmeVel.DAO.ElementosIncidencias elementosIncidenciasDAL = new RenmeVel.DAO.ElementosIncidencias(pMXDoc);
            if (elementosIncidenciasDAL.DevolverPTable() != null)
                return true;
            else
                return false;

        }

        public static void Insertar(ElementoIncidencia elementoIncidencia, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.ElementosIncidencias elementosIncidenciasDAL = new RenmeVel.DAO.ElementosIncidencias(pMXDoc);
            elementosIncidenciasDAL.Insertar(elementoIncidencia);
        }

        /// <summary>
        /// A batch insert: one DAO inside one TransactionScope, committed only after every item has
        /// been inserted.
        /// </summary>
        public static void Insertar(System.Collections.Generic.IEnumerable<ElementoIncidencia> elementosIncidencias, IMxDocument pMXDoc)
        {
            using (TransactionScope tran = new TransactionScope())
            {
                RenmeVel.DAO.ElementosIncidencias elementosIncidenciasDAL = new RenmeVel.DAO.ElementosIncidencias(pMXDoc);
                // An empty sequence leaves nothing to commit, and a null sequence throws before
                // the DAO is used.
                foreach (ElementoIncidencia elementosIncidencia in elementosIncidencias)
                {
                    elementosIncidenciasDAL.Insertar(elementosIncidencia);
                }

                // Skipped when any Insertar throws, so the enlisted inserts are rolled back on
                // dispose.
                tran.Complete();
            }
        }

        public static void Borrar(ElementoIncidencia elementoIncidencia, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.ElementosIncidencias elementosIncidenciasDAL = new RenmeVel.DAO.ElementosIncidencias(pMXDoc);
            elementosIncidenciasDAL.Borrar(elementoIncidencia);
        }

        /// <summary>
        /// Batch delete built the same way as the batch insert above.
        /// </summary>
        public static void Borrar(System.Collections.Generic.IEnumerable<ElementoIncidencia> elementosIncidencias, IMxDocument pMXDoc)
        {
            using (TransactionScope tran = new TransactionScope())
            {
                RenmeVel.DAO.ElementosIncidencias elementosIncidenciasDAL = new RenmeVel.DAO.ElementosIncidencias(pMXDoc);
                foreach (ElementoIncidencia elementosIncidencia in elementosIncidencias)
                {
                    elementosIncidenciasDAL.Borrar(elementosIncidencia);
                }

                // Reached only after every delete in the sequence has succeeded.
                tran.Complete();
            }
        }

        public static Collection<ElementoIncidencia> Recuperar(string filtro, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.ElementosIncidencias elementosIncidenciasDAL = new RenmeVel.DAO.ElementosIncidencias(pMXDoc);
            Collection<ElementoIncidencia> elementosIncidencias = elementosIncidenciasDAL.Recuperar(filtro);
            return elementosIncidencias;
        }

        public static ElementoIncidencia Recuperar(int objectId, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.ElementosIncidencias elementosIncidenciasDAL = new RenmeVel.DAO.ElementosIncidencias(pMXDoc);
            ElementoIncidencia elementoIncidencia = elementosIncidenciasDAL.Recuperar(objectId);
            return elementoIncidencia;
        }

        /// <summary>
        /// Forwards to the DAO's ObtenerPorElemento. The double idElem carries an integer id such
        /// as 7 as 7.0.
        /// </summary>
        public static Collection<ElementoIncidencia> RecuperarPorElemento(string capa, double idElem, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.ElementosIncidencias elementosIncidenciasDAL = new RenmeVel.DAO.ElementosIncidencias(pMXDoc);
            Collection<ElementoIncidencia> elementosIncidencias = elementosIncidenciasDAL.ObtenerPorElemento(capa, idElem);
            return elementosIncidencias;
        }

        /// <summary>
        /// Forwards idInci to the DAO's ObtenerPorIncidencia and returns the resulting collection
        /// unchanged.
        /// </summary>
        public static Collection<ElementoIncidencia> RecuperarPorIncidencia(int idInci, IMxDocument pMXDoc)
        {
            RenmeVel.DAO.ElementosIncidencias elementosIncidenciasDAL = new RenmeVel.DAO.ElementosIncidencias(pMXDoc);
            Collection<ElementoIncidencia> elementosIncidencias = elementosIncidenciasDAL.ObtenerPorIncidencia(idInci);
            return elementosIncidencias;
        }

    }
}
