/*
 * Integration tests for splitting a batch document into a case (SeparaLote), linking cases to
 * batches, rebuilding documents inside a batch (ArmaLote) and listing cases in error. The
 * constructor creates the two field tables if needed, deletes all rows in the 12000 range, then
 * seeds document types, flow 12001 with two states, batch document 12000 with three children and a
 * global UsaValija of '0'. Dispose restores that parameter, because one test sets it to '1' and
 * then deletes it. Most checks compare a row folded into one '|'-joined string by CONCAT_WS.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using BusinessWsImagenes.DataObject;
using Syvirix.WSImagenes;
using Xunit;

namespace BusinessWsImagenes.Tests
{
    /// <summary>Split and rebuild batches; cases in error and their descriptions.</summary>
    [Collection("db")]
    public class SeparaLotesTests : IDisposable
    {
        // Batch document 12000 (type 12001 'Lote', expediente type 1201, batch L12) holds 12001 to 12003
        // (type 12002, fields in TD12002). Expediente type 1202: case type 12011 (fields in TD12011), child
        // type 12012. Flow 12001 starts in state 12001.
        private const int Flujo = 12001, Alta = 12001;
        /// <summary>
        /// A new instance for each test.
        /// </summary>
        private readonly BusinessSeparaLotes separa = new BusinessSeparaLotes(Db.Provider, Db.Connection);

        public SeparaLotesTests()
        {
            Db.Sql("CREATE TABLE IF NOT EXISTS TD12002 (DocID BIGINT PRIMARY KEY, Nota VARCHAR(50));" +
                   "CREATE TABLE IF NOT EXISTS TD12011 (DocID BIGINT PRIMARY KEY, Nombre VARCHAR(50), Folio VARCHAR(20))");
            Db.Sql("DELETE FROM TD12002; DELETE FROM TD12011; DELETE FROM TKF_ExpLotes WHERE DocID BETWEEN 12000 AND 12999;" +
                   "DELETE FROM TKF_ExpLotDig WHERE DocIDLote BETWEEN 12000 AND 12999;" +
                   "DELETE FROM TK_Instancia WHERE FlujoID = 12001 OR Llave BETWEEN 12000 AND 12999;" +
                   "DELETE FROM DigitalizaMain WHERE DocID BETWEEN 12000 AND 12099 OR ProyectoID BETWEEN 1200 AND 1299;" +
                   "DELETE FROM CFG_TipoDocumento WHERE TipoDocumentoID BETWEEN 12000 AND 12999;" +
                   "DELETE FROM TK_Flujo WHERE FlujoID = 12001; DELETE FROM TK_Estado WHERE EstadoID BETWEEN 12000 AND 12999");
            Db.Sql("INSERT INTO CFG_TipoDocumento (TipoDocumentoID, ExpID, Descripcion, TipoDocPID, Tabla) VALUES (12001, 1201, 'Lote', NULL, NULL)," +
                   "(12002, 1201, 'Sin clasificar', 12001, 'TD12002'), (12011, 1202, 'Credito', NULL, 'TD12011'), (12012, 1202, 'INE', 12011, NULL)");
            Db.Sql("INSERT INTO TK_Flujo VALUES (12001, 'Flujo12001'); INSERT INTO TK_Estado VALUES (12001, 12001, 'Alta', 1, 0, 1), (12002, 12001, 'Revision', 0, 0, 1)");
            Db.Sql("INSERT INTO DigitalizaMain (DocID, ProyectoID, LoteID, TipoDocumentoID, DocPID) VALUES (12000, 1201, 'L12', 12001, 0)," +
                   "(12001, 1201, 'L12', 12002, 12000), (12002, 1201, 'L12', 12002, 12000), (12003, 1201, 'L12', 12002, 12000)");
            // Only 12001 has old fields, which the split must remove.
            Db.Sql("INSERT INTO TD12002 VALUES (12001, 'portada')");
            Db.Sql("REPLACE INTO CFG_CatParametros VALUES ('UsaValija', '0')");
        }

        public void Dispose() { Db.Sql("REPLACE INTO CFG_CatParametros VALUES ('UsaValija', '0')"); }

        /// <summary>
        /// Splits a document into a 1202 case of type 12011 under batch document 12000 for user
        /// u12, with 12345 as the identity number; campos and valores are parallel '|'-separated
        /// lists, and hijos lists the documents to move under the new case.
        /// </summary>
        private void Separa(long docId, string hijos = null, string campos = "Nombre|Folio", string valores = "Ruiz, Ana|F-12", int tipoAnterior = 12002)
        {
            separa.SeparaLote(docId, 12011, 1202, "u12", 1, 12, 12345, campos, valores, hijos, 12000, tipoAnterior, Flujo, "separado", "ip");
        }

        /// <summary>
        /// Convert.ToString turns a missing row (null) or DBNull into "", which is why absent rows
        /// are expected as "".
        /// </summary>
        private static string Fila(string sql, long id) { return Convert.ToString(Db.Sql(sql, id)); }

        private const string Documento = "SELECT CONCAT_WS('|', TipoDocumentoID, ProyectoID, DocPID) FROM DigitalizaMain WHERE DocID = @p0";
        private const string Instancia = "SELECT CONCAT_WS('|', EstadoID, ExpID, UsrID) FROM TK_Instancia WHERE Llave = @p0 AND Tipo = 0";
        private const string Enlace = "SELECT CONCAT_WS('|', DocIDLote, NoIdentidad) FROM TKF_ExpLotDig WHERE DocIDExp = @p0";
        private const string Valija = "SELECT CONCAT_WS('|', LoteID, Created_By) FROM TKF_ExpLotes WHERE DocID = @p0";

        [Fact]
        public void SeparaLote_MakesTheDocumentACaseOfTheNewType_WithItsFieldsInstanceAndBatchLink()
        {
            // 12001 becomes a 12011 case of 1202 with no parent; its listed child 12002 moves
            // under it, while the unlisted 12003 stays in the batch.
            Separa(12001, "12002");
            Assert.Equal("12011|1202|0", Fila(Documento, 12001));
            Assert.Equal("12002|1202|12001", Fila(Documento, 12002));
            Assert.Equal("12002|1201|12000", Fila(Documento, 12003));
            Assert.Equal("Ruiz, Ana|F-12", Fila("SELECT CONCAT_WS('|', Nombre, Folio) FROM TD12011 WHERE DocID = @p0", 12001));
            // The old TD12002 row of the document is removed.
            Assert.Equal(0L, Db.Sql("SELECT COUNT(*) FROM TD12002 WHERE DocID = @p0", 12001));
            // A tracking instance starts in the flow's first state, Alta.
            Assert.Equal(Alta + "|1202|u12", Fila(Instancia, 12001));
            Assert.Equal("12000|12345", Fila(Enlace, 12001));
            // With UsaValija '0' no pouch row is written.
            Assert.Equal("", Fila(Valija, 12001));
        }

        [Fact]
        public void SeparaLote_WithUsaValija_RecordsTheCaseForThePouch_AndAFailingStepRollsTheWholeSplitBack()
        {
            Db.Sql("REPLACE INTO CFG_CatParametros VALUES ('UsaValija', '1')");
            // The last step fails (the case is already linked to this batch): the instance goes too.
            Db.Sql("INSERT INTO TKF_ExpLotDig (DocIDExp, DocIDLote) VALUES (12003, 12000)");
            Assert.Contains("Duplicate entry", Assert.ThrowsAny<Exception>(() => Separa(12003, "12002")).Message);
            // The case creation fails (an active instance): the type change and the pouch row go.
            Db.Sql("INSERT INTO TK_Instancia (FlujoID, EstadoID, Llave) VALUES (12001, 12002, 12002)");
            Assert.Contains("ya tiene instancia", Assert.ThrowsAny<Exception>(() => Separa(12002)).Message);
            // After both failures each document keeps its type, project and parent, and neither
            // has a pouch row.
            foreach (long doc in new long[] { 12002, 12003 })
            {
                Assert.Equal("12002|1201|12000", Fila(Documento, doc));
                Assert.Equal("", Fila(Valija, doc));
            }
            // The instance from the first split was rolled back; only the seeded one on 12002
            // remains.
            Assert.Equal("", Fila(Instancia, 12003));
            Assert.Equal("12002", Fila(Instancia, 12002));
            Assert.Equal(0L, Db.Sql("SELECT COUNT(*) FROM TD12011"));

            Separa(12001);
            // With UsaValija '1' the pouch row records batch L12 and 12345.
            Assert.Equal("L12|12345", Fila(Valija, 12001));
            Assert.Equal("12000|12345", Fila(Enlace, 12001));

            // Without the UsaValija parameter nothing is split.
            Db.Sql("DELETE FROM CFG_CatParametros WHERE Parametro = 'UsaValija'");
            // With the parameter missing, the split fails before changing anything.
            Assert.Contains("position 0", Assert.ThrowsAny<Exception>(() => Separa(12003)).Message);
            Assert.Equal("12002|1201|12000", Fila(Documento, 12003));
        }

        [Fact]
        public void SeparaLote_RefusesAnotherPreviousType_AFieldNotOfTheNewType_AndATypeOfAnotherExpediente()
        {
            // The previous type passed must be the document's current type.
            Assert.Contains("no es del tipo a separar", Assert.ThrowsAny<Exception>(() => Separa(12001, tipoAnterior: 12001)).Message);
            // Each field must be a column of the new type's table; Curp is not.
            Assert.Contains("El campo no es", Assert.ThrowsAny<Exception>(() => Separa(12001, campos: "Nombre|Curp")).Message);
            // Type 12002 belongs to expediente type 1201, not 1202.
            Assert.Contains("no es del tipo de expediente", Assert.ThrowsAny<Exception>(() =>
                separa.SeparaLote(12001, 12002, 1202, "u12", 1, 12, 1, "", "", null, 12000, 12002, Flujo, "", "ip")).Message);
            // All three refusals leave the document, its old fields and its missing instance
            // untouched.
            Assert.Equal("12002|1201|12000", Fila(Documento, 12001));
            Assert.Equal("portada", Db.Sql("SELECT Nota FROM TD12002 WHERE DocID = 12001"));
            Assert.Equal("", Fila(Instancia, 12001));
        }

        [Fact]
        public void RelacionaExpedienteLote_LinksInTheCallersTransaction()
        {
            using (DbConnection con = new BusinessConexion().AbreConexion(Db.Connection, Db.Provider))
            {
                using (DbTransaction tran = con.BeginTransaction())
                {
                    // The link goes through the caller's transaction, so rolling it back leaves no
                    // row while committing keeps one.
                    separa.RelacionaExpedienteLote(12000, 12003, 7, tran);
                    tran.Rollback();
                }
                Assert.Equal("", Fila(Enlace, 12003));
                using (DbTransaction tran = con.BeginTransaction())
                {
                    separa.RelacionaExpedienteLote(12000, 12003, 7, tran);
                    tran.Commit();
                }
            }
            Assert.Equal("12000|7", Fila(Enlace, 12003));
        }

        [Fact]
        public void ArmaLote_BuildsADocumentOfTheBatch_AndSendsTheOthersBackToIt()
        {
            LoteDoc[] docs = { new LoteDoc { ID = 12001, Type = 12012, IsNew = true }, new LoteDoc { ID = 12002, Type = 12012, IsNew = true } };
            // ID 0 makes a new 12011 document under batch document 12000 in batch L12; each new
            // item moves under it with its given type.
            long nuevo = separa.ArmaLote(0, 12011, docs, 12000, 12001, 1201);
            Assert.Equal("12011|1201|12000|L12", Fila(Documento.Replace("DocPID)", "DocPID, LoteID)"), nuevo));
            Assert.Equal("12012|1201|" + nuevo, Fila(Documento, 12001));
            Assert.Equal("12012|1201|" + nuevo, Fila(Documento, 12002));

            docs = new[] { new LoteDoc { ID = 12002, Type = 12002, IsNew = false }, new LoteDoc { ID = 12003, Type = 12012, IsNew = true } };
            // An existing ID is reused and returned; an item not marked new goes back under 12000
            // with its own type.
            Assert.Equal(nuevo, separa.ArmaLote(nuevo, 12011, docs, 12000, 12001, 1201));
            Assert.Equal("12002|1201|12000", Fila(Documento, 12002));
            Assert.Equal("12012|1201|" + nuevo, Fila(Documento, 12003));

            // Not the batch document of that type and expediente type: nothing is built.
            Assert.Contains("no existe", Assert.ThrowsAny<Exception>(() => separa.ArmaLote(0, 12011, docs, 12000, 12002, 1201)).Message);
            Assert.Equal(1L, Db.Sql("SELECT COUNT(*) FROM DigitalizaMain WHERE TipoDocumentoID = 12011"));
        }

        [Fact]
        public void ObtenExpedientesErro_ListsTheUsersCasesInError_AndDescDescribesTheirTypesAndStates()
        {
            // Makes 12001 a case of type 1202 in flow 12001 for user u12.
            new BusinessTracking(Db.Provider, Db.Connection).CreaExpediente(12001, 1, "", Flujo, "u12", 12, "ip", 1202);
            // An error on the case's own document is enough to list it.
            Db.Sql("UPDATE DigitalizaMain SET ErrorID = 2 WHERE DocID = 12001");
            BusinessWebScan scan = new BusinessWebScan(Db.Provider, Db.Connection);
            DataRow caso = scan.ObtenExpedientesErro("u12").Tables[0].AsEnumerable().Single();
            Assert.Equal("12001|1202|12001", caso["DOCID"] + "|" + caso["EXPID"] + "|" + caso["ESTADOID"]);

            // Types and states are passed as comma-separated strings; table 0 describes the types
            // and table 1 the states.
            DataSet desc = scan.ObtenExpedientesDesc("1202", "12001, 12002");
            Assert.Equal("1202:Credito", String.Join(",", desc.Tables[0].AsEnumerable().Select(r => r["EXPID"] + ":" + r["DESCRIPCION"])));
            Assert.Equal("12001:Alta,12002:Revision", String.Join(",", desc.Tables[1].AsEnumerable().Select(r => r["ESTADOID"] + ":" + r["DESCRIPCION"])));
        }

        [Fact]
        public void ObtenExpedientesErro_ListsOnlyActiveCasesOfTheUserWithADocumentInError()
        {
            BusinessTracking tracking = new BusinessTracking(Db.Provider, Db.Connection);
            tracking.CreaExpediente(12000, 1, "", Flujo, "u12", 12, "ip", 1201);
            tracking.CreaExpediente(12001, 1, "", Flujo, "u12", 12, "ip", 1201);
            tracking.CreaExpediente(12002, 1, "", Flujo, "otro", 12, "ip", 1201);
            // 12003 is a child of case 12000; 12002 is itself a case, but another user's.
            Db.Sql("UPDATE DigitalizaMain SET ErrorID = 3 WHERE DocID IN (12002, 12003)");
            BusinessWebScan scan = new BusinessWebScan(Db.Provider, Db.Connection);
            // 12003 is a document of case 12000; case 12001 has none in error; 12002 is another user's.
            Assert.Equal(new long[] { 12000 }, scan.ObtenExpedientesErro("u12").Tables[0].AsEnumerable().Select(r => Convert.ToInt64(r["DOCID"])));
            // After CreaExpedienteReproceso, case 12000 is no longer listed.
            tracking.CreaExpedienteReproceso(12000, 1, "", Flujo, "u12");
            Assert.Empty(scan.ObtenExpedientesErro("u12").Tables[0].Rows);
        }
    }
}
