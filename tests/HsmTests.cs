/*
 * Integration tests for the burner (BusinessQuemador), offline-request (BusinessSolFL) and
 * batch-cache (BussinesHSMAdmonCache) classes, run against a real database. xUnit creates a new
 * instance for each test, so the constructor runs before every test: it deletes every row tied to
 * project, device and disc 8001 or to a LoteID starting with '8', then seeds one device, one
 * offline disc and three batches. Each test calls the business methods and then checks the tables
 * directly through Db.Sql, which binds its extra arguments as @p0, @p1 and so on. The "db"
 * collection keeps these tests from running in parallel with other classes that share the same
 * tables.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Syvirix.WSImagenes;
using Xunit;

namespace BusinessWsImagenes.Tests
{
    /// <summary>Burner batches, offline requests, batch cache validity.</summary>
    [Collection("db")]
    public class HsmTests
    {
        /// <summary>
        /// Project of every seeded batch and request; the cleanup also keys on 8001 as a device,
        /// disc and client ID.
        /// </summary>
        private const int Proy = 8001;
        /// <summary>
        /// Physical root of device 8001; expected paths are this root combined with a batch's
        /// relative folder.
        /// </summary>
        private static readonly String RutaFis = Path.Combine(Path.GetTempPath(), "hsm8");

        public HsmTests()
        {
            // Clears leftovers of earlier runs in every table these tests touch, so a failed test
            // cannot affect the next one.
            Db.Sql("DELETE FROM Lotes WHERE LoteID LIKE '8%'; DELETE FROM HSM_LotesReservados WHERE LoteID LIKE '8%';" +
                   "DELETE FROM HSM_SolicitudFL WHERE LoteID LIKE '8%'; DELETE FROM HSM_BitacoraLote WHERE LoteID LIKE '8%';" +
                   "DELETE FROM HSM_MediosOffLine WHERE CDID = 8001; DELETE FROM Dispositivos WHERE DevNoID = 8001;" +
                   "DELETE FROM CFG_CfgCliente WHERE ExpID = 8001; DELETE FROM DigitalizaMain WHERE ProyectoID = 8001");
            // The device with the most room, so that assignments land on it.
            Db.Sql("INSERT INTO Dispositivos (DevNoID, Descripcion, RutaFis, Capacidadmax) VALUES (8001, 'd8', @p0, 4000000000000000000)", RutaFis);
            // Its description 'DVD-8001' is the key that GetLotesRecovery looks up below.
            Db.Sql("INSERT INTO HSM_MediosOffLine (CDID, Descripcion) VALUES (8001, 'DVD-8001')");
            // 8000001 online, not backed up; 8000002 offline on disc 8001; 8000003 the newest of this test.
            Db.Sql("INSERT INTO Lotes (LoteID, ProyectoID, DevNoID, Version, Ruta, EstadoLoteID, Respaldado, CDID, SizePackage) VALUES " +
                   "('8000001', @p0, 8001, 2, 'r1', 1, 0, NULL, 10), ('8000002', @p0, 8001, 2, 'r2', 2, 1, '8001', 20), ('8000003', @p0, 8001, 2, 'r3', 1, 0, NULL, 0)", Proy);
        }

        /// <summary>
        /// Inserts a pending request from user 5 for a batch of Proy and returns its generated
        /// NumSolicitud, read with LAST_INSERT_ID in the same command.
        /// </summary>
        private static int SolicitudPendiente(String loteId)
        {
            return Convert.ToInt32(Db.Sql("INSERT INTO HSM_SolicitudFL (ProyectoID, LoteID, Usr_Sol) VALUES (@p0, @p1, 5); SELECT LAST_INSERT_ID()", Proy, loteId));
        }

        /// <summary>
        /// The column name is spliced into the statement text, not bound; only the batch ID is a
        /// parameter.
        /// </summary>
        private static Object Lote(String columna, String loteId)
        {
            return Db.Sql("SELECT " + columna + " FROM Lotes WHERE LoteID = @p0", loteId);
        }

        [Fact]
        public void Quemador_ListsBatchesToBackUpAndToRecover_WithTheirPaths()
        {
            BusinessQuemador quemador = new BusinessQuemador(Db.Provider, Db.Connection);
            // GetUltimoLote's first row must hold the highest LoteID in the whole table, not just
            // among this test's batches.
            Assert.Equal(Db.Sql("SELECT MAX(LoteID) FROM Lotes"), quemador.GetUltimoLote().Tables[0].Rows[0]["LoteID"]);

            // Only this test's batches wait for a backup. 8000000 is a version-1 batch: its folder is that of its files, as HSM_GetRutaLotePackage gives it.
            Db.Sql("INSERT INTO Lotes (LoteID, ProyectoID, DevNoID, Version, Ruta, EstadoLoteID, Respaldado, CDID) VALUES ('8000000', @p0, 8001, 1, '8001/8000000', 1, 0, '8001');" +
                   "INSERT INTO DigitalizaMain (ProyectoID, LoteID, TipoDocumentoID, Ruta) VALUES (@p0, '8000000', 1, 'separador'), (@p0, '8000000', 1, '8001/8000000/00002/1.tif');" +
                   "UPDATE Lotes SET Respaldado = 1 WHERE LoteID NOT LIKE '8%'", Proy);
            // Of the four '8' batches, 8000002 is already backed up and 8000003 is the ID passed
            // in, so only 8000000 and 8000001 come back, in that order.
            DataRow[] respaldo = quemador.GetLotesBack("8000003").Tables[0].Select("LoteID LIKE '8%'");
            Assert.Equal(new Object[] { "8000000", "8000001" }, respaldo.Select(r => r["LoteID"]));
            // For version 1 the path is the root joined to the folder of the file row, with the
            // slashes as stored; the 'separador' row adds nothing.
            Assert.Equal(Path.Combine(RutaFis, "8001/8000000/00002"), respaldo[0]["pathLote"]);
            // For version 2 the path is built from device and batch IDs with backslashes and a
            // trailing one, ignoring the stored Ruta 'r1'; estructuraRuta is the same relative
            // part.
            Assert.Equal(Path.Combine(RutaFis, "8001\\8000001\\"), respaldo[1]["pathLote"]);
            Assert.Equal("8001\\8000001\\", respaldo[1]["estructuraRuta"]);
            // SizePackage comes back as a long.
            Assert.Equal(10L, respaldo[1]["SizePackage"]);

            // Making 8000000 offline and backed up puts it beside 8000002 on disc 8001, so the
            // recovery list for 'DVD-8001' holds both.
            Db.Sql("UPDATE Lotes SET EstadoLoteID = 2, Respaldado = 1 WHERE LoteID = '8000000'");
            DataRow[] recupera = quemador.GetLotesRecovery("DVD-8001").Tables[0].Select();
            Assert.Equal(new Object[] { "8000000", "8000002" }, recupera.Select(r => r["LoteID"]));
            Assert.Equal(Path.Combine(RutaFis, "8001/8000000/00002"), recupera[0]["pathLote"]);
            // An unknown disc description gives an empty table, not null.
            Assert.Empty(quemador.GetLotesRecovery("otro").Tables[0].Rows);

            // Row values are positional: client ID, parameter name, value.
            Db.Sql("INSERT INTO CFG_CfgCliente VALUES (8001, 'DispositivoID', '8001')");
            Assert.Equal("8001", quemador.GetParametrosCFG(8001).Tables[0].Rows[0]["Valor"]);
        }

        [Fact]
        public void Quemador_ABatchIsReservedOnce_UntilItsReservationIsDeleted()
        {
            BusinessQuemador quemador = new BusinessQuemador(Db.Provider, Db.Connection);
            // Reserves the batch for a user at an IP address and reports success.
            Assert.True(quemador.InsertLoteCDID(Proy, "8000001", "ana", "10.0.0.8"));
            // The reservation is looked up by batch and user, and it carries the IP.
            Assert.Equal("10.0.0.8", Assert.Single(quemador.SelectLotesReservados("8000001", "ana").AsEnumerable())["IP"]);
            Assert.Empty(quemador.SelectLotesReservados("8000001", "luis").Rows);
            // A second reservation of the same batch throws, whoever asks.
            Assert.ThrowsAny<Exception>(() => quemador.InsertLoteCDID(Proy, "8000001", "luis", "10.0.0.9"));

            // Deleting by batch ID frees it; a null user then lists reservations of any user.
            Assert.True(quemador.DelLoteID("8000001"));
            Assert.Empty(quemador.SelectLotesReservados("8000001", null).Rows);
            Assert.True(quemador.InsertLoteCDID(Proy, "8000001", "luis", "10.0.0.9"));
            Assert.Equal("luis", quemador.SelectLotesReservados("8000001", null).Rows[0]["Usuario"]);
        }

        [Fact]
        public void SolFL_ListsDiscsAndPendingRequests_AndSetsTheBatchState()
        {
            BusinessSolFL sol = new BusinessSolFL(Db.Provider, Db.Connection);
            // With no pending request for the disc the method returns null, not an empty set.
            Assert.Null(sol.GetSolicitudFLTrans(8001));
            // A disc without requests is not listed at all.
            Assert.DoesNotContain(sol.GetMediosOffLine().Tables[0].AsEnumerable(), r => Convert.ToInt32(r["CDID"]) == 8001);

            int num = SolicitudPendiente("8000002");
            DataRow medio = sol.GetMediosOffLine().Tables[0].Select("CDID = 8001")[0];
            // Solicitudes counts the disc's pending requests, as a long.
            Assert.Equal(1L, medio["Solicitudes"]);
            DataRow detalle = Assert.Single(sol.GetSolicitudFLTrans(8001).Tables[0].AsEnumerable());
            Assert.Equal(num, detalle["NumSolicitud"]);
            // Ruta is the batch's relative version-2 path.
            Assert.Equal("8001\\8000002\\", detalle["Ruta"]);

            // GetCFGLote gives the physical root of the batch's device.
            Assert.Equal(RutaFis, sol.GetCFGLote(Proy, "8000002").Tables[0].Rows[0]["RutaFis"]);
            // Sets the batch state to 3 and writes a log row that records the application name.
            Assert.True(sol.UpdStatusLoteFL(Proy, "8000002", 3, 7, "10.0.0.8", "HSM"));
            Assert.Equal(3, Lote("EstadoLoteID", "8000002"));
            Assert.Equal("HSM", Db.Sql("SELECT Aplicacion FROM HSM_BitacoraLote WHERE LoteID = '8000002'"));

            Assert.True(sol.ValidateCS());
            // An unreachable server (port 1, two-second timeout) yields false rather than an
            // exception.
            Assert.False(new BusinessSolFL(Db.Provider, "Server=127.0.0.1;Port=1;User ID=x;Connection Timeout=2").ValidateCS());
        }

        [Fact]
        public void SolFL_AssignsADevice_OnlyWhenOneHasRoom()
        {
            BusinessSolFL sol = new BusinessSolFL(Db.Provider, Db.Connection);
            int num = SolicitudPendiente("8000002");
            // With its device cleared, the batch needs a new assignment.
            Db.Sql("UPDATE Lotes SET DevNoID = NULL WHERE LoteID = '8000002'");

            // A size above the device's capacity of 4e18 gives an empty table and leaves the batch
            // without a device and in state 2.
            Assert.Empty(sol.HSM_AsignaDispositivo(Proy, "8000002", 5000000000000000000, 3, num).Tables[0].Rows);
            Assert.Equal(DBNull.Value, Lote("DevNoID", "8000002"));
            Assert.Equal(2, Lote("EstadoLoteID", "8000002"));

            // 1500 fits, so the device row comes back and the batch, its size and the request are
            // all updated.
            DataRow dispositivo = sol.HSM_AsignaDispositivo(Proy, "8000002", 1500, 3, num).Tables[0].Rows[0];
            // DevNoID is read as a short.
            Assert.Equal((short)8001, dispositivo["DevNoID"]);
            Assert.Equal(1500L, dispositivo["EspacioUsado"]);
            Assert.Equal(8001, Convert.ToInt32(Lote("DevNoID", "8000002")));
            Assert.Equal(3, Lote("EstadoLoteID", "8000002"));
            Assert.Equal(1500L, Lote("SizePackage", "8000002"));
            Assert.Equal(8001, Convert.ToInt32(Db.Sql("SELECT DevNoID FROM HSM_SolicitudFL WHERE NumSolicitud = @p0", num)));
        }

        [Fact]
        public void SolFL_MovesARequestThroughEachState_WithItsBatch_OrNeither()
        {
            BusinessSolFL sol = new BusinessSolFL(Db.Provider, Db.Connection);
            int num = SolicitudPendiente("8000002");
            // Reads the request's Status anew on each call.
            Func<Object> estado = () => Db.Sql("SELECT Status FROM HSM_SolicitudFL WHERE NumSolicitud = @p0", num);

            // The request moves to status 4 and the batch to state 3 together; a request in status
            // 4 is no longer pending for the disc.
            Assert.True(sol.TransitaSolicitudFL(num, 7, 4, "copiando", Proy, "8000002", 3, 7, "10.0.0.8", "HSM"));
            Assert.Equal(4, estado());
            Assert.Equal(3, Lote("EstadoLoteID", "8000002"));
            Assert.Null(sol.GetSolicitudFLTrans(8001));

            Assert.True(sol.TransitaSolicitudFL(num, 7, 5, "disco ilegible", Proy, "8000002", 2, 7, "10.0.0.8", "HSM"));
            Assert.Equal(5, estado());
            Assert.Equal(2, Lote("EstadoLoteID", "8000002"));

            // Status 1 makes the request pending again, so the disc lists it once more.
            Assert.True(sol.TransitaSolicitudFL(num, 7, 1, "otra vez", Proy, "8000002", 2, 7, "10.0.0.8", "HSM"));
            Assert.Single(sol.GetSolicitudFLTrans(8001).Tables[0].Rows);

            // Status 2 with batch state 1 also stamps the batch's UltimoAcceso.
            Assert.True(sol.TransitaSolicitudFL(num, 7, 2, "en linea", Proy, "8000002", 1, 7, "10.0.0.8", "HSM"));
            Assert.Equal(2, estado());
            Assert.Equal(1, Lote("EstadoLoteID", "8000002"));
            Assert.NotEqual(DBNull.Value, Lote("UltimoAcceso", "8000002"));

            // An unknown state, or a failing batch update, keeps both as they were.
            Assert.ThrowsAny<Exception>(() => sol.TransitaSolicitudFL(num, 7, 9, "x", Proy, "8000002", 4, 7, "10.0.0.8", "HSM"));
            // A 60-character IP makes the batch update fail; the request's status stays 2 as well,
            // so both updates stand or fall together.
            Assert.ThrowsAny<Exception>(() => sol.TransitaSolicitudFL(num, 7, 4, "x", Proy, "8000002", 4, 7, new String('9', 60), "HSM"));
            Assert.Equal(2, estado());
            Assert.Equal(1, Lote("EstadoLoteID", "8000002"));
        }

        [Fact]
        public void AdmonCache_GivesValidity_AndListsExpiredBatchesOnADisc()
        {
            // Of these, 8000004 and 8000005 are online and backed up, 40 and 1 days since access;
            // 8000006 is offline and 8000007 is not backed up.
            Db.Sql("INSERT INTO Lotes (LoteID, ProyectoID, DevNoID, Version, EstadoLoteID, Respaldado, UltimoAcceso) VALUES " +
                   "('8000004', @p0, 8001, 2, 1, 1, NOW() - INTERVAL 40 DAY), ('8000005', @p0, 8001, 2, 1, 1, NOW() - INTERVAL 1 DAY)," +
                   "('8000006', @p0, 8001, 2, 2, 1, NOW() - INTERVAL 40 DAY), ('8000007', @p0, 8001, 2, 1, 0, NOW() - INTERVAL 40 DAY)", Proy);
            BussinesHSMAdmonCache cache = new BussinesHSMAdmonCache(Db.Provider, Db.Connection);

            DataRow vigencia = cache.GetVigenciaLote(Proy, "8000005").Tables[0].Rows[0];
            // FechaVigencia is UltimoAcceso plus 30 days.
            Assert.Equal(((DateTime)vigencia["UltimoAcceso"]).AddDays(30), vigencia["FechaVigencia"]);
            // The batch must belong to the given project; another project gives no rows.
            Assert.Empty(cache.GetVigenciaLote(Proy + 1, "8000005").Tables[0].Rows);

            // Only the online, backed-up batch last accessed 40 days ago counts as expired.
            Assert.Equal(new[] { "8000004" }, cache.GetCaducidadlotes().Tables[0].AsEnumerable()
                .Select(r => r.Field<String>("LoteID")).Where(l => l.StartsWith("8")));
        }
    }
}
