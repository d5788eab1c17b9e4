/*
 * Retrieves a case file's documents as clsFileHSM objects, found either by document id plus a
 * metadata field and value, or by a composite key string with an optional tracking state. Each
 * lookup calls a stored procedure through CDataAccessLayer and keeps only rows whose Error column
 * is not 3. For each remaining row, ObtenArchivo reads the file at the row's Ruta and passes its
 * bytes through BusinessSecurity. ObtenLlave builds the key string from clsLlaveExpediente fields
 * before the key-based queries run. Errors are logged and rethrown as new exceptions whose
 * messages build up context at each layer; ConstestaLlaveND resolves a folio to a single long id.
 */
using BusinessWsImagenes;
using Syvirix.DAL;
using Syvirix.WSImagenes;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;

namespace Syvirix.WSImagenes
{
    public class BusinessContestaExp
    {
        /// <summary>
        /// Both business classes shown here log to the same named logger, so their entries appear
        /// together in one log4net logger.
        /// </summary>
        log4net.ILog logger = log4net.LogManager.GetLogger("LoggerBusinessWsImagenes");
        /// <summary>
        /// Callers get this generic text in place of a SqlException's message; the full
        /// SqlException is only written to the log.
        /// </summary>
        private const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";

        /// <summary>
        /// When set, ObtenExpedienteXLlave runs its query on this connection with TimeoutComando;
        /// when null, it uses the provider and connection string instead.
        /// </summary>
        private DbConnection conexion = null;

        /// <summary>
        /// Tiempo limite del comando DML de las operaciones sobre la conexion de la clase.
        /// </summary>
        public int TimeoutComando { get; set; }

        /// <summary>
        /// Propiedad publica para la conexion.
        /// </summary>
        public DbConnection Conexion
        {
            get { return conexion; }
            set { conexion = value; }
        }

        /// <summary>
        /// Compared with "System.Data.SqlClient" to decide whether stored-procedure parameters are
        /// added, and handed to BusinessSecurity when file bytes are decrypted.
        /// </summary>
        private string BDbProvider { get; set; }
        private string BConnectionString { get; set; }

        /// <summary>
        /// Also assigns the provider to CDataAccessLayer.DbProvider, a setting on the type rather
        /// than on this instance, so the most recently constructed instance decides its value.
        /// </summary>
        public BusinessContestaExp(string sDbProvider, string sConnectionString, DbConnection conexion)
        {
            BDbProvider = sDbProvider;
            CDataAccessLayer.DbProvider = BDbProvider;

            BConnectionString = sConnectionString;
            this.conexion = conexion;
        }
        /// <summary>
        /// Leaves conexion null, so every query opens its own connection from the connection string
        /// unless Conexion is assigned later.
        /// </summary>
        public BusinessContestaExp(string sDbProvider, string sConnectionString)
        {
            BDbProvider = sDbProvider;
            CDataAccessLayer.DbProvider = BDbProvider;

            BConnectionString = sConnectionString;
        }

