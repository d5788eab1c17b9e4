/*
 * Runs the stored procedures that load client configuration, scanner settings, the resolution
 * catalog, replacement-document details and named parameters, and returns their results as
 * DataSets or typed lists. Each public method first builds a parameter list, but only when the
 * provider string is exactly "System.Data.SqlClient". It then runs the procedure in one of three
 * ways: through the provider and connection string, through the assigned Conexion with
 * TimeoutComando, or through a caller's DbTransaction. Every constructor writes the provider into
 * the static CDataAccessLayer.DbProvider, so the most recently constructed instance sets it for
 * all callers. Failures are logged and rethrown as a plain Exception, with a generic message for
 * database errors. The enums and structs after the class hold process, task, batch and storage
 * codes and per-file and per-client values.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;

using BusinessWsImagenes;

using Syvirix.DAL;

using log4net;

namespace Syvirix.WSImagenes
{
    /// <summary>
    /// Instances keep the provider name, the connection string and an optional open connection, and
    /// they read no other state between calls.
    /// </summary>
    public class CargaParametros
    {
        /// <summary>
        /// Used as the log and exception text when the failure is a SqlException, so the driver's
        /// own message is not passed on to the caller.
        /// </summary>
        private const String BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";

        /// <summary>
        /// When non-null, the overloads that check Conexion use this connection with TimeoutComando
        /// instead of the connection string. It is set by the three-argument constructor or through
        /// the Conexion property.
        /// </summary>
        private DbConnection conexion;

        /// <summary>
        /// Every catch block in the class writes to this single named logger.
        /// </summary>
        private readonly ILog logger = LogManager.GetLogger("LoggerBusinessWsImagenes");

        #region Constructor

        /// <summary>
        /// Passing a connection here makes the connection-aware overloads skip the connection
        /// string from the start.
        /// </summary>
        public CargaParametros(String sDbProvider, String sConnectionString, DbConnection conexion)
        {
            this.BDbProvider = sDbProvider;
            //asignamos el DbProvider que estamos usando.
            CDataAccessLayer.DbProvider = this.BDbProvider;
            this.BConnectionString = sConnectionString;
            this.conexion = conexion;
        }
        /// <summary>
        /// Without a connection, queries go through the connection string until Conexion is
        /// assigned.
        /// </summary>
        public CargaParametros(String sDbProvider, String sConnectionString)
        {
            this.BDbProvider = sDbProvider;
            CDataAccessLayer.DbProvider = this.BDbProvider;
            this.BConnectionString = sConnectionString;
        }
        /// <summary>
        /// The provider comes from the DbProvider appSettings key. If the key is absent the
        /// provider is null, which matches no provider check, so no parameters are ever added.
        /// </summary>
        public CargaParametros(String sConnectionString)
        {
            this.BDbProvider = ConfigurationManager.AppSettings["DbProvider"];
            //asignamos el DbProvider que estamos usando.
            CDataAccessLayer.DbProvider = this.BDbProvider;
            this.BConnectionString = sConnectionString;
        }
        #endregion
        #region Propiedades
        /// <summary>
        /// Read only on the Conexion path and passed to CDataAccessLayer, and it stays 0 unless a
        /// caller sets it.
        /// </summary>
        public Int32 TimeoutComando
        {
            get;
            set;
        }
        public DbConnection Conexion
        {
            get { return conexion; }
            set {conexion = value;}
        }
        private String BDbProvider
        {
            get;
            set;
        }

        private String BConnectionString
        {

            get;
            set;
        }
        #endregion

        #region Métodos Publicos
        /// <summary>
        /// Runs CFG_GETCFGCLIENTE for one client record, choosing between the connection string and
        /// Conexion.
        /// </summary>
        public DataSet CargaParametrosCliente(Int32 expId)
        {
            List<DbParameter> _list = new List<DbParameter>();
            try
            {
                // With any other provider the procedure runs with an empty parameter list.
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref _list, expId, "ExpID", ParameterDirection.Input, DbType.Int32);
                }

                DataSet ds = null;
                // A null Conexion falls back to the provider and connection string, and in that
                // case TimeoutComando is not passed.
                if (Conexion == null)
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_GETCFGCLIENTE, _list, this.BDbProvider, this.BConnectionString);
                }
                else
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_GETCFGCLIENTE, _list, Conexion, TimeoutComando);
                }
                //Retornamos el DataSet resultante
                return ds;
            }
            catch (Exception exc)
            {
                // For a SqlException the text is BDMessage. For anything else, the empty string is
                // logged and the thrown message becomes exc.Message alone. The new Exception
                // carries only this string, with no inner exception.
                String sMensaje = exc is System.Data.SqlClient.SqlException ? BDMessage : String.Empty;
                logger.Error(sMensaje, exc);
                if (!(exc is System.Data.SqlClient.SqlException))
                {
                    sMensaje += exc.Message;
                }
                throw new Exception(sMensaje);
            }
            finally
            {
                // Runs after the DataSet has been obtained or the exception built, so clearing the
                // list does not affect the return value.
                _list.Clear();
            }
        }
        /// <summary>
        /// Same query, but it runs inside the caller's transaction and ignores both Conexion and
        /// TimeoutComando.
        /// </summary>
        public DataSet CargaParametrosCliente(Int32 expId, DbTransaction dbTran)
        {
            List<DbParameter> _list = new List<DbParameter>();
            try
            {
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref _list, expId, "ExpID", ParameterDirection.Input, DbType.Int32);
                }

                DataSet ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_GETCFGCLIENTE, _list, dbTran);

                //Retornamos el DataSet resultante
                return ds;
            }
            catch (Exception exc)
            {
                String sMensaje = exc is System.Data.SqlClient.SqlException ? BDMessage : String.Empty;
                logger.Error(sMensaje, exc);
                if (!(exc is System.Data.SqlClient.SqlException))
                {
                    sMensaje += exc.Message;
                }
                throw new Exception(sMensaje);
            }
            finally
            {
                _list.Clear();
            }
        }
        /// <summary>
        /// Reads the RutaEsquema parameter of the client configuration and returns the contents of
        /// the file at that path. Returns an empty string when the query yields no tables or no
        /// RutaEsquema row.
        /// </summary>
        public String ObtieneEsquema(Int32 expId)
        {
            try
            {
                // The DataSet is disposed on leaving this block, and only the file text is
                // returned.
                using (DataSet ds = CargaParametrosCliente(expId))
                {
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        // Expects one row whose Parametro is RutaEsquema; only the first match is
                        // used, and without one the result is an empty string.
                        DataRow[] result = ds.Tables[0].AsEnumerable().Where(tbl => tbl.Field<String>("Parametro").Equals("RutaEsquema")).ToArray();
                        if (result.Length == 0)
                            return string.Empty;

                        // The path is taken by position from the second column of the matching
                        // row, not by column name.
                        String filePath = Convert.ToString(result[0][1]);

                        return GetFileContents(filePath);
                    }

                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one rethrows the original exception, so a missing
                // or unreadable file reaches the caller as its own exception type.
                logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// StreamReader detects the encoding from a byte-order mark and otherwise reads UTF-8. The
        /// reader is disposed before the text is returned.
        /// </summary>
        private String GetFileContents(String filePath)
        {
            //now read the contents of the file, assuming UTF8
            using (StreamReader sr = new StreamReader(filePath))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Always uses the connection string and never Conexion. When the provider is not
        /// SqlClient, no query runs and the method returns null.
        /// </summary>
        public DataSet CargaCFGScanner(string DescScanner)
        {
            List<DbParameter> _list = new List<DbParameter>();
            try
            {
                DataSet ds = null;
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref _list, DescScanner, "DescScanner", ParameterDirection.Input, DbType.String);
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_OBTEN_CFGSCANNER, _list, this.BDbProvider, this.BConnectionString);
                }
                //Retornamos el DataSet resultante
                return ds;
            }
            catch (Exception exc)
            {
                String sMensaje = exc is System.Data.SqlClient.SqlException ? BDMessage : String.Empty;
                logger.Error(sMensaje, exc);
                if (!(exc is System.Data.SqlClient.SqlException))
                {
                    sMensaje += exc.Message;
                }
                throw new Exception(sMensaje);
            }
            finally
            {
                _list.Clear();
            }
        }
        /// <summary>
        /// Returns null when the query yields no tables, and an empty list when the first table has
        /// no rows. Otherwise it returns one clsCatResolucion per row, each filled by
        /// Tools.SetPropertiesValues from that row.
        /// </summary>
        public List<clsCatResolucion> CargaCatResolucion(object iResolucionID)
        {
            List<DbParameter> _list = new List<DbParameter>();
            try
            {
                List<clsCatResolucion> lst = null;
                // Null, DBNull or an empty value leaves the parameter out, so the procedure runs
                // without a filter on iResolucionID.
                if (this.BDbProvider == "System.Data.SqlClient" && iResolucionID != DBNull.Value && !string.IsNullOrEmpty(Convert.ToString(iResolucionID)))
                {
                    // The value goes into the parameter as passed, boxed, and is tagged Int32. For
                    // example, a string "3" is sent as-is with that type.
                    CDataAddParam.AddParametro(ref _list, iResolucionID, "iResolucionID", ParameterDirection.Input, DbType.Int32);
                }

                // This method always uses the connection string, even when Conexion is set.
                DataSet ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_OBTEN_CATRESOLUCION, _list, this.BDbProvider, this.BConnectionString);

                if (ds != null && ds.Tables.Count > 0)
                {
                    clsCatResolucion oCatResolucion = null;
                    lst = new List<clsCatResolucion>();
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        oCatResolucion = new clsCatResolucion();
                        Tools.SetPropertiesValues(row, oCatResolucion);
                        lst.Add(oCatResolucion);
                    }

                }
                //Retornamos el List
                return lst;
            }
            catch (Exception exc)
            {
                String sMensaje = exc is System.Data.SqlClient.SqlException ? BDMessage : String.Empty;
                logger.Error(sMensaje, exc);
                if (!(exc is System.Data.SqlClient.SqlException))
                {
                    sMensaje += exc.Message;
                }
                throw new Exception(sMensaje);
            }
            finally
            {
                _list.Clear();
            }
        }
        /// <summary>
        /// Runs GET_INFODOCREEMPLAZO for one document ID, sent as the DOCID Int64 parameter. It
        /// follows the same connection choice as CargaParametrosCliente.
        /// </summary>
        public DataSet CargaInfoDocReemplazo(Int64 DocIdReemplazo)
        {
            List<DbParameter> _list = new List<DbParameter>();
            try
            {
                DataSet ds;
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref _list, DocIdReemplazo, "DOCID", ParameterDirection.Input, DbType.Int64);
                }
                if (Conexion == null)
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.GET_INFODOCREEMPLAZO, _list, this.BDbProvider, this.BConnectionString);
                }
                else
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.GET_INFODOCREEMPLAZO, _list, Conexion, TimeoutComando);
                }
                //Retornamos el DataSet resultante
                return ds;
            }
            catch (Exception exc)
            {
                String sMensaje = exc is System.Data.SqlClient.SqlException ? BDMessage : String.Empty;
                logger.Error(sMensaje, exc);
                if (!(exc is System.Data.SqlClient.SqlException))
                {
                    sMensaje += exc.Message;
                }
                throw new Exception(sMensaje);
            }
            finally
            {
                _list.Clear();
            }
        }
        /// <summary>
        /// Transaction-bound variant, which ignores Conexion and TimeoutComando.
        /// </summary>
        public DataSet CargaInfoDocReemplazo(Int64 DocIdReemplazo, DbTransaction dbTran)
        {
            List<DbParameter> _list = new List<DbParameter>();
            try
            {
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref _list, DocIdReemplazo, "DOCID", ParameterDirection.Input, DbType.Int64);
                }

                DataSet ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.GET_INFODOCREEMPLAZO, _list, dbTran);

                //Retornamos el DataSet resultante
                return ds;
            }
            catch (Exception exc)
            {
                String sMensaje = exc is System.Data.SqlClient.SqlException ? BDMessage : String.Empty;
                logger.Error(sMensaje, exc);
                if (!(exc is System.Data.SqlClient.SqlException))
                {
                    sMensaje += exc.Message;
                }
                throw new Exception(sMensaje);
            }
            finally
            {
                _list.Clear();
            }
        }

        /// <summary>
        /// Sends the requested names as one XML-typed parameter. For example,
        /// ObtenerParametros("A", "B") puts A and B into StringParam.Names, which SerializeToXML
        /// turns into the Parametros value.
        /// </summary>
        public DataSet ObtenerParametros(params String[] parameterNames)
        {
            List<DbParameter> _list = new List<DbParameter>();
            BusinessWsImagenes.DataObject.StringParam p = new BusinessWsImagenes.DataObject.StringParam();
            // This runs outside the try block, so an explicit null array throws
            // ArgumentNullException directly rather than the wrapped Exception.
            p.Names.AddRange(parameterNames);

            DataSet ds = null;
            try
            {
                // The Oracle case, and any provider not listed, leaves the list empty, so the
                // procedure runs with no names and no filter arguments.
                switch (this.BDbProvider)
                {
                    case "System.Data.OracleClient":
                        break;
                    case "System.Data.SqlClient":
                        CDataAddParam.AddParametro(ref _list, p.SerializeToXML(), "Parametros", ParameterDirection.Input, DbType.Xml);
                        break;
                }
                if (Conexion == null)
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_GETCATPARAMETROS, _list, this.BDbProvider, this.BConnectionString);
                }
                else
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_GETCATPARAMETROS, _list, Conexion, TimeoutComando);
                }
                //Retornamos el DataSet resultante
                return ds;
            }
            catch (Exception exc)
            {
                String sMensaje = exc is System.Data.SqlClient.SqlException ? BDMessage : String.Empty;
                logger.Error(sMensaje, exc);
                if (!(exc is System.Data.SqlClient.SqlException))
                {
                    sMensaje += exc.Message;
                }
                throw new Exception(sMensaje);
            }
            finally
            {
                _list.Clear();
            }
        }

        /// <summary>
        /// Same as the overload above, but it also scopes the lookup to one client. ExpID is added
        /// before Parametros, so the list order is fixed.
        /// </summary>
        public DataSet ObtenerParametros(int expId, params String[] parameterNames)
        {
            List<DbParameter> _list = new List<DbParameter>();
            BusinessWsImagenes.DataObject.StringParam p = new BusinessWsImagenes.DataObject.StringParam();
            p.Names.AddRange(parameterNames);

            DataSet ds = null;
            try
            {
                switch (this.BDbProvider)
                {
                    case "System.Data.OracleClient":
                        break;
                    case "System.Data.SqlClient":
                        CDataAddParam.AddParametro(ref _list, expId, "ExpID", ParameterDirection.Input, DbType.Int32);
                        CDataAddParam.AddParametro(ref _list, p.SerializeToXML(), "Parametros", ParameterDirection.Input, DbType.Xml);
                        break;
                }
                if (Conexion == null)
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_GETCATPARAMETROS, _list, this.BDbProvider, this.BConnectionString);
                }
                else
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_GETCATPARAMETROS, _list, Conexion, TimeoutComando);
                }
                //Retornamos el DataSet resultante
                return ds;
            }
            catch (Exception exc)
            {
                String sMensaje = exc is System.Data.SqlClient.SqlException ? BDMessage : String.Empty;
                logger.Error(sMensaje, exc);
                if (!(exc is System.Data.SqlClient.SqlException))
                {
                    sMensaje += exc.Message;
                }
                throw new Exception(sMensaje);
            }
            finally
            {
                _list.Clear();
            }
        }
        #endregion Métodos Publicos
    }

    /// <summary>
    /// No values are assigned, so VN, VD and VL are 0, 1 and 2 in declaration order, and
    /// default(TipoValijaEnum) is VN.
    /// </summary>
    public enum TipoValijaEnum
    {
        VN,
        VD,
        VL
    }

    /// <summary>
    /// A static holder for nested enums, referenced as clsEnum.eProceso and so on.
    /// </summary>
    public static class clsEnum
    {
        public enum eProceso
        {
            pMesaControl = 10,
        }

        /// <summary>
        /// Value 3 has no member, so casting 3 gives an unnamed value that Enum.IsDefined rejects.
        /// </summary>
        public enum eTareasMc
        {
            mcTareaOrig = 0,
            mcTareaNorm = 1,
            mcTareaReproc = 2,
            mcTareaErr = 4,
            mcTareaRechazo = 5
        }

        /// <summary>
        /// Desconocido is 0, which makes it the default of any uninitialized field of this type.
        /// Several Fecha names differ only in the number of underscores, so compare these values by
        /// number.
        /// </summary>
        public enum TipoDatoCampo
        {
            Desconocido = 0,
            bigint = 1,
            datetime = 2,
            Fecha_DD__MM__AAAA = 3,
            Fecha_AAAA__MM__DD = 4,
            Fecha_DD_MM_AAAA = 5,
            Fecha_AAAA_MM_DD = 6,
            VarChar = 7,
            Char = 8,
            Int = 9
        }
    }

    /// <summary>
    /// A value type, so assigning it copies all eight fields. Numbers default to 0 and ExtDesc to
    /// null.
    /// </summary>
    public struct sDatosExpediente
    {
        public Int32 DoctosExp;
        public Int64 SizeExp;
        public Int64 DocPid;
        public Int64 SizeFile;
        public Int32 Extension;
        public String ExtDesc;
        public Int32 ExpID;
        public Double OrdenVisor;
    }

    /// <summary>
    /// The numbering starts at 1, so default(eEstadosLote), which is 0, matches no named state.
    /// </summary>
    public enum eEstadosLote
    {
        EnLinea = 1,
        FueraDeLinea = 2,
        Copiando = 3,
        EnProcesoDeQuemado = 4,
        EnProcesoDeEliminacion = 5
    }
    /// <summary>
    /// Starts at 0, so an unset value reads as ENLINEA.
    /// </summary>
    public enum eFueraDeLinea
    {
        ENLINEA=0,
        FUERADELINEA=1,
        ENLINEA_CONRESPALDO=2
    }

    /// <summary>
    /// The 0/1 values line up with the Int32 RemoteStorage field of sParamCliente, which holds the
    /// number rather than this enum.
    /// </summary>
    public enum eRemoteStorage
    {
        ALMACENAMIENTOLOCAL = 0,
        ALMACENAMIENTOREMOTO = 1,
    }

    /// <summary>
    /// 0 is the default, so an unset value means SINRESPALDO.
    /// </summary>
    public enum eRespaldado
    {
        SINRESPALDO = 0,
        RESPALDADO = 1
    }

    /// <summary>
    /// Per-client settings held as public mutable fields. Because this is a struct, changes made to
    /// a copy do not reach the original, and booleans default to false.
    /// </summary>
    public struct sParamCliente
    {
        public Int32 Vesion;
        public Int32 CDID;
        public Int32 EstadoLoteId;
        public Boolean UsaMega;
        public String TipoLoteIdMega;
        public Int32 EntidadIdMega;
        public Int32 EstadoLotePIFirmasMega;
        public Int32 DispositivoID;
        public String Dispositivo;
        public Int32 RemoteStorage;
        public Int32 EstatusFileLocal;
        public Int32 EstatusFileRemoto;
        public String FechaJuliana;
        public Int32 ProyectoId;
        public Int32 UserId;
        public Int32 FlujoId;
        public Boolean UsaEncriptacion;
        public Boolean ImgValidaSize;
        public Int64 ImgSize;
        public Int32 ImgError;
        public Boolean UsaTracking;
        public Boolean UsaSF;
        public Boolean GeneraFolioComp;
    }    
    
}
