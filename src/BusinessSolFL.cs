/*
 * Wraps stored-procedure calls for offline media, request details, lot configuration, lot and
 * request status changes, and device assignment. Each method builds a DbParameter list only when
 * the provider is "System.Data.SqlClient", then runs the procedure through CDataAccessLayer with
 * the provider and connection string kept by the instance. Most failures are logged and rethrown
 * as a plain Exception: database errors carry the fixed BDMessage, other errors carry their own
 * message. TransitaSolicitudFL runs the two private, transaction-bound updates in order inside one
 * serializable transaction on a connection it opens itself.
 */
using BusinessWsImagenes;
using Syvirix.DAL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Syvirix.WSImagenes
{
    public class BusinessSolFL
    {
        #region Members

        /// <summary>
        /// Fixed user-facing text that replaces the details of any SqlException before it leaves
        /// this class; the full exception reaches only the log.
        /// </summary>
        private const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";
        /// <summary>
        /// Same logger name as BusinessTiposDoc, so both classes write to one log.
        /// </summary>
        private log4net.ILog logger = log4net.LogManager.GetLogger("LoggerBusinessWsImagenes");
        #endregion

        #region Constructors

        /// <summary>
        /// CDataAccessLayer.DbProvider is static, so the provider given to the most recently built
        /// instance of this class or BusinessTiposDoc is the one every caller of the data layer
        /// sees.
        /// </summary>
        public BusinessSolFL(
                        string sDbProvider,
                        string sConnectionString
                    )
        {
            BDbProvider = sDbProvider;
            CDataAccessLayer.DbProvider = BDbProvider;
            BConnectionString = sConnectionString;
        }

        #endregion

        #region Properties

        private string BDbProvider { get; set; }
        private string BConnectionString { get; set; }

        #endregion

        public DataSet GetMediosOffLine()
        {
            List<DbParameter> lstParameters = new List<DbParameter>();
            try
            {
                // The list is passed empty because this procedure takes no parameters.
                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_GETMEDIOSOFFLINE, lstParameters, BDbProvider, BConnectionString);
            }
            catch (Exception e)
            {
                // Example: a SqlException gives the message BDMessage, logged with the exception;
                // an InvalidOperationException "x" is logged with an empty message and rethrown as
                // "x". The new Exception has no inner exception, so callers never see the original
                // type or stack trace.
                string strMsg = (e is SqlException) ? BDMessage : string.Empty;

                logger.Error(strMsg, e);

                if (!(e is SqlException))
                    strMsg += e.Message;

                throw new Exception(strMsg);
            }
            finally
            {
                // Runs whether the procedure returned or threw.
                lstParameters.Clear();
            }
        }


        /// <summary>
        /// Reads the detail rows for one CDID with Status fixed at 1; its only caller here is
        /// GetSolicitudFLTrans.
        /// </summary>
        private DataSet GetSolicitudFL(int CDID)
        {

            List<DbParameter> lstParameters = new List<DbParameter>();
            try
            {
                int Status = 1;

                // With any other provider no parameters are added and the procedure runs with an
                // empty list.
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParameters, CDID, "CDID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParameters, Status, "Status", ParameterDirection.Input, DbType.Int32);
                }

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_GETSOLICITUDDETALLEXCD, lstParameters, BDbProvider, BConnectionString);
            }
            catch (Exception e)
            {
                string strMsg = (e is SqlException) ? BDMessage : string.Empty;

                logger.Error(strMsg, e);

                if (!(e is SqlException))
                    strMsg += e.Message;

                throw new Exception(strMsg);
            }
            finally
            {
                lstParameters.Clear();
            }
        }

        /// <summary>
        /// Returns the request details with Ruta rebuilt from each row's Version, or null when the
        /// first table has no rows, so callers must test for null rather than for an empty table.
        /// </summary>
        public DataSet GetSolicitudFLTrans(int CDID)
        {
            try
            {

                DataSet ds = GetSolicitudFL(CDID);
                if (ds.Tables[0].Rows.Count == 0)
                    return null;

                foreach (DataRow row in ds.Tables[0].Rows)
                {

                    row.BeginEdit();

                    // Convert.ToInt32 throws on a DBNull Version. Versions other than 2 and 3 keep
                    // the stored Ruta.
                    switch (Convert.ToInt32(row["Version"]))
                    {
                        case 1:
                            row["Ruta"] = row["Ruta"];    
                            break;
                        case 2:
                            // Example: ProyectoID 7 and LoteID "A1" give "7\A1\". The indexer
                            // returns DBNull rather than null for a missing LoteID, so the ?.
                            // never short-circuits and the path becomes "7\\".
                            row["Ruta"] = row["ProyectoID"].ToString() + "\\" + row["LoteID"]?.ToString() + "\\";
                            break;
                        case 3:
                            // Example: ProyectoID 7 and LoteID "A1" give "7\A1.pk".
                            row["Ruta"] = row["ProyectoID"].ToString() + "\\" + row["LoteID"]?.ToString() + ".pk";
                            break;
                    }
                    
                    
                    row.EndEdit();
                }

                return ds;
            }
            catch (Exception e)
            {
                // Unlike the other methods, the original exception is rethrown unchanged after
                // logging.
                logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Reads lot configuration; the procedure name is a literal here rather than a
        /// ResourceProcedure entry.
        /// </summary>
        public DataSet GetCFGLote(int ProyectoID, string LoteID)
        {
            List<DbParameter> lstParameters = new List<DbParameter>();
            try
            {
                
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParameters, LoteID, "LoteID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParameters, ProyectoID, "ProyectoID", ParameterDirection.Input, DbType.Int32);
                }

                return CDataAccessLayer.ExecuteDataSet("HSM_LEEINFOLOTE", lstParameters, BDbProvider, BConnectionString);
            }
            catch (Exception e)
            {
                string strMsg = (e is SqlException) ? BDMessage : string.Empty;

                logger.Error(strMsg, e);

                if (!(e is SqlException))
                    strMsg += e.Message;

                throw new Exception(strMsg);
            }
            finally
            {
                lstParameters.Clear();
            }
        }

        /// <summary>
        /// Updates the request inside the caller's transaction, so the command runs on that
        /// transaction's connection, and nothing is committed until the caller commits.
        /// </summary>
        private bool UpdStatusSolicitudFL(int NumSolicitud, int usr_atenc, int status, string observacion
            ,int EstadoLoteid, DbTransaction tran)
        {
            try
            {
                List<DbParameter> lstParameters = new List<DbParameter>();

                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParameters, NumSolicitud, "NumSolicitud", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParameters, usr_atenc, "usr_atenc", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParameters, status, "status", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParameters, observacion, "observacion", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParameters, EstadoLoteid, "EstadoLoteid", ParameterDirection.Input, DbType.Int32);
                    
                }

                return CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.HSM_UPDSOLICITUDFL, lstParameters, tran);

            }
            catch (Exception e)
            {
                string strMsg = (e is SqlException) ? BDMessage : string.Empty;

                logger.Error(strMsg, e);

                if (!(e is SqlException))
                    strMsg += e.Message;

                throw new Exception(strMsg);
            }
        }

        /// <summary>
        /// Transaction-bound overload used by TransitaSolicitudFL; IP is sent as EstacionTrabajo
        /// and AplicacionID as Aplicacion.
        /// </summary>
        private bool UpdStatusLoteFL(int ProyectoID
                    , string LoteID
                    , int EstadoLoteid
                    , int UserID
                    , string IP
                    , string AplicacionID
                    , DbTransaction tran)
        {
            try
            {
                List<DbParameter> lstParameters = new List<DbParameter>();

                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParameters, ProyectoID, "ProyectoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParameters, LoteID, "LoteID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParameters, EstadoLoteid, "EstadoLoteid", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParameters, UserID, "UserID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParameters, IP, "EstacionTrabajo", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParameters, AplicacionID, "Aplicacion", ParameterDirection.Input, DbType.String);
                }


                return CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.HSM_UPDSTATUSLOTEFL, lstParameters, tran);
            }
            catch (Exception e)
            {
                string strMsg = (e is SqlException) ? BDMessage : string.Empty;

                logger.Error(strMsg, e);

                if (!(e is SqlException))
                    strMsg += e.Message;

                throw new Exception(strMsg);
            }
        }

        /// <summary>
        /// Standalone overload: the data layer runs it with the provider and connection string,
        /// outside any transaction, so it commits on its own.
        /// </summary>
        public bool UpdStatusLoteFL(int ProyectoID
            , string LoteID
            , int EstadoLoteid
            , int UserID
            , string IP
            , string AplicacionID)
        {
            try
            {
                List<DbParameter> lstParameters = new List<DbParameter>();

                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParameters, ProyectoID, "ProyectoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParameters, LoteID, "LoteID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParameters, EstadoLoteid, "EstadoLoteid", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParameters, UserID, "UserID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParameters, IP, "EstacionTrabajo", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParameters, AplicacionID, "Aplicacion", ParameterDirection.Input, DbType.String);
                }
                return CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.HSM_UPDSTATUSLOTEFL, lstParameters, BDbProvider, BConnectionString);
            }
            catch (Exception e)
            {
                string strMsg = (e is SqlException) ? BDMessage : string.Empty;

                logger.Error(strMsg, e);

                if (!(e is SqlException))
                    strMsg += e.Message;

                throw new Exception(strMsg);
            }
        }

        /// <summary>
        /// Changes the request status and then the lot status as one unit: both commit or neither
        /// does. EstadoLoteid goes to both procedures, and the value returned is the lot update's,
        /// because the request update's result is overwritten.
        /// </summary>
        public bool TransitaSolicitudFL(int NumSolicitud, int usr_atenc, int statusSolFL, string obsSolFL,
                                    int ProyectoID, string LoteID, int EstadoLoteid, int UserID,
                                    string IP, string AplicacionID)
        {
            bool result = false;

            try
            {
                // The connection comes from the data layer's factory, and the connection string
                // must be set before Open.
                using (DbConnection conexion = CDataAccessLayer.dpf.CreateConnection())
                {
                    conexion.ConnectionString = BConnectionString;
                    conexion.Open();

                    // Serializable keeps the rows read and written by both updates locked until
                    // Commit or Rollback.
                    DbTransaction tran = conexion.BeginTransaction(IsolationLevel.Serializable);
                    try
                    {

                        result = UpdStatusSolicitudFL(NumSolicitud, usr_atenc, statusSolFL, obsSolFL
                                    , EstadoLoteid
                                    , tran);


                        result = UpdStatusLoteFL(ProyectoID, LoteID, EstadoLoteid, UserID, IP, AplicacionID, tran);


                        tran.Commit();
                    }
                    catch
                    {
                        // Rollback is attempted only while the connection is still open; the
                        // rethrow sends the error to the outer catch, which logs and wraps it.
                        if (conexion.State == ConnectionState.Open)
                            tran.Rollback();

                        throw;
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                string strMsg = (e is SqlException) ? BDMessage : string.Empty;

                logger.Error(strMsg, e);

                if (!(e is SqlException))
                    strMsg += e.Message;

                throw new Exception(strMsg);
            }
        }

        /// <summary>
        /// Reports as a bool whether CFG_GETEXTENSION can be run and returns at least one table;
        /// any exception yields false without being logged.
        /// </summary>
        public bool ValidateCS()
        {

            try
            {
                DataSet ds1 = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_GETEXTENSION, BDbProvider, BConnectionString);

                if (ds1.Tables.Count > 0)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the database to assign a device for a lot package and returns its result set;
        /// ProyectoIDLote is sent as ProyectoID and SizePackage as a 64-bit value.
        /// </summary>
        public DataSet HSM_AsignaDispositivo(int ProyectoIDLote, string LoteID, long SizePackage, int StatusLote, int NumSolicitud)
        {

            var lstParameters = new List<DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParameters, ProyectoIDLote, "ProyectoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParameters, LoteID, "LoteID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParameters, SizePackage, "SizePackage", ParameterDirection.Input, DbType.Int64);
                    CDataAddParam.AddParametro(ref lstParameters, StatusLote, "StatusLote", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParameters, NumSolicitud, "NumSolicitud", ParameterDirection.Input, DbType.Int32);
                    
                }

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_ASIGNADISPOSITIVO, lstParameters, BDbProvider, BConnectionString);
            }
            catch (Exception e)
            {
                string strMsg = (e is SqlException) ? BDMessage : string.Empty;

                logger.Error(strMsg, e);

                if (!(e is SqlException))
                    strMsg += e.Message;

                throw new Exception(strMsg);
            }
        }
    }
}
