/*
 * Data-access class that wraps stored procedures describing document types, their capture fields
 * and expediente configuration, and that builds folio strings from configurable parts. Nearly
 * every query method first checks that the provider string is System.Data.SqlClient and returns
 * null otherwise. It then runs the procedure in one of three ways: on the injected Conexion, on a
 * transaction the caller passes in, or on a fresh connection made from the provider and connection
 * string. The tree builders read one loaded data set and recurse over parent ids in memory, while
 * GetHijos queries the database again for each node. Folio generation reads a client parameter,
 * loads the folio layout rows it points to, renders them into an XML document and lets the
 * database compute the final value. Most failures are logged and rethrown as a plain Exception
 * whose message hides database errors behind a fixed text.
 */
using System.Configuration;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Syvirix.DAL;
using log4net;
using System.Data.SqlClient;
using System;
using System.Data.Common;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using BusinessWsImagenes;

namespace Syvirix.WSImagenes
{
    /// <summary>
    /// Instances hold a provider name, a connection string and an optional open connection. Nothing
    /// read from the database is kept between calls, so each public method is an independent round
    /// trip or chain of round trips. Callers can construct an instance per request or keep one, as
    /// long as they set Conexion and TimeoutComando before the calls that use them.
    /// </summary>
    public class BusinessWebScan
    {
        /// <summary>
        /// Every instance asks for the same named logger, so all instances write to one log stream;
        /// where that stream goes is decided by the log4net configuration, not here.
        /// </summary>
        private readonly ILog logger = log4net.LogManager.GetLogger("LoggerBusinessWsImagenes");

        /// <summary>
        /// Kinds of folio parts. CalculaFolio converts the integer in each layout row's ACCION
        /// column to this enum, so the numbers 1 to 7 must match what the layout table stores. A
        /// number outside that range converts without error but matches no case in the switch, and
        /// that part is then left out of the folio XML entirely.
        /// </summary>
        private enum TipoAccion
        {
            /// <summary>
            /// Constante
            /// </summary>
            Constante = 1,
            /// <summary>
            /// Base de datos
            /// </summary>
            BaseDatos = 2,
            /// <summary>
            /// Obtenido de una funciòn
            /// </summary>
            ObtenidoFuncion = 3,
            /// <summary>
            /// Calculado - Incremental
            /// </summary>
            CalculadoCadena = 4,
            /// <summary>
            /// Calculado - Fecha
            /// </summary>
            CalculadoFecha = 5,
            /// <summary>
            /// Consulta de base de datos calculada en ejecuciòn
            /// </summary>
            CalculadoEnBd = 6,
            /// <summary>
            /// Calculado - De base de datos
            /// </summary>
            CalculadoBaseDatos = 7,
        }

        /// <summary>
        /// Text that replaces the message of any SqlException before it reaches callers, so
        /// database details stay in the log only. For any other exception the catch blocks start
        /// from an empty prefix and append the original message, so callers see that message
        /// unchanged.
        /// </summary>
        private const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";
        /// <summary>
        /// Provider invariant name compared literally against System.Data.SqlClient by the query
        /// methods. Any other value, including null or a different casing, makes those methods
        /// return null (or return without acting, for the void ones) before any parameter is sent.
        /// </summary>
        private string BDbProvider
        {
            get;
            set;
        }
        /// <summary>
        /// Used whenever Conexion is null, and always by the methods that take neither a connection
        /// nor a transaction, such as ObtenerTipoDocId, GetSequential and CalculaFolio(string).
        /// </summary>
        private string BConnectionString
        {
            get;
            set;
        }
        private DbConnection conexion;
        /// <summary>
        /// Optional open connection supplied by the caller. When it is set, the methods that check
        /// it run their procedures on it with TimeoutComando instead of opening their own. No code
        /// in this class opens, closes or disposes it, so its lifetime belongs to whoever assigned
        /// it.
        /// </summary>
        public DbConnection Conexion
        {
            get { return conexion; }
            set { conexion = value; }
        }
        /// <summary>
        /// Passed only on the calls that go through Conexion or an explicitly given connection. It
        /// stays 0 unless the caller sets it; how 0 is treated is left to CDataAccessLayer.
        /// </summary>
        public int TimeoutComando { get; set; }

        /// <summary>
        /// CDataAccessLayer.DbProvider is assigned through the type name, so it is shared rather
        /// than per instance: constructing another BusinessWebScan with a different provider
        /// changes what the data layer sees for every instance. This constructor also injects the
        /// connection that later becomes Conexion.
        /// </summary>
        public BusinessWebScan(string sDbProvider, string sConnectionString, System.Data.Common.DbConnection conexion)
        {
            BDbProvider = sDbProvider;
            CDataAccessLayer.DbProvider = BDbProvider;
            BConnectionString = sConnectionString;
            this.conexion = conexion;
        }

        /// <summary>
        /// Without a connection argument Conexion stays null, so the methods that would use it fall
        /// back to opening their own connection from the provider and connection string.
        /// </summary>
        public BusinessWebScan(string sDbProvider, string sConnectionString)
        {
            BDbProvider = sDbProvider;
            CDataAccessLayer.DbProvider = BDbProvider;
            BConnectionString = sConnectionString;
        }

        /// <summary>
        /// Reads the provider from the DbProvider application setting. If that key is missing, the
        /// provider is null, and every method that checks the provider returns null without
        /// touching the database.
        /// </summary>
        public BusinessWebScan(string sConnectionString)
        {
            BDbProvider = ConfigurationManager.AppSettings["DbProvider"];
            CDataAccessLayer.DbProvider = BDbProvider;
            BConnectionString = sConnectionString;
        }

        
        /// <summary>
        /// Runs the delete procedure inside the caller's transaction, so committing or rolling back
        /// stays with the caller. Under a provider other than SqlClient nothing runs and null comes
        /// back, which the caller cannot tell apart from a procedure that returned no data set.
        /// </summary>
        public DataSet DelItemDocid(long idreg, int iTipoDocumentoID, DbTransaction tran)
        {
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, idreg, "idreg", ParameterDirection.Input, DbType.Int64);
                    // The document type id is passed as its decimal text although the parameter is
                    // declared Int32; the idreg value goes as a long.
                    CDataAddParam.AddParametro(ref parameterNames, iTipoDocumentoID.ToString(), "iTipoDocumentoID", ParameterDirection.Input, DbType.Int32);
                }
                else
                    return null;

