/*
 * Checks BusinessGuardaImg against the database. It covers creating a batch, saving local and
 * remote documents with their fields and image rows, refusing a full batch, undoing a failed
 * transaction, setting image status and replacing a document. Each test gets its own temporary
 * device folder, deleted in Dispose. Projects 6001 to 6004, their settings and table TD6001 are
 * expected to be in the database already; the tests add only batches and documents, built by
 * NuevoLote, Documento and Doc.
 */
using System;
using System.Data.Common;
using System.IO;
using BusinessWsImagenes.DataObject;
using Syvirix.WSImagenes;
using Xunit;

namespace BusinessWsImagenes.Tests
{
    /// <summary>A document saved into a batch; image status and replacement.</summary>
    [Collection("db")]
    public class GuardaImgTests : IDisposable
    {
        /// <summary>
        /// Four-digit year and the day of the year padded to three digits, seven characters in all;
        /// batch ids start with it, and the batch path uses the rest of the id, lote.Substring(7).
        /// </summary>
        private static readonly String Juliana = DateTime.Now.ToString("yyyy") + DateTime.Now.DayOfYear.ToString("000");
        private readonly BusinessGuardaImg guarda = new BusinessGuardaImg(Db.Provider, Db.Connection);
        private readonly String dispositivo = Directory.CreateTempSubdirectory("wsi6-").FullName;

        public void Dispose() { Directory.Delete(dispositivo, true); }

        /// <summary>
        /// lote starts null and comes back by ref, as does ruta, which each new batch overwrites.
        /// </summary>
        private String NuevoLote(String referencia, int proyecto, int docs, ref String ruta)
        {
            String lote = null;
            guarda.FnAgregarLoteTransaccional(referencia, ref ruta, ref lote, dispositivo, Juliana, docs, proyecto, "7");
            return lote;
        }

        private static DocReceive Documento(params String[] valores)
        {
            CampoReceive[] campos = Array.ConvertAll(valores, v => new CampoReceive { Valor = v });
            return new DocReceive { TipoDoc = 6001, Ext = 1, Img = new byte[] { 73, 73, 42, 0 }, Campos = campos };
        }

        /// <summary>
        /// A bare DigitalizaMain row of project and type 6001 under docPid, with no fields or file,
        /// for the status tests.
        /// </summary>
        private static long Doc(long docPid)
        {
            return Convert.ToInt64(Db.Sql("INSERT INTO DigitalizaMain (ProyectoID, TipoDocumentoID, DocPID) VALUES (6001, 6001, @p0); SELECT LAST_INSERT_ID()", docPid));
        }