        /// <summary>
        /// Builds one clsFileHSM per usable row of the case file found by DocId, group, field and
        /// value. When soloHijos is true, it keeps only the requested document itself and its
        /// direct children in the TipoDocIdGrupo group.
        /// </summary>
        public List<clsFileHSM> ContestaExpedienteXMetaDocId(int DocId, int GrupoAdmin, string Campo, string Valor, Boolean soloHijos, int TipoDocIdGrupo)
        {

            List<clsFileHSM> MyColClsFilHSM = new List<clsFileHSM>();
            clsFileHSM MyClsFilHSM = new clsFileHSM();
            int ConsecutivoGen = 0;
            try
            {

                // A SqlException in the query arrives here with only the generic BDMessage, and
                // the catch below adds this method's context around it.
                DataSet ds = ObtenExpedienteXMetaDocId(DocId, GrupoAdmin, Campo, Valor);


                // Both the no-table case and the empty-table case give the same "not found"
                // message, and the catch below wraps it again.
                if (ds.Tables.Count == 0)
                {
                    throw new Exception("No se pudo encontrar el expediente con los datos: DocId:" + DocId + " GrupoAdmin: " + GrupoAdmin + " Campo: " + Campo + " Valor: " + Valor + ". Comuniquese con el Administrador.");
                }

                if (ds.Tables[0].Rows.Count == 0)
                {
                    throw new Exception("No se pudo encontrar el expediente con los datos: DocId:" + DocId + " GrupoAdmin: " + GrupoAdmin + " Campo: " + Campo + " Valor: " + Valor + ". Comuniquese con el Administrador.");
                }

                // DataTable.Select with this filter drops every row whose Error value is 3; the
                // rest are visited in the order Select returns them.
                foreach (DataRow drImg in ds.Tables[0].Select("Error <> 3"))
                {
                    // Consecutivo counts rows that pass the Error filter, before the soloHijos
                    // check. For example, with three rows where the second fails soloHijos, the
                    // returned items carry Consecutivo 1 and 3.
                    ConsecutivoGen = ConsecutivoGen + 1;
                    MyClsFilHSM = new clsFileHSM();
                    MyClsFilHSM.Separador = Convert.ToBoolean(drImg["separador"]);
                    MyClsFilHSM.Ext = drImg["Extension"].ToString();
                    // Unlike the key-based overloads, the expediente id passed on here comes from
                    // each row's ExpID column, converted to Int16.
                    MyClsFilHSM.ArrayFile = ObtenArchivo(drImg["Ruta"].ToString(), MyClsFilHSM.Separador, Convert.ToInt16(drImg["ExpID"]), Convert.ToInt32(drImg["CifradoID"]));
                    MyClsFilHSM.FechaDigitalizacion = drImg["FechaDigitalizacion"].ToString();
                    MyClsFilHSM.TipoDocID = Convert.ToInt16(drImg["TipoDocID"]);
                    MyClsFilHSM.Descripcion = drImg["Descripcion"].ToString();
                    MyClsFilHSM.Consecutivo = ConsecutivoGen;
                    MyClsFilHSM.DocID = Convert.ToInt64(drImg["DocID"]);
                    MyClsFilHSM.DocPID = Convert.ToInt64(drImg["DocPId"]);
                    // CreatedBy is read only when the result set has that column, so result sets
                    // without it still work and leave the property at its default.
                    if (drImg.Table.Columns.Contains("CreatedBy"))
                    {
                        MyClsFilHSM.CreatedBy = drImg.Field<int>("CreatedBy");
                    }
                    // A null or DBNull TipoDocIdGrupo turns into an empty string, so the row's own
                    // TipoDocID becomes its group; for example, a row with no group and TipoDocID
                    // 12 is placed in group 12.
                    if (!string.IsNullOrEmpty(drImg["TipoDocIdGrupo"].ToString()))
                    {
                        MyClsFilHSM.TipoDocIdGrupo = Convert.ToInt32(drImg["TipoDocIdGrupo"]);
                    }
                    else
                    {
                        MyClsFilHSM.TipoDocIdGrupo = Convert.ToInt32(drImg["TipoDocID"]);
                    }

                    if (soloHijos)
                    {
                        // A row is kept if it is the requested document (DocID equals DocId), or
                        // if its parent is DocId and its group equals TipoDocIdGrupo. For example,
                        // with DocId 50 and group 7, a row with DocPID 50 and group 7 is kept, and
                        // a row with DocPID 50 and group 8 is dropped.
                        if ((TipoDocIdGrupo == MyClsFilHSM.TipoDocIdGrupo && DocId == MyClsFilHSM.DocPID) || DocId == MyClsFilHSM.DocID)
                            MyColClsFilHSM.Add(MyClsFilHSM);
                    }
                    else { MyColClsFilHSM.Add(MyClsFilHSM); }
                }
                return MyColClsFilHSM;
            }
            catch (Exception ex)
            {
                // Any failure, including the not-found cases above and file errors from
                // ObtenArchivo, is logged with the query inputs and rethrown as a plain Exception
                // that carries only the inner message.
                logger.Error("Ocurrio un error en el proceso de ContestaExpedienteXMetaDocId. DocId:" + DocId + " GrupoAdmin: " + GrupoAdmin + " Campo: " + Campo + " Valor: " + Valor + ". ", ex);
                throw new Exception("Ocurrio un error en el proceso de ContestaExpedienteXMetaDocId. DocId:" + DocId + " GrupoAdmin: " + GrupoAdmin + " Campo: " + Campo + " Valor: " + Valor + ". Detalles: --> " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the documents of the case file found by composite key and expediente id. A
        /// nonzero TipoDocID limits the result to that document type and throws if none match.
        /// </summary>
        public List<clsFileHSM> ContestaExpediente(clsLlaveExpediente Llave, Int16 ExpedienteID, int TipoDocID, int proyectoID, int GrupoAdmin)
        {

            List<clsFileHSM> MyColClsFilHSM = new List<clsFileHSM>();
            clsFileHSM MyClsFilHSM = new clsFileHSM();
            string sLlaveCompleta = string.Empty;
            int ConsecutivoGen = 0;
            int TipodePadre;
            try
            {
                // ObtenLlave runs inside the try here, so an empty key is logged by ObtenLlave and
                // then wrapped by this method's catch.
                sLlaveCompleta = ObtenLlave(Llave);
                TipodePadre = Llave.TipoDocIDPadre;

                DataSet ds = ObtenExpedienteXLlave(
                    TipodePadre,
                    sLlaveCompleta, ExpedienteID, GrupoAdmin
                    );

                if (ds.Tables.Count == 0)
                {
                    throw new Exception("No se pudo encontrar el expediente con los datos: Proyecto:" + proyectoID + ", ExpID:" + ExpedienteID + ", Llave:" + Llave.TipoDocIDPadre + "["
                                    + sLlaveCompleta + "]. Comuniquese con el Administrador.");
                }

                if (ds.Tables[0].Rows.Count == 0)
                {
                    throw new Exception("No se pudo encontrar el expediente con los datos: Proyecto:" + proyectoID + ", ExpID:" + ExpedienteID + ", Llave:" + Llave.TipoDocIDPadre + "["
                                    + sLlaveCompleta + "]. Comuniquese con el Administrador.");
                }

                // A TipoDocID of 0 selects every usable row; any other value also requires that
                // type to be present.
                if (TipoDocID != 0)
                {
                    // The type number is concatenated into the Select expression; for example,
                    // TipoDocID 4 gives "Error <> 3 and TipoDocID=4".
                    DataRow[] drsExp = ds.Tables[0].Select("Error <> 3 and TipoDocID=" + TipoDocID);
                    if (drsExp.Length == 0)
                    {
                        // Thrown inside the try, so the caller receives it wrapped in the
                        // ConstestaExp message with the project, expediente and key.
                        throw new Exception("No se encontró el tipo [" + TipoDocID + "] en el expediente de la BD.");
                    }
                    foreach (DataRow drImg in drsExp)
                    {
                        // Consecutivo is numbered 1, 2, 3 within the filtered rows only, so with a
                        // type filter it restarts at 1 for that type's documents.
                        ConsecutivoGen = ConsecutivoGen + 1;
                        MyClsFilHSM = new clsFileHSM();
                        MyClsFilHSM.Separador = Convert.ToBoolean(drImg["separador"]);
                        MyClsFilHSM.Ext = drImg["Extension"].ToString();
                        // The ExpedienteID argument is passed for every row; the row's own ExpID
                        // column is not read in this overload.
                        MyClsFilHSM.ArrayFile = ObtenArchivo(
                            drImg["Ruta"].ToString(),
                            MyClsFilHSM.Separador,
                            ExpedienteID,
                            Convert.ToInt32(drImg["CifradoID"])
                            );
                        MyClsFilHSM.FechaDigitalizacion = drImg["FechaDigitalizacion"].ToString();
                        MyClsFilHSM.TipoDocID = Convert.ToInt16(drImg["TipoDocID"]);
                        MyClsFilHSM.Descripcion = drImg["Descripcion"].ToString();
                        MyClsFilHSM.Consecutivo = ConsecutivoGen;
                        MyClsFilHSM.DocID = Convert.ToInt64(drImg["DocID"]);
                        MyClsFilHSM.DocPID = Convert.ToInt64(drImg["DocPId"]);
                        MyColClsFilHSM.Add(MyClsFilHSM);
                    }
                }
                else
                {
                    // Same mapping as the typed branch, applied to every row not marked Error 3.
                    foreach (DataRow drImg in ds.Tables[0].Select("Error <> 3"))
                    {
                        ConsecutivoGen = ConsecutivoGen + 1;
                        MyClsFilHSM = new clsFileHSM();
                        MyClsFilHSM.Separador = Convert.ToBoolean(drImg["separador"]);
                        MyClsFilHSM.Ext = drImg["Extension"].ToString();
                        MyClsFilHSM.ArrayFile = ObtenArchivo(
                            drImg["Ruta"].ToString(),
                            MyClsFilHSM.Separador,
                            ExpedienteID,
                            Convert.ToInt32(drImg["CifradoID"])
                            );
                        MyClsFilHSM.FechaDigitalizacion = drImg["FechaDigitalizacion"].ToString();
                        MyClsFilHSM.TipoDocID = Convert.ToInt16(drImg["TipoDocID"]);
                        MyClsFilHSM.Descripcion = drImg["Descripcion"].ToString();
                        MyClsFilHSM.Consecutivo = ConsecutivoGen;
                        MyClsFilHSM.DocID = Convert.ToInt64(drImg["DocID"]);
                        MyClsFilHSM.DocPID = Convert.ToInt64(drImg["DocPId"]);
                        MyColClsFilHSM.Add(MyClsFilHSM);
                    }
                }

                return MyColClsFilHSM;
            }
            catch (Exception ex)
            {
                // The log message includes the built key string; if ObtenLlave failed, the key is
                // still empty at this point and prints as "[]".
                logger.Error("Ocurrio un error en el proceso de ConstestaExp. Proyecto:" + proyectoID + ", ExpID:" + ExpedienteID + ", Llave:" + Llave.TipoDocIDPadre + "["
                                + sLlaveCompleta + "]. ", ex);
                throw new Exception("Ocurrio un error en el proceso de ConstestaExp. Proyecto:" + proyectoID + ", ExpID:" + ExpedienteID + ", Llave:" + Llave.TipoDocIDPadre + "["
                                    + sLlaveCompleta + "]. Detalles: --> " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the metadata lookup procedure and returns its DataSet unchanged; empty results are
        /// left for the caller to detect.
        /// </summary>
        public DataSet ObtenExpedienteXMetaDocId(int DocId, int GrupoAdmin, string Campo, string Valor)
        {
            try
            {
                DataSet dsExp;
                List<DbParameter> lstParametros = new List<DbParameter>();

                // Parameters are added only for the SqlClient provider; with any other provider
                // the procedure is called with an empty list.
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParametros, DocId, "DocId", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParametros, GrupoAdmin, "Grupo", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParametros, Campo, "Campo", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParametros, Valor, "Valor", ParameterDirection.Input, DbType.String);
                }

                // This lookup always runs on a connection built from the provider and connection
                // string, whatever Conexion holds.
                dsExp = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.OBTENEXPEDIENTEXMETADOCID, lstParametros, BDbProvider, BConnectionString);

                return dsExp;
            }
            catch (Exception ex)
            {
                // For a SqlException, the message becomes only BDMessage; for any other exception,
                // it becomes ex.Message, because the prefix is empty. The original exception is
                // kept only in the log.
                string Msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(Msj, ex);
                if (!(ex is SqlException))
                {
                    Msj = Msj + ex.Message;
                }
                throw new Exception(Msj);
            }
        }

        /// <summary>
        /// Runs the key lookup procedure with the parent document type, key string, expediente id
        /// and group, and returns the raw DataSet.
        /// </summary>
        public DataSet ObtenExpedienteXLlave(int TipoDocID, string Llave, Int16 ExpID, int GrupoAdmin)
        {
            DataSet retorno;
            try
            {
                List<DbParameter> lstParametros = new List<DbParameter>();

                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParametros, TipoDocID, "TipoDocID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParametros, Llave, "Llave", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParametros, ExpID, "ExpID", ParameterDirection.Input, DbType.Int16);
                    CDataAddParam.AddParametro(ref lstParametros, GrupoAdmin, "Grupo", ParameterDirection.Input, DbType.Int32);
                }
                // This is the only lookup in the class that can run on a caller-supplied
                // connection; TimeoutComando applies only on this path.
                if (this.Conexion == null)
                {
                    retorno = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.OBTENEXPEDIENTEXLLAVE, lstParametros, BDbProvider, BConnectionString);
                }
                else
                {
                    retorno = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.OBTENEXPEDIENTEXLLAVE, lstParametros, Conexion, TimeoutComando);
                }
                return retorno;
            }
            catch (Exception ex)
            {
                string Msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(Msj, ex);
                if (!(ex is SqlException))
                {
                    Msj = Msj + ex.Message;
                }
                throw new Exception(Msj);
            }
        }

