/*
 * Checks BusinessHSMTool's storage-path builders and its request-history queries, and checks that
 * BusinessVisor and BusinessTiposDoc refuse at a licence check before they read any data. The
 * constructor deletes every row tied to project 9100 and rewrites three device rows, so each test
 * in the shared "db" collection starts from the same state. Documento and Lote insert
 * DigitalizaMain and Lotes rows. The document that Lote adds carries the Ruta that
 * HSM_GetRutaLotePackage reads. Consulta links a request to a history entry so that the history
 * queries have a row to find.
 */
using System;
using System.Data;
using System.IO;
using Syvirix.WSImagenes;
using Xunit;

namespace BusinessWsImagenes.Tests
{
    /// <summary>The viewer (behind its licence check), storage paths and history.</summary>
    [Collection("db")]
    public class VisorTests
    {
        /// <summary>
        /// Project id for every inserted row and for the constructor's cleanup; Consulta also
        /// stores it as the requesting user and as the history UserID.
        /// </summary>
        private const int Proy = 9100;
        /// <summary>
        /// Base folders stored for devices 9100 and 9102; the expected paths are built from them
        /// with Path.Combine, so the assertions follow the host's separator rules.
        /// </summary>
        private const String RutaFis = "/tmp/wsi9100\\hsm", Unc = "\\\\srv\\img";
        /// <summary>
        /// Fragment that every licence refusal must contain; the tests match on it instead of on
        /// the full message.
        /// </summary>
        private const String Licencia = "license is not valid for Aspose.Pdf";
        /// <summary>
        /// A fresh tool for each test instance, on the shared test connection.
        /// </summary>
        private readonly BusinessHSMTool tool = new BusinessHSMTool(Db.Provider, Db.Connection);

        public VisorTests()
        {
            // Removes leftovers of project 9100 from earlier runs: history rows, then requests,
            // documents and batches.
            Db.Sql("DELETE FROM HSM_HistConsultasFL WHERE UserID = @p0", Proy);
            Db.Sql("DELETE FROM HSM_SolicitudFL WHERE ProyectoID = @p0", Proy);
            Db.Sql("DELETE FROM DigitalizaMain WHERE ProyectoID = @p0", Proy);
            Db.Sql("DELETE FROM Lotes WHERE ProyectoID = @p0", Proy);
            // REPLACE lets this run again without duplicate keys: device 9100 points at RutaFis,
            // 9101 at its own folder and 9102 at the share.
            Db.Sql("REPLACE INTO Dispositivos (DevNoID, Descripcion, RutaFis, Capacidadmax) VALUES (9100, 'v', @p0, 1000), (9101, 'sin', '/tmp/wsi9101', 1000), (9102, 'unc', @p1, 1000)", RutaFis, Unc);
        }

        /// <summary>
        /// Both statements run in one command, so LAST_INSERT_ID returns the DocID that was just
        /// generated, and the method returns it as a long.
        /// </summary>
        private static long Documento(String lote, int tipo, long padre, String ruta)
        {
            return Convert.ToInt64(Db.Sql("INSERT INTO DigitalizaMain (ProyectoID, LoteID, TipoDocumentoID, DocPID, Ruta) VALUES (@p0, @p1, @p2, @p3, @p4); SELECT LAST_INSERT_ID()",
                Proy, lote, tipo, padre, ruta));
        }

        /// <summary>
        /// A null ruta leaves the batch with no document, which is the case that GetRutaLotePackage
        /// rejects for 9100S.
        /// </summary>
        private static void Lote(String lote, int version, int dispositivo, String ruta)
        {
            Db.Sql("INSERT INTO Lotes (LoteID, ProyectoID, DevNoID, Version) VALUES (@p0, @p1, @p2, @p3)", lote, Proy, dispositivo, version);
            if (ruta != null) Documento(lote, 9101, 0, ruta);
        }

