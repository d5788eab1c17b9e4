/*
 * Integration tests for RFlujos, which turns a valija's subproduct rows into cases with their
 * documents, folios and tracking instances. The constructor clears data for case types 11000 to
 * 11999, seeds two subproducts, makes device 1101 client 3's DispositivoID, and ensures flow 3
 * with state 11001. Data passes from ObtieneIdTipoEsp, which builds a type filter, through
 * BusinessValija.ObtieneDTSubproducto, which returns the rows, to ObtieneESubproducto, which maps
 * them, and then to CreaExpedientesND, which stores them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Syvirix.WSImagenes;
using Xunit;

namespace BusinessWsImagenes.Tests
{
    /// <summary>A valija's subproducts become cases, their documents and their tracking instances.</summary>
    [Collection("db")]
    public class RFlujosTests
    {
        // Case type 3 and flow 3 are those RFlujos gives a non-digital valija (ExpIDVal, FlujoID);
        // its case document is type 11002 (db/11_rflujos.sql), stored on device 1101.
        private const int Estado = 11001, Dispositivo = 1101;
        /// <summary>
        /// Field initializers, so each test gets fresh instances.
        /// </summary>
        private readonly RFlujos flujos = new RFlujos(Db.Connection);
        private readonly BusinessValija valija = new BusinessValija(Db.Provider, Db.Connection);

        public RFlujosTests()
        {
            // TD11002 is emptied entirely, not just for this test's rows.
            Db.Sql("DELETE FROM TKF.Subproducto WHERE TipoExpediente BETWEEN 11000 AND 11999; DELETE FROM TKF.Folio WHERE ExpID BETWEEN 11000 AND 11999;" +
                   "DELETE FROM TK_Instancia WHERE EstadoID = 11001; DELETE FROM TD11002; DELETE FROM DigitalizaMain WHERE TipoDocumentoID IN (11001, 11002)");
            Db.Sql("INSERT INTO TKF.Subproducto (FamiliaID, ProductoID, TipoExpediente, DescripcionFamilia, DescripcionProducto, DescripcionSubproducto, " +
                   "SIRHDestinoDigital, SIRHDestinoFisico, NombreSIRHDestinoFisico, EsDigitalizado, EsLote, NombreFolioLlave) VALUES " +
                   "(11, 12, 11001, 'Fam', 'Prod', 'Sub1', 13, 14, 'Archivo', 0, 1, 'Folio'), (11, 15, 11002, 'Fam', 'Prod', 'Sub2', 16, 17, NULL, 1, 0, 'Folio')");
            Db.Sql("DELETE FROM Dispositivos WHERE DevNoID = @p0; DELETE FROM CFG_CfgCliente WHERE ExpID = 3 AND Parametro = 'DispositivoID'", Dispositivo);
            Db.Sql("INSERT INTO Dispositivos (DevNoID, Descripcion, RutaFis, Capacidadmax) VALUES (@p0, 'd11', @p1, 1000000)", Dispositivo, Path.Combine(Path.GetTempPath(), "wsi11"));
            // Valor is stored as text, so the device ID is bound as a string.
            Db.Sql("INSERT INTO CFG_CfgCliente VALUES (3, 'DispositivoID', @p0)", Dispositivo.ToString());
            // INSERT IGNORE keeps an existing flow 3 row; REPLACE resets the state row.
            Db.Sql("INSERT IGNORE INTO TK_Flujo VALUES (3, 'Recepcion de expedientes no digitales'); REPLACE INTO TK_Estado VALUES (@p0, 3, 'Recibido', 1, 0, NULL)", Estado);
        }

        [Fact]
        public void CreaExpedientesND_StoresEachCaseDocument_ItsTrackingInstance_AndItsOwnFolio()
        {
            // The valija document whose DocID becomes the parent of every case document.
            long docVal = Convert.ToInt64(Db.Sql("INSERT INTO DigitalizaMain (ProyectoID, TipoDocumentoID) VALUES (0, 11001); SELECT LAST_INSERT_ID()"));
            DataTable filas = valija.ObtieneDTSubproducto(flujos.ObtieneIdTipoEsp(new[] { 11001, 11002 }));
            flujos.CreaExpedientesND(flujos.ObtieneESubproducto(filas), docVal, new BusinessWebScan(Db.Provider, Db.Connection));

            // The earliest case document created under the valija.
            long doc = Convert.ToInt64(Db.Sql("SELECT MIN(DocID) FROM DigitalizaMain WHERE DocPID = @p0", docVal));
            String lote = Convert.ToString(Db.Sql("SELECT LoteID FROM DigitalizaMain WHERE DocID = @p0", doc));
            // Expected Ruta is "0\", the first seven characters of the LoteID, a backslash, then
            // the rest.
            Assert.Equal("0|11002|1|1|0\\" + lote.Substring(0, 7) + "\\" + lote.Substring(7),
                Db.Sql("SELECT CONCAT_WS('|', ProyectoID, TipoDocumentoID, Consecutivo, ErrorID, Ruta) FROM DigitalizaMain WHERE DocID = @p0", doc));
            // Each case document gets an instance in flow 3 and state Estado with ExpID 0.
            Assert.Equal("3|" + Estado + "|0|Creación de expediente",
                Db.Sql("SELECT CONCAT_WS('|', FlujoID, EstadoID, ExpID, Observaciones) FROM TK_Instancia WHERE Llave = @p0 AND Tipo = 0", doc));
            // Each subproduct's folio, handed out for its case type, is in the field its NombreFolioLlave names.
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd") + "|11001,11002", Db.Sql("SELECT CONCAT(MAX(Fecha), '|', GROUP_CONCAT(TipoExpID ORDER BY FolioID)) FROM TKF.Folio WHERE ExpID BETWEEN 11000 AND 11999"));
            String folios = Convert.ToString(Db.Sql("SELECT GROUP_CONCAT(Folio ORDER BY FolioID) FROM TKF.Folio WHERE ExpID BETWEEN 11000 AND 11999"));
            // In DocID order, each case document's TD11002 Folio matches the folios in FolioID
            // order.
            Assert.Equal(folios, Db.Sql("SELECT GROUP_CONCAT(t.Folio ORDER BY d.DocID) FROM DigitalizaMain d JOIN TD11002 t ON t.DocID = d.DocID AND t.Fecha_Creacion IS NOT NULL WHERE d.DocPID = @p0", docVal));
            // A further folio for type 11001 must differ from every one already issued.
            String siguiente = flujos.CreaFolio(11001);
            Assert.DoesNotContain(siguiente, folios.Split(','));
        }

        [Fact]
        public void ObtieneESubproducto_MapsTheRows_AndTheValijaTypeGivesCaseTypeAndFlow()
        {
            // An empty type list gives an empty filter string.
            Assert.Equal(String.Empty, flujos.ObtieneIdTipoEsp(new int[0]));
            List<ESubproducto> subs = flujos.ObtieneESubproducto(valija.ObtieneDTSubproducto(flujos.ObtieneIdTipoEsp(new[] { 11001, 11002 })));
            // The seeded rows map to TipoExpedienteCve "LN" and "ED", in row order.
            Assert.Equal(new[] { "LN", "ED" }, subs.Select(s => s.TipoExpedienteCve));
            ESubproducto a = subs[0], b = subs[1];
            Assert.Equal((11, 12, 11001, "Fam", "Prod", "Sub1", 13, 14, "Archivo", "Folio"), (a.FamiliaID, a.ProductoID, a.TipoExpediente,
                a.DescripcionFamilia, a.DescripcionProducto, a.DescripcionSubproducto, a.SIRHDestinoDigital, a.SIRHDestinoFisico, a.NombreSIRHDestinoFisico, a.NombreFolioLlave));
            // A NULL NombreSIRHDestinoFisico maps to an empty string.
            Assert.Equal((15, ""), (b.ProductoID, b.NombreSIRHDestinoFisico));

            // Worked mapping: VN gives case type 3, VD 2, VL 4, and an undefined value 0.
            Assert.Equal(new[] { 3, 2, 4, 0 }, new[] { TipoValijaEnum.VN, TipoValijaEnum.VD, TipoValijaEnum.VL, (TipoValijaEnum)9 }.Select(flujos.ExpIDVal));
            // Flows: VN gives 3, VD 2, VL 3.
            Assert.Equal(new[] { 3, 2, 3 }, new[] { TipoValijaEnum.VN, TipoValijaEnum.VD, TipoValijaEnum.VL }.Select(flujos.FlujoID));
        }
    }
}