                // Only this overload family uses the transaction-based ExecuteDataSet; the
                // connection string and Conexion are not consulted on this path.
                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_DELDOCTABLADIGITALIZAMAIN, parameterNames, tran);
            }
            catch (Exception ex)
            {
                // Error translation shared by the wrapped methods: a SqlException becomes
                // BDMessage, anything else becomes its own message after an empty prefix. The new
                // Exception does not carry the original as inner exception, so the original type
                // and stack trace survive only in the log entry written on the next line.
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }
        }
        /// <summary>
        /// Vista.
        /// </summary>
        /// <param name="DocId"></param>
        /// <returns></returns>
        public DataSet ObtieneDocInfo(long DocId)
        {
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, DocId, "iDocid", ParameterDirection.Input, DbType.Int64);
                }
                else
                    return null;

                DataSet ds = null;

                // Connection choice used throughout the class: with no injected connection the
                // procedure opens its own from the provider and connection string; otherwise it
                // runs on Conexion with TimeoutComando. Both paths send the same procedure and the
                // same iDocid parameter.
                if (Conexion == null)
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_OBTIENECAMPOSREMPLAZO, parameterNames, BDbProvider, BConnectionString);
                }
                else
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_OBTIENECAMPOSREMPLAZO, parameterNames, Conexion, TimeoutComando);
                }
                return ds;
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }
        }
        /// <summary>
        /// Transaction overload of the lookup above: the same procedure and iDocid parameter, but
        /// executed on dbTran, so it sees rows the caller has written in that transaction and not
        /// yet committed.
        /// </summary>
        public DataSet ObtieneDocInfo(long DocId, System.Data.Common.DbTransaction dbTran)
        {
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, DocId, "iDocid", ParameterDirection.Input, DbType.Int64);
                }
                else
                    return null;

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_OBTIENECAMPOSREMPLAZO, parameterNames, dbTran);
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }
        }
        /// <summary>
        /// Returns the raw data set for one expediente type. ObtieneExpCompleto and
        /// ObtieneExpCompletoVisor read table 0 as document types and table 1 as their fields. A
        /// null return under another provider reaches them as a null result.
        /// </summary>
        public DataSet ObtieneExpediente(int tipoExp)
        {
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, tipoExp, "Expedienteid", ParameterDirection.Input, DbType.Int32);
                }
                else
                    return null;

                DataSet ds = null;

                if (Conexion == null)
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_GetTipoExpediente,parameterNames,BDbProvider,BConnectionString);
                }
                else
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_GetTipoExpediente,parameterNames,Conexion,TimeoutComando);
                }
                return ds;
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }
        }


        /// <summary>
        /// Uses the connection passed in and ignores the Conexion property, but still takes the
        /// command timeout from TimeoutComando.
        /// </summary>
        public DataSet ObtieneExpediente(int tipoExp, System.Data.Common.DbConnection conexion)
        {
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, tipoExp, "Expedienteid", ParameterDirection.Input, DbType.Int32);
                }
                else
                    return null;

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_GetTipoExpediente, parameterNames, conexion, TimeoutComando);
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }
        }

        /// <summary>
        /// Builds the document-type tree of an expediente from a single call to ObtieneExpediente.
        /// Rows of table 0 whose TipoDocPID is 0 become the roots, in OrdenDigitalizacion order;
        /// ObtieneCampos attaches each node's fields from table 1, and ObtieneExpHijo hangs the
        /// rows that point at it underneath, recursively. Returns null when the query gives nothing
        /// or no rows, and an empty array when rows exist but none has TipoDocPID 0.
        /// </summary>
        public TiposDocumento[] ObtieneExpCompleto(int expId)
        {
            try
            {
                TiposDocumento[] docs = null;
                DataSet ds = ObtieneExpediente(expId);
                if (ds != null && ds.Tables.Count > 0 &&
                    ds.Tables[0].Rows.Count > 0)
                {
                    // Example: rows (TipoDocID 10, TipoDocPID 0, orden 2), (11, 0, orden 1) and
                    // (12, 10, orden 1) give the roots in the order 11 then 10, and 12 ends up as
                    // the only child of 10.
                    DataRow[] dr = ds.Tables[0].Select("TipoDocPID = 0", "OrdenDigitalizacion ASC");
                    docs = new TiposDocumento[dr.Count()];
                    for (int i = 0; i < dr.Length; i++)
                    {
                        TiposDocumento doc = new TiposDocumento();
                        // Null columns fall back to defaults: Activo and EnvioImg to true,
                        // OrdenDigitalizacion to 1, the other flags to false, numbers to 0 and
                        // text to empty. Roots never set TipoDocPID, so it keeps the default of a
                        // new TiposDocumento.
                        doc.Activo = dr[i]["Activo"] == DBNull.Value ? true : Convert.ToBoolean(dr[i]["Activo"]);
                        doc.Clon = dr[i]["Clon"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["Clon"]);
                        doc.Descripcion = dr[i]["Descripcion"] == DBNull.Value ? "" : Convert.ToString(dr[i]["Descripcion"]);
                        doc.EnvioImg = dr[i]["EnvioImg"] == DBNull.Value ? true : Convert.ToBoolean(dr[i]["EnvioImg"]);
                        doc.ExpId = dr[i]["ExpID"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["ExpID"]);
                        doc.Nombre = dr[i]["Nombre"] == DBNull.Value ? "" : Convert.ToString(dr[i]["Nombre"]);
                        doc.NombreMostrar = dr[i]["NombreMostrar"] == DBNull.Value ? "" : Convert.ToString(dr[i]["NombreMostrar"]);
                        doc.Obligatorio = dr[i]["EsObligatorio"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["EsObligatorio"]);
                        doc.OrdenDigital = dr[i]["OrdenDigitalizacion"] == DBNull.Value ? 1 : Convert.ToInt32(dr[i]["OrdenDigitalizacion"]);
                        doc.ResolucionId = dr[i]["ResolucionID"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["ResolucionID"]);
                        doc.Separador = dr[i]["Separador"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["Separador"]);
                        doc.Tabla = dr[i]["Tabla"] == DBNull.Value ? "" : Convert.ToString(dr[i]["Tabla"]);
                        doc.TipoDocClon = dr[i]["TipoDocClon"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["TipoDocClon"]);
                        doc.TipoDocID = dr[i]["TipoDocID"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["TipoDocID"]);

                        // These columns are read only when the result set has them, so the same
                        // mapping works for result sets with and without them. The check looks
                        // only at DescripcionExp, so when it passes, ObligatorioRFormas and
                        // EsPredeterminado must be present as well or the indexer throws.
                        if (dr[i].Table.Columns.Contains("DescripcionExp") || dr[i].Table.Columns.Contains("DESCRIPCIONEXP")) {
                            doc.DescripcionExpediente = dr[i]["DescripcionExp"] == DBNull.Value ? "" : Convert.ToString(dr[i]["DescripcionExp"]);
                            doc.ObligatorioRFormas = dr[i]["ObligatorioRFormas"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["ObligatorioRFormas"]);
                            doc.EsPredeterminado = dr[i]["EsPredeterminado"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["EsPredeterminado"]);
                        }

                        // MultiTiff is read only when the column exists; otherwise it keeps the
                        // default of a new TiposDocumento.
                        if (dr[i].Table.Columns.Contains("MultiTiff") || dr[i].Table.Columns.Contains("MULTITIFF")){
                            doc.MultiTiff = dr[i]["MultiTiff"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["MultiTiff"]);
                        }

                        // TipoDocID must not be null at this point: Convert.ToInt32 throws
                        // InvalidCastException on DBNull, even though the mapping above turned a
                        // null into 0.
                        ObtieneCampos(ref doc, ds ,Convert.ToInt32(dr[i]["TipoDocID"]));
                        ObtieneExpHijo(ref doc, ds, Convert.ToInt32(dr[i]["TipoDocID"]));
                        docs[i] = doc;
                    }
                }
                return docs;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }
        /// <summary>
        /// Selects the rows of table 0 whose TipoDocPID equals the given id, sorts them by
        /// OrdenDigitalizacion, maps each like the roots plus TipoDocPID, and recurses into every
        /// child before storing the array in the parent's TipoDocHijo. A node without children has
        /// TipoDocHijo left untouched. The parent links must form a tree: a row pointing at itself
        /// or at an ancestor would recurse until the stack overflows.
        /// </summary>
        private void ObtieneExpHijo(ref TiposDocumento tiposDoc, DataSet ds, int tipoDocId)
        {
            try
            {
                TiposDocumento[] docs = null;
                DataRow[] dr = ds.Tables[0].Select("TipoDocPID = " + tipoDocId.ToString(), "OrdenDigitalizacion ASC");
                if (dr != null && dr.Length > 0)
                {
                    Array.Resize(ref docs, dr.Length);
                    for (int i = 0; i < dr.Length; i++)
                    {
                        TiposDocumento doc = new TiposDocumento();
                        doc.Activo = dr[i]["Activo"] == DBNull.Value ? true : Convert.ToBoolean(dr[i]["Activo"]);
                        doc.Clon = dr[i]["Clon"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["Clon"]);
                        doc.Descripcion = dr[i]["Descripcion"] == DBNull.Value ? "" : Convert.ToString(dr[i]["Descripcion"]);
                        doc.EnvioImg = dr[i]["EnvioImg"] == DBNull.Value ? true : Convert.ToBoolean(dr[i]["EnvioImg"]);
                        doc.ExpId = dr[i]["ExpID"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["ExpID"]);
                        doc.Nombre = dr[i]["Nombre"] == DBNull.Value ? "" : Convert.ToString(dr[i]["Nombre"]);
                        doc.NombreMostrar = dr[i]["NombreMostrar"] == DBNull.Value ? "" : Convert.ToString(dr[i]["NombreMostrar"]);
                        doc.Obligatorio = dr[i]["EsObligatorio"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["EsObligatorio"]);
                        doc.OrdenDigital = dr[i]["OrdenDigitalizacion"] == DBNull.Value ? 1 : Convert.ToInt32(dr[i]["OrdenDigitalizacion"]);
                        doc.ResolucionId = dr[i]["ResolucionID"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["ResolucionID"]);
                        doc.Separador = dr[i]["Separador"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["Separador"]);
                        doc.Tabla = dr[i]["Tabla"] == DBNull.Value ? "" : Convert.ToString(dr[i]["Tabla"]);
                        doc.TipoDocClon = dr[i]["TipoDocClon"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["TipoDocClon"]);
                        doc.TipoDocID = dr[i]["TipoDocID"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["TipoDocID"]);
                        doc.TipoDocPID = dr[i]["TipoDocPID"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["TipoDocPID"]);

                        // Here the optional group is keyed on ObligatorioRFormas; DescripcionExp
                        // and EsPredeterminado must come with it. MultiTiff is not read for child
                        // nodes.
                        if (dr[i].Table.Columns.Contains("ObligatorioRFormas") || dr[i].Table.Columns.Contains("OBLIGATORIORFORMAS")) {
                            doc.ObligatorioRFormas = dr[i]["ObligatorioRFormas"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["ObligatorioRFormas"]);
                            doc.DescripcionExpediente = dr[i]["DescripcionExp"] == DBNull.Value ? "" : Convert.ToString(dr[i]["DescripcionExp"]);
                            doc.EsPredeterminado = dr[i]["EsPredeterminado"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["EsPredeterminado"]);
                        }

                        ObtieneCampos(ref doc, ds, Convert.ToInt32(dr[i]["TipoDocID"]));
                        ObtieneExpHijo(ref doc, ds, Convert.ToInt32(dr[i]["TipoDocID"]));
                        docs[i] = doc;
                    }
                    tiposDoc.TipoDocHijo = docs;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }
        /// <summary>
        /// Fills a document type's Campos from table 1 of the same data set, matching TipoDocId and
        /// sorting by OrdenMostrar. When the set has fewer than two tables, or no row matches,
        /// Campos is left as it was, so callers can see null rather than an empty array.
        /// </summary>
        private void ObtieneCampos(ref TiposDocumento tipoDoc, DataSet ds, int tipoDocId)
        {
            try
            {
                if (ds != null && ds.Tables.Count > 1)
                {
                    CamposDocumento[] campos = null;
                    DataRow[] dr = ds.Tables[1].Select("TipoDocId = " + tipoDocId.ToString(), "OrdenMostrar ASC");
                    if (dr != null && dr.Length > 0)
                    {
                        Array.Resize(ref campos, dr.Length);
                        for (int i = 0; i < dr.Length; i++)
                        {
                            campos[i] = new CamposDocumento();
                            campos[i].Accion = dr[i]["Accion"] == DBNull.Value ? "" : Convert.ToString(dr[i]["Accion"]);
                            campos[i].CampoId = dr[i]["CampoID"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["CampoID"]);
                            campos[i].CampoLlaveConsulta = dr[i]["CampoLlaveConsulta"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["CampoLlaveConsulta"]);
                            // Missing lengths default to 1 here, while LlenaCampos defaults them
                            // to 0; OrdenMostrar defaults to 0 and Accion, Mascara and Regla to
                            // empty text.
                            campos[i].LenghtMax = dr[i]["LongMax"] == DBNull.Value ? 1 : Convert.ToInt32(dr[i]["LongMax"]);
                            campos[i].LenghtMin = dr[i]["LongMin"] == DBNull.Value ? 1 : Convert.ToInt32(dr[i]["LongMin"]);
                            campos[i].Mascara = dr[i]["Mascara"] == DBNull.Value ? "" : Convert.ToString(dr[i]["Mascara"]);
                            campos[i].Mostrar = dr[i]["Mostrar"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["Mostrar"]);
                            campos[i].Nombre = dr[i]["Nombre"] == DBNull.Value ? "" : Convert.ToString(dr[i]["Nombre"]);
                            campos[i].NombreCampo = dr[i]["NombreCampo"] == DBNull.Value ? "" : Convert.ToString(dr[i]["NombreCampo"]);
                            campos[i].Obligatorio = dr[i]["Obligatorio"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["Obligatorio"]);
                            campos[i].PedirScaner = dr[i]["PedirScaner"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["PedirScaner"]);
                            campos[i].PermisoID = dr[i]["PermisoID"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["PermisoID"]);
                            campos[i].Regla = dr[i]["Regla"] == DBNull.Value ? "" : Convert.ToString(dr[i]["Regla"]);
                            campos[i].TipoDatoID = dr[i]["TipoDatoID"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["TipoDatoID"]);
                            campos[i].TipoDatoIDCliente = dr[i]["TipoDatoIDCliente"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["TipoDatoIDCliente"]);
                            campos[i].EsEditable = dr[i]["EsEditable"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["EsEditable"]);
                            campos[i].OrdenMostrar = dr[i]["OrdenMostrar"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["OrdenMostrar"]);
                            campos[i].FolioAutomatico = dr[i]["FolioAutomatico"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["FolioAutomatico"]);
                        }
                        tipoDoc.Campos = campos;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }
        /// <summary>
        /// Builds field descriptors from GetCamposTipoDocumento by column position, not by name:
        /// positions 1 to 15 and 21 are read, so the procedure's column order is part of the
        /// contract. One CamposDocumento is created per row, and an empty result gives an empty
        /// array. GetCamposTipoDocumento returns null under a non-SqlClient provider, and reading
        /// its tables here then throws.
        /// </summary>
        private void LlenaCampos(ref TiposDocumento objDocumento, int DocType)
        {
            try
            {
                DataSet ds = new DataSet();
                int arrCounter = 0;
                ds = GetCamposTipoDocumento(DocType);
                CamposDocumento[] arrCampos = null;
                Array.Resize(ref arrCampos, ds.Tables[0].Rows.Count);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    arrCampos[arrCounter] = new CamposDocumento();
                    arrCampos[arrCounter].CampoId = Convert.ToInt32(dr[1] == DBNull.Value ? 0 : dr[1]);
                    arrCampos[arrCounter].Nombre = Convert.ToString(dr[2] == DBNull.Value ? string.Empty : dr[2]);
                    arrCampos[arrCounter].NombreCampo = Convert.ToString(dr[3] == DBNull.Value ? string.Empty : dr[3]);
                    arrCampos[arrCounter].TipoDato = Convert.ToString(dr[4] == DBNull.Value ? string.Empty : dr[4]);
                    arrCampos[arrCounter].LenghtMax = Convert.ToInt32(dr[5] == DBNull.Value ? 0 : dr[5]);
                    arrCampos[arrCounter].LenghtMin = Convert.ToInt32(dr[6] == DBNull.Value ? 0 : dr[6]);
                    arrCampos[arrCounter].Obligatorio = Convert.ToBoolean(dr[7] == DBNull.Value ? false : dr[7]);
                    arrCampos[arrCounter].Mostrar = Convert.ToBoolean(dr[8] == DBNull.Value ? false : dr[8]);
                    arrCampos[arrCounter].Mascara = Convert.ToString(dr[9] == DBNull.Value ? string.Empty : dr[9]);
                    arrCampos[arrCounter].Regla = Convert.ToString(dr[10] == DBNull.Value ? string.Empty : dr[10]);
                    arrCampos[arrCounter].Accion = Convert.ToString(dr[11] == DBNull.Value ? string.Empty : dr[11]);
                    arrCampos[arrCounter].ProConsulta = Convert.ToString(dr[12] == DBNull.Value ? string.Empty : dr[12]);
                    arrCampos[arrCounter].TemplateId = Convert.ToInt32(dr[13] == DBNull.Value ? 0 : dr[13]);
                    arrCampos[arrCounter].PedirScaner = Convert.ToBoolean(dr[14] == DBNull.Value ? false : dr[14]);
                    arrCampos[arrCounter].PermisoID = Convert.ToInt32(dr[15] == DBNull.Value ? 0 : dr[15]);
                    arrCampos[arrCounter].CampoLlaveConsulta = Convert.ToBoolean(dr[21] == DBNull.Value ? false : dr[21]);

                    arrCounter++;
                }
                objDocumento.Campos = arrCampos;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Fills TipoDocHijo by asking the database for the direct children of a type, then for
        /// each child its fields and, recursively, its own children. This costs roughly two queries
        /// per node of the subtree, unlike ObtieneExpHijo, which works on one loaded data set. When
        /// there are no children the array stays null and TipoDocHijo is set to null, replacing any
        /// earlier value.
        /// </summary>
        public void GetHijos(ref TiposDocumento objDocumento)
        {
            try
            {
                DataSet ds = null;
                TiposDocumento[] arrDocumento = null;
                int arrCounter = 0;
                ds = GetHijosTipoDocumento(objDocumento.TipoDocID);
                if (ds.Tables[0].Rows.Count > 0)
                    Array.Resize(ref arrDocumento, ds.Tables[0].Rows.Count);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    TiposDocumento objDocResp = new TiposDocumento();
                    // Positions 0 to 10 are read by index, so the procedure's column order is
                    // fixed. Activo defaults to false here, whereas the tree builders that map by
                    // name default it to true.
                    objDocResp.TipoDocID = Convert.ToInt32(dr[0] == DBNull.Value ? 0 : dr[0]);
                    objDocResp.Descripcion = Convert.ToString(dr[1] == DBNull.Value ? string.Empty : dr[1]);
                    objDocResp.Tabla = Convert.ToString(dr[2] == DBNull.Value ? string.Empty : dr[2]);
                    objDocResp.Jerarquia = Convert.ToInt32(dr[3] == DBNull.Value ? 0 : dr[3]);
                    objDocResp.Obligatorio = Convert.ToBoolean(dr[4] == DBNull.Value ? false : dr[4]);
                    objDocResp.OrdenDigital = Convert.ToInt32(dr[5] == DBNull.Value ? 0 : dr[5]);
                    objDocResp.TipoDocPID = Convert.ToInt32(dr[6] == DBNull.Value ? 0 : dr[6]);
                    objDocResp.Captura = Convert.ToBoolean(dr[7] == DBNull.Value ? false : dr[7]);
                    objDocResp.Separador = Convert.ToBoolean(dr[8] == DBNull.Value ? false : dr[8]);
                    objDocResp.Guardarse = Convert.ToBoolean(dr[9] == DBNull.Value ? false : dr[9]);
                    objDocResp.Activo = Convert.ToBoolean(dr[10] == DBNull.Value ? false : dr[10]);
                    objDocResp.Img = null;
                    // Fields are looked up through the row's TipoDocumentoID column, read by name
                    // and without a null check. The recursion then goes one level deeper through
                    // the child's TipoDocID.
                    LlenaCampos(ref objDocResp, Convert.ToInt32(dr["TipoDocumentoID"]));
                    GetHijos(ref objDocResp);
                    arrDocumento[arrCounter] = objDocResp;
                    arrCounter++;
                }
                objDocumento.TipoDocHijo = arrDocumento;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }



        /// <summary>
        /// Obtiene el tipo documento id
        /// </summary>
        /// <param name="docId"></param>
        /// <returns></returns>
        public DataSet ObtenerTipoDocId(long docId)
        {
            // Always opens its own connection from the connection string, even when Conexion is
            // set.
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, docId, "DocID", ParameterDirection.Input, DbType.Int64);
                }
                else
                    return null;

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_Web_GetTipoDoc, parameterNames, BDbProvider, BConnectionString);
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }
        }

        /// <summary>
        /// Returns the configuration rows for a project and scanner description, always over a
        /// fresh connection. ProyectoID arrives as text but is bound as Int32, so it must hold an
        /// integer; DescScan is passed as a string.
        /// </summary>
        public DataSet FunGetConfigWebScan(string ProyectoID, string DescScan)
        {
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, ProyectoID, "ProyID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref parameterNames, DescScan, "DescScanner", ParameterDirection.Input, DbType.String);
                }
                else
                    return null;

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.GET_TABLACONFIG_CTRLDIG, parameterNames, BDbProvider, BConnectionString);
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }

        }

        /// <summary>
        /// Obtiene los expedientes pendientes en TemporalSubida
        /// Task 69298
        /// </summary>
        /// <param name="UsrID"></param>
        /// <returns></returns>
        public DataSet ObtenExpedientesErro(string UsrID)
        {
            // Runs on a fresh connection from the connection string regardless of Conexion; the
            // user id is passed as text under the name User.
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, UsrID, "User", ParameterDirection.Input, DbType.String);
                }
                else
                    return null;

                DataSet ds = null;
                
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_ObtenExpedientesErro, parameterNames, BDbProvider, BConnectionString);

                if (BDbProvider == "System.Data.OracleClient") {
                    DataTable table = ds.Tables[0].Clone();
                    table.Columns["ESTADOID"].DataType = typeof(Int32);
                    table.Columns["EXPID"].DataType = typeof(Int32);

                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        table.ImportRow(row);
                    }

                    return new System.Data.DataSet { Tables = { table } };

                }else
                    return ds;  


            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }
        }


        /// <summary>
        /// Obtiene la información de los expedientes de TemporalSubida
        /// Task 69298
        /// </summary>
        /// <param name="ExpID"></param>
        /// <param name="EstadoID"></param>
        /// <returns></returns>
        public DataSet ObtenExpedientesDesc(string ExpID, string EstadoID)
        {
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, ExpID, "ExpID", ParameterDirection.Input, DbType.String);
                    // Both ids travel as text; EstadoID is bound under the name Estados.
                    CDataAddParam.AddParametro(ref parameterNames, EstadoID, "Estados", ParameterDirection.Input, DbType.String);
                }
                else
                    return null;

                DataSet ds = null;

                ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_ObtenExpedientesDesc, parameterNames, BDbProvider, BConnectionString);

                if (BDbProvider == "System.Data.OracleClient")
                {
                    DataTable table = ds.Tables[0].Clone();
                    table.Columns["EXPID"].DataType = typeof(Int32);

                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        table.ImportRow(row);
                    }

                    DataSet tmp = new DataSet();
                    tmp.Tables.Add(table);

                    DataTable table2 = ds.Tables[1].Clone();
                    table2.Columns["ESTADOID"].DataType = typeof(Int32);

                    foreach (DataRow row in ds.Tables[1].Rows)
                    {
                        table2.ImportRow(row);
                    }

                    tmp.Tables.Add(table2);


                    return tmp;

                }
                else
                    return ds;


            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }
        }

        #region Documento - Reemplazo

        /// <summary>
        /// Returns the data set that GetRootReemplazo reads: table 0 for the document type row and,
        /// when present, table 1 for its fields.
        /// </summary>
        public DataSet GetRootTipoDocumento(int ExpedienteID, int TipoDocID)
        {
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, ExpedienteID, "ExpedienteID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref parameterNames, TipoDocID, "TipoDocID", ParameterDirection.Input, DbType.Int32);
                }
                else
                    return null; 
                
                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_GETTIPODOCUMENTO, parameterNames, BDbProvider, BConnectionString);
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }
        }

        /// <summary>
        /// Feeds LlenaCampos, which reads this result by column position; the parameter name is
        /// docyType as spelled here.
        /// </summary>
        public DataSet GetCamposTipoDocumento(int DocType)
        {
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, DocType, "docyType", ParameterDirection.Input, DbType.Int32);
                }
                else
                    return null;                

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_GETCAMPOSTIPODOCUMENTO, parameterNames, BDbProvider, BConnectionString);
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }
        }

        /// <summary>
        /// Feeds GetHijos: the parent id goes under tipoDocPID, and each returned row is treated as
        /// one direct child.
        /// </summary>
        public DataSet GetHijosTipoDocumento(int DocTypePID)
        {
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, DocTypePID, "tipoDocPID", ParameterDirection.Input, DbType.Int32);
                }
                else
                    return null;               

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_GETHIJOSTIPODOCUMENTO, parameterNames, BDbProvider, BConnectionString);
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }
        }

        /// <summary>
        /// Builds a one-element array from only the first row of table 0, with its fields from
        /// table 1 but no children. Returns null when the query gives nothing or no rows, and any
        /// rows after the first are ignored.
        /// </summary>
        public TiposDocumento[] GetRootReemplazo(int ExpedienteID, int DocType)
        {
            try
            {
                TiposDocumento[] docs = null;
                DataSet ds = GetRootTipoDocumento(ExpedienteID, DocType);
                if (ds != null && ds.Tables.Count > 0 &&
                    ds.Tables[0].Rows.Count > 0)
                {
                    docs = new TiposDocumento[1];
                    DataRow dr = ds.Tables[0].Rows[0];
                    TiposDocumento doc = new TiposDocumento();
                    doc.Activo = dr["Activo"] == DBNull.Value ? true : Convert.ToBoolean(dr["Activo"]);
                    doc.Clon = dr["Clon"] == DBNull.Value ? false : Convert.ToBoolean(dr["Clon"]);
                    doc.Descripcion = dr["Descripcion"] == DBNull.Value ? "" : Convert.ToString(dr["Descripcion"]);
                    doc.EnvioImg = dr["EnvioImg"] == DBNull.Value ? true : Convert.ToBoolean(dr["EnvioImg"]);
                    doc.ExpId = dr["ExpID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ExpID"]);
                    doc.Nombre = dr["Nombre"] == DBNull.Value ? "" : Convert.ToString(dr["Nombre"]);
                    doc.NombreMostrar = dr["NombreMostrar"] == DBNull.Value ? "" : Convert.ToString(dr["NombreMostrar"]);
                    doc.Obligatorio = dr["EsObligatorio"] == DBNull.Value ? false : Convert.ToBoolean(dr["EsObligatorio"]);
                    doc.OrdenDigital = dr["OrdenDigitalizacion"] == DBNull.Value ? 1 : Convert.ToInt32(dr["OrdenDigitalizacion"]);
                    doc.ResolucionId = dr["ResolucionID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ResolucionID"]);
                    doc.Separador = dr["Separador"] == DBNull.Value ? false : Convert.ToBoolean(dr["Separador"]);
                    doc.Tabla = dr["Tabla"] == DBNull.Value ? "" : Convert.ToString(dr["Tabla"]);
                    doc.TipoDocClon = dr["TipoDocClon"] == DBNull.Value ? 0 : Convert.ToInt32(dr["TipoDocClon"]);
                    doc.TipoDocID = dr["TipoDocID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["TipoDocID"]);                    

                    if (dr.Table.Columns.Contains("MultiTiff") || dr.Table.Columns.Contains("MULTITIFF")) {
                        doc.MultiTiff = dr["MultiTiff"] == DBNull.Value ? false : Convert.ToBoolean(dr["MultiTiff"]);
                    }
                    ObtieneCampos(ref doc, ds, Convert.ToInt32(dr["TipoDocID"]));
                    docs[0] = doc;
                }
                return docs;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Returns the scalar from GetFolioConsecutivo as text; a null or DBNull result becomes an
        /// empty string through Convert.ToString. The parameter names here carry the @ prefix,
        /// unlike the other methods, and fecha is passed as a string under DiaJuliano.
        /// </summary>
        public string GetSequential(int usrId, string fecha)
        {
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, usrId, "@UsrID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref parameterNames, fecha, "@DiaJuliano", ParameterDirection.Input, DbType.String);
                }
                else
                    return null;

                return Convert.ToString(CDataAccessLayer.ExecuteScalar(ResourceProcedure.GetFolioConsecutivo, parameterNames,BDbProvider,BConnectionString));
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }
        }

        /// <summary>
        /// Calcula el folio.
        /// </summary>
        /// <param name="expId">Expediente ID.</param>
        /// <param name="grupoId">Grupo ID.</param>
        /// <param name="parametro">Nombre del parametro.</param>
        /// <returns></returns>
        public string GeneraFolio(int expId, int grupoId, string parametro = "CfgFolio")
        {
            const string metodo = "GeneraFolio";
            string folio = string.Empty;
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                // Two-step lookup: the client parameter named by parametro holds the id of a folio
                // layout, and that layout is then loaded and rendered by CalculaFolio. A default
                // name of CfgFolio is declared, but a two-argument call binds to the overload
                // below, because C# prefers the candidate that needs no default filled in.
                int intIdFolioConfig = 0;

                #region Parametros

                using (DataSet dsParametros = new CargaParametros(BDbProvider, BConnectionString).CargaParametrosCliente(expId))
                {
                    if (dsParametros != null && dsParametros.Tables.Count > 0)
                    {
                        // The name is placed between single quotes in the DataTable filter, so it
                        // must not contain a quote. When several rows match, only the first Valor
                        // is used, and Valor must convert to Int32.
                        DataRow[] dr = dsParametros.Tables[0].Select(String.Format("Parametro = '{0}'", parametro));
                        if (dr != null && dr.Length > 0)
                        {
                            intIdFolioConfig = Convert.ToInt32(dr[0]["Valor"]);//La posiciòn 0 del dgatatable.
                            dr = null;
                        }
                        else
                        {
                            // A missing parameter, or a parameter set with no tables, stops here.
                            // The catch below rethrows it with the same text, since it is not a
                            // SqlException.
                            throw new Exception(String.Format("No se encontro el parametro '{0}'", parametro));
                        }
                    }
                    else
                    {
                        throw new Exception("No se pudo cargar la configuración de los parametros.");
                    }
                }

                #endregion Parametros

                // The provider check comes after the parameter load, so under another provider the
                // client parameters are still read before null is returned.
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, intIdFolioConfig, "IdFolioConfig", ParameterDirection.Input, DbType.Int32);
                }
                else
                    return null;

                // The layout data set is disposed as soon as CalculaFolio has built the folio from
                // it.
                using (DataSet dsCfg = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_Get_FolioConfigDetalle, parameterNames, BDbProvider, BConnectionString))
                {
                    folio = CalculaFolio(Convert.ToString(expId), grupoId, dsCfg);
                }
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }

            // folio stays empty when the layout query returns a table with no rows, because
            // CalculaFolio then skips the database call.
            return folio;
        }

        /// <summary>
        /// Calcula el folio.
        /// </summary>
        /// <param name="expId">Expediente ID.</param>
        /// <param name="grupoId">Grupo ID.</param>
        /// <returns></returns>
        public string GeneraFolio(int expId, int grupoId)
        {
            const string metodo = "GeneraFolio";
            string folio = string.Empty;
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                // Same flow as the overload above with the parameter name fixed to CfgFolio; here
                // the provider check and the layout query sit in one block.
                int intIdFolioConfig = 0;

                #region Parametros

                using (DataSet dsParametros = new CargaParametros(BDbProvider, BConnectionString).CargaParametrosCliente(expId))
                {
                    if (dsParametros != null && dsParametros.Tables.Count > 0)
                    {
                        DataRow[] dr = dsParametros.Tables[0].Select("Parametro = 'CfgFolio'");
                        if (dr != null && dr.Length > 0)
                        {
                            intIdFolioConfig = Convert.ToInt32(dr[0]["Valor"]);//La posiciòn 0 del dgatatable.
                            dr = null;
                        }
                        else
                        {
                            throw new Exception("No se encontro el parametro 'CfgFolio'");
                        }
                    }
                    else
                    {
                        throw new Exception("No se pudo cargar la configuración de los parametros.");
                    }
                }
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, intIdFolioConfig, "IdFolioConfig", ParameterDirection.Input, DbType.Int32);

                    using (DataSet dsCfg = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_Get_FolioConfigDetalle, parameterNames, BDbProvider, BConnectionString))
                    {
                        folio = CalculaFolio(Convert.ToString(expId), grupoId, dsCfg);
                    }
                }
                else
                    return null;

                #endregion Parametros
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }

            return folio;
        }

        /// <summary>
        /// Computes a complement folio from the CfgFolioComp layout and stores it with
        /// dbo_Ins_FolioComplemento, linking document docId to docIdExp and folioExp. Each step
        /// uses Conexion when it is set and the connection string otherwise, except the final XML
        /// evaluation in CalculaFolio(string), which always uses the connection string. Nothing is
        /// returned; callers learn of failure only through the exception.
        /// </summary>
        public void GeneraFolioComplemento(int expId, int grupoId, long docIdExp, long docId, string folioExp)
        {
            const string metodo = "GeneraFolioComplemento";
            string folio = string.Empty;
            List<DbParameter> parameterNames = new List<DbParameter>();
            try
            {
                int intIdFolioConfig = 0;

                #region Parametros

                // Conexion is handed to the parameter loader so that it can follow the same
                // connection choice as the rest of this method.
                using (DataSet dsParametros = new CargaParametros(BDbProvider, BConnectionString, this.Conexion)
                    .CargaParametrosCliente(expId))
                {
                    if (dsParametros != null && dsParametros.Tables.Count > 0)
                    {
                        DataRow[] dr = dsParametros.Tables[0].Select("Parametro = 'CfgFolioComp'");
                        if (dr != null && dr.Length > 0)
                        {
                            intIdFolioConfig = Convert.ToInt32(dr[0]["Valor"]);//La posiciòn 0 del dgatatable.
                            dr = null;
                        }
                        else
                        {
                            throw new Exception("No se encontro el parametro 'CfgFolioComp'");
                        }
                    }
                    else
                    {
                        throw new Exception("No se pudo cargar la configuración de los parametros.");
                    }
                }

                #endregion Parametros
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, intIdFolioConfig, "IdFolioConfig", ParameterDirection.Input, DbType.Int32);
                }
                else
                    return;

                // The layout query follows the usual connection choice, and the data set is
                // disposed after the folio string is built from it.
                using (DataSet dsCfg = Conexion == null ?
                    CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_Get_FolioConfigDetalle, parameterNames,BDbProvider,BConnectionString) :
                    CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_Get_FolioConfigDetalle, parameterNames, Conexion, TimeoutComando))
                {
                    folio = CalculaFolio(Convert.ToString(expId), grupoId, dsCfg);
                }
                // The list must be emptied before the insert parameters are added, or
                // IdFolioConfig would also be sent to the insert procedure.
                parameterNames.Clear();
                {
                    if (BDbProvider == "System.Data.SqlClient")
                    {
                        CDataAddParam.AddParametro(ref parameterNames, docId, "DocID", ParameterDirection.Input, DbType.Int64);
                        CDataAddParam.AddParametro(ref parameterNames, folioExp, "FolioExp", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref parameterNames, docIdExp, "DocIDExp", ParameterDirection.Input, DbType.Int64);
                        CDataAddParam.AddParametro(ref parameterNames, folio, "FolioComp", ParameterDirection.Input, DbType.String);
                        // EsValija is always false from this method; the computed folio goes in as
                        // FolioComp next to the caller's FolioExp.
                        CDataAddParam.AddParametro(ref parameterNames, false, "EsValija", ParameterDirection.Input, DbType.Boolean);
                    }
                    else
                        return;


                    // The insert uses the same connection choice as the layout query above.
                    if (Conexion == null)
                    {
                        CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.dbo_Ins_FolioComplemento, parameterNames,BDbProvider,BConnectionString);
                    }
                    else
                    {
                        CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.dbo_Ins_FolioComplemento, parameterNames, Conexion, TimeoutComando);
                    }

                }
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {                
                parameterNames.Clear();
            }
        }

        /// <summary>
        /// Calcula el folio
        /// </summary>
        /// <param name="expId"></param>
        /// <param name="grupoId"></param>
        /// <param name="folioExp"></param>
        public void GeneraFolioComplemento(int expId, int grupoId, long docIdExp, long docId, string folioExp, DbTransaction dbTran)
        {
            const string metodo = "GeneraFolioComplemento";
            string folio = string.Empty;
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                // Transaction overload: the parameter load, the layout query and the insert run on
                // dbTran. The folio's own database lookups inside CalculaFolio do not take the
                // transaction and use Conexion or the connection string instead.
                int intIdFolioConfig = 0;

                #region Parametros

                using (DataSet dsParametros = new CargaParametros(BDbProvider, BConnectionString)
                    .CargaParametrosCliente(expId, dbTran))
                {
                    if (dsParametros != null && dsParametros.Tables.Count > 0)
                    {
                        DataRow[] dr = dsParametros.Tables[0].Select("Parametro = 'CfgFolioComp'");
                        if (dr != null && dr.Length > 0)
                        {
                            intIdFolioConfig = Convert.ToInt32(dr[0]["Valor"]);//La posiciòn 0 del dgatatable.
                            dr = null;
                        }
                        else
                        {
                            throw new Exception("No se encontro el parametro 'CfgFolioComp'");
                        }
                    }
                    else
                    {
                        throw new Exception("No se pudo cargar la configuración de los parametros.");
                    }
                }

                #endregion Parametros

                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, intIdFolioConfig, "IdFolioConfig", ParameterDirection.Input, DbType.Int32);
                }
                else
                    return;

                // The layout is read inside the transaction and disposed once the folio has been
                // computed.
                using (DataSet dsCfg = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_Get_FolioConfigDetalle, parameterNames, dbTran))
                {
                    folio = CalculaFolio(Convert.ToString(expId), grupoId, dsCfg);
                }

                // Reset so that the insert receives only its own five parameters.
                parameterNames.Clear();
                {
                    if (BDbProvider == "System.Data.SqlClient")
                    {
                        CDataAddParam.AddParametro(ref parameterNames, docId, "DocID", ParameterDirection.Input, DbType.Int64);
                        CDataAddParam.AddParametro(ref parameterNames, folioExp, "FolioExp", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref parameterNames, docIdExp, "DocIDExp", ParameterDirection.Input, DbType.Int64);
                        CDataAddParam.AddParametro(ref parameterNames, folio, "FolioComp", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref parameterNames, false, "EsValija", ParameterDirection.Input, DbType.Boolean);
                    }
                    else
                        return;

                    // The insert runs in the caller's transaction; committing or rolling back is
                    // left to the caller.
                    CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.dbo_Ins_FolioComplemento, parameterNames, dbTran);

                }
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {                
                parameterNames.Clear();
            }
        }

        /// <summary>
        /// Renders the layout rows, sorted by Orden, into an XML document: a Folio element
        /// containing one Campo per part with Nombre, Mascara, Valor, Agrupacion and Orden. It then
        /// hands that document to CalculaFolio(string), which has the database produce the folio.
        /// Throws when dsCfg is null or has no tables; an empty first table yields an empty folio
        /// with no database call.
        /// </summary>
        private string CalculaFolio(string expId, int grupoId, DataSet dsCfg)
        {
            string folio = string.Empty;

            StringBuilder sbDocumento = new StringBuilder();
            try
            {
                // The null-or-no-tables case goes to the exception below; a table with zero rows
                // is not an error and just leaves folio empty.
                if (dsCfg != null && dsCfg.Tables.Count > 0)
                {
                    // An empty filter selects every row; only the sort by Orden matters here, and
                    // it fixes the order of the Campo elements.
                    DataRow[] drAreglo = dsCfg.Tables[0].Select("", "Orden ASC");
                    if (drAreglo != null && drAreglo.Length > 0)
                    {
                        // Text values are appended into the XML as they are, with no escaping.
                        sbDocumento.Append("<Folio>");
                        for (short i = 0; i < drAreglo.Length; i++)
                        {
                            string value = string.Empty;                            
                            //Factor.
                            TipoAccion tipoAccion = (TipoAccion)Convert.ToInt32(drAreglo[i]["ACCION"]);
                            // ACCION is converted with Convert.ToInt32, so a null value throws
                            // InvalidCastException, and a number outside 1 to 7 selects no case
                            // and adds no Campo.
                            switch (tipoAccion)
                            {
                                case TipoAccion.Constante:
                                    sbDocumento.Append("<Campo>");
                                    // string.Format ignores a custom format for a string argument,
                                    // since string is not IFormattable. The constant is therefore
                                    // copied as it is, and Mascara shows up only in its own
                                    // element.
                                    value = string.Format("{0:" + Convert.ToString(drAreglo[i]["Mascara"]) + "}", Convert.ToString(drAreglo[i]["ValorConstante"]));
                                    sbDocumento.Append("<Nombre>" + Convert.ToString(drAreglo[i]["Campo"]) + "</Nombre>" + "<Mascara>" + Convert.ToString(drAreglo[i]["Mascara"]) + "</Mascara>" + "<Valor>" + value + "</Valor>" + "<Agrupacion>" + Convert.ToString(drAreglo[i]["OrdenAgrupacion"]) + "</Agrupacion>" + "<Orden>" + Convert.ToString(drAreglo[i]["Orden"]) + "</Orden>");
                                    sbDocumento.Append("</Campo>");
                                    break;
                                case TipoAccion.BaseDatos:
                                    sbDocumento.Append("<Campo>");
                                    // BaseDatos looks the value up with the expediente id as key.
                                    // The result is text, so the mask does not change it either.
                                    string valueBd = ObtieneValorBd(Convert.ToString(drAreglo[i]["NombreTabla"]), Convert.ToString(drAreglo[i]["NombreCampo"]), Convert.ToString(drAreglo[i]["NombreCampoValor"]), expId);
                                    value = string.Format("{0:" + Convert.ToString(drAreglo[i]["Mascara"]) + "}", valueBd);
                                    sbDocumento.Append("<Nombre>" + Convert.ToString(drAreglo[i]["Campo"]) + "</Nombre>" + "<Mascara>" + Convert.ToString(drAreglo[i]["Mascara"]) + "</Mascara>" + "<Valor>" + value + "</Valor>" + "<Agrupacion>" + Convert.ToString(drAreglo[i]["OrdenAgrupacion"]) + "</Agrupacion>" + "<Orden>" + Convert.ToString(drAreglo[i]["Orden"]) + "</Orden>");
                                    sbDocumento.Append("</Campo>");
                                    break;
                                case TipoAccion.ObtenidoFuncion:
                                    sbDocumento.Append("<Campo>");
                                    // Here the value is the int grupoId, so the mask applies: mask
                                    // 00000 with grupoId 42 gives 00042.
                                    value = string.Format("{0:" + Convert.ToString(drAreglo[i]["Mascara"]) + "}", grupoId);
                                    sbDocumento.Append("<Nombre>" + Convert.ToString(drAreglo[i]["Campo"]) + "</Nombre>" + "<Mascara>" + Convert.ToString(drAreglo[i]["Mascara"]) + "</Mascara>" + "<Valor>" + value + "</Valor>" + "<Agrupacion>" + Convert.ToString(drAreglo[i]["OrdenAgrupacion"]) + "</Agrupacion>" + "<Orden>" + Convert.ToString(drAreglo[i]["Orden"]) + "</Orden>");
                                    sbDocumento.Append("</Campo>");
                                    break;
                                case TipoAccion.CalculadoCadena:
                                    sbDocumento.Append("<Campo>");
                                    // The text 0 is written as the value, and because it is a
                                    // string the mask leaves it unformatted.
                                    value = string.Format("{0:" + Convert.ToString(drAreglo[i]["Mascara"]) + "}", "0");
                                    sbDocumento.Append("<Nombre>" + Convert.ToString(drAreglo[i]["Campo"]) + "</Nombre>" + "<Mascara>" + Convert.ToString(drAreglo[i]["Mascara"]) + "</Mascara>" + "<Valor>" + value + "</Valor>" + "<Agrupacion>" + Convert.ToString(drAreglo[i]["OrdenAgrupacion"]) + "</Agrupacion>" + "<Orden>" + Convert.ToString(drAreglo[i]["Orden"]) + "</Orden>");
                                    sbDocumento.Append("</Campo>");
                                    break;
                                case TipoAccion.CalculadoFecha:
                                    sbDocumento.Append("<Campo>");
                                    // The current local time goes through the mask; for example
                                    // yyMM gives two digits of year followed by two of month.
                                    value = string.Format("{0:" + Convert.ToString(drAreglo[i]["Mascara"]) + "}", DateTime.Now);
                                    sbDocumento.Append("<Nombre>" + Convert.ToString(drAreglo[i]["Campo"]) + "</Nombre>" + "<Mascara>" + Convert.ToString(drAreglo[i]["Mascara"]) + "</Mascara>" + "<Valor>" + value + "</Valor>" + "<Agrupacion>" + Convert.ToString(drAreglo[i]["OrdenAgrupacion"]) + "</Agrupacion>" + "<Orden>" + Convert.ToString(drAreglo[i]["Orden"]) + "</Orden>");
                                    sbDocumento.Append("</Campo>");
                                    break;
                                case TipoAccion.CalculadoEnBd:
                                    sbDocumento.Append("<Campo>");
                                    // The int 0 goes through the mask, so a mask of 000 gives 000.
                                    value = string.Format("{0:" + Convert.ToString(drAreglo[i]["Mascara"]) + "}", 0);
                                    sbDocumento.Append("<Nombre>" + Convert.ToString(drAreglo[i]["Campo"]) + "</Nombre>" + "<Mascara>" + Convert.ToString(drAreglo[i]["Mascara"]) + "</Mascara>" + "<Valor>" + value + "</Valor>" + "<Agrupacion>" + Convert.ToString(drAreglo[i]["OrdenAgrupacion"]) + "</Agrupacion>" + "<Orden>" + Convert.ToString(drAreglo[i]["Orden"]) + "</Orden>");
                                    sbDocumento.Append("</Campo>");
                                    break;
                                case TipoAccion.CalculadoBaseDatos:
                                    sbDocumento.Append("<Campo>");                                   
                                    // Same lookup as BaseDatos, but keyed by grupoId instead of
                                    // the expediente id.
                                    string valueBaseDatos = ObtieneValorBd(Convert.ToString(drAreglo[i]["NombreTabla"]), Convert.ToString(drAreglo[i]["NombreCampo"]), Convert.ToString(drAreglo[i]["NombreCampoValor"]), grupoId.ToString());
                                    value = string.Format("{0:" + Convert.ToString(drAreglo[i]["Mascara"]) + "}", valueBaseDatos);
                                    sbDocumento.Append("<Nombre>" + Convert.ToString(drAreglo[i]["Campo"]) + "</Nombre>" + "<Mascara>" + Convert.ToString(drAreglo[i]["Mascara"]) + "</Mascara>" + "<Valor>" + value + "</Valor>" + "<Agrupacion>" + Convert.ToString(drAreglo[i]["OrdenAgrupacion"]) + "</Agrupacion>" + "<Orden>" + Convert.ToString(drAreglo[i]["Orden"]) + "</Orden>");
                                    sbDocumento.Append("</Campo>");
                                    break;
                            }
                        }
                        sbDocumento.Append("</Folio>");
                        // The closing tag is appended after all parts, and the finished XML is
                        // then evaluated in the database.
                        folio = CalculaFolio(sbDocumento.ToString());
                    }
                }
                else
                {
                    // Raised inside the try, so the catch below logs it and rethrows it unchanged
                    // to the folio methods, which then wrap its message.
                    throw new Exception("No se encontraron registros para ser configurados.");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }

            return folio;
        }

        private string CalculaFolio(string expId, int grupoId, DataSet dsCfg, DbTransaction dbTran)
        {
            string folio = string.Empty;

            StringBuilder sbDocumento = new StringBuilder();
            try
            {
                if (dsCfg != null && dsCfg.Tables.Count > 0)
                {
                    DataRow[] drAreglo = dsCfg.Tables[0].Select("", "Orden ASC");
                    if (drAreglo != null && drAreglo.Length > 0)
                    {
                        sbDocumento.Append("<Folio>");
                        for (short i = 0; i < drAreglo.Length; i++)
                        {
                            string value = string.Empty;                            
                            //Factor.
                            TipoAccion tipoAccion = (TipoAccion)drAreglo[i]["Accion"];
                            switch (tipoAccion)
                            {
                                case TipoAccion.Constante:
                                    sbDocumento.Append("<Campo>");
                                    value = string.Format("{0:" + Convert.ToString(drAreglo[i]["Mascara"]) + "}", Convert.ToString(drAreglo[i]["ValorConstante"]));
                                    sbDocumento.Append("<Nombre>" + Convert.ToString(drAreglo[i]["Campo"]) + "</Nombre>" + "<Mascara>" + Convert.ToString(drAreglo[i]["Mascara"]) + "</Mascara>" + "<Valor>" + value + "</Valor>" + "<Agrupacion>" + Convert.ToString(drAreglo[i]["OrdenAgrupacion"]) + "</Agrupacion>" + "<Orden>" + Convert.ToString(drAreglo[i]["Orden"]) + "</Orden>");
                                    sbDocumento.Append("</Campo>");
                                    break;
                                case TipoAccion.BaseDatos:
                                    sbDocumento.Append("<Campo>");
                                    string valueBd = ObtieneValorBd(Convert.ToString(drAreglo[i]["NombreTabla"]), Convert.ToString(drAreglo[i]["NombreCampo"]), Convert.ToString(drAreglo[i]["NombreCampoValor"]), expId);
                                    value = string.Format("{0:" + Convert.ToString(drAreglo[i]["Mascara"]) + "}", valueBd);
                                    sbDocumento.Append("<Nombre>" + Convert.ToString(drAreglo[i]["Campo"]) + "</Nombre>" + "<Mascara>" + Convert.ToString(drAreglo[i]["Mascara"]) + "</Mascara>" + "<Valor>" + value + "</Valor>" + "<Agrupacion>" + Convert.ToString(drAreglo[i]["OrdenAgrupacion"]) + "</Agrupacion>" + "<Orden>" + Convert.ToString(drAreglo[i]["Orden"]) + "</Orden>");
                                    sbDocumento.Append("</Campo>");
                                    break;
                                case TipoAccion.ObtenidoFuncion:
                                    sbDocumento.Append("<Campo>");
                                    value = string.Format("{0:" + Convert.ToString(drAreglo[i]["Mascara"]) + "}", grupoId);
                                    sbDocumento.Append("<Nombre>" + Convert.ToString(drAreglo[i]["Campo"]) + "</Nombre>" + "<Mascara>" + Convert.ToString(drAreglo[i]["Mascara"]) + "</Mascara>" + "<Valor>" + value + "</Valor>" + "<Agrupacion>" + Convert.ToString(drAreglo[i]["OrdenAgrupacion"]) + "</Agrupacion>" + "<Orden>" + Convert.ToString(drAreglo[i]["Orden"]) + "</Orden>");
                                    sbDocumento.Append("</Campo>");
                                    break;
                                case TipoAccion.CalculadoCadena:
                                    sbDocumento.Append("<Campo>");
                                    value = string.Format("{0:" + Convert.ToString(drAreglo[i]["Mascara"]) + "}", "0");
                                    sbDocumento.Append("<Nombre>" + Convert.ToString(drAreglo[i]["Campo"]) + "</Nombre>" + "<Mascara>" + Convert.ToString(drAreglo[i]["Mascara"]) + "</Mascara>" + "<Valor>" + value + "</Valor>" + "<Agrupacion>" + Convert.ToString(drAreglo[i]["OrdenAgrupacion"]) + "</Agrupacion>" + "<Orden>" + Convert.ToString(drAreglo[i]["Orden"]) + "</Orden>");
                                    sbDocumento.Append("</Campo>");
                                    break;
                                case TipoAccion.CalculadoFecha:
                                    sbDocumento.Append("<Campo>");
                                    value = string.Format("{0:" + Convert.ToString(drAreglo[i]["Mascara"]) + "}", DateTime.Now);
                                    sbDocumento.Append("<Nombre>" + Convert.ToString(drAreglo[i]["Campo"]) + "</Nombre>" + "<Mascara>" + Convert.ToString(drAreglo[i]["Mascara"]) + "</Mascara>" + "<Valor>" + value + "</Valor>" + "<Agrupacion>" + Convert.ToString(drAreglo[i]["OrdenAgrupacion"]) + "</Agrupacion>" + "<Orden>" + Convert.ToString(drAreglo[i]["Orden"]) + "</Orden>");
                                    sbDocumento.Append("</Campo>");
                                    break;
                                case TipoAccion.CalculadoEnBd:
                                    sbDocumento.Append("<Campo>");
                                    value = string.Format("{0:" + Convert.ToString(drAreglo[i]["Mascara"]) + "}", 0);
                                    sbDocumento.Append("<Nombre>" + Convert.ToString(drAreglo[i]["Campo"]) + "</Nombre>" + "<Mascara>" + Convert.ToString(drAreglo[i]["Mascara"]) + "</Mascara>" + "<Valor>" + value + "</Valor>" + "<Agrupacion>" + Convert.ToString(drAreglo[i]["OrdenAgrupacion"]) + "</Agrupacion>" + "<Orden>" + Convert.ToString(drAreglo[i]["Orden"]) + "</Orden>");
                                    sbDocumento.Append("</Campo>");
                                    break;
                            }
                        }
                        sbDocumento.Append("</Folio>");
                        folio = CalculaFolio(sbDocumento.ToString());
                    }
                }
                else
                {
                    throw new Exception("No se encontraron registros para ser configurados.");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }

            return folio;
        }

        /// <summary>
        /// Reads one value from a table named by the layout: the table name, two column names and
        /// the key value all go to dbo_Get_TablaCampo as text parameters. The scalar comes back
        /// through Convert.ToString, so when no row is found the result is an empty string. Runs on
        /// Conexion when it is set.
        /// </summary>
        private string ObtieneValorBd(string tabla, string columna, string columnaValor, string expId)
        {
            try
            {
                string sqlValor = string.Empty;
                List<DbParameter> parameterNames = new List<DbParameter>();
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, tabla, "Tabla", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref parameterNames, columna, "Campo", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref parameterNames, columnaValor, "CampoValor", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref parameterNames, expId, "CampoLlave", ParameterDirection.Input, DbType.String);
                }
                else
                    return null;

                if (this.Conexion == null)
                {
                    sqlValor = Convert.ToString(CDataAccessLayer.ExecuteScalar(ResourceProcedure.dbo_Get_TablaCampo, parameterNames,BDbProvider,BConnectionString));
                }
                else
                {
                    sqlValor = Convert.ToString(CDataAccessLayer.ExecuteScalar(ResourceProcedure.dbo_Get_TablaCampo, parameterNames, this.Conexion, TimeoutComando));
                }

                parameterNames.Clear();
                return sqlValor;
            }
            catch (Exception ex)
            {
                // Errors that are not from the database carry a fixed prefix naming this lookup,
                // followed by their own message.
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : "Ocurrio un error [Get_TablaCampo]. ";
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
        }

        /// <summary>
        /// Sends the XML as an Xml-typed parameter to dbo_Get_Folio and returns the scalar as text;
        /// the input variable is reused to hold the result. This call always opens its own
        /// connection from the connection string, even when Conexion is set.
        /// </summary>
        private string CalculaFolio(string strXml)
        {
            try
            {
                List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, strXml, "Documento", ParameterDirection.Input, DbType.Xml);
                    strXml = Convert.ToString(CDataAccessLayer.ExecuteScalar(ResourceProcedure.dbo_Get_Folio, parameterNames, BDbProvider, BConnectionString));
                }
                else
                    return null;

                parameterNames.Clear();
                return strXml;
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
        }

        #region Catalogos.
        public DataSet ObtieneCatalogo(string accion)
        {
            DataSet datacatalogo = null;
            string[] SqlSentencia = accion.Split(' ');
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    datacatalogo = CDataAccessLayer.ExecuteSQLDataSet(accion.Replace("'NULL'", "NULL"), BDbProvider, BConnectionString);
                }
                else
                    return null;

                return datacatalogo;
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }
        }
        /// <summary>
        /// Looks up the configuration of a terminal by its alias over a fresh connection, ignoring
        /// Conexion.
        /// </summary>
        public DataSet ObtieneConfigTerminal(string aliasTerminal)
        {
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parameterNames, aliasTerminal, "TerminalAlias", ParameterDirection.Input, DbType.String);
                }
                else
                    return null;

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.SFW_Get_ConfigTerminal, parameterNames, BDbProvider, BConnectionString);
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            finally
            {
                parameterNames.Clear();
            }
        }
        #endregion
        /// <summary>
        /// Obtiene un TipoDocument[], de un expediente id.
        /// </summary>
        /// <param name="expId"></param>
        /// <returns></returns>
        public TiposDocumento[] ObtieneExpCompletoVisor(int expId)
        {
            // Flat variant of ObtieneExpCompleto: every row of table 0 becomes one array entry in
            // OrdenDigitalizacion order, with TipoDocPID set and fields taken from table 1, but
            // TipoDocHijo is never filled. The optional columns such as MultiTiff and
            // DescripcionExp are not read here.
            try
            {
                TiposDocumento[] docs = null;
                DataSet ds = ObtieneExpediente(expId);
                if (ds != null && ds.Tables.Count > 0 &&
                    ds.Tables[0].Rows.Count > 0)
                {
                    // An empty filter takes roots and children together, sorted only by
                    // digitisation order.
                    DataRow[] dr = ds.Tables[0].Select("", "OrdenDigitalizacion ASC");
                    docs = new TiposDocumento[dr.Count()];
                    for (int i = 0; i < dr.Length; i++)
                    {
                        TiposDocumento doc = new TiposDocumento();
                        doc.Activo = dr[i]["Activo"] == DBNull.Value ? true : Convert.ToBoolean(dr[i]["Activo"]);
                        doc.Clon = dr[i]["Clon"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["Clon"]);
                        doc.Descripcion = dr[i]["Descripcion"] == DBNull.Value ? "" : Convert.ToString(dr[i]["Descripcion"]);
                        doc.EnvioImg = dr[i]["EnvioImg"] == DBNull.Value ? true : Convert.ToBoolean(dr[i]["EnvioImg"]);
                        doc.ExpId = dr[i]["ExpID"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["ExpID"]);
                        doc.Nombre = dr[i]["Nombre"] == DBNull.Value ? "" : Convert.ToString(dr[i]["Nombre"]);
                        doc.NombreMostrar = dr[i]["NombreMostrar"] == DBNull.Value ? "" : Convert.ToString(dr[i]["NombreMostrar"]);
                        doc.Obligatorio = dr[i]["EsObligatorio"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["EsObligatorio"]);
                        doc.OrdenDigital = dr[i]["OrdenDigitalizacion"] == DBNull.Value ? 1 : Convert.ToInt32(dr[i]["OrdenDigitalizacion"]);
                        doc.ResolucionId = dr[i]["ResolucionID"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["ResolucionID"]);
                        doc.Separador = dr[i]["Separador"] == DBNull.Value ? false : Convert.ToBoolean(dr[i]["Separador"]);
                        doc.Tabla = dr[i]["Tabla"] == DBNull.Value ? "" : Convert.ToString(dr[i]["Tabla"]);
                        doc.TipoDocClon = dr[i]["TipoDocClon"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["TipoDocClon"]);
                        doc.TipoDocID = dr[i]["TipoDocID"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["TipoDocID"]);
                        doc.TipoDocPID = dr[i]["TipoDocPID"] == DBNull.Value ? 0 : Convert.ToInt32(dr[i]["TipoDocPID"]);
                        ObtieneCampos(ref doc, ds, Convert.ToInt32(dr[i]["TipoDocID"]));
                        docs[i] = doc;
                    }

                }
                return docs;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }

        #region Llave publica para password.

        /// <summary>
        /// Obtiene llave cifrado BD Central.
        /// </summary>
        /// <returns></returns>
        public DataSet ObtieneLlaveCentral()
        {
            const string metodo = "ObtieneLlaveCentral";
            List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
            try
            {

                // Runs without a provider check and with no parameters. A null data set, or one
                // without rows, raises the key error; the catch below catches it and rethrows it
                // with the same text, since it is not a SqlException.
                DataSet ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_GETLLAVECENTRAL, parameterNames,BDbProvider,BConnectionString);
                if (ds == null)
                {
                    throw new Exception("No se pudo obtener la llave. Favor de comunicarse con el Administrador.");
                }
                else if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    throw new Exception("No se pudo obtener la llave. Favor de comunicarse con el Administrador.");
                }
                return ds;
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
        }
        #endregion

        /// <summary>
        /// Builds the parameters for one document type, one expediente and a list of documents. The
        /// list is joined in the order given, so duplicate ids are sent twice, and an empty list
        /// sends an empty DocIDs string. Throws if lstDocID is null.
        /// </summary>
        public DataSet ObtieneCamposXTipoDocID(int TipoDocID, int ExpID, List<long> lstDocID)
        {
            try
            {
                List<System.Data.Common.DbParameter> parameterNames = new List<System.Data.Common.DbParameter>();
                if (BDbProvider == "System.Data.SqlClient")
                {
                    // The documents go as one text, each DocID after a "|": "|101|205".
                    string sDocIDs = string.Empty;
                    foreach (long DocID in lstDocID)
                        sDocIDs = sDocIDs + "|" + DocID.ToString();
                    CDataAddParam.AddParametro(ref parameterNames, TipoDocID, "TipoDocID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref parameterNames, ExpID, "ExpID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref parameterNames, sDocIDs, "DocIDs", ParameterDirection.Input, DbType.String);
                }
                else
                    return null;

                // Falls back to a fresh connection only when no connection was injected; otherwise
                // it runs on Conexion with TimeoutComando.
                if (Conexion == null)
                    return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_OBTIENECAMPOSXTIPODOCID, parameterNames, BDbProvider, BConnectionString);
                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_OBTIENECAMPOSXTIPODOCID, parameterNames, Conexion, TimeoutComando);
            }
            catch (Exception ex)
            {
                string sMessage = ex is SqlException ? BusinessWebScan.BDMessage : string.Empty;
                logger.Error(sMessage, ex);
                if (!(ex is SqlException))
                    sMessage += ex.Message;

                throw new Exception(sMessage);
            }
            
        }
    }
}