        [Fact]
        public void HacerTransaccion_SavesADocumentAndItsFieldsIntoANewBatch_LocalAndRemote()
        {
            String ruta = null;
            String lote = NuevoLote("0", 6001, 2, ref ruta);
            Assert.StartsWith(Juliana, lote);
            Assert.Equal("6001\\" + Juliana + "\\" + lote.Substring(7), ruta);
            Assert.Equal(2, Convert.ToInt32(Db.Sql("SELECT NumDoctos FROM Lotes WHERE LoteID = @p0", lote)));
            // LotesMega holds the absolute folder: the device root, then the batch path.
            Assert.Equal("61|62|63|64|" + Path.Combine(dispositivo, ruta),
                Db.Sql("SELECT CONCAT_WS('|', EntidadID, TipoLoteID, DevNoID, EstadoID, Ruta) FROM LotesMega WHERE LoteID = @p0", lote));

            // The caller writes the image into the batch folder and saves the document with its path.
            DocReceive doc = Documento("Ana", "F-1");
            String rutaDoc = ruta + "\\0000001.tif";
            ToolImage.HSM_SaveFile(Path.Combine(dispositivo, rutaDoc), doc.Img);
            long local = 0, remoto = 0;
            guarda.HacerTransaccion(6001, ref local, lote, 1, 7, rutaDoc, 0, doc, 0);
            // The remote document is number 2 in the batch, a child of the local one, with a null
            // Folio.
            guarda.HacerTransaccion(6001, ref remoto, lote, 2, 7, ruta + "\\0000002.tif", local, Documento("Luis", null), 1);

            // A local document gets ErrorID 1 and keeps the relative path it was given; the remote
            // one below gets 3.
            Assert.Equal(lote + "|6001|1|" + rutaDoc,
                Db.Sql("SELECT CONCAT_WS('|', LoteID, TipoDocumentoID, ErrorID, Ruta) FROM DigitalizaMain WHERE DocID = @p0", local));
            Assert.Equal("Ana|F-1", Db.Sql("SELECT CONCAT_WS('|', Nombre, Folio) FROM TD6001 WHERE DocID = @p0", local));
            Assert.Equal(doc.Img, File.ReadAllBytes(Path.Combine(dispositivo, (String)Db.Sql("SELECT Ruta FROM DigitalizaMain WHERE DocID = @p0", local))));
            Assert.Equal("3|" + local, Db.Sql("SELECT CONCAT_WS('|', ErrorID, DocPID) FROM DigitalizaMain WHERE DocID = @p0", remoto));
            Assert.Equal("Luis|1", Db.Sql("SELECT CONCAT_WS('|', Nombre, Folio IS NULL) FROM TD6001 WHERE DocID = @p0", remoto));
            // One ImgMega row per document, in Consecutivo order, named with the seven-digit
            // consecutivo and today's yyMMdd, and carrying the document's ErrorID and EstadoID 64.
            Assert.Equal("_62-0000001-000-005-0000-" + DateTime.Now.ToString("yyMMdd") + "-000-6001-V1-V21|1|64,_62-0000002-000-005-0000-"
                + DateTime.Now.ToString("yyMMdd") + "-000-6001-V1-V21|3|64",
                Db.Sql("SELECT GROUP_CONCAT(CONCAT_WS('|', Nombre, ErrorID, EstadoID) ORDER BY Consecutivo) FROM ImgMega WHERE LoteID = @p0", lote));
        }

        [Fact]
        public void AFullBatch_TakesNoMoreDocuments_TheNextBatchDoes()
        {
            String ruta = null;
            String lleno = NuevoLote("1", 6002, 1, ref ruta);
            long doc = 0;
            guarda.HacerTransaccion(6002, ref doc, lleno, 1, 7, ruta + "\\1.tif", 0, Documento("A", "1"), 0);
            // The batch was made for one document, so the second is refused and nothing more is
            // saved.
            Exception ex = Assert.ThrowsAny<Exception>(() => guarda.HacerTransaccion(6002, ref doc, lleno, 2, 7, ruta + "\\2.tif", 0, Documento("B", "2"), 0));
            Assert.Contains("todos sus documentos", ex.Message);
            // Compared as boxed values, so the count must come back as a long, which
            // MySqlConnector gives for COUNT.
            Assert.Equal(1L, Db.Sql("SELECT COUNT(*) FROM DigitalizaMain WHERE LoteID = @p0", lleno));

            String nuevo = NuevoLote("1", 6002, 1, ref ruta);
            // The new batch id sorts after the full one.
            Assert.True(String.CompareOrdinal(nuevo, lleno) > 0);
            guarda.HacerTransaccion(6002, ref doc, nuevo, 1, 7, ruta + "\\1.tif", 0, Documento("B", "2"), 0);
            Assert.Equal(nuevo, Db.Sql("SELECT LoteID FROM DigitalizaMain WHERE DocID = @p0", doc));
            // Project 6002 needs a reference: nothing goes to the extractor's queue.
            Assert.Equal(0L, Db.Sql("SELECT (SELECT COUNT(*) FROM LotesMega WHERE LoteID IN (@p0, @p1)) + (SELECT COUNT(*) FROM ImgMega WHERE LoteID IN (@p0, @p1))", lleno, nuevo));
        }

