/*
 * Integration tests for workflow tracking, run against a real database through Db, covering case
 * creation, transitions by event and by task, reservations, queries, export, loader state and the
 * validated-cases report. The constructor runs before each test, wiping and then reinserting a
 * small fixture in the 7000–7999 id range: flows 7001 and 7002, four states, three events, one
 * process, one team with user u7001, and two DigitalizaMain documents. Membership in the db
 * collection keeps these tests from running in parallel with other tests that share those tables.
 * Most tests create cases through Crea and read them back through Instancia.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Syvirix.WSImagenes;
using Xunit;

namespace BusinessWsImagenes.Tests
{
    /// <summary>Workflow tracking, loader document state, validated-cases report.</summary>
    [Collection("db")]
    public class TrackingTests
    {
        // Flow 7001: Alta (initial) -Revisar-> Revision -Validar-> Validado (final), Revision -Regresar-> Alta.
        // Revisar and Validar are tasks 1 and 2 of process 7001, run by team 7001 (user u7001); Regresar has no team.
        private const int Flujo = 7001, Alta = 7001, Revision = 7002, Validado = 7003;
        /// <summary>
        /// Event, flow, state and process ids overlap numerically; the separate constants keep
        /// their roles apart.
        /// </summary>
        private const int Revisar = 7001, Validar = 7002, Regresar = 7003, Proceso = 7001;

        /// <summary>
        /// There is one tracking object per test, since xUnit builds a new class instance for each
        /// test.
        /// </summary>
        private readonly BusinessTracking tracking = new BusinessTracking(Db.Provider, Db.Connection);
        /// <summary>
        /// Today as yyyyMMdd, taken from the database server so that date filters match the
        /// server's CURDATE rather than the test machine's clock.
        /// </summary>
        private readonly String hoy = Convert.ToString(Db.Sql("SELECT DATE_FORMAT(CURDATE(), '%Y%m%d')"));

        public TrackingTests()
        {
            // Instances go first, matched by flow or by document key, before the workflow
            // definitions are cleared.
            Db.Sql("DELETE FROM TK_Instancia WHERE FlujoID BETWEEN 7000 AND 7999 OR Llave BETWEEN 7000 AND 7999");
            Db.Sql("DELETE FROM TK_Flujo WHERE FlujoID BETWEEN 7000 AND 7999; DELETE FROM TK_Estado WHERE EstadoID BETWEEN 7000 AND 7999;" +
                   "DELETE FROM TK_Evento WHERE EventoID BETWEEN 7000 AND 7999; DELETE FROM TK_Proceso WHERE ProcesoID = 7001;" +
                   "DELETE FROM TK_Equipo WHERE EquipoID = 7001; DELETE FROM TK_EquipoUsuario WHERE EquipoID = 7001;" +
                   "DELETE FROM TK_EventoEquipo WHERE EventoID BETWEEN 7000 AND 7999; DELETE FROM DigitalizaMain WHERE DocID BETWEEN 7000 AND 7999");
            Db.Sql("INSERT INTO TK_Flujo VALUES (7001, 'Flujo7001'), (7002, 'Flujo7002')");
            // The columns after the name mark Alta as initial and Validado as final; state 7004
            // belongs to flow 7002 and is not initial, which leaves that flow without a start.
            Db.Sql("INSERT INTO TK_Estado VALUES (7001, 7001, 'Alta', 1, 0, 1), (7002, 7001, 'Revision', 0, 0, 2), (7003, 7001, 'Validado', 0, 1, 2), (7004, 7002, 'Sin inicio', 0, 0, 1)");
            Db.Sql("INSERT INTO TK_Proceso VALUES (7001, 7001, 'Mesa de control')");
            Db.Sql("INSERT INTO TK_Evento VALUES (7001, 7001, 7001, 1, 'Revisar', 7001, 7002, 0), (7002, 7001, 7001, 2, 'Validar', 7002, 7003, 0), (7003, 7001, 7001, 3, 'Regresar', 7002, 7001, 1)");
            Db.Sql("INSERT INTO TK_Equipo VALUES (7001, 'Mesa'); INSERT INTO TK_EquipoUsuario VALUES (7001, 'u7001'); INSERT INTO TK_EventoEquipo VALUES (7001, 7001), (7002, 7001)");
            // Documents 7001 and 7002 exist in DigitalizaMain for the loader, consultation and
            // export tests; the other doc ids used by Crea have no row there.
            Db.Sql("INSERT INTO DigitalizaMain (DocID, ProyectoID, TipoDocumentoID, UsrID) VALUES (7001, 7000, 7000, 7001), (7002, 7000, 7000, 7001)");
        }

        private long Crea(long docId, int grupo = 70, int expId = 7000)
        {
            // Group 70 and expId 7000 are the defaults; the reservation tests pass other values to
            // split cases by group and by expId.
            return tracking.CreaExpediente(docId, 1, "alta", Flujo, "7001", grupo, "ip", expId);
        }

        private DataRow Instancia(long docId)
        {
            // SingleOrDefault gives null when the document has no instance and throws if it has
            // more than one.
            return tracking.ObtieneInstanciaXDocID(docId).Tables[0].AsEnumerable().SingleOrDefault();
        }

        [Fact]
        public void CreaExpediente_StartsTheCaseInTheInitialState()
        {
            Assert.Equal(Alta, tracking.ObtieneEstadoInicial(Flujo));
            long id = tracking.CreaExpediente(7001, 1, "alta", Flujo, "7001", 70, "ip");
            DataRow fila = Instancia(7001);
            // The id returned by CreaExpediente is the INSTANCIAID stored for the document.
            Assert.Equal(id, Convert.ToInt64(fila["INSTANCIAID"]));
            Assert.Equal(Alta, Convert.ToInt32(fila["EstadoID"]));
            // The overload without an expId argument still records 7000.
            Assert.Equal(7000, Convert.ToInt32(fila["ExpID"]));
        }

        [Fact]
        public void CreaExpediente_OnceUntilCut_InTheCallersConnectionOrTransaction_AndNeedsAnInitialState()
        {
            long primero = Crea(7001);
            // A second creation for a document that already has an instance throws.
            Assert.ThrowsAny<Exception>(() => Crea(7001));
            // The reprocess call returns 0 and leaves the document with no instance, which is what
            // lets it be created again below.
            Assert.Equal(0, tracking.CreaExpedienteReproceso(7001, 1, "reproceso", Flujo, "7001"));
            Assert.Null(Instancia(7001));

            using (DbConnection con = new BusinessConexion().AbreConexion(Db.Connection, Db.Provider))
            {
                // This object reuses an already open connection, and its new instance gets a
                // different id from the first one.
                BusinessTracking enConexion = new BusinessTracking(Db.Provider, Db.Connection, con) { TimeoutComando = 30 };
                Assert.NotEqual(primero, enConexion.CreaExpediente(7001, 1, "otra vez", Flujo, "7001", 70, "ip", 7000));
                using (DbTransaction tran = con.BeginTransaction())
                {
                    // The transaction belongs to the separate connection but is handed to the
                    // shared tracking object; the explicit Revision argument overrides the flow's
                    // initial state.
                    tracking.CreaExpediente(7002, 1, "lote", Flujo, "7001", 70, "ip", 7000, Revision, tran);
                    tran.Rollback();
                }
                // Rollback leaves no instance; the commit below keeps the case in Revision.
                Assert.Null(Instancia(7002));
                using (DbTransaction tran = con.BeginTransaction())
                {
                    tracking.CreaExpediente(7002, 1, "lote", Flujo, "7001", 70, "ip", 7000, Revision, tran);
                    tran.Commit();
                }
            }
            Assert.Equal(Revision, Convert.ToInt32(Instancia(7002)["EstadoID"]));
            // Flow 7002 has no initial state, so asking for it throws, and creating a case in that
            // flow without an explicit state fails as well.
            Exception sinInicio = Assert.ThrowsAny<Exception>(() => tracking.ObtieneEstadoInicial(7002));
            Assert.Contains("No existe un estado inicial", sinInicio.Message);
            Assert.ThrowsAny<Exception>(() => tracking.CreaExpediente(7003, 1, "alta", 7002, "7001", 70, "ip", 7000));
        }

        [Fact]
        public void TransitaExpediente_MovesTheCaseByEventAndByTask()
        {
            long piid = Crea(7001);
            // TransitaExpediente returns 0 on success and moves the case from Alta to Revision
            // through Revisar.
            Assert.Equal(0, tracking.TransitaExpediente(7001, Revisar, "revisado", 1, Flujo, "u1", "ip"));
            Assert.Equal(Revision, Convert.ToInt32(Instancia(7001)["EstadoID"]));
            // By task, task 2 of process 7001 is Validar, which u7001 may run; the instance moves
            // to Validado and records u7001 as UsrEstado.
            Assert.True(tracking.TransitarExpedientePorTareaPIID(2, 7001, 0, Flujo, Proceso, (int)piid, "u7001", 1, "ip"));
            DataRow fila = Instancia(7001);
            Assert.Equal(Validado, Convert.ToInt32(fila["EstadoID"]));
            Assert.Equal("u7001", fila["UsrEstado"]);
        }

        [Fact]
        public void Transit_RefusesAnEventNotFromTheState_AnUnknownCase_AndUsersOrTasksWithoutPermission()
        {
            long piid = Crea(7001);
            // Validar does not leave Alta, so the call returns 888 and the state stays Alta.
            Assert.Equal(888, tracking.TransitaExpediente(7001, Validar, "salta", 1, Flujo, "u1", "ip"));
            Assert.Equal(Alta, Convert.ToInt32(Instancia(7001)["EstadoID"]));
            // A document with no instance makes the call throw instead of returning a code.
            Assert.Contains("No tiene instancia", Assert.ThrowsAny<Exception>(() => tracking.TransitaExpediente(7999, Revisar, "", 1, Flujo, "u1", "ip")).Message);
            // User "otro" is not in team 7001, so task 1 is refused.
            Assert.Contains("No tiene permisos", Assert.ThrowsAny<Exception>(() =>
                tracking.TransitarExpedientePorTareaPIID(1, 7001, 0, Flujo, Proceso, (int)piid, "otro", 1, "ip")).Message);
            // Task 2 does not start from Alta, so no task is found for the case.
            Assert.Contains("No se obtuvo la tarea", Assert.ThrowsAny<Exception>(() =>
                tracking.TransitarExpedientePorTareaPIID(2, 7001, 0, Flujo, Proceso, (int)piid, "u7001", 1, "ip")).Message);
            tracking.TransitaExpediente(7001, Revisar, "", 1, Flujo, "u1", "ip");
            // After the case moves to Revision, task 3 (Regresar, which has no team) throws
            // exactly Exception.
            Assert.Throws<Exception>(() => tracking.TransitarExpedientePorTareaPIID(3, 7001, 0, Flujo, Proceso, (int)piid, "u7001", 1, "ip"));
        }

        [Fact]
        public void Queries_GiveTheWorkflowItsStatesEventsTeamsAndProcesses()
        {
            Assert.Contains("Flujo7001", tracking.ObtieneFlujos());
            // ObtieneFlujo maps a name to its id and throws for an unknown name.
            Assert.Equal(Flujo, tracking.ObtieneFlujo("Flujo7001"));
            Assert.ThrowsAny<Exception>(() => tracking.ObtieneFlujo("No existe 7001"));

            DataView estados = tracking.ObtieneEstados(Flujo).Tables[0].DefaultView;
            // Flow 7001 has three states; state 7004 belongs to flow 7002.
            Assert.Equal(3, estados.Count);
            // After FiltraDataset(2), the view holds Revision and Validado, the two states whose
            // last inserted column is 2.
            tracking.FiltraDataset(2, ref estados);
            Assert.Equal(new[] { Revision, Validado }, estados.Cast<DataRowView>().Select(r => Convert.ToInt32(r["EstadoID"])));

            Assert.Equal(3, tracking.ObtieneEventosxFlujo(Flujo).Tables[0].Rows.Count);
            Assert.Equal("Mesa", tracking.BuscaEquiposXEventoID(Revisar).Tables[0].Rows[0]["Descripcion"]);
            // Regresar has no team, so its team list is empty.
            Assert.Empty(tracking.BuscaEquiposXEventoID(Regresar).Tables[0].Rows);
            // From Revision, only Validar is returned here, although Regresar also leaves that
            // state.
            Assert.Equal(Validar, Convert.ToInt32(tracking.ObtieneEventoXEstado(Revision, 0, Flujo).Tables[0].Rows.Cast<DataRow>().Single()["EventoID"]));
            // Looked up by Alta, the result is Regresar, the one event whose target is Alta.
            Assert.Equal(Regresar, Convert.ToInt32(tracking.ObtieneEstadosXevento(Alta.ToString(), Flujo).Tables[0].Rows.Cast<DataRow>().Single()["EventoID"]));
            Assert.Equal(Proceso, Convert.ToInt32(tracking.ObtieneProcesosTracking(Alta).Tables[0].Rows[0]["ProcesoID"]));
            Assert.Equal(3, tracking.ObtenEventosFlujoVisual(Revisar).Tables[0].Rows.Count);
            Assert.Single(tracking.ObtenEventosFlujoVisual(Validar).Tables[0].Rows);
            // u7001's team covers Revisar and Validar; a user outside the team gets no events.
            Assert.Equal(2, tracking.DevuelveEventosXprocesoID(Proceso, Flujo, "u7001").Tables[0].Rows.Count);
            Assert.Empty(tracking.DevuelveEventosXprocesoID(Proceso, Flujo, "otro").Tables[0].Rows);
            long piid = Crea(7001);
            // Given the case id, only Revisar is returned, the event leaving the case's current
            // state, Alta.
            Assert.Equal(Revisar, Convert.ToInt32(tracking.DevuelveEventosXprocesoIDPIID(Proceso, Flujo, "u7001", (int)piid).Tables[0].Rows.Cast<DataRow>().Single()["EVENTOID"]));
        }

        [Fact]
        public void InstancesByState_FilterByDate_AndPage()
        {
            // 7003 is moved on so that Alta keeps two of the three cases.
            for (long doc = 7001; doc <= 7003; doc++) Crea(doc);
            tracking.TransitaExpediente(7003, Revisar, "", 1, Flujo, "u1", "ip");
            Assert.Equal(2, tracking.ObtieneExpedientesXEstado(Alta, Flujo).Tables[0].Rows.Count);
            // A range of today includes both cases, a past range includes none, and flow 7002 has
            // none.
            Assert.Equal(2, tracking.ObtieneExpedientesXEstado(Alta, Flujo, hoy, hoy).Tables[0].Rows.Count);
            Assert.Empty(tracking.ObtieneExpedientesXEstado(Alta, Flujo, "20000101", "20000102").Tables[0].Rows);
            Assert.Empty(tracking.ObtieneExpedientesXEstado(Alta, 7002).Tables[0].Rows);

            // Alta now holds 7001, 7002, 7004 and 7005, listed in key order.
            for (long doc = 7004; doc <= 7005; doc++) Crea(doc);
            // ini is a zero-based offset and tam the page size: (2,2) skips two cases, (3,10)
            // returns the one case left, (4,2) runs past the end, and size 0 returns nothing.
            Func<int, int, long[]> pagina = (ini, tam) => tracking.ObtieneInstanciasXEstado_FechaPag(Alta, Flujo, hoy, hoy, ini, tam)
                .Tables[0].AsEnumerable().Select(r => Convert.ToInt64(r["Llave"])).ToArray();
            Assert.Equal(new long[] { 7001, 7002 }, pagina(0, 2));
            Assert.Equal(new long[] { 7004, 7005 }, pagina(2, 2));
            Assert.Equal(new long[] { 7005 }, pagina(3, 10));
            Assert.Empty(pagina(4, 2));
            Assert.Empty(pagina(0, 0));
        }

        [Fact]
        public void Reservations_HandEachWaitingCaseToOneUserOnly()
        {
            // Five waiting cases: 7011 and 7012 in group 70 with expId 7000, 7013 in group 70 with
            // expId 7001, 7014 in group 71 with expId 7001, and 7015 in group 70 with expId 7002.
            Crea(7011); Crea(7012); Crea(7013, 70, 7001); Crea(7014, 71, 7001); Crea(7015, 70, 7002);
            // Reserving one case for expId 7001 gives 7013, leaving 7014 free.
            Assert.Equal(new long[] { 7013 }, tracking.ReservaExpedientesXEvento(Revisar, 1, Flujo, 7001, "a", "ip"));
            // Group 70 for today with a count of 2 gives 7011 and 7012, because 7013 is already
            // held.
            Assert.Equal(new long[] { 7011, 7012 }, tracking.ReservaExpXEventoVMC(Revisar, 2, "b", hoy, hoy, "ip", 70)
                .Tables[0].AsEnumerable().Select(r => Convert.ToInt64(r["Llave"])));
            // A past day finds nothing for group 71.
            Assert.Empty(tracking.ReservaExpXEventoVMC(Revisar, 5, "b", "20000101", "20000101", "ip", 71).Tables[0].Rows);
            // The expId variant then takes 7014, the remaining case of group 71.
            Assert.Equal(7014L, Convert.ToInt64(tracking.ReservaExpXEventoVMCyExpID(Revisar, 5, 7001, "c", hoy, hoy, "ip", 71).Tables[0].Rows[0][0]));
            // Asking for five by date in group 70 returns 7015, the only case of that group still
            // free.
            Assert.Equal(7015L, Convert.ToInt64(tracking.ReservaExpedientePorFechaVMC(Revisar, 5, 0, "d", hoy, hoy, "ip", 70).Tables[0].Rows[0][0]));
            // Every case is now reserved, so neither call can reserve more.
            Assert.Empty(tracking.ReservaExpedientesXEvento(Revisar, 5, Flujo, "e", "ip"));
            Assert.Empty(tracking.ReservaExpXEstadoYExpID(Revisar, 7001, 5, "e", "ip").Tables[0].Rows);
            // The reserving user is stored in UsrReserva.
            Assert.Equal("b", Instancia(7011)["UsrReserva"]);

            // A case moved on and sent back waits again, free for anyone.
            tracking.TransitaExpediente(7011, Revisar, "", 1, Flujo, "b", "ip");
            tracking.TransitaExpediente(7011, Regresar, "", 1, Flujo, "b", "ip");
            // After the round trip, 7011 can be reserved again, by a user other than its earlier
            // holder.
            Assert.Equal(new long[] { 7011 }, tracking.ReservaExpedientesXEvento(Revisar, 5, Flujo, "e", "ip"));
        }

        [Fact]
        public void EliminaExpIdTracking_TakesTheCaseOut()
        {
            Crea(7001);
            // Removing the instance frees the document, so a new case can be created for it.
            tracking.EliminaExpIdTracking(7001);
            Assert.Null(Instancia(7001));
            Crea(7001);
            Assert.NotNull(Instancia(7001));
        }

        [Fact]
        public void Consultation_ListsCasesByStateGroupUserAndKey_AndDocumentsByStateAndField()
        {
            // 7002 is created in group 71 and moved to Revision by u1; 7001 stays in Alta in group
            // 70.
            Crea(7001); Crea(7002, 71);
            tracking.TransitaExpediente(7002, Revisar, "", 1, Flujo, "u1", "ip");
            // A field table for one document type, plus a CFG_TipoDocumento row pointing type 7000
            // at it; REPLACE keeps the setup repeatable across runs.
            Db.Sql("CREATE TABLE IF NOT EXISTS TK7000_Campos (DocID BIGINT PRIMARY KEY, Folio VARCHAR(20)); REPLACE INTO TK7000_Campos VALUES (7001, 'F-1');" +
                   "REPLACE INTO CFG_TipoDocumento (TipoDocumentoID, ExpID, Descripcion, Tabla) VALUES (7000, 7000, 'Solicitud', 'TK7000_Campos')");

            // Zero for the second and third arguments excludes nothing, so only the Alta case
            // comes back.
            DataTable casos = tracking.GetExpedientesFromEstados(Alta, 0, 0).Tables[0];
            Assert.Equal(7001L, Convert.ToInt64(casos.Rows.Cast<DataRow>().Single()["DOCID"]));
            // Group 71 with 7001 finds the Revision case; group 70, or 7999 as the third argument,
            // finds none.
            Assert.Single(tracking.GetExpedientesFromEstados(Revision, 71, 7001).Tables[0].Rows);
            Assert.Empty(tracking.GetExpedientesFromEstados(Revision, 70, 0).Tables[0].Rows);
            Assert.Empty(tracking.GetExpedientesFromEstados(Revision, 0, 7999).Tables[0].Rows);

            DataTable estados = tracking.GetEstadosDeExpedientes(7001, DateTime.Today, DateTime.Today).Tables[0];
            // For 7001 and today, the list names the two states holding a case, Alta then
            // Revision.
            Assert.Equal("Alta,Revision", String.Join(",", estados.AsEnumerable().Select(r => r["ESTADO"])));
            // Looked up by state and key, 7002 is found only under Revision.
            Assert.Single(tracking.GET_InstXLlaveYExtado(Revision, 7002).Tables[0].Rows);
            Assert.Empty(tracking.GET_InstXLlaveYExtado(Alta, 7002).Tables[0].Rows);
            // The states arrive as comma-separated text, spaces allowed; 7002 is in Revision, so
            // it is the one row. With 1 as the third argument and "7001,7002", nothing is
            // returned.
            Assert.Equal(7002L, Convert.ToInt64(tracking.GetInfoXEstadosUser(7000, 7001, 0, "7002, 7003").Tables[0].Rows.Cast<DataRow>().Single()["DocID"]));
            Assert.Empty(tracking.GetInfoXEstadosUser(7000, 7001, 1, "7001,7002").Tables[0].Rows);

            // The field value comes from the table that CFG_TipoDocumento names for type 7000; an
            // unknown field gives an empty table rather than an error.
            DataRow campo = tracking.Get_DocumentosXCampo("7000", "Folio").Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal("F-1", campo["Valor"]);
            Assert.Empty(tracking.Get_DocumentosXCampo("7000", "NoExiste").Tables[0].Rows);
        }

        [Fact]
        public void Export_GivesOneLinePerCase()
        {
            Crea(7001); Crea(7002);
            tracking.TransitaExpediente(7002, Revisar, "", 1, Flujo, "u1", "ip");
            // This constructor takes only the connection string.
            BusinessTracking porConfig = new BusinessTracking(Db.Connection);
            // The line for 7002 holds its key, 7000, the key again, the state name and today
            // twice, joined by pipes and ending in CRLF; no matching cases give an empty string.
            Assert.Equal("7002|7000|7002|Revision|" + hoy + "|" + hoy + "\r\n", porConfig.ExportarExpediente(Revision, hoy, hoy));
            Assert.Equal("", porConfig.ExportarExpediente(Revision, "20000101", "20000101"));
            // The by-date export lists cases in every state.
            String todas = porConfig.ExportarExpedientePorFecha(hoy, hoy);
            Assert.Contains("7001|7000|7001|Alta|", todas);
            Assert.Contains("7002|7000|7002|Revision|", todas);
        }

        [Fact]
        public void Loader_TransitaEdoDocumento_SetsTheDocumentState()
        {
            // The loader call returns a DataSet with no tables; its effect is the ErrorID and
            // UsrID written to DigitalizaMain for document 7001.
            DataSet ds = new BusinessLoader(Db.Provider, Db.Connection).Loader_TransitaEdoDocumento(7001, 3, 1, 7005);
            Assert.Empty(ds.Tables);
            Assert.Equal(3, Convert.ToInt32(Db.Sql("SELECT ErrorID FROM DigitalizaMain WHERE DocID = 7001")));
            Assert.Equal(7005, Convert.ToInt32(Db.Sql("SELECT UsrID FROM DigitalizaMain WHERE DocID = 7001")));
        }

        [Fact]
        public void ObtenExpValidadosMC_ListsTheCasesValidatedThatDay()
        {
            // 7001 goes through Revision to Validado, with u7001 running the last step; 7002 stays
            // in Alta.
            Crea(7001); Crea(7002);
            tracking.TransitaExpediente(7001, Revisar, "", 1, Flujo, "u1", "ip");
            tracking.TransitaExpediente(7001, Validar, "", 1, Flujo, "u7001", "ip");
            BusinessRptInv reporte = new BusinessRptInv(Db.Provider, Db.Connection);
            DataRow fila = reporte.ObtenExpValidadosMC(7000, hoy).Tables[0].AsEnumerable().Single();
            Assert.Equal(7001L, Convert.ToInt64(fila["DocID"]));
            // The report's Usuario is u7001, who made the validating transit, and a past day lists
            // nothing.
            Assert.Equal("u7001", fila["Usuario"]);
            Assert.Empty(reporte.ObtenExpValidadosMC(7000, "20000101").Tables[0].Rows);
        }
    }
}
