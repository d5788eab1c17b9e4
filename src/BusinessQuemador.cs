/*
 * Supplies lot lists for backup and for recovery, and reads, adds and removes rows in the
 * reserved-lot table. GetLotesBack and GetLotesRecovery take the rows from a private query helper
 * and add pathLote and estructuraRuta columns. Both are filled per row by ToolHSM from Version,
 * RutaFis, Ruta, ProyectoID and LoteID, and a null SizePackage becomes 0. Under any provider but
 * SqlClient, the read helpers and SelectLotesReservados return null, while DelLoteID and
 * InsertLoteCDID run their procedure with no parameters. Failures are logged and rethrown,
 * database errors as the generic BDMessage.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using Syvirix.DAL;
using System.Data.SqlClient;
using System.Data;

///Importar la página de recursos, que invoca el HSM.
using BusinessWsImagenes;
using log4net;

namespace Syvirix.WSImagenes
{
    public class BusinessQuemador
    {
        #region **_Propiedades_**

        /// <summary>
        /// Log
        /// </summary>
        private ILog logger = LogManager.GetLogger("LoggerBusinessWsImagenes");

        /// <summary>
        /// Obtiene o establece el proveedor de la conexión.
        /// </summary>
        private string BDbProvider { get; set; }

        /// <summary>
        /// Obtiene o establece la cadena de conexión.
        /// </summary>
        private string BConnectionString { get; set; }

        /// <summary>
        /// Mensaje a mostrar.
        /// </summary>
        private const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";

        #endregion

        #region **_Constructor_**
        /// <summary>
        /// Metodo constructor.
        /// </summary>
        /// <param name="sDbProvider">Proveedor de la conexión.</param>
        /// <param name="sConnectionString">Cadena de conexión.</param>
        public BusinessQuemador(string sDbProvider, string sConnectionString)
        {
            BDbProvider = sDbProvider;
            // Static on CDataAccessLayer, so the last constructed object's provider is the one in
            // effect there.
            CDataAccessLayer.DbProvider = this.BDbProvider;
            BConnectionString = sConnectionString;
        }
        #endregion

        #region "Metodo para quemar"

        /// <summary>
        /// Obtiene el listado de lotes.
        /// </summary>
        /// <param name="UltimoLote">Ultimo lote de la produccion.</param>
        /// <returns>Dataset.</returns>
        private DataSet GetLotes(string UltimoLote)
        {
            // Lista de parametros.
            List<DbParameter> lstParam = new List<DbParameter>();
            try
            {
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParam, UltimoLote, "UltimoLote", ParameterDirection.Input, DbType.String);
                }
                else
                {
                    // Returns null for any other provider without running the procedure.
                    return null;
                }
                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_GETLOTESBACKUP, lstParam, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                // A non-SQL failure gets the prefix "Error en la Obtencion de lotes. " followed by
                // its own message.
                string msg = ex is SqlException ? BDMessage : "Error en la Obtencion de lotes. ";
                logger.Error(msg, ex);

                if (!(ex is SqlException))
                {
                    msg += ex.Message;
                }

                throw new Exception(msg);
            }
            finally
            {
                lstParam.Clear();
            }
        }

        /// <summary>
        /// Obtiene el ultimo lote de la produccion.
        /// </summary>
        /// <returns>Dataset</returns>
        public DataSet GetUltimoLote()
        {
            List<DbParameter> lstParam = new List<DbParameter>();
            DataSet dsLoteFinal = new DataSet();
            try
            {
                // Checked before any query; there are no parameters to add, so the procedure runs
                // with an empty list.
                if (this.BDbProvider != "System.Data.SqlClient")
                {
                    return null;
                }
                DataSet ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_OBTENERULTIMOLOTE, lstParam, this.BDbProvider, this.BConnectionString);
                // An empty first table counts as a failure. The exception is caught just below and
                // rethrown with "Error en la Obtencion del ultimo Lote. " ahead of this message.
                if (ds.Tables[0].Rows.Count == 0)
                {
                    throw new Exception("No se pudo obtener el ultimo Lote. Comuniquese con el Administrador.");
                }
                return ds;
            }
            catch (Exception ex)
            {
                string msg = ex is SqlException ? BDMessage : "Error en la Obtencion del ultimo Lote. ";
                logger.Error(msg, ex);

                if (!(ex is SqlException))
                {
                    msg += ex.Message;
                }

                throw new Exception(msg);
            }
            finally
            {
                lstParam.Clear();
            }
        }

        /// <summary>
        /// GetLotesBack
        /// </summary>
        /// <param name="UltimoLote">Ultimo lote de la produccion.</param>
        /// <returns>Dataset</returns>
        public DataSet GetLotesBack(string UltimoLote)
        {
            try
            {
                DataSet ds = this.GetLotes(UltimoLote);
                // Two new string columns on the returned table; ToolHSM's results are stored
                // through ToString.
                ds.Tables[0].Columns.Add(new DataColumn("pathLote", System.Type.GetType("System.String")));
                ds.Tables[0].Columns.Add(new DataColumn("estructuraRuta", System.Type.GetType("System.String")));
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    dr.BeginEdit();
                    dr["pathLote"] = ToolHSM.GetRutaLote(Convert.ToInt32(dr["Version"]), dr["RutaFis"].ToString(), dr["Ruta"].ToString(), Convert.ToInt32(dr["ProyectoID"]), dr["LoteID"].ToString()).ToString();
                    dr["estructuraRuta"] = ToolHSM.GetEstructuraRutaLote(Convert.ToInt32(dr["Version"]), dr["Ruta"].ToString(), Convert.ToInt32(dr["ProyectoID"]), dr["LoteID"].ToString()).ToString();

                    // A DBNull SizePackage becomes 0, and any other value is converted to Int64
                    // before being stored back in the same column.
                    dr["SizePackage"] = Convert.ToInt64(dr["SizePackage"] == DBNull.Value ? 0 : dr["SizePackage"]);
                    dr.EndEdit();
                }
                return ds;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Delegates to BusinessHSM.GetParametrosProyecto through a new BusinessHSM built from this
        /// object's provider and connection string; errors are logged and rethrown.
        /// </summary>
        public DataSet GetParametrosCFG(int ExpedienteID)
        {
            try
            {
                BusinessHSM bhsm = new BusinessHSM(this.BDbProvider, this.BConnectionString);
                return bhsm.GetParametrosProyecto(ExpedienteID);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }

        #endregion


        #region "Metodo para recovery"

        /// <summary>
        /// Applies the same per-row enrichment as GetLotesBack to the lots found for Etiqueta
        /// through GetLotesXEtiqueta.
        /// </summary>
        public DataSet GetLotesRecovery (string Etiqueta)
        {
            try
            {
                DataSet ds = this.GetLotesXEtiqueta(Etiqueta);
                ds.Tables[0].Columns.Add(new DataColumn("pathLote", System.Type.GetType("System.String")));
                ds.Tables[0].Columns.Add(new DataColumn("estructuraRuta", System.Type.GetType("System.String")));
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    dr.BeginEdit();
                    dr["pathLote"] = ToolHSM.GetRutaLote(Convert.ToInt32(dr["Version"]), dr["RutaFis"].ToString(), dr["Ruta"].ToString(), Convert.ToInt32(dr["ProyectoID"]), dr["LoteID"].ToString()).ToString();
                    dr["estructuraRuta"] = ToolHSM.GetEstructuraRutaLote(Convert.ToInt32(dr["Version"]), dr["Ruta"].ToString(), Convert.ToInt32(dr["ProyectoID"]), dr["LoteID"].ToString()).ToString();
                    dr["SizePackage"] = Convert.ToInt64(dr["SizePackage"] == DBNull.Value ? 0 : dr["SizePackage"]);
                    dr.EndEdit();
                }
                return ds;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }


        /// <summary>
        /// SelectLotesReservados
        /// </summary>
        /// <param name="LoteID">Identificador del lote.</param>
        /// <param name="Usuario">Usuario.</param>
        /// <returns>Data Table</returns>
        public DataTable SelectLotesReservados(string LoteID, string Usuario)
        {
            DataTable dt = null;
            // Lista de parametros.
            List<DbParameter> lstParam = new List<DbParameter>();
            try
            {
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // These parameter names carry the "@" prefix, unlike those in GetLotes.
                    CDataAddParam.AddParametro(ref lstParam, LoteID, "@LoteID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParam, Usuario, "@Usuario", ParameterDirection.Input, DbType.String);
                   
                    // Only the first table is kept; with another provider dt stays null and null
                    // is returned.
                    dt = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_GET_LOTE_RESERVADO, lstParam, this.BDbProvider, this.BConnectionString).Tables[0];
                }

                return dt;
            }
            catch (Exception ex)
            {
                string msg = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msg, ex);
                if (!(ex is SqlException))
                {
                    msg += ex.Message;
                }

                throw new Exception(msg);
            }
            finally
            {
                lstParam.Clear();
            }
        }


        public bool DelLoteID (string LoteID)
        {
            // Lista de parametros.
            List<DbParameter> lstParam = new List<DbParameter>();
            try
            {
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParam, LoteID, "@LoteID", ParameterDirection.Input, DbType.String);
                }

                // Returns the boolean from ExecuteNonQuery directly.
                return CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.HSM_DEL_LOTE_RESERVADO, lstParam, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string msg = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msg, ex);
                if (!(ex is SqlException))
                {
                    msg += ex.Message;
                }

                throw new Exception(msg);
            }
        }

        public bool InsertLoteCDID(int ProyectoID, string LoteID, string Usuario, string IP)
        {
            // Lista de parametros.
            List<DbParameter> lstParam = new List<DbParameter>();
            try
            {
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // ProyectoID is an int but is sent typed as Int16, so its value must fit that
                    // range.
                    CDataAddParam.AddParametro(ref lstParam, ProyectoID, "@ProyectoID", ParameterDirection.Input, DbType.Int16);
                    CDataAddParam.AddParametro(ref lstParam, LoteID, "@LoteID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParam, Usuario, "@Usuario", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParam, IP, "@IP", ParameterDirection.Input, DbType.String);
                }

                return CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.HSM_INSERT_LOTE_RESERVADO, lstParam, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string msg = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msg, ex);
                if (!(ex is SqlException))
                {
                    msg += ex.Message;
                }

                throw new Exception(msg);
            }
        }

        /// <summary>
        /// Query helper for GetLotesRecovery; it returns null for a provider other than SqlClient.
        /// </summary>
        private DataSet GetLotesXEtiqueta(string Etiqueta)
        {
            // Lista de parametros.
            List<DbParameter> lstParam = new List<DbParameter>();
            try
            {
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParam, Etiqueta, "@Etiqueta", ParameterDirection.Input, DbType.String);
                }
                else
                {
                    return null;
                }
                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_GET_ETIQUETADVDXDESC, lstParam, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                // A non-SQL failure gets "Error en la Obtención de lotes. " ahead of its own
                // message.
                string msg = ex is SqlException ? BDMessage : "Error en la Obtención de lotes. ";
                logger.Error(msg, ex);

                if (!(ex is SqlException))
                {
                    msg += ex.Message;
                }

                throw new Exception(msg);
            }
            finally
            {
                lstParam.Clear();
            }
        }
        #endregion

    }
}