        /// <summary>
        /// Assert.Throws requires exactly InvalidOperationException. Because the server cannot be
        /// reached, a call that tried to read data first would fail with some other type or
        /// message.
        /// </summary>
        [Fact]
        public void Visor_StopsAtTheLicenceCheck_BeforeAnyData()
        {
            // A connection string that reaches no server: the licence refuses first.
            const String ninguna = "Server=127.0.0.1;Port=1;Database=none;User ID=x;Password=x;";
            foreach (Action llamada in new Action[] {
                () => new BusinessVisor(Db.Provider, ninguna),
                () => new BusinessVisor(Db.Provider, ninguna, null),
                () => new BusinessVisor(ninguna),
                () => new BusinessTiposDoc(Db.Provider, ninguna).TiposDocumento(Proy) })
                Assert.Contains(Licencia, Assert.Throws<InvalidOperationException>(llamada).Message);
        }

        /// <summary>
        /// Version 1 keeps the folder of the document's relative path. Versions 2 and 3, with Ruta
        /// "Package", join project and batch with a backslash under the device folder.
        /// </summary>
        [Fact]
        public void GetRutaLotePackage_BuildsTheFolderOfEachVersion_AndRejectsBadRows()
        {
            Lote("9100V1", 1, 9100, Path.Combine("9100", "9100V1", "a.tif"));
            Lote("9100V2", 2, 9100, "Package");
            Lote("9100V3", 3, 9100, "Package");
            // Example: the document path 9100/9100V1/a.tif on device 9100 gives RutaFis, then
            // 9100, then 9100V1, with the file name dropped.
            Assert.Equal(Path.Combine(RutaFis, "9100", "9100V1"), tool.HSM_GetRutaLotePackage(Proy, "9100V1"));
            Assert.Equal(Path.Combine(RutaFis, "9100\\9100V2"), tool.HSM_GetRutaLotePackage(Proy, "9100V2"));
            Assert.Equal(Path.Combine(RutaFis, "9100\\9100V3"), tool.HSM_GetRutaLotePackage(Proy, "9100V3"));
            // A version-1 device on a network share: its RutaFis begins with a backslash.
            Lote("9100U", 1, 9102, Path.Combine("9100", "9100U", "a.tif"));
            // The UNC base is combined like any other base, so the share prefix stays at the
            // front.
            Assert.Equal(Path.Combine(Unc, "9100", "9100U"), tool.HSM_GetRutaLotePackage(Proy, "9100U"));

            // Each bad batch below maps to its own message: an unknown batch, version 1 with a
            // Package path, a batch on device 9101, version 4, and a version-2 batch with no
            // document.
            Lote("9100P", 1, 9100, "Package");
            Lote("9100B", 1, 9101, "9100/9100B/a.tif");
            Lote("9100V4", 4, 9100, "Package");
            Lote("9100S", 2, 9100, null);
            // ThrowsAny accepts any exception type; only the message fragment is fixed.
            Assert.Contains("informacion del Lote", Assert.ThrowsAny<Exception>(() => tool.HSM_GetRutaLotePackage(Proy, "9100X")).Message);
            Assert.Contains("incongruencia", Assert.ThrowsAny<Exception>(() => tool.HSM_GetRutaLotePackage(Proy, "9100P")).Message);
            Assert.Contains("no esta configurada", Assert.ThrowsAny<Exception>(() => tool.HSM_GetRutaLotePackage(Proy, "9100B")).Message);
            Assert.Contains("ruta del Lote", Assert.ThrowsAny<Exception>(() => tool.HSM_GetRutaLotePackage(Proy, "9100V4")).Message);
            Assert.Contains("datos de la ruta", Assert.ThrowsAny<Exception>(() => tool.HSM_GetRutaLotePackage(Proy, "9100S")).Message);
        }