        [Fact]
        public void AFailingStep_RollsBackTheWholeTransaction()
        {
            String ruta = null;
            String lote = NuevoLote("0", 6001, 5, ref ruta);
            long doc = 0;
            // WSI_InsDoc6001 takes two fields, not three: the document and its image row go too.
            Assert.ThrowsAny<Exception>(() => guarda.HacerTransaccion(6001, ref doc, lote, 1, 7, ruta + "\\1.tif", 0, Documento("A", "1", "x"), 0));
            // docId was set by ref before the failure, yet its row is gone with the rest.
            Assert.NotEqual(0, doc);
            Assert.Equal(0L, Db.Sql("SELECT (SELECT COUNT(*) FROM DigitalizaMain WHERE LoteID = @p0 OR DocID = @p1) + (SELECT COUNT(*) FROM ImgMega WHERE LoteID = @p0)", lote, doc));
            // Project 6004 has no Referencia setting: it fails after its document was added.
            String lote4 = NuevoLote("1", 6004, 1, ref ruta);
            Assert.ThrowsAny<Exception>(() => guarda.HacerTransaccion(6004, ref doc, lote4, 1, 7, ruta + "\\1.tif", 0, Documento("A", "1"), 0));
            Assert.Equal(0L, Db.Sql("SELECT COUNT(*) FROM DigitalizaMain WHERE LoteID = @p0", lote4));

            // Project 6003 has no EntidadId/TipoLoteId for the queue: its new batch is undone.
            String perdido = null;
            Assert.ThrowsAny<Exception>(() => guarda.FnAgregarLoteTransaccional("0", ref ruta, ref perdido, dispositivo, Juliana, 1, 6003, "7"));
            // The batch id came back by ref before the failure, but its Lotes row was undone.
            Assert.NotNull(perdido);
            Assert.Equal(0L, Db.Sql("SELECT COUNT(*) FROM Lotes WHERE LoteID = @p0", perdido));
        }

        [Fact]
        public void UpdateStatusImage_SetsTheDocument_ItsChildren_AndTheListedDocuments()
        {
            long padre = Doc(0), hijo = Doc(padre), otro = Doc(padre);
            const String estados = "SELECT GROUP_CONCAT(ErrorID ORDER BY DocID) FROM DigitalizaMain WHERE DocID IN (@p0, @p1, @p2)";
            // true takes the children too: the parent and both children become 4.
            Assert.True(guarda.UpdateStatusImage(6001, padre, 0, 4, true));
            Assert.Equal("4,4,4", Db.Sql(estados, padre, hijo, otro));

            LoteDocs docs = new LoteDocs();
            docs.Documentos.Add(new LoteDoc { ID = otro, Type = 6001, IsNew = true });
            using (DbConnection con = new BusinessConexion().AbreConexion(Db.Connection, Db.Provider))
            {
                guarda.Conexion = con;
                // This overload runs on the Conexion set above and also sets the documents listed
                // in the XML, so the child and the listed document become 5 while the parent keeps
                // 4.
                Assert.True(guarda.UpdateStatusImage(6001, hijo, 0, 5, docs.SerializeToXML()));
                // Cleared before the using disposes the connection, so guarda holds no disposed
                // connection.
                guarda.Conexion = null;
            }
            Assert.Equal("4,5,5", Db.Sql(estados, padre, hijo, otro));

            Assert.True(guarda.UpdateStatusImageRoot(6001, padre, 9, 77));
            // The root update sets both the status and the user.
            Assert.Equal("9|77", Db.Sql("SELECT CONCAT_WS('|', ErrorID, UsrID) FROM DigitalizaMain WHERE DocID = @p0", padre));
        }

        [Fact]
        public void Replacement_MovesTheChildrenToTheNewDocument_AndNeedsBothDocuments()
        {
            long viejo = Doc(0), hijo = Doc(viejo), nuevo = Doc(0);
            // Passing the old document marks the new one with ErrorID 2 and a DocIDReemplazo
            // pointing at the old one.
            Assert.True(guarda.UpdateStatusImage(6001, nuevo, viejo, 2, false));
            // The replacement moves the old document's child under the new one.
            Assert.True(guarda.ProcesaReemplazoUDP(viejo, nuevo));
            const String estado = "SELECT CONCAT_WS('|', (SELECT DocPID FROM DigitalizaMain WHERE DocID = @p0), ErrorID, DocIDReemplazo) FROM DigitalizaMain WHERE DocID = @p1";
            Assert.Equal(nuevo + "|2|" + viejo, Db.Sql(estado, hijo, nuevo));

            // -1 is no document: both calls throw and leave the earlier state as it was.
            Assert.ThrowsAny<Exception>(() => guarda.ProcesaReemplazoUDP(nuevo, -1));
            Assert.ThrowsAny<Exception>(() => guarda.UpdateStatusImage(6001, nuevo, -1, 3, false));
            Assert.Equal(nuevo + "|2|" + viejo, Db.Sql(estado, hijo, nuevo));
        }
    }
}
