/*
 * Tests BusinessWebScan as it reads a document-type tree with its fields, reads and deletes
 * document data, generates folios, and reads catalogue, terminal and scanner settings. It also
 * tests BusinessDispositivo's device lookups. The constructor rebuilds types 5001 to 5004 for case
 * 5001, the fields of type 5002, the data table Doc5002, two client settings and a terminal, so
 * each test starts from the same tree. Several tests call the same data with no connection, with
 * an open connection assigned to Conexion, or with a transaction, so that each of those call paths
 * is covered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Syvirix.WSImagenes;
using Xunit;

namespace BusinessWsImagenes.Tests
{
    /// <summary>Document-type tree, folios, catalogues and settings, devices.</summary>
    [Collection("db")]
    public class WebScanTests
    {
        /// <summary>
        /// Case id for the types, client settings, terminal and documents; the root type has the
        /// same number.
        /// </summary>
        private const int ExpId = 5001;

        public WebScanTests()
        {
            // Clears the 5000-5999 range before reinserting, because the constructor runs again
            // before every test.
            Db.Sql("DELETE FROM CFG_TipoDocumento WHERE TipoDocumentoID BETWEEN 5000 AND 5999");
            Db.Sql("DELETE FROM CFG_CamposTipoDocumento WHERE TipoDocumentoID BETWEEN 5000 AND 5999");
            // Case 5001 (root type 5001): children 5003 and 5002 (in that order); 5002 has child 5004.
            Db.Sql("INSERT INTO CFG_TipoDocumento (TipoDocumentoID, ExpID, Descripcion, Nombre, TipoDocPID, Orden, Tabla, EsObligatorio) VALUES " +
                   "(5001, @p0, 'Expediente', 'EXP', NULL, 1, NULL, 1), (5002, @p0, 'Identificacion', 'INE', 5001, 2, 'Doc5002', 1), " +
                   "(5003, @p0, 'Comprobante', 'COMP', 5001, 1, NULL, 0), (5004, @p0, 'Reverso', 'REV', 5002, 1, NULL, 0)", ExpId);
            // Curp has the lower Orden and is the key field, so it comes first when fields are
            // read in Orden order.
            Db.Sql("INSERT INTO CFG_CamposTipoDocumento (TipoDocumentoID, CampoID, Nombre, Descripcion, Orden, EsLlave) VALUES " +
                   "(5002, 1, 'Nombre', 'Nombre completo', 2, 0), (5002, 2, 'Curp', 'CURP', 1, 1)");
            // Doc5002 is recreated each time so that no rows carry over; its columns match the two
            // fields of type 5002.
            Db.Sql("DROP TABLE IF EXISTS Doc5002; CREATE TABLE Doc5002 (DocID BIGINT PRIMARY KEY, Curp VARCHAR(20), Nombre VARCHAR(50))");
            Db.Sql("DELETE FROM CFG_CfgCliente WHERE ExpID = @p0", ExpId);
            // The setting values name the folio configurations: CfgFolio points to 5001 and
            // CfgFolioComp to 5002, both seeded by the folio test.
            Db.Sql("INSERT INTO CFG_CfgCliente VALUES (@p0, 'CfgFolio', '5001'), (@p0, 'CfgFolioComp', '5002')", ExpId);
            // The terminal's first value, T5001, is the prefix expected on the complement folios.
            Db.Sql("REPLACE INTO CFG_ConfigTerminal VALUES ('T5001', '127.0.0.1', @p0, 'scan5001', 1)", ExpId);
        }

        [Fact]
        public void ExpedienteStructure_ReadsTheTypeTreeWithItsFields()
        {
            BusinessWebScan scan = new BusinessWebScan(Db.Provider, Db.Connection);
            TiposDocumento raiz = Assert.Single(scan.ObtieneExpCompleto(ExpId));
            // Children come back in Orden order, not id order: 5003 has Orden 1 and 5002 has Orden
            // 2.
            Assert.Equal(new[] { 5003, 5002 }, raiz.TipoDocHijo.Select(t => t.TipoDocID));
            TiposDocumento ine = raiz.TipoDocHijo[1];
            Assert.Equal(new[] { "Curp", "Nombre" }, ine.Campos.Select(c => c.Nombre));
            Assert.True(ine.Obligatorio);
            Assert.Equal(5004, Assert.Single(ine.TipoDocHijo).TipoDocID);
            // The viewer form is flat: the root plus three descendants makes four entries.
            Assert.Equal(4, scan.ObtieneExpCompletoVisor(ExpId).Length);
            // An unknown case gives null, not an empty array.
            Assert.Null(scan.ObtieneExpCompleto(5999));

            TiposDocumento reemplazo = Assert.Single(scan.GetRootReemplazo(ExpId, 5002));
            // NombreCampo holds the field's Descripcion (CURP), while Nombre holds Curp.
            Assert.Equal("CURP", reemplazo.Campos[0].NombreCampo);
            Assert.Null(scan.GetRootReemplazo(ExpId, 5999));
            using (DbConnection con = new BusinessConexion().AbreConexion(Db.Connection, Db.Provider))
            {
                // With a connection passed in, the result has two tables. The Conexion-based
                // overload below returns all four types in its first table.
                Assert.Equal(2, scan.ObtieneExpediente(ExpId, con).Tables.Count);
                scan.Conexion = con;
                Assert.Equal(4, scan.ObtieneExpediente(ExpId).Tables[0].Rows.Count);
            }
        }

        [Fact]
        public void GetHijos_BuildsTheSubtree_AndATypeWithoutChildrenHasNone()
        {
            BusinessWebScan scan = new BusinessWebScan(Db.Provider, Db.Connection);
            TiposDocumento raiz = new TiposDocumento { TipoDocID = 5001 };
            // GetHijos fills the tree in place through the ref argument, starting from a node that
            // has only its id.
            scan.GetHijos(ref raiz);
            Assert.Equal(new[] { 5003, 5002 }, raiz.TipoDocHijo.Select(t => t.TipoDocID));
            TiposDocumento ine = raiz.TipoDocHijo[1];
            // Jerarquia counts depth below the root: 1 for the children and 2 for the grandchild.
            Assert.Equal(1, ine.Jerarquia);
            Assert.Equal("Doc5002", ine.Tabla);
            Assert.True(ine.Campos.Single(c => c.Nombre == "Curp").CampoLlaveConsulta);
            TiposDocumento reverso = Assert.Single(ine.TipoDocHijo);
            Assert.Equal(2, reverso.Jerarquia);
            // A leaf keeps TipoDocHijo null but gets an empty Campos list, so the two must be
            // checked differently.
            Assert.Null(reverso.TipoDocHijo);
            Assert.Empty(reverso.Campos);
            Assert.Null(raiz.TipoDocHijo[0].TipoDocHijo);
            // An unknown type gives an empty table rather than an exception.
            Assert.Empty(scan.GetHijosTipoDocumento(5999).Tables[0].Rows);
        }

        [Fact]
        public void Documento_TypeInfoAndDelete_FromItsTableAndDigitalizaMain()
        {
            long docId = Convert.ToInt64(Db.Sql("INSERT INTO DigitalizaMain (ProyectoID, TipoDocumentoID) VALUES (@p0, 5002); SELECT LAST_INSERT_ID()", ExpId));
            Db.Sql("INSERT INTO Doc5002 (DocID, Curp) VALUES (@p0, 'CURP1')", docId);
            BusinessWebScan scan = new BusinessWebScan(Db.Provider, Db.Connection);

            Assert.Equal(5002, Convert.ToInt32(scan.ObtenerTipoDocId(docId).Tables[0].Rows[0]["TipoDocumentoID"]));
            Assert.Empty(scan.ObtenerTipoDocId(-1).Tables[0].Rows);
            DataSet info = scan.ObtieneDocInfo(docId);
            Assert.Equal("Identificacion", info.Tables[0].Rows[0]["Descripcion"]);
            // The second table holds one row for each field of type 5002.
            Assert.Equal(2, info.Tables[1].Rows.Count);
            using (DbConnection con = new BusinessConexion().AbreConexion(Db.Connection, Db.Provider))
            using (DbTransaction tran = con.BeginTransaction())
            {
                Assert.Equal(1, scan.ObtieneDocInfo(docId, tran).Tables[0].Rows.Count);
                // The first cell reports 1 for the one deleted document. The commit then makes
                // both deletes visible to the separate queries that follow.
                Assert.Equal(1L, Convert.ToInt64(scan.DelItemDocid(docId, 5002, tran).Tables[0].Rows[0][0]));
                tran.Commit();
            }
            Assert.Equal(0L, Convert.ToInt64(Db.Sql("SELECT COUNT(*) FROM DigitalizaMain WHERE DocID = @p0", docId)));
            Assert.Equal(0L, Convert.ToInt64(Db.Sql("SELECT COUNT(*) FROM Doc5002 WHERE DocID = @p0", docId)));
        }

        [Fact]
        public void ObtieneCamposXTipoDocID_GivesTheListedDocumentsOfTheType_WithTheirFields()
        {
            long[] docs = new long[3];
            for (int i = 0; i < docs.Length; i++)
            {
                docs[i] = Convert.ToInt64(Db.Sql("INSERT INTO DigitalizaMain (ProyectoID, TipoDocumentoID) VALUES (@p0, 5002); SELECT LAST_INSERT_ID()", ExpId));
                Db.Sql("INSERT INTO Doc5002 VALUES (@p0, @p1, @p2)", docs[i], "CURP" + i, "Nombre" + i);
            }
            BusinessWebScan scan = new BusinessWebScan(Db.Provider, Db.Connection);
            // The ids are passed out of order and docs[1] is left out.
            DataTable campos = scan.ObtieneCamposXTipoDocID(5002, ExpId, new List<long> { docs[2], docs[0] }).Tables[0];
            // DocID comes first, followed by the fields in Orden order: Curp, then Nombre.
            Assert.Equal(new[] { "DocID", "Curp", "Nombre" }, campos.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Rows come back in ascending DocID order, and only the listed documents appear.
            Assert.Equal(new[] { docs[0] + "|CURP0|Nombre0", docs[2] + "|CURP2|Nombre2" }, campos.AsEnumerable().Select(r => String.Join("|", r.ItemArray)));

            // A type whose table holds the rows, none of them a document of that type.
            Db.Sql("INSERT INTO CFG_TipoDocumento (TipoDocumentoID, ExpID, Descripcion, Tabla) VALUES (5005, @p0, 'Otro', 'Doc5002')", ExpId);
            // Type 5005 shares table Doc5002, but only documents recorded as type 5005 count, so
            // no rows are returned.
            Assert.Empty(scan.ObtieneCamposXTipoDocID(5005, ExpId, new List<long> { docs[0], docs[1] }).Tables[0].Rows);
        }

        [Fact]
        public void Folios_AdvanceWithinTheirGroup_InTheConfiguredFormat()
        {
            Db.Sql("DELETE FROM CFG_FolioConfigDetalle WHERE IdFolioConfig IN (5001, 5002)");
            // Resets the counters of both configurations, including the per-user keys, so
            // numbering starts again at 1.
            Db.Sql("DELETE FROM FolioConsecutivo WHERE Llave LIKE 'Cons5%' OR Llave LIKE 'Usuario|5001|%'");
            // 5001: "F5-" + the group's type name + "-" + year + a consecutive per group of 4 digits.
            Db.Sql("INSERT INTO CFG_FolioConfigDetalle VALUES (5001, 1, 'Pre5', 1, NULL, 'F5-', NULL, NULL, NULL, 1), " +
                   "(5001, 2, 'Tipo5', 7, NULL, NULL, 'CFG_TipoDocumento', 'Nombre', 'TipoDocumentoID', 2), (5001, 3, 'Sep5', 1, NULL, '-', NULL, NULL, NULL, 0), " +
                   "(5001, 4, 'Anio5', 5, 'yyyy', NULL, NULL, NULL, NULL, 0), (5001, 5, 'Cons5001', 4, '0000', NULL, NULL, NULL, NULL, 0)");
            // 5002: the case's terminal + the group in 3 digits + a consecutive of 2 digits.
            Db.Sql("INSERT INTO CFG_FolioConfigDetalle VALUES (5002, 1, 'Term5', 2, NULL, NULL, 'CFG_ConfigTerminal', 'TerminalAlias', 'ProyectoID', 0), " +
                   "(5002, 2, 'Grupo5', 3, '000', NULL, NULL, NULL, NULL, 1), (5002, 3, 'Cons5002', 6, '00', NULL, NULL, NULL, NULL, 0)");
            BusinessWebScan scan = new BusinessWebScan(Db.Provider, Db.Connection);
            String anio = DateTime.Now.ToString("yyyy");

            // The default setting name is CfgFolio. Type 5002 is named INE, and this is its
            // group's first number: 0001.
            Assert.Equal("F5-INE-" + anio + "0001", scan.GeneraFolio(ExpId, 5002));
            // Naming CfgFolio explicitly uses the same counter, which gives 0002.
            Assert.Equal("F5-INE-" + anio + "0002", scan.GeneraFolio(ExpId, 5002, "CfgFolio"));
            // Type 5003 forms its own group, so its consecutive number starts again at 0001.
            Assert.Equal("F5-COMP-" + anio + "0001", scan.GeneraFolio(ExpId, 5003));
            // For an unknown case, the error names the missing setting.
            Assert.Contains("CfgFolio", Assert.ThrowsAny<Exception>(() => scan.GeneraFolio(5999, 1)).Message);
            int primero = Convert.ToInt32(scan.GetSequential(5001, "2026001"));
            // Each call to GetSequential advances the counter for the key by one.
            Assert.Equal(primero + 1, Convert.ToInt32(scan.GetSequential(5001, "2026001")));

            // Complement folio with group 7: T5001, then 7 padded to 007, then the consecutive 01,
            // gives T500100701 for DocID 5001.
            scan.GeneraFolioComplemento(ExpId, 7, 1, 5001, "EXP1");
            using (DbConnection con = new BusinessConexion().AbreConexion(Db.Connection, Db.Provider))
            {
                scan.Conexion = con;
                scan.GeneraFolioComplemento(ExpId, 7, 1, 5002, "EXP1");
                // Conexion is cleared so that the transaction overload uses only its own
                // transaction's connection.
                scan.Conexion = null;
                using (DbTransaction tran = con.BeginTransaction())
                {
                    scan.GeneraFolioComplemento(ExpId, 7, 1, 5003, "EXP1", tran);
                    tran.Commit();
                }
            }
            // The three calls use three different paths but share group 7's counter, which runs
            // 01, 02 and 03 for DocIDs 5001 to 5003.
            for (int i = 1; i <= 3; i++)
                Assert.Equal("T50010070" + i, Db.Sql("SELECT FolioComp FROM FolioComplemento WHERE DocID = @p0 AND FolioExp = 'EXP1'", 5000 + i));
        }

        [Fact]
        public void CatalogosTerminalLlaveYScanner_ReadTheirSettings()
        {
            Db.Sql("REPLACE INTO CFG_CatResolucion (ResolucionID, Descripcion, ExtID) VALUES (5001, 'r5001', 1)");
            Db.Sql("REPLACE INTO CFG_Scanner (ScannerId, Descripcion, ExtID, VSTwain_Resolution) VALUES (5001, 'scan5001', 1, 300)");
            Db.Sql("REPLACE INTO CFG_LlaveCentral (LlaveID, PublicKey, Keypair) VALUES (5001, 'pub5001', 'par5001')");
            // The constructor that takes only a connection string is enough for these reads.
            BusinessWebScan scan = new BusinessWebScan(Db.Connection);

            // ObtieneCatalogo runs the given procedure-call text as it stands.
            Assert.Contains(scan.ObtieneCatalogo("CFG_OBTEN_CATRESOLUCION 'NULL'").Tables[0].AsEnumerable(), r => Convert.ToInt32(r["ResolucionID"]) == 5001);
            // Both client settings seeded for case 5001 are returned.
            Assert.Equal(2, scan.ObtieneCatalogo("CFG_GETCFGCLIENTE 5001").Tables[0].Rows.Count);
            Assert.Equal(ExpId, Convert.ToInt32(scan.ObtieneConfigTerminal("T5001").Tables[0].Rows[0]["ProyectoID"]));
            Assert.Empty(scan.ObtieneConfigTerminal("T5999").Tables[0].Rows);
            Assert.NotEmpty(Convert.ToString(scan.ObtieneLlaveCentral().Tables[0].Rows[0]["PublicKey"]));
            // The first table holds the client's two settings, and the second holds the scanner
            // row found by its description.
            DataSet cfg = scan.FunGetConfigWebScan("5001", "scan5001");
            Assert.Equal(2, cfg.Tables[0].Rows.Count);
            Assert.Equal(300, Convert.ToInt32(cfg.Tables[1].Rows[0]["VSTwain_Resolution"]));
            // An unknown scanner leaves the second table empty.
            Assert.Empty(scan.FunGetConfigWebScan("5999", "scan5999").Tables[1].Rows);
        }

        [Fact]
        public void Dispositivo_NeedsRoomForTheBatch_AndFindsTheBatchsDevice()
        {
            Db.Sql("REPLACE INTO Dispositivos (DevNoID, Descripcion, RutaFis, Capacidadmax, EspacioUsado, Activo) VALUES " +
                   "(5001, 'd5001', '/tmp/d5001', 1000, 900, 1), (5002, 'd5002', '/tmp/d5002', 1000, 0, 0)");
            Db.Sql("REPLACE INTO Lotes (LoteID, ProyectoID, DevNoID, Version, Ruta) VALUES ('2026001L5001', @p0, 5001, 2, 'r')", ExpId);
            BusinessDispositivo dispositivo = new BusinessDispositivo(Db.Provider, Db.Connection);

            // Device 5001 has 1000 capacity and 900 used, so a 100 request fits exactly.
            Assert.Equal("/tmp/d5001", dispositivo.HSM_GetDispositivoDisponible(5001, 100)["RutaFis"]);
            // The same message covers three cases: 101 exceeds the remaining room, device 5002 is
            // inactive, and device 5999 does not exist.
            foreach (int[] caso in new[] { new[] { 5001, 101 }, new[] { 5002, 1 }, new[] { 5999, 1 } })
                Assert.StartsWith("No existen algun dispositivo", Assert.ThrowsAny<Exception>(() => dispositivo.HSM_GetDispositivoDisponible(caso[0], caso[1])).Message);
            using (DbConnection con = new BusinessConexion().AbreConexion(Db.Connection, Db.Provider))
            {
                dispositivo.Conexion = con;
                // The batch's device is found through the connection assigned to Conexion.
                Assert.Equal(5001, Convert.ToInt32(dispositivo.HSM_GetNumDispporLote("2026001L5001")["DevNoID"]));
            }
            // An unknown batch throws instead of returning an empty row.
            Assert.ThrowsAny<Exception>(() => dispositivo.HSM_GetNumDispporLote("5999"));
        }
    }
}