        /// <summary>
        /// Same as the five-argument overload, but it queries through the tracking-state procedure,
        /// passing EdoTracking as an Int64 parameter.
        /// </summary>
        public List<clsFileHSM> ContestaExpediente(clsLlaveExpediente Llave, Int16 ExpedienteID, int TipoDocID, int proyectoID, int GrupoAdmin, int EdoTracking)
        {

            List<clsFileHSM> MyColClsFilHSM = new List<clsFileHSM>();
            clsFileHSM MyClsFilHSM = new clsFileHSM();
            // Unlike the other overload, the key is built before the try, so an empty-key
            // exception leaves here without this method's wrapping; ObtenLlave has still logged
            // it.
            string sLlaveCompleta = ObtenLlave(Llave);

            int TipodePadre = Llave.TipoDocIDPadre;

            int ConsecutivoGen = 0;
            try
            {
                // EdoTracking is an int here and is widened to long for the query method.
                DataSet ds = ObtenExpedienteXLlavexEdoTracking(
                    TipodePadre,
                    sLlaveCompleta, ExpedienteID, GrupoAdmin, EdoTracking
                    );

                if (ds.Tables.Count == 0)
                {
                    throw new Exception("No se pudo encontrar el expediente con los datos: Proyecto:" + proyectoID + ", ExpID:" + ExpedienteID + ", Llave:" + Llave.TipoDocIDPadre + "["
                                    + sLlaveCompleta + "]. Comuniquese con el Administrador.");
                }

                if (ds.Tables[0].Rows.Count == 0)
                {
                    throw new Exception("No se pudo encontrar el expediente con los datos: Proyecto:" + proyectoID + ", ExpID:" + ExpedienteID + ", Llave:" + Llave.TipoDocIDPadre + "["
                                    + sLlaveCompleta + "]. Comuniquese con el Administrador.");
                }

                // From here on, the logic matches the other key overload: TipoDocID 0 returns all
                // non-Error-3 rows, and any other value must match at least one row.
                if (TipoDocID != 0)
                {
                    DataRow[] drsExp = ds.Tables[0].Select("Error <> 3 and TipoDocID=" + TipoDocID);
                    if (drsExp.Length == 0)
                    {
                        throw new Exception("No se encontró el tipo [" + TipoDocID + "] en el expediente de la BD.");
                    }
                    foreach (DataRow drImg in drsExp)
                    {
                        ConsecutivoGen = ConsecutivoGen + 1;
                        MyClsFilHSM = new clsFileHSM();
                        MyClsFilHSM.Separador = Convert.ToBoolean(drImg["separador"]);
                        MyClsFilHSM.Ext = drImg["Extension"].ToString();
                        MyClsFilHSM.ArrayFile = ObtenArchivo(
                            drImg["Ruta"].ToString(),
                            MyClsFilHSM.Separador,
                            ExpedienteID,
                            Convert.ToInt32(drImg["CifradoID"])
                            );
                        MyClsFilHSM.FechaDigitalizacion = drImg["FechaDigitalizacion"].ToString();
                        MyClsFilHSM.TipoDocID = Convert.ToInt16(drImg["TipoDocID"]);
                        MyClsFilHSM.Descripcion = drImg["Descripcion"].ToString();
                        MyClsFilHSM.Consecutivo = ConsecutivoGen;
                        MyClsFilHSM.DocID = Convert.ToInt64(drImg["DocID"]);
                        MyClsFilHSM.DocPID = Convert.ToInt64(drImg["DocPId"]);
                        MyColClsFilHSM.Add(MyClsFilHSM);
                    }
                }
                else
                {
                    foreach (DataRow drImg in ds.Tables[0].Select("Error <> 3"))
                    {
                        ConsecutivoGen = ConsecutivoGen + 1;
                        MyClsFilHSM = new clsFileHSM();
                        MyClsFilHSM.Separador = Convert.ToBoolean(drImg["separador"]);
                        MyClsFilHSM.Ext = drImg["Extension"].ToString();
                        MyClsFilHSM.ArrayFile = ObtenArchivo(
                            drImg["Ruta"].ToString(),
                            MyClsFilHSM.Separador,
                            ExpedienteID,
                            Convert.ToInt32(drImg["CifradoID"])
                            );
                        MyClsFilHSM.FechaDigitalizacion = drImg["FechaDigitalizacion"].ToString();
                        MyClsFilHSM.TipoDocID = Convert.ToInt16(drImg["TipoDocID"]);
                        MyClsFilHSM.Descripcion = drImg["Descripcion"].ToString();
                        MyClsFilHSM.Consecutivo = ConsecutivoGen;
                        MyClsFilHSM.DocID = Convert.ToInt64(drImg["DocID"]);
                        MyClsFilHSM.DocPID = Convert.ToInt64(drImg["DocPId"]);
                        MyColClsFilHSM.Add(MyClsFilHSM);
                    }
                }

                return MyColClsFilHSM;
            }
            catch (Exception ex)
            {
                // Same log-and-wrap handling as the other overload; the key string is always
                // filled in here because it was built before the try.
                logger.Error("Ocurrio un error en el proceso de ConstestaExp. Proyecto:" + proyectoID + ", ExpID:" + ExpedienteID + ", Llave:" + Llave.TipoDocIDPadre + "["
                                + sLlaveCompleta + "]. ", ex);
                throw new Exception("Ocurrio un error en el proceso de ConstestaExp. Proyecto:" + proyectoID + ", ExpID:" + ExpedienteID + ", Llave:" + Llave.TipoDocIDPadre + "["
                                    + sLlaveCompleta + "]. Detalles: --> " + ex.Message);
            }
        }

