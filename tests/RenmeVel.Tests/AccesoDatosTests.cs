/*
 * Exercises the data-access layer through Logica against an in-memory map document: inserting,
 * updating, reading by id or by filter and deleting rows of each table. It also covers error
 * logging, edit-session rollback, table lookup and configuration loading. Every read and write
 * takes the document, and the table is found from it by name. Ids assigned on insert come from the
 * table or from the current maximum plus one, and an ObjectId set on the inserted object is
 * ignored. Filters are where clauses, and an empty or null filter returns every row.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geodatabase;
using RenmeVel.Negocio;
using Xunit;

namespace RenmeVel.Tests
{
    public class AccesoDatosTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a fresh, empty
        /// document from Documento.Nuevo; the expected ids below depend on that.
        /// </summary>
        private readonly IMxDocument doc = Documento.Nuevo();

        [Fact]
        public void EstadosConObjectIdDeLaTabla()
        {
            Assert.True(Logica.Estados.ExisteConexion(doc));
            // The ObjectId of 7 is discarded and the row gets 1 from the table, as the filter
            // lookup below shows; the next insert gets 2, which the update then targets.
            Logica.Estados.Insertar(new Estado { ObjectId = 7, Descripcion = "Abierta" }, doc);
            Logica.Estados.Insertar(new Estado { Descripcion = "Cerrada" }, doc);
            Logica.Estados.Actualizar(new Estado { ObjectId = 2, Descripcion = "Resuelta" }, doc);

            Assert.Equal("Resuelta", Logica.Estados.Recuperar(2, doc).Descripcion);
            // Recuperar with a string treats it as a where clause and returns the matching rows as
            // objects.
            Assert.Equal(new[] { 1 }, Logica.Estados.Recuperar("DESCRIPCION = 'Abierta'", doc).Select(e => e.ObjectId));

            Logica.Estados.Borrar(new Estado { ObjectId = 1 }, doc);
            Logica.Estados.Borrar(new[] { new Estado { ObjectId = 2 } }, doc);
            // Borrar accepts a single object or a collection and deletes by ObjectId; the empty
            // filter then lists every remaining row, here none.
            Assert.Empty(Logica.Estados.Recuperar("", doc));
        }

        [Fact]
        public void TiposRedesYTiposSumiGests()
        {
            // As with Estados, the given ObjectId 3 is ignored and the row gets 1.
            Logica.TiposRedes.Insertar(new TipoRed { ObjectId = 3, Descripcion = "Agua" }, doc);
            Logica.TiposRedes.Actualizar(new TipoRed { ObjectId = 1, Descripcion = "Gas" }, doc);
            Assert.Equal("Gas", Logica.TiposRedes.Recuperar(1, doc).Descripcion);
            Logica.TiposRedes.Borrar(new[] { new TipoRed { ObjectId = 1 } }, doc);
            // A null filter behaves like an empty one and returns all rows.
            Assert.Empty(Logica.TiposRedes.Recuperar(null, doc));

            Logica.TipoSumiGests.Insertar(new TipoSumiGest { ObjectId = 4, Descripcion = "Suministrador" }, doc);
            Logica.TipoSumiGests.Actualizar(new TipoSumiGest { ObjectId = 1, Descripcion = "Gestor" }, doc);
            Assert.Equal("Gestor", Logica.TipoSumiGests.Recuperar("OBJECTID = 1", doc).Single().Descripcion);
            Logica.TipoSumiGests.Borrar(new TipoSumiGest { ObjectId = 1 }, doc);
            // Reading a deleted id returns an object with unset fields rather than null, unlike
            // the null the filter overload gives when the table is missing.
            Assert.Null(Logica.TipoSumiGests.Recuperar(1, doc).Descripcion);
        }

        [Fact]
        public void SumiGestoresConSiguienteIdMaximoMasUno()
        {
            // IdSumigest is the highest existing id plus one: 1 on the empty table, then 2.
            Assert.Equal(1, Logica.SumiGestores.Insertar(new SumiGest { Nombre = "Primero" }, doc).IdSumigest);
            Assert.Equal(2, Logica.SumiGestores.Insertar(new SumiGest { Nombre = "Segundo" }, doc).IdSumigest);
            Logica.SumiGestores.Borrar(new SumiGest { IdSumigest = 1 }, doc);
            // After id 1 is deleted the maximum is still 2, so this insert gets 3; freed ids are
            // not reused.
            SumiGest tercero = Logica.SumiGestores.Insertar(new SumiGest { Tipo = "Gestor", Nombre = "Tercero", Contacto = "Ana", Telefono = "900", Mail = "a@b.es", Observaciones = "-" }, doc);
            Assert.Equal(3, tercero.IdSumigest);

            tercero.Telefono = "901";
            // Actualizar finds the row by IdSumigest and rewrites every field, and all six are
            // read back below.
            Logica.SumiGestores.Actualizar(tercero, doc);
            SumiGest leido = Logica.SumiGestores.Recuperar(3, doc);
            Assert.Equal(new[] { "Gestor", "Tercero", "Ana", "901", "a@b.es", "-" }, new[] { leido.Tipo, leido.Nombre, leido.Contacto, leido.Telefono, leido.Mail, leido.Observaciones });
            // Results come back in ascending id order, 2 then 3.
            Assert.Equal(new[] { 2, 3 }, Logica.SumiGestores.Recuperar("ID_SUMIGEST > 1", doc).Select(s => s.IdSumigest));

            // Passing the full result of Recuperar to the collection overload of Borrar empties
            // the table.
            Logica.SumiGestores.Borrar(Logica.SumiGestores.Recuperar("", doc), doc);
            Assert.Empty(Logica.SumiGestores.Recuperar("", doc));
        }

        [Fact]
        public void IncidenciasConFechasNulas()
        {
            // IdInci also takes the maximum plus one; the nullable dates must round-trip through
            // the table, time of day included.
            DateTime apertura = new DateTime(2026, 3, 14, 10, 30, 0);
            Incidencia abierta = Logica.Incidencias.Insertar(new Incidencia { TipoRed = "Agua", Descripcion = "Fuga", FApertura = apertura, Estado = "Abierta" }, doc);
            Assert.Equal(1, abierta.IdInci);
            // An incidence with only a description is accepted and gets the next id, 2.
            Assert.Equal(2, Logica.Incidencias.Insertar(new Incidencia { Descripcion = "Otra" }, doc).IdInci);

            Incidencia leida = Logica.Incidencias.Recuperar(1, doc);
            Assert.Equal(apertura, leida.FApertura);
            // A date that was never set reads back as null, not as a default date.
            Assert.Null(leida.FCierre);

            abierta.FCierre = apertura.AddDays(1);
            // Setting FApertura to null on update clears the stored date, so Actualizar writes
            // nulls rather than skipping them.
            abierta.FApertura = null;
            Logica.Incidencias.Actualizar(abierta, doc);
            // Estado still reads 'Abierta' because the update wrote the whole object, unchanged
            // fields included.
            leida = Logica.Incidencias.Recuperar("ESTADO = 'Abierta'", doc).Single();
            Assert.Null(leida.FApertura);
            Assert.Equal(apertura.AddDays(1), leida.FCierre);

            Logica.Incidencias.Borrar(new[] { abierta }, doc);
            Logica.Incidencias.Borrar(new Incidencia { IdInci = 2 }, doc);
            Assert.Empty(Logica.Incidencias.Recuperar("", doc));
        }

        [Fact]
        public void ExpedientesPorCodigoConComilla()
        {
            // The code contains a single quote, which the lookups by code must handle; the
            // near-identical O'Neil-2 shows that the match is on the whole value.
            Logica.Expedientes.Insertar(new Expediente { CodExp = "O'Neil-1", Titulo = "Obra", Proveedor = "Prov" }, doc);
            Assert.True(Logica.Expedientes.ExisteCodigoExpediente("O'Neil-1", doc));
            Assert.False(Logica.Expedientes.ExisteCodigoExpediente("O'Neil-2", doc));
            // A Fecha not given on insert reads back as null.
            Assert.Null(Logica.Expedientes.RecuperarPorCodigo("O'Neil-1", doc).Fecha);

            DateTime fecha = new DateTime(2026, 1, 2);
            // Actualizar on Expediente finds the row by CodExp and writes every field, so the
            // omitted Proveedor reads back below as an empty string rather than keeping "Prov".
            Logica.Expedientes.Actualizar(new Expediente { CodExp = "O'Neil-1", Fecha = fecha, Titulo = "Obra nueva" }, doc);
            Expediente leido = Logica.Expedientes.Recuperar("TITULO LIKE 'Obra%'", doc).Single();
            Assert.Equal(fecha, leido.Fecha);
            Assert.Equal("", leido.Proveedor);

            Logica.Expedientes.Borrar(new[] { leido }, doc);
            // Deleting the object that was read back removes its row, so the code no longer
            // exists.
            Assert.False(Logica.Expedientes.ExisteCodigoExpediente("O'Neil-1", doc));
        }

        [Fact]
        public void EnlacesDeElementosPorElementoYPorPropietario()
        {
            // Link rows tie a layer and an element id (a double, here 10.5) to an owner; one
            // element may belong to several owners, and one owner may have links in several
            // layers.
            Logica.ElementosSumiGestores.Insertar(new[]
            {
                new ElementoSumiGest { IdSumigest = 1, Capa = "Tuberias", IdElem = 10.5 },
                new ElementoSumiGest { IdSumigest = 1, Capa = "Valvulas", IdElem = 10.5 },
                new ElementoSumiGest { IdSumigest = 2, Capa = "Tuberias", IdElem = 10.5 },
            }, doc);
            // RecuperarPorElemento matches both layer and id, so the Valvulas link to 10.5 is left
            // out.
            Assert.Equal(new[] { 1, 2 }, Logica.ElementosSumiGestores.RecuperarPorElemento("Tuberias", 10.5, doc).Select(e => e.IdSumigest));
            Assert.Equal(10.5, Logica.ElementosSumiGestores.RecuperarPorSumiGest(2, doc).Single().IdElem);
            Assert.Equal(new[] { "Tuberias", "Valvulas" }, Logica.ElementosSumiGestores.RecuperarPorSumiGest(1, doc).Select(e => e.Capa));
            // The table assigns the link's ObjectId, so the link is found through a filter before
            // Recuperar by id.
            ElementoSumiGest enlace = Logica.ElementosSumiGestores.Recuperar("CAPA = 'Valvulas'", doc).Single();
            Assert.Equal("Valvulas", Logica.ElementosSumiGestores.Recuperar(enlace.ObjectId, doc).Capa);
            Logica.ElementosSumiGestores.Borrar(enlace, doc);
            // Only the Tuberias link of owner 1 remains at this point; removing it leaves the
            // single link of owner 2.
            Logica.ElementosSumiGestores.Borrar(Logica.ElementosSumiGestores.RecuperarPorSumiGest(1, doc), doc);
            Assert.Equal(new[] { 2 }, Logica.ElementosSumiGestores.Recuperar("", doc).Select(e => e.IdSumigest));

            Logica.ElementosIncidencias.Insertar(new[]
            {
                new ElementoIncidencia { IdInci = 5, Capa = "Tuberias", IdElem = 10 },
                new ElementoIncidencia { IdInci = 6, Capa = "Tuberias", IdElem = 10 },
            }, doc);
            // Single and batch inserts can be mixed, and an integer element id reads back as a
            // double, 10.0 and 11.0.
            Logica.ElementosIncidencias.Insertar(new ElementoIncidencia { IdInci = 5, Capa = "Valvulas", IdElem = 11 }, doc);
            Assert.Equal(new[] { 5, 6 }, Logica.ElementosIncidencias.RecuperarPorElemento("Tuberias", 10, doc).Select(e => e.IdInci));
            Assert.Equal(new[] { 10.0, 11.0 }, Logica.ElementosIncidencias.RecuperarPorIncidencia(5, doc).Select(e => e.IdElem));
            ElementoIncidencia otro = Logica.ElementosIncidencias.Recuperar("ID_INCI = 6", doc).Single();
            Assert.Equal(6, Logica.ElementosIncidencias.Recuperar(otro.ObjectId, doc).IdInci);
            Logica.ElementosIncidencias.Borrar(otro, doc);
            Logica.ElementosIncidencias.Borrar(Logica.ElementosIncidencias.RecuperarPorIncidencia(5, doc), doc);
            // ExisteConexion is still true after the table has been emptied, so it depends on the
            // table and not on its rows.
            Assert.True(Logica.ElementosIncidencias.ExisteConexion(doc));
            Assert.Empty(Logica.ElementosIncidencias.Recuperar("", doc));
        }

        [Fact]
        public void UnFiltroConUnCampoDesconocidoSeAnotaEnElLog()
        {
            // The log sits in Documento.Carpeta and keeps lines from earlier runs, so its line
            // count is taken first, or zero if the file is absent.
            string log = Path.Combine(Documento.Carpeta, "erroresConexion.log");
            int lineas = File.Exists(log) ? File.ReadAllLines(log).Length : 0;

            // A filter that names an unknown field makes Recuperar throw ArgumentException, and
            // exactly one log line is appended before the exception is thrown.
            ArgumentException error = Assert.Throws<ArgumentException>(() => Logica.Expedientes.Recuperar("NO_EXISTE = 1", doc));

            string ultima = File.ReadAllLines(log).Last();
            Assert.Equal(lineas + 1, File.ReadAllLines(log).Length);
            Assert.Contains(error.Message, ultima);
            // That line holds the exception message and ends with the localized text stored under
            // conExpediente.
            Assert.EndsWith(Utilidades.IdiomaBD.RM.GetString("conExpediente"), ultima);
        }

        [Fact]
        public void ActualizarLoQueNoExisteNoCambiaNada()
        {
            // Updating a key that is not there neither throws nor inserts, so every table stays
            // empty.
            Logica.SumiGestores.Actualizar(new SumiGest { IdSumigest = 99, Nombre = "Nadie" }, doc);
            Logica.Incidencias.Actualizar(new Incidencia { IdInci = 99, Descripcion = "Nada" }, doc);
            Logica.Expedientes.Actualizar(new Expediente { CodExp = "NO-EXISTE", Titulo = "Nada" }, doc);
            Logica.TipoSumiGests.Actualizar(new TipoSumiGest { ObjectId = 99, Descripcion = "Nada" }, doc);

            Assert.Empty(Logica.SumiGestores.Recuperar("", doc));
            Assert.Empty(Logica.Incidencias.Recuperar("", doc));
            Assert.Empty(Logica.Expedientes.Recuperar("", doc));
            Assert.Empty(Logica.TipoSumiGests.Recuperar("", doc));
        }

        [Fact]
        public void UnFalloDeshaceLaOperacionYLaSesionAbiertaEnLaLlamada()
        {
            DataSet tablas = new DataSet();
            // The schema comes from TablasCYTAVAN.xsd in the test folder.
            tablas.ReadXmlSchema(Path.Combine(Documento.Carpeta, "TablasCYTAVAN.xsd"));
            // Tablas de un esquema anterior: a cada una le falta su último campo.
            foreach (DataTable tabla in tablas.Tables)
            {
                // Each write below then targets a field the table lacks and throws
                // ArgumentException, which drives the rollback checks.
                tabla.Columns.RemoveAt(tabla.Columns.Count - 1);
            }
            // One incidence row with id 1 and TIPO_RED 'Agua' gives the update something to
            // change; AcceptChanges clears pending state so that HasChanges can catch any write
            // that got through.
            tablas.Tables["CYTAVAN_INCIDENCIAS"].Rows.Add(null, 1, "Agua", "Fuga");
            tablas.AcceptChanges();
            IMxDocument viejo = new MxDocumentClass(tablas);
            // The edit interface comes from the workspace of the Estados table, opened through the
            // DAO on the same document.
            IWorkspaceEdit2 edicion = (IWorkspaceEdit2)((IDataset)new DAO.Estados(viejo).DevolverPTable()).Workspace;

            Action[] llamadas =
            {
                () => Logica.Estados.Insertar(new Estado { Descripcion = "Abierta" }, viejo),
                () => Logica.TipoSumiGests.Insertar(new TipoSumiGest { Descripcion = "Gestor" }, viejo),
                () => Logica.SumiGestores.Insertar(new SumiGest { Nombre = "Uno" }, viejo),
                () => Logica.Incidencias.Actualizar(new Incidencia { IdInci = 1, TipoRed = "Gas" }, viejo),
                () => Logica.Expedientes.Insertar(new Expediente { CodExp = "E-1" }, viejo),
                () => Logica.ElementosSumiGestores.Insertar(new ElementoSumiGest { IdSumigest = 1, Capa = "Tuberias", IdElem = 1 }, viejo),
                () => Logica.ElementosIncidencias.Insertar(new ElementoIncidencia { IdInci = 1, Capa = "Tuberias", IdElem = 1 }, viejo),
            };
            foreach (Action llamada in llamadas)
            {
                // With no session opened by the caller, each write opens its own, and on failure
                // it ends both the operation and the session before the exception reaches the
                // test.
                Assert.Throws<ArgumentException>(llamada);
                Assert.False(edicion.IsInEditOperation);
                Assert.False(edicion.IsBeingEdited());
            }
            Assert.False(tablas.HasChanges());
            // The failed update to Gas left the stored value unchanged.
            Assert.Equal("Agua", tablas.Tables["CYTAVAN_INCIDENCIAS"].Rows[0]["TIPO_RED"]);

            // En una sesión de quien llama solo se deshace la operación que falla.
            edicion.StartEditing(false);
            // This delete succeeds inside the caller's session and must survive the failure that
            // follows.
            Logica.Incidencias.Borrar(new Incidencia { IdInci = 1 }, viejo);
            Assert.Throws<ArgumentException>(() => Logica.Estados.Insertar(new Estado { Descripcion = "Abierta" }, viejo));
            Assert.False(edicion.IsInEditOperation);
            // The session stays open because the caller owns it; saving it commits the earlier
            // delete, so the table then reads empty.
            Assert.True(edicion.IsBeingEdited());
            edicion.StopEditing(true);
            Assert.Empty(Logica.Incidencias.Recuperar("", viejo));
        }

        [Fact]
        public void SinLaTablaNoHayConexion()
        {
            // A document with no tables gives no connection, and the filter overload of Recuperar
            // returns null instead of an empty list.
            IMxDocument vacio = new MxDocumentClass(new System.Data.DataSet());
            Assert.False(Logica.SumiGestores.ExisteConexion(vacio));
            Assert.Null(Logica.Estados.Recuperar("", vacio));
        }

        [Fact]
        public void RecuperarTablaIgnoraElPropietario()
        {
            System.Data.DataSet tablas = new System.Data.DataSet();
            // The table has an owner prefix and different letter case, yet RecuperarTabla still
            // finds it by the bare name, and it returns null for a name with no matching table.
            tablas.Tables.Add("SDE.Cytavan_Estado").Columns.Add("OBJECTID", typeof(int));
            IMxDocument conPropietario = new MxDocumentClass(tablas);

            Assert.NotNull(Utilidades.GeneralGml.RecuperarTabla("CYTAVAN_ESTADO", conPropietario));
            Assert.Null(Utilidades.GeneralGml.RecuperarTabla("CYTAVAN_TIPO_RED", conPropietario));
        }

        [Fact]
        public void LosCuatroAjustesDeCytavanXml()
        {
            // CargarConfigXmlGml returns true once the configuration loads, and it fills the
            // language, the GML output path and the export and validation schema paths.
            Assert.True(Utilidades.GeneralGml.CargarConfigXmlGml());
            Assert.Equal("es", Utilidades.GeneralGml.IdiomaGml);
            Assert.Equal(@"C:\CYTAVAN\GML", Utilidades.GeneralGml.RutaGml);
            Assert.Equal(@"C:\CYTAVAN\XSD\exportacion.xsd", Utilidades.GeneralGml.XsdExport);
            Assert.Equal(@"C:\CYTAVAN\XSD\validacion.xsd", Utilidades.GeneralGml.XsdVal);
        }
    }
}
