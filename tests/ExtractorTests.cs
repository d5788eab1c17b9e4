/*
 * Checks BussinesExtractor's configuration of project 10001 through insert, read, update and
 * remove. This covers its CFG_ProyectoMega row and relations made of one CFG_TipoDocMega row with
 * its CFG_ExpMetadata rows. The constructor clears the project's rows and ensures the descriptions
 * of fields 1 and 2 of type 10001, which reading a relation returns as NombreCampo. Both tests
 * expect a failure to leave no rows behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvirix.WSImagenes;
using Xunit;

namespace BusinessWsImagenes.Tests
{
    /// <summary>Extractor configuration (project, document types, metadata).</summary>
    [Collection("db")]
    public class ExtractorTests
    {
        private const short Proy = 10001;
        private const int Exp = 10001;
        private readonly BussinesExtractor extractor = new BussinesExtractor(Db.Provider, Db.Connection);

        public ExtractorTests()
        {
            Db.Sql("DELETE FROM CFG_ProyectoMega WHERE ExpID = @p0", Exp);
            Db.Sql("DELETE FROM CFG_TipoDocMega WHERE ExpID = @p0", Exp);
            Db.Sql("DELETE FROM CFG_ExpMetadata WHERE ExpID = @p0", Exp);
            Db.Sql("REPLACE INTO CFG_CamposTipoDocumento (TipoDocumentoID, CampoID, Nombre, Descripcion) VALUES (10001, 1, 'RFC', 'RFC del cliente'), (10001, 2, 'Nombre', 'Nombre del cliente')");
        }

        /// <summary>
        /// TipoDocMega 77 and V2 9 stay fixed; ValidarMetadato, V1 and one metadata row per (field,
        /// exportable) pair are what each call varies.
        /// </summary>
        private static CFGRelacion Relacion(int tipoDoc, bool validar, int v1, params (int campo, bool exportable)[] campos)
        {
            return new CFGRelacion {
                CFGTipoDocMega = new CFGTipoDocMega { ProyectoID = Proy, ExpID = Exp, TipodocID = tipoDoc, TipoDocMega = 77, ValidarMetadato = validar, V1 = v1, V2 = 9 },
                CFGMetadatos = campos.Select(c => new CFGExpMetadata { ExpID = Exp, TipodocID = tipoDoc, CampoID = c.campo, Exportable = c.exportable }).ToList()
            };
        }

        [Fact]
        public void Proyecto_Relacion_InsertedReadUpdatedAndRemoved()
        {
            CFGProyectoMega p = new CFGProyectoMega { ProyectoID = Proy, ExpID = Exp, Digicenter = 1, ProyIDMega = 500, DispositivoID = 3, EstadoID = 1, TipoLoteID = 4, EntidadID = 5, UsrID = 6, GenerarArchivo = true };
            Assert.True(extractor.InsertaProyectoExtractor(p));
            // GenerarArchivo is checked as 1 or 0 in the WHERE, so the query finds the row only
            // once the flag was written.
            Assert.Equal(500, Convert.ToInt32(Db.Sql("SELECT ProyIDMega FROM CFG_ProyectoMega WHERE ProyectoID = @p0 AND ExpID = @p1 AND GenerarArchivo = 1", Proy, Exp)));
            p.ProyIDMega = 501;
            p.GenerarArchivo = false;
            Assert.True(extractor.ActualizaCFGProyecto(p));
            Assert.Equal(501, Convert.ToInt32(Db.Sql("SELECT ProyIDMega FROM CFG_ProyectoMega WHERE ProyectoID = @p0 AND ExpID = @p1 AND GenerarArchivo = 0", Proy, Exp)));

            Assert.True(extractor.InsertaRelacion(Relacion(10001, true, 8, (1, true), (2, false))));
            CFGRelacion leida = extractor.EditaTipoDocumento(Proy, Exp, 10001);
            Assert.Equal((Proy, Exp, 10001, 77, true, 8, 9), (leida.CFGTipoDocMega.ProyectoID, leida.CFGTipoDocMega.ExpID, leida.CFGTipoDocMega.TipodocID,
                leida.CFGTipoDocMega.TipoDocMega, leida.CFGTipoDocMega.ValidarMetadato, leida.CFGTipoDocMega.V1, leida.CFGTipoDocMega.V2));
            // NombreCampo comes from the Descripcion column, not from Nombre.
            Assert.Equal(new[] { (1, true, "RFC del cliente"), (2, false, "Nombre del cliente") },
                leida.CFGMetadatos.Select(m => (m.CampoID, m.Exportable, m.NombreCampo)));

            Assert.True(extractor.ActualizaRelacion(Relacion(10001, false, 12, (1, false), (2, true))));
            leida = extractor.EditaTipoDocumento(Proy, Exp, 10001);
            Assert.False(leida.CFGTipoDocMega.ValidarMetadato);
            Assert.Equal(12, leida.CFGTipoDocMega.V1);
            Assert.Equal(new[] { false, true }, leida.CFGMetadatos.Select(m => m.Exportable));

            // A removed relation is gone whole, and can be made again.
            Assert.True(extractor.EliminaRelacion(Proy, Exp, 10001));
            // Assert.Throws wants the exact type Exception, not a subclass.
            Assert.Throws<Exception>(() => extractor.EditaTipoDocumento(Proy, Exp, 10001));
            Assert.True(extractor.InsertaRelacion(Relacion(10001, true, 8, (2, true))));
            leida = extractor.EditaTipoDocumento(Proy, Exp, 10001);
            Assert.Equal(8, leida.CFGTipoDocMega.V1);
            Assert.Equal(2, Assert.Single(leida.CFGMetadatos).CampoID);
        }

        [Fact]
        public void UpdateOfAMissingRelation_CreatesNothing_AndAFailingMetadataInsert_LeavesNothing()
        {
            // The update reports true though there was nothing to update, and it adds no metadata
            // rows.
            Assert.True(extractor.ActualizaRelacion(Relacion(10002, true, 1, (1, true))));
            Exception ex = Assert.Throws<Exception>(() => extractor.EditaTipoDocumento(Proy, Exp, 10002));
            Assert.StartsWith("Ocurrio un errror durante la obtencion", ex.Message);
            Assert.Equal(0L, Convert.ToInt64(Db.Sql("SELECT COUNT(*) FROM CFG_ExpMetadata WHERE ExpID = @p0", Exp)));

            // Field 1 twice in one relation gives a duplicate entry whose key values,
            // 10001-10003-1, are the ExpID, TipodocID and CampoID.
            ex = Assert.Throws<Exception>(() => extractor.InsertaRelacion(Relacion(10003, true, 1, (1, true), (1, false))));
            Assert.StartsWith("Ocurrio un error durante la insercion de la relacion de documentos. ", ex.Message);
            Assert.Contains("'10001-10003-1'", ex.Message);
            // The type row, written before the metadata failed, is gone too, so the insert is
            // undone whole.
            Assert.Equal(0L, Convert.ToInt64(Db.Sql("SELECT COUNT(*) FROM CFG_TipoDocMega WHERE ExpID = @p0", Exp)));
            Assert.Equal(0L, Convert.ToInt64(Db.Sql("SELECT COUNT(*) FROM CFG_ExpMetadata WHERE ExpID = @p0", Exp)));
        }
    }
}