        [Fact]
        public void GetRutaArchivo_BuildsTheFilePathOfEachVersion()
        {
            // Masks (db/06): LoteCFG 12 characters, DocIDCFG 10.
            Assert.Equal(Path.Combine(RutaFis, "9100/L/a.tif"), tool.HSM_GetRutaArchivo(1, 1234, RutaFis + " ", " 9100/L/a.tif", "9100", "L", 0));
            // A rooted relative path is reported in the returned string instead of by an
            // exception.
            Assert.StartsWith("{Error en la localizaci", tool.HSM_GetRutaArchivo(1, 1234, RutaFis, "/abs/a.tif", "9100", "L", 0));
            // Version 2 pads 1234 to twelve digits and ignores the last argument.
            Assert.Equal(Path.Combine(RutaFis, "9100\\L\\000000001234"), tool.HSM_GetRutaArchivo(2, 1234, RutaFis, "", "9100", "L", 3));
            // Version 3 pads to ten digits and appends the last argument as an extension when it
            // is nonzero; with zero it adds no suffix, as the next line shows.
            Assert.Equal(Path.Combine(RutaFis, "9100\\L\\0000001234.3"), tool.HSM_GetRutaArchivo(3, 1234, RutaFis, "", "9100", "L", 3));
            Assert.Equal(Path.Combine(RutaFis, "9100\\L\\0000001234"), tool.HSM_GetRutaArchivo(3, 1234, RutaFis, "", "9100", "L", 0));
            // An unknown version gives an empty string, not an exception.
            Assert.Equal(String.Empty, tool.HSM_GetRutaArchivo(9, 1234, RutaFis, "", "9100", "L", 0));
        }

        /// <summary>
        /// Makes a request for batch 9100F with the given date and status, then a history entry
        /// that links docId to that request, and returns the request number.
        /// </summary>
        private static long Consulta(long docId, String fecha, int status)
        {
            long solicitud = Convert.ToInt64(Db.Sql("INSERT INTO HSM_SolicitudFL (ProyectoID, LoteID, Usr_Sol, FechaSolicitud, Status, Observacion) VALUES (@p0, '9100F', @p0, @p1, @p2, 'en disco'); SELECT LAST_INSERT_ID()",
                Proy, fecha, status));
            Db.Sql("INSERT INTO HSM_HistConsultasFL (DocID, NumSolicitudFL, UserID, Direccion_ip, FechaIngresoHist) VALUES (@p0, @p1, @p2, '10.0.0.1', @p3)", docId, solicitud, Proy, fecha);
            return solicitud;
        }

        [Fact]
        public void ConsultaHistorica_GivesAnEmptyRange_AndStopsAtTheViewerForItsRows()
        {
            // Parent 0 makes this a root document of the request's batch.
            long caso = Documento("9100F", 9100, 0, "separador");
            Consulta(caso, "2031-01-15 10:00", 1);
            // A range after the entry's day gives a table with no rows and never calls the viewer.
            Assert.Empty(tool.ConsultaHistorica("2031-01-16", "2031-01-17").Tables[0].Rows);
            // Each row's parent document comes through BusinessVisor, which stops at its licence.
            Assert.Contains(Licencia, Assert.Throws<InvalidOperationException>(() => tool.ConsultaHistorica("2031-01-15", "2031-01-15")).Message);
        }

        [Fact]
        public void EstatusSolicitudFL_FiltersRequests_AndStopsAtTheViewerForTheirParents()
        {
            long caso = Documento("9100F", 9100, 0, "separador");
            Consulta(caso, "2031-01-15 10:00", 1);
            // Status "4" excludes the seeded status 1, and project Proy + 1 with an empty status
            // matches nothing.
            Assert.Empty(tool.EstatusSolicitudFL("2031-01-15", "2031-01-15", Proy, "4").Tables[0].Rows);
            Assert.Empty(tool.EstatusSolicitudFL("2031-01-15", "2031-01-15", Proy + 1, "").Tables[0].Rows);
            Assert.Empty(tool.EstatusSolicitudFL("2031-01-16", "2031-01-17", 0, null).Tables[0].Rows);
            // Project 0 with status "1" does reach the seeded request, so looking up its parent
            // ends at the licence.
            Assert.Contains(Licencia, Assert.Throws<InvalidOperationException>(() => tool.EstatusSolicitudFL("2031-01-15", "2031-01-15", 0, "1")).Message);
        }
    }
}