        /// <summary>
        /// Adds the EdoTracking filter to the key lookup and always runs on a connection built from
        /// the connection string.
        /// </summary>
        public DataSet ObtenExpedienteXLlavexEdoTracking(int TipoDocID, string Llave, Int16 ExpID, int GrupoAdmin, long EdoTracking)
        {
            try
            {
                DataSet dsExp;
                List<DbParameter> lstParametros = new List<DbParameter>();

                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParametros, TipoDocID, "TipoDocID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParametros, Llave, "Llave", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParametros, ExpID, "ExpID", ParameterDirection.Input, DbType.Int16);
                    CDataAddParam.AddParametro(ref lstParametros, GrupoAdmin, "Grupo", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParametros, EdoTracking, "EdoTracking", ParameterDirection.Input, DbType.Int64);
                }

                // An empty parameter list reaches the procedure when the provider is not
                // SqlClient, as in the other query methods.
                dsExp = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.OBTENEXPEDIENTEXLLAVEXEDOTRACKING, lstParametros, BDbProvider, BConnectionString);

                return dsExp;
            }
            catch (Exception ex)
            {
                string Msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(Msj, ex);
                if (!(ex is SqlException))
                {
                    Msj = Msj + ex.Message;
                }
                throw new Exception(Msj);
            }
        }

        /// <summary>
        /// Returns a document's bytes, or null for separator rows, so callers must accept null
        /// ArrayFile values for separators.
        /// </summary>
        public byte[] ObtenArchivo(string PathImg, bool Separador, Int16 ExpedienteID, int CifradoID)
        {
            // Separator rows have no file, so this check comes before any disk access and skips
            // the existence check.
            if (Separador)
            {
                return null;
            }

            // A missing file is thrown outside the try, so it is not logged here and lacks the
            // "Error al Cargar" wording; the calling Contesta method logs and wraps it.
            if (!File.Exists(PathImg))
            {
                throw (new Exception("No existe el Archivo en la ruta indicada: [" + PathImg + "]"));
            }

            try
            {

                clsFileHSM clsImagen = new clsFileHSM();
                string firmExt = ConfigurationManager.AppSettings["FirExt"].Trim().ToUpper();
                string cifExt = ConfigurationManager.AppSettings["CifExt"].Trim().ToUpper();

                // The file is opened read-only, and the buffer is sized to the length from
                // FileInfo, so the whole file is requested in one Read.
                using (FileStream Archivo = new FileStream(PathImg, FileMode.Open, FileAccess.Read))
                {
                    FileInfo fi = new FileInfo(PathImg);
                    byte[] Img = new byte[fi.Length];
                    Archivo.Read(Img, 0, Convert.ToInt32(Archivo.Length));
                    Archivo.Close();

                    string ext = fi.Extension.ToUpper();

                    if (ext == firmExt)
                        clsImagen.ArrayFile = ImageWithOutFir(Img);
                    else if (ext == cifExt)
                    {
                        clsImagen.ArrayFile = ImageWithOutCif(Img, CifradoID);
                    }
                    else
                    {
                        clsImagen.ArrayFile = Img;
                    }

                    BusinessSecurity BSeg = new BusinessSecurity(BDbProvider, BConnectionString);
                    clsImagen.ArrayFile = BSeg.Decryp(Img, CifradoID);
                }
                return clsImagen.ArrayFile;
            }
            catch (Exception ex)
            {
                // Configuration, read and decryption errors are logged with the path and rethrown
                // with the inner message appended.
                logger.Error("Error al Cargar el Archivo: [" + PathImg + "]", ex);
                throw new Exception("Error al Cargar el Archivo: [" + PathImg + "] ::" + ex.Message + " Comuniquese con el Administrador.");
            }
        }

        /// <summary>
        /// Joins the key fields into "Campo=Valor" pairs separated by "|", wrapping the value in
        /// brackets unless TipoDato is 1. For example, A=1 with TipoDato 1 and B=x with TipoDato 2
        /// give "A=1|B=[x]".
        /// </summary>
        public string ObtenLlave(clsLlaveExpediente llave)
        {
            string LlaveBD = string.Empty;
            try
            {
                // An empty field array is rejected, so the string sent to the lookup procedure
                // always has at least one pair.
                if (llave.Campos.Length == 0)
                {
                    throw new Exception("No se enviaron datos llave para la consulta del expediente. Consulte con el administrador");
                }

                foreach (clsLlaveCampo tempItem in llave.Campos)
                {
                    if (tempItem.TipoDato == 1)
                        LlaveBD = LlaveBD + "|" + tempItem.Campo + "=" + tempItem.Valor;
                    else
                        LlaveBD = LlaveBD + "|" + tempItem.Campo + "=[" + tempItem.Valor + "]";
                }

                if (!string.IsNullOrEmpty(LlaveBD))
                {
                    // Every pair starts with "|", so dropping the first character removes only the
                    // leading separator: "|A=1|B=[x]" becomes "A=1|B=[x]".
                    LlaveBD = LlaveBD.Substring(1, LlaveBD.Length - 1);
                }

                return LlaveBD;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // The bare throw keeps the original exception and stack trace for the caller after
                // logging.
                throw;
            }

        }

        private byte[] ImageWithOutFir(byte[] Img)
        {
            return Img;
        }

        /// <summary>
        /// Builds a BusinessSecurity from this instance's provider and connection string and
        /// returns whatever its Decryp gives for the bytes and CifradoID.
        /// </summary>
        private byte[] ImageWithOutCif(byte[] Imagen, int CifradoID)
        {
            BusinessSecurity BSeg = new BusinessSecurity(BDbProvider, BConnectionString);
            return BSeg.Decryp(Imagen, CifradoID);
        }

        /// <summary>
        /// Looks up a folio through the GET_DOCIDXEXP procedure and returns the first column of the
        /// first row as a long.
        /// </summary>
        public long ConstestaLlaveND(string folio)
        {
            long resultado = 0;

            try
            {
                DataSet dsExp;
                List<DbParameter> lstParametros = new List<DbParameter>();

                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParametros, folio, "Folio", ParameterDirection.Input, DbType.String);
                }

                dsExp = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.GET_DOCIDXEXP, lstParametros, BDbProvider, BConnectionString);

                // With no table or no rows, the result stays 0, so 0 stands for "not found" rather
                // than an exception.
                if (dsExp.Tables.Count > 0 && dsExp.Tables[0].Rows.Count > 0)
                {
                    // Convert.ToInt64 accepts any numeric or numeric-string value in that cell.
                    resultado = Convert.ToInt64(dsExp.Tables[0].Rows[0][0]);
                }

            }
            catch (Exception ex)
            {
                string Msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(Msj, ex);
                if (!(ex is SqlException))
                {
                    Msj = Msj + ex.Message;
                }
                throw new Exception(Msj);
            }
            return resultado;
        }
    }
}
