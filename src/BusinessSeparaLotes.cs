/*
 * Reclassifies a document into a new record and type, optionally inserts it into the batch table
 * when the "UsaValija" parameter is on, creates its tracking record and links it to a batch, all
 * in one serializable transaction that commits only if every step succeeds. A separate method
 * builds a reassigned batch by sending the documents as XML. The constructor sets the shared
 * static CDataAccessLayer.DbProvider. Failures are logged and rethrown as a plain Exception whose
 * text hides database details.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using Syvirix.DAL;

using BusinessWsImagenes;
using BusinessWsImagenes.DataObject;
using System.Data;

namespace Syvirix.WSImagenes
{
    public class BusinessSeparaLotes
    {
        private ILog logger = LogManager.GetLogger("LoggerBusinessWsImagenes");

        public BusinessSeparaLotes(string dbProvider, string connectionString)
        {
            BDbProvider = dbProvider;
            CDataAccessLayer.DbProvider = BDbProvider;
            BConnectionString = connectionString;
        }
        private string BDbProvider { get; set; }
        private string BConnectionString { get; set; }

        /// <summary>
        /// Generic text used instead of the real message when the failure is a SqlException.
        /// </summary>
        private const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";

        public void SeparaLote(long docId, int tipoDocId, int expId, string userId, int perfilId, int grupoId, int noIdentidad, string campos,
            string valores, string docsHijos, long docIdLote, int tipoDocIdAnterior, int flujoId, string observaciones, string ip)
        {
            // Initial state and configuration are read through their own objects before the
            // transaction opens, so these reads are not part of it.
            BusinessTracking trackingEstado = new BusinessTracking(BDbProvider, BConnectionString);
            int estado = trackingEstado.ObtieneEstadoInicial(flujoId);
            CargaParametros parametrosConfiguracion = new CargaParametros(BDbProvider, BConnectionString);
            // Any value other than "0" turns the batch insert on; "0" gives false, "1" gives true.
            // An empty table would throw here, before any connection is opened.
            bool usaValija = false == (parametrosConfiguracion.ObtenerParametros(new string[] { "UsaValija" }).Tables[0].Rows[0]["Valor"].Equals("0"));
            List<DbParameter> parametros = new List<DbParameter>();

            using (DbConnection connection = CDataAccessLayer.dpf.CreateConnection())
            {
                connection.ConnectionString = BConnectionString;
                connection.Open();
                // Serializable isolation holds range locks until commit or rollback, so the steps
                // below are isolated from concurrent writes to the rows they read.
                DbTransaction tran = connection.BeginTransaction(IsolationLevel.Serializable);
                try
                {
                    if (BDbProvider == "System.Data.SqlClient")
                    {
                        CDataAddParam.AddParametro(ref parametros, docId, "DocID", ParameterDirection.Input, DbType.Int64);
                        CDataAddParam.AddParametro(ref parametros, tipoDocIdAnterior, "TipoDocDesc", ParameterDirection.Input, DbType.Int16);
                        CDataAddParam.AddParametro(ref parametros, expId, "ExpIdNvo", ParameterDirection.Input, DbType.Int16);
                        CDataAddParam.AddParametro(ref parametros, tipoDocId, "TipoDocPIdNvo", ParameterDirection.Input, DbType.Int16);
                        // An empty or null list of child documents is sent as the literal text
                        // "NULL", not as a database null.
                        CDataAddParam.AddParametro(ref parametros, String.IsNullOrEmpty(docsHijos) ? "NULL" : docsHijos, "DocHijos",
                            ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref parametros, campos, "Campos", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref parametros, valores, "Valores", ParameterDirection.Input, DbType.String);
                        CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.WEB_CAMBIATIPOEXPEDIENTE, parametros, tran);
                    }
                    // The list is reused for the next procedure, so it must be emptied to avoid
                    // sending the previous parameters.
                    parametros.Clear();

                    if (usaValija)
                    {
                        if (BDbProvider == "System.Data.SqlClient")
                        {
                            CDataAddParam.AddParametro(ref parametros, docId, "DocIdD", ParameterDirection.Input, DbType.Int64);
                            CDataAddParam.AddParametro(ref parametros, noIdentidad, "Created_By", ParameterDirection.Input, DbType.String);
                            CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.TKF_INS_EXPLOTES, parametros, tran);
                        }
                        parametros.Clear();
                    }

                    BusinessTracking tracking = new BusinessTracking(BDbProvider, BConnectionString);
                    // The tracking record is written on the same transaction, so it rolls back
                    // with the rest if a later step fails.
                    tracking.CreaExpediente(docId, perfilId, observaciones, flujoId, userId, grupoId, ip, expId, estado, tran);

                    new BusinessTracking(BDbProvider, BConnectionString);
                    // The batch link also runs on this transaction; its exceptions reach the catch
                    // below already wrapped as plain Exceptions, so their text is passed on.
                    RelacionaExpedienteLote(docIdLote, docId, noIdentidad, tran);

                    tran.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback is attempted only while the connection is still open; the using
                    // block closes the connection afterwards.
                    if (connection.State == ConnectionState.Open)
                        tran.Rollback();

                    String errorMessage = ex is SqlException ? BDMessage : String.Empty;
                    logger.Error(errorMessage, ex);
                    if (!(ex is SqlException))
                        errorMessage += ex.Message;
                    throw new Exception(errorMessage);
                }
            }
        }
        /// <summary>
        /// Inserts the link between a document and its batch on the caller's transaction and does
        /// not commit; the caller owns commit and rollback. Errors are logged and rethrown as a
        /// plain Exception with the same masking as the other methods.
        /// </summary>
        public void RelacionaExpedienteLote(long docIdLote, long docId, int noIdentidad, DbTransaction tran)
        {
            List<DbParameter> parametros = new List<DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parametros, docId, "DocIDExp", ParameterDirection.Input, DbType.Int64);
                    CDataAddParam.AddParametro(ref parametros, docIdLote, "DocIDLote", ParameterDirection.Input, DbType.Int64);
                    CDataAddParam.AddParametro(ref parametros, noIdentidad, "NoIdentidad", ParameterDirection.Input, DbType.Int32);
                }
                // Runs on the given transaction, so its work is kept or discarded together with
                // the caller's other steps.
                CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TKF_INS_EXPLOTDIG, parametros, tran);
                parametros.Clear();
            }
            catch (Exception ex)
            {
                String errorMessage = ex is SqlException ? BDMessage : String.Empty;
                logger.Error(errorMessage, ex);
                if (!(ex is SqlException))
                    errorMessage += ex.Message;
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Sends the documents as serialized XML together with the batch identifiers and returns
        /// the first column of the first row of the procedure's first result as a 64-bit number.
        /// </summary>
        public Int64 ArmaLote(long docId, Int16 tipoDocId, LoteDoc[] documentos, long loteDocId, Int16 loteTipoDocId, int loteExpId)
        {
            try
            {
                LoteDocs docs = new LoteDocs();
                // The array is copied into the LoteDocs container so that it can be serialized to
                // XML in one call.
                docs.Documentos.AddRange(documentos);
                List<DbParameter> parametros = new List<DbParameter>();
                switch (BDbProvider) {
                    case "System.Data.SqlClient":
                        CDataAddParam.AddParametro(ref parametros, docId, "DocId", ParameterDirection.Input, DbType.Int64);
                        CDataAddParam.AddParametro(ref parametros, tipoDocId, "TipoDocId", ParameterDirection.Input, DbType.Int16);
                        CDataAddParam.AddParametro(ref parametros, docs.SerializeToXML(), "Docs", ParameterDirection.Input, DbType.Xml);
                        CDataAddParam.AddParametro(ref parametros, loteDocId, "LoteDocId", ParameterDirection.Input, DbType.Int64);
                        CDataAddParam.AddParametro(ref parametros, loteTipoDocId, "LoteTipoDocId", ParameterDirection.Input, DbType.Int16);
                        CDataAddParam.AddParametro(ref parametros, loteExpId, "LoteExpId", ParameterDirection.Input, DbType.Int32);
                        break;
                    // For OracleClient no parameters are added, so the procedure is called with an
                    // empty list.
                    case "System.Data.OracleClient":
                        break;
                }
                // Unlike SeparaLote, this call opens its own connection from the provider and
                // connection string, outside any transaction.
                DataSet ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.ARMALOTEREASIGNADO, parametros, BDbProvider, BConnectionString);
                parametros.Clear();
                // If the procedure returns no rows, indexing throws and the error is rethrown
                // through the catch below; a DBNull value would likewise fail in the conversion.
                return Convert.ToInt64(ds.Tables[0].Rows[0][0]);
            }
            catch (Exception ex)
            {
                String errorMessage = ex is SqlException ? BDMessage : String.Empty;
                logger.Error(errorMessage, ex);
                if (!(ex is SqlException))
                    errorMessage += ex.Message;
                throw new Exception(errorMessage);
            }
        }
    }
}
