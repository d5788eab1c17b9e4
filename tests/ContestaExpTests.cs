/*
 * Builds one case in the database and checks that BusinessContestaExp answers it by its key, by a
 * document's metadata and by folio, decrypts its files and reports its errors. The constructor
 * defines types 4001 (the case, keyed by Cliente and Folio), 4002 (a sheet in group 4090) and 4003
 * (a separator), with their tables and insert procedures. It also makes one central key per
 * CifradoID with the 200 plain bytes encrypted under it. It then saves a batch and the documents
 * through BusinessGuardaImg and links the case to a flow instance. xUnit builds a new instance for
 * each test, so the deletes at the start reset what the last test left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using BusinessWsImagenes.DataObject;
using Syvirix.WSImagenes;
using Xunit;

namespace BusinessWsImagenes.Tests
{
    /// <summary>Answer a case and its files (plain and encrypted with each CifradoID).</summary>
    [Collection("db")]
    public class ContestaExpTests
    {
        /// <summary>
        /// Grupo and Estado are the group and state of the case's instance; the error test adds 1
        /// to each to miss it.
        /// </summary>
        private const int ExpId = 4000, Grupo = 7, Estado = 40;
        private readonly byte[] plano = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
        private readonly String dir = Directory.CreateTempSubdirectory("contesta").FullName;
        private readonly BusinessContestaExp contesta = new BusinessContestaExp(Db.Provider, Db.Connection);
        private readonly Dictionary<int, String> cifrados = new Dictionary<int, String>();
        private readonly BusinessGuardaImg guarda = new BusinessGuardaImg(Db.Provider, Db.Connection);
        private readonly String lote, rutaLote;
        private int consecutivo;
        private readonly long caso, hoja, separador;
        /// <summary>
        /// Matches the case as saved: parent type 4001 with Cliente 77 and Folio F-4000.
        /// </summary>
        private readonly clsLlaveExpediente llave = new clsLlaveExpediente
        {
            TipoDocIDPadre = 4001,
            Campos = new[] { new clsLlaveCampo { Campo = "Cliente", Valor = "77", TipoDato = 1 }, new clsLlaveCampo { Campo = "Folio", Valor = "F-4000", TipoDato = 2 } }
        };

        public ContestaExpTests()
        {
            Db.Sql("CREATE TABLE IF NOT EXISTS TD4001 (DocID BIGINT PRIMARY KEY, Cliente INT, Folio VARCHAR(20)); DELETE FROM TD4001;" +
                   "CREATE TABLE IF NOT EXISTS TD4002 (DocID BIGINT PRIMARY KEY, Nota VARCHAR(50)); DELETE FROM TD4002");
            // One insert procedure per type, taking the document id and then the type's fields in
            // order; Guarda passes its values in that same order.
            Db.Sql("CREATE OR REPLACE PROCEDURE WSI_InsDoc4001(IN iDocID BIGINT, IN Cliente INT, IN Folio VARCHAR(20)) INSERT INTO TD4001 VALUES (iDocID, Cliente, Folio);" +
                   "CREATE OR REPLACE PROCEDURE WSI_InsDoc4002(IN iDocID BIGINT, IN Nota VARCHAR(50)) INSERT INTO TD4002 VALUES (iDocID, Nota)");
            Db.Sql("DELETE FROM TK_Instancia WHERE ExpID = @p0; DELETE FROM DigitalizaMain WHERE ProyectoID = @p0; DELETE FROM Lotes WHERE ProyectoID = @p0", ExpId);
            Db.Sql("DELETE FROM CFG_CamposTipoDocumento WHERE TipoDocumentoID BETWEEN 4000 AND 4999; DELETE FROM CFG_TipoDocumento WHERE TipoDocumentoID BETWEEN 4000 AND 4999");
            // Only the sheet type has a group, 4090, and only the separator type has Separador
            // set.
            Db.Sql("INSERT INTO CFG_TipoDocumento (TipoDocumentoID, ExpID, Descripcion, TipoDocPID, Separador, TipoDocIdGrupo, Tabla) VALUES (4001, @p0, 'Caso', NULL, 0, NULL, 'TD4001'), (4002, @p0, 'Hoja', 4001, 0, 4090, 'TD4002'), (4003, @p0, 'Separador', 4001, 1, NULL, NULL)", ExpId);
            Db.Sql("INSERT INTO CFG_CamposTipoDocumento (TipoDocumentoID, CampoID, Nombre, TipoDato, EsLlave, Orden) VALUES (4001, 1, 'Cliente', 1, 1, 1), (4001, 2, 'Folio', 2, 1, 2), (4002, 1, 'Nota', 2, 0, 1)");
            // Device 1, the one FnAgregarLoteTransaccional records on its batches, is this test's folder.
            Db.Sql("REPLACE INTO Dispositivos (DevNoID, Descripcion, RutaFis, Capacidadmax) VALUES (1, 'd1', @p0, 1000000)", dir);

            // Central keys made here, one per CifradoID, and the plain bytes encrypted with each.
            Db.Sql("DELETE FROM CFG_LlaveCentral WHERE CifradoID IN (1, 2, 3)");
            using (DES des = DES.Create())
                Cifra(1, des.Key, des.IV, des.EncryptCbc(plano, des.IV));
            using (RSA rsa = RSA.Create(1024))
            {
                // The key pair's XML, private part included, goes in PublicKey, and Keypair stays
                // empty.
                Db.Sql("INSERT INTO CFG_LlaveCentral (PublicKey, Keypair, CifradoID) VALUES (@p0, '', 2)", rsa.ToXmlString(true));
                // 86 bytes is the most OAEP with SHA-1 takes under a 1024-bit key (128 - 2*20 -
                // 2), so the 200 bytes go as 86, 86 and 28, each encrypted to 128 bytes, 384 in
                // all.
                byte[] bloques = plano.Chunk(86).SelectMany(p => rsa.Encrypt(p, RSAEncryptionPadding.OaepSHA1)).ToArray();
                File.WriteAllBytes(cifrados[2] = Path.Combine(dir, "rsa.cif"), bloques);
            }
            using (Aes aes = Aes.Create())
                Cifra(3, aes.Key, aes.IV, aes.EncryptCbc(plano, aes.IV));

            // The case is saved as BusinessGuardaImg saves it: a batch, then each document with its path in it.
            guarda.FnAgregarLoteTransaccional("1", ref rutaLote, ref lote, dir, "", 3, ExpId, "5");
            caso = Guarda(4001, 0, "caso.pdf", plano, 0, "77", "F-4000");
            // The sheet's file holds the AES bytes of CifradoID 3, which the UPDATE below marks on
            // it, so answers must decrypt it back to the plain bytes.
            hoja = Guarda(4002, caso, "hoja.cif", File.ReadAllBytes(cifrados[3]), 0, "firmada");
            // The separator row is inserted directly, with Ruta 'separador' and no file; the first
            // test expects it with Separador true and no bytes.
            separador = Convert.ToInt64(Db.Sql("INSERT INTO DigitalizaMain (ProyectoID, TipoDocumentoID, DocPID, Ruta, UsrID, ErrorID) VALUES (@p0, 4003, @p1, 'separador', 5, 1); SELECT LAST_INSERT_ID()", ExpId, caso));
            // Saved as remote with no file; the answers by key leave it out, though
            // ObtenExpedienteXLlave counts it among its four rows.
            Guarda(4002, caso, "borrado.pdf", null, 1, "borrado");
            Db.Sql("UPDATE DigitalizaMain SET ExtID = 2, CifradoID = 3 WHERE DocID = @p0", hoja);
            // The instance ties the case's DocID to the project, group and state that
            // ContestaExpediente is asked for.
            Db.Sql("INSERT INTO TK_Instancia (FlujoID, EstadoID, Llave, ExpID, GrupoID) VALUES (1, @p0, @p1, @p2, @p3)", Estado, caso, ExpId, Grupo);
        }

        private void Cifra(int cifradoId, byte[] key, byte[] iv, byte[] datos)
        {
            // The key goes in PublicKey and the IV in Keypair, both as Base64; the file is named
            // after its CifradoID.
            Db.Sql("INSERT INTO CFG_LlaveCentral (PublicKey, Keypair, CifradoID) VALUES (@p0, @p1, @p2)", Convert.ToBase64String(key), Convert.ToBase64String(iv), cifradoId);
            File.WriteAllBytes(cifrados[cifradoId] = Path.Combine(dir, cifradoId + ".cif"), datos);
        }

        /// <summary>Writes the file where the C# path rules put it (device root, then the batch's path) and saves the document.</summary>
        private long Guarda(int tipo, long padre, String archivo, byte[] datos, int remoto, params String[] valores)
        {
            // docId starts at 0 and comes back by ref; a document with no bytes gets a path but no
            // file.
            long docId = 0;
            String ruta = rutaLote + "\\" + archivo;
            if (datos != null) File.WriteAllBytes(Path.Combine(dir, ruta), datos);
            guarda.HacerTransaccion(ExpId, ref docId, lote, ++consecutivo, 5, ruta, padre,
                new DocReceive { TipoDoc = tipo, Campos = valores.Select(v => new CampoReceive { Valor = v }).ToArray() }, remoto);
            return docId;
        }

        [Fact]
        public void ContestaExpediente_AnswersTheCaseByItsKey_WithItsFiles()
        {
            List<clsFileHSM> archivos = contesta.ContestaExpediente(llave, ExpId, 0, 1, Grupo);
            Assert.Equal(new[] { caso, hoja, separador }, archivos.Select(a => a.DocID));
            // The separator, though inserted directly, is answered third with Consecutivo 3.
            Assert.Equal(new[] { 1, 2, 3 }, archivos.Select(a => a.Consecutivo));
            Assert.Equal(plano, archivos[0].ArrayFile);
            Assert.Equal(plano, archivos[1].ArrayFile);
            Assert.Equal(new[] { ".pdf", ".pdf" }, archivos.Take(2).Select(a => a.Ext));
            Assert.True(archivos[2].Separador);
            Assert.Null(archivos[2].ArrayFile);

            // A type filter of 4002 leaves only the sheet, while 0 asks for every type.
            Assert.Equal(hoja, Assert.Single(contesta.ContestaExpediente(llave, ExpId, 4002, 1, Grupo)).DocID);
            Assert.Equal(3, contesta.ContestaExpediente(llave, ExpId, 0, 1, Grupo, Estado).Count);
            Assert.Equal(caso, contesta.ConstestaLlaveND("F-4000"));
            using (var con = new BusinessConexion().AbreConexion(Db.Connection, Db.Provider))
            {
                contesta.Conexion = con;
                // ObtenExpedienteXLlave runs on the Conexion set above and takes the key as text:
                // Campo=value pairs split by '|', with the text value in brackets. Its four rows
                // are the case, the sheet, the separator and the remote document.
                Assert.Equal(4, contesta.ObtenExpedienteXLlave(4001, "Cliente=77|Folio=[F-4000]", ExpId, Grupo).Tables[0].Rows.Count);
            }
        }

        [Fact]
        public void ContestaExpedienteXMetaDocId_AnswersTheCaseOfADocument_OrItAndItsChildrenOfAGroup()
        {
            List<clsFileHSM> archivos = contesta.ContestaExpedienteXMetaDocId((int)hoja, Grupo, "Nota", "firmada", false, 0);
            Assert.Equal(new[] { caso, hoja, separador }, archivos.Select(a => a.DocID));
            Assert.Equal(plano, archivos[1].ArrayFile);
            // The sheet reports its group 4090; the case and the separator, which have none,
            // report their own type.
            Assert.Equal(new[] { 4001, 4090, 4003 }, archivos.Select(a => a.TipoDocIdGrupo));
            Assert.Equal(5, archivos[0].CreatedBy);

            // With true and group 4090 only the document and its children of that group come back,
            // so the separator, which has no group, is left out.
            archivos = contesta.ContestaExpedienteXMetaDocId((int)caso, Grupo, "Cliente", "77", true, 4090);
            Assert.Equal(new[] { caso, hoja }, archivos.Select(a => a.DocID));
        }

        [Fact]
        public void ObtenArchivo_DecryptsEachCifradoID_ToThePlainBytes()
        {
            foreach (int cifradoId in new[] { 1, 2, 3 })
                Assert.Equal(plano, contesta.ObtenArchivo(cifrados[cifradoId], false, ExpId, cifradoId));
            // A file that the key of its CifradoID does not open comes back as null.
            Assert.Null(contesta.ObtenArchivo(cifrados[3], false, ExpId, 2));
        }

        [Fact]
        public void Errors_NoSuchCase_TypeOrFile_AndAnUnknownCifradoID()
        {
            // A key missing Folio, a wrong group, a wrong state and a metadata value that does not
            // match each make the case not found.
            clsLlaveExpediente otra = new clsLlaveExpediente { TipoDocIDPadre = 4001, Campos = new[] { llave.Campos[0] } };
            Assert.Contains("No se pudo encontrar el expediente", Assert.ThrowsAny<Exception>(() => contesta.ContestaExpediente(otra, ExpId, 0, 1, Grupo)).Message);
            Assert.Contains("No se pudo encontrar el expediente", Assert.ThrowsAny<Exception>(() => contesta.ContestaExpediente(llave, ExpId, 0, 1, Grupo + 1)).Message);
            Assert.Contains("No se pudo encontrar el expediente", Assert.ThrowsAny<Exception>(() => contesta.ContestaExpediente(llave, ExpId, 0, 1, Grupo, Estado + 1)).Message);
            Assert.Contains("No se pudo encontrar el expediente", Assert.ThrowsAny<Exception>(() => contesta.ContestaExpedienteXMetaDocId((int)hoja, Grupo, "Nota", "otra", false, 0)).Message);
            Assert.Contains("No se encontró el tipo [4009]", Assert.ThrowsAny<Exception>(() => contesta.ContestaExpediente(llave, ExpId, 4009, 1, Grupo)).Message);
            Assert.Contains("No se enviaron datos llave", Assert.ThrowsAny<Exception>(() => contesta.ContestaExpediente(new clsLlaveExpediente { Campos = new clsLlaveCampo[0] }, ExpId, 0, 1, Grupo, Estado)).Message);
            // An unknown folio gives 0 instead of an exception.
            Assert.Equal(0, contesta.ConstestaLlaveND("F-0000"));

            Assert.Contains("Error al Cargar el Archivo", Assert.ThrowsAny<Exception>(() => contesta.ObtenArchivo(cifrados[3], false, ExpId, 9)).Message);
            Assert.Contains("No existe el Archivo", Assert.ThrowsAny<Exception>(() => contesta.ObtenArchivo(Path.Combine(dir, "no.pdf"), false, ExpId, 0)).Message);
        }
    }
}
