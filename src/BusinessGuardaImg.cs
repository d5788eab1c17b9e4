/*
 * Records scanned-image batches and documents in the database and updates their status. Every call
 * goes through CDataAccessLayer, using stored procedures named in ResourceProcedure or built from
 * a document type. The two public write paths, FnAgregarLoteTransaccional and HacerTransaccion,
 * each open their own connection and a serializable transaction, chain several private insert
 * helpers on that transaction, and commit only after the last step, rolling back otherwise.
 * Per-project values come from appSettings keys that end in the project id. Most methods log a
 * failure and rethrow a new Exception whose message hides database details behind a fixed text.
 */
using BusinessWsImagenes;
using Syvirix.DAL;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;

namespace Syvirix.WSImagenes
{
    /// <summary>
    /// Clase de lógica de negocio.
    /// </summary>
    public class BusinessGuardaImg
    {
        #region Atributos.
        /// <summary>
        /// Message returned to callers in place of the details of any SqlException; the details
        /// reach only the log.
        /// </summary>
        private const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";
        private DbConnection conexion;
        /// <summary>
        /// Named log4net logger that the catch blocks write the original exception to before they
        /// rethrow.
        /// </summary>
        private readonly ILog logger = LogManager.GetLogger("LoggerBusinessWsImagenes");
        #endregion

        #region Constructores.
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sDbProvider">Motor de base de datos.</param>
        /// <param name="sConnectionString">Cadena de conexión al motor de base de datos.</param>
        /// <param name="conexion">Conexión con el motor de base de datos.</param>
        public BusinessGuardaImg(string sDbProvider, string sConnectionString, DbConnection conexion)
        {
            BDbProvider = sDbProvider;
            // DbProvider is assigned on the CDataAccessLayer type, not on this instance, so the
            // value from the most recent constructor call applies to every instance.
            CDataAccessLayer.DbProvider = BDbProvider;
            BConnectionString = sConnectionString;
            // When a connection is supplied here or through Conexion, UpdateStatusImage and
            // ProcesaReemplazoUDP run on it with TimeoutComando instead of opening one from the
            // connection string. The transactional methods do not use it.
            this.conexion = conexion;
        }// Fin del constructor.

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sDbProvider">Motor de base de datos.</param>
        /// <param name="sConnectionString">Cadena de conexión al motor de base de datos.</param>
        public BusinessGuardaImg(string sDbProvider, string sConnectionString)
        {
            // Without a supplied connection, calls open their own connection from the provider
            // name and the connection string.
            BDbProvider = sDbProvider;
            CDataAccessLayer.DbProvider = BDbProvider;
            BConnectionString = sConnectionString;
        }// Fin del constructor.
        #endregion
        #region Propiedades
        /// <summary>
        /// Timeout passed to CDataAccessLayer only together with Conexion; it is 0 until assigned.
        /// </summary>
        public int TimeoutComando { get; set; }
        public DbConnection Conexion
        {
            get
            {
                return conexion;
            }

            set
            {
                conexion = value;
            }
        }
        #endregion

        #region Propiedades.
        /// <summary>
        /// Indica el motor de base de datos a utilizar.
        /// </summary>
        private string BDbProvider { get; set; }
        /// <summary>
        /// Cadena de conexión.
        /// </summary>
        private string BConnectionString { get; set; }
        #endregion

        #region Métodos.

        /// <summary>
        /// Reads the RutaFis column of the first row that WEB_OBTENDVNOID returns for the device
        /// id. If the result has no rows, indexing Rows[0] throws, and the catch rethrows it as a
        /// plain Exception that carries that message.
        /// </summary>
        private string GetRutaFisica(int DispositivoId)
        {
            List<DbParameter> paramList = new List<DbParameter>();

            try
            {
                // Only System.Data.SqlClient gets the DevNoID parameter; any other provider runs
                // the procedure with an empty parameter list.
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref paramList, DispositivoId, "DevNoID", ParameterDirection.Input, DbType.Int16);
                }
                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_OBTENDVNOID, paramList, BDbProvider, BConnectionString).Tables[0].Rows[0]["RutaFis"].ToString();
            }
            catch (Exception ex)
            {
                // For a SqlException the caller gets only BDMessage; for any other exception the
                // message is that exception's own text. The full exception is logged first, and
                // the new Exception carries no inner exception, so the original type and stack
                // trace are available only in the log.
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }

                throw new Exception(msj);
            }
            finally
            {
                paramList.Clear();
            }
        }


        /// <summary>
        /// Joins the trimmed "Mascara" column of every row returned for the property (such as
        /// "LoteCFG"), in row order. No rows gives an empty string.
        /// </summary>
        internal string GetMascara(string sPropiedad)
        {
            List<DbParameter> paramList = new List<DbParameter>();
            try
            {
                string Mascara = string.Empty;
                DataSet ds = new DataSet();
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref paramList, sPropiedad, "sPropiedad", ParameterDirection.Input, DbType.String);
                }

                ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WSI_SP_INFOLOTE, paramList, BDbProvider, BConnectionString);

                for (Int16 i = 0; i <= (ds.Tables[0].Rows.Count - 1); i++)
                {
                    // Convert.ToString turns a DBNull column into an empty string, so a row
                    // without a mask adds nothing instead of failing.
                    Mascara = Mascara + Convert.ToString(ds.Tables[0].Rows[i]["Mascara"]).Trim();
                }
                return Mascara;
            }
            catch (Exception ex)
            {
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }

                throw new Exception(msj);
            }
            finally
            {
                paramList.Clear();
            }
        }//Fin del metodo GetMascara.

        /// <summary>
        /// Inserts a batch through WSI_AGREGALOTETRANS inside the caller's transaction and returns
        /// the scalar the procedure produces, which FnAgregarLoteTransaccional uses as the new
        /// batch id. For any provider other than System.Data.SqlClient nothing is executed and an
        /// empty string is returned.
        /// </summary>
        private String AgregarLoteTrans(int ProyID, int NumDoctos, string sCDID, int DevNoID, int EstadoLote, string FechaJuliana, DbTransaction Tran)
        {
            //Declaración de variables y objetos.
            string largo = "";
            //Declaración de listas.
            List<DbParameter> paramList = new List<DbParameter>();

            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    //Agrega parametros.
                    CDataAddParam.AddParametro(ref paramList, ProyID, "proyectoid", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, NumDoctos, "iDoctos", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, sCDID, "sCDID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref paramList, DevNoID, "iDevNoid", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, EstadoLote, "iEstadoLoteid", ParameterDirection.Input, DbType.Int32);
                    // The FechaJuliana argument is sent as the ijuliana parameter;
                    // FnAgregarLoteTransaccional passes its NumLoteID here.
                    CDataAddParam.AddParametro(ref paramList, FechaJuliana, "ijuliana", ParameterDirection.Input, DbType.String);

                    // The cast needs the scalar to be a string or null: any other type throws
                    // InvalidCastException, and a null result is returned as null.
                    largo = (String)CDataAccessLayer.ExecuteScalar(ResourceProcedure.WSI_AGREGALOTETRANS, paramList, Tran);
                }
                return largo;
            }
            catch (Exception ex)
            {
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }

                throw new Exception(msj);
            }
            finally
            {
                paramList.Clear();
            }
        }//Fin del método AgregarLoteTrans.

        /// <summary>
        /// Creates a batch record and computes its relative folder in one serializable transaction.
        /// ultimoLote receives the id from AgregarLoteTrans and ruta is built from it. When
        /// Referencia is "0", the batch is also registered through InsLotesMega with values read
        /// from configuration for the project. Because ruta and ultimoLote are ref parameters, the
        /// caller's variables already hold the new values even if a later step throws and the
        /// transaction is rolled back.
        /// </summary>
        public void FnAgregarLoteTransaccional(string Referencia, ref string ruta, ref string ultimoLote, string Dispositivo, string NumLoteID,
            int docsLoteActual, int ProyId, string UserID)
        {
            try
            {
                using (DbConnection Conn = CDataAccessLayer.dpf.CreateConnection())
                {

                    Conn.ConnectionString = BConnectionString;
                    Conn.Open();
                    // Every helper below receives this transaction, so all inserts of the batch
                    // are committed or rolled back together.
                    DbTransaction Tran = Conn.BeginTransaction(IsolationLevel.Serializable);
                    try
                    {
                        // Referencia must not be null, since it is trimmed before the comparison.
                        // Any value other than "0" after trimming takes the else branch, which
                        // records the batch but skips InsLotesMega.
                        if (Referencia.Trim().Equals("0"))//Cuando no requiere referencia.
                        {
                            // Each key is the setting name followed by the project id; for ProyId
                            // 12 the keys are EntidadId12, TipoLoteId12, DevNoId12 and EstadoId12.
                            // A missing numeric key gives 0 through Convert.ToInt32, while a
                            // missing string key passes null onward.
                            string entidadid = ConfigurationManager.AppSettings["EntidadId" + ProyId.ToString()];
                            string tipoloteid = ConfigurationManager.AppSettings["TipoLoteId" + ProyId.ToString()];
                            int devnoid = Convert.ToInt32(ConfigurationManager.AppSettings["DevNoId" + ProyId.ToString()]);
                            int estadoid = Convert.ToInt32(ConfigurationManager.AppSettings["EstadoId" + ProyId.ToString()]);
                            //Agregar Lote a BD.
                            ultimoLote = AgregarLoteTrans(ProyId, docsLoteActual, "", 1, 1, NumLoteID, Tran);
                            //Existe Ruta.
                            ruta = ProyId.ToString() + "\\" + ultimoLote.Substring(0, 7) + "\\" + ultimoLote.Substring(7);

                            //combina la ruta con el dispositivo.
                            string PathDirectorio = "";
                            // ruta, built above, splits the batch id after its seventh character
                            // under the project folder: ProyId 12 and batch id 1234567890 give
                            // 12\1234567\890. A batch id that is null or shorter than seven
                            // characters makes Substring throw, and the transaction is rolled
                            // back.
                            if (!string.IsNullOrEmpty(ruta))
                            {
                                // Path.Combine puts the device root in front. With Dispositivo
                                // D:\img and the ruta above, the result is D:\img\12\1234567\890,
                                // and this full path is what InsLotesMega stores.
                                PathDirectorio = Path.Combine(Dispositivo, ruta);
                            }
                            //INSERTA EN PRIORIZACIÓN.
                            InsLotesMega(ProyId, ultimoLote, entidadid, docsLoteActual, tipoloteid,
                               UserID, devnoid, "", estadoid, PathDirectorio, Tran);
                        }
                        else
                        {
                            // Runs the same batch insert with the same fixed arguments and builds
                            // ruta the same way as the branch above, but registers nothing
                            // further.
                            ultimoLote = AgregarLoteTrans(ProyId, docsLoteActual, "", 1, 1, NumLoteID, Tran);
                            ruta = ProyId.ToString() + "\\" + ultimoLote.Substring(0, 7) + "\\" + ultimoLote.Substring(7);
                        }

                        // Commit is reached only when every step has succeeded; the using block
                        // then disposes the connection.
                        Tran.Commit();
                    }
                    catch
                    {
                        // The state check avoids calling Rollback on a connection that is no
                        // longer open. The bare throw keeps the original exception for the outer
                        // catch.
                        if (Conn.State == ConnectionState.Open)
                        {
                            Tran.Rollback();
                        }
                        throw;
                    }

                }// Fin del using Conn

            }
            catch (Exception ex)
            {
                // Exceptions from the helpers arrive already wrapped as plain Exception, so they
                // are not SqlException here. The message becomes the helper's text (BDMessage for
                // a database error), and the failure is logged a second time. A SqlException
                // thrown directly by Open, BeginTransaction or Commit is still replaced by
                // BDMessage.
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }

                throw new Exception(msj);
            }
        }

        /// <summary>
        /// Registers the batch through WSI_INSLOTESMEGA on the caller's transaction and returns the
        /// bool from CDataAccessLayer.ExecuteNonQuery. Parameters are added only for
        /// System.Data.SqlClient.
        /// </summary>
        private bool InsLotesMega(int ProyID, string LoteId, string EntidadId, int NumDoctos, string TipoLoteId, string UserId, int DevNoID, string sCDID, int EstadoLote, string Ruta, DbTransaction trans)
        {
            List<DbParameter> paramList = new List<DbParameter>();


            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref paramList, ProyID, "iproyectoid", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, LoteId, "sLoteidnvo", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref paramList, EntidadId, "Entidadid", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, NumDoctos, "doctos", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, TipoLoteId, "TipoLoteid", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, UserId, "usrid", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, DevNoID, "devnoid", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, EstadoLote, "Estadoid", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, Ruta, "ruta", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref paramList, sCDID, "cdid", ParameterDirection.Input, DbType.String);
                }
                return CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.WSI_INSLOTESMEGA, paramList, trans);

            }
            catch (Exception ex)
            {
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }

                throw new Exception(msj);
            }
            finally
            {
                paramList.Clear();
            }
        }//Fin del método InsLotesMega.

        /// <summary>
        /// Creates the directory, with any missing parent folders, when it does not exist yet. Any
        /// failure, such as a path on an absent drive, is rethrown with the path and the original
        /// message, without logging.
        /// </summary>
        private void CreaDirectorio(string PathDirectorio)
        {
            try
            {
                if (!Directory.Exists(PathDirectorio))
                {
                    Directory.CreateDirectory(PathDirectorio);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("No se encontró el dispositivo:" + PathDirectorio
                + Environment.NewLine + "Detalles: " + ex.Message);
            }
        }

        //2015,04,02          
        public void HacerTransaccion(int ProyectoID, ref long DocIdRef, string LoteID, int Consecutivo, int UsrID, string Ruta,long DocPID, DocReceive Documento, int RemoteStorage)
        {
            // Saves one received document and its index values in a serializable transaction.
            // AgregarDocumento inserts the main row and sets DocIdRef, InsertaImgMega adds the
            // image row when the project's Referencia setting is "0", and InsertarDocumento writes
            // the field values using that DocIdRef. The steps must keep this order because the
            // last one needs the id from the first. DocIdRef is a ref parameter, so the caller
            // sees the new id even when a later step fails and everything is rolled back.
            try
            {
                string sTypeError=null;

                // The status code comes from configuration: RemoteStorage 0 picks statusImgLocal,
                // 1 picks statusImgRemoto, and a Separador document always uses statusImgRemoto.
                // For any other RemoteStorage without Separador it stays null, and Convert.ToInt32
                // later turns it into 0.
                if (RemoteStorage == 0)//Local
                {
                    sTypeError = ConfigurationManager.AppSettings["statusImgLocal"];
                }
                else if (RemoteStorage == 1)//Remoto
                {
                    sTypeError = ConfigurationManager.AppSettings["statusImgRemoto"];//El sistema la procesara a la ruta configurada Remoto.
                }
                if (Documento.Separador)//Si el documento es digitalización, subira las imagenes a la ruta configurada remota.
                {
                    sTypeError = ConfigurationManager.AppSettings["statusImgRemoto"];
                }

                using (DbConnection Conn = CDataAccessLayer.dpf.CreateConnection())
                {
                    //Variables.
                    Conn.ConnectionString = BConnectionString;
                    Conn.Open();
                    DbTransaction Tran = Conn.BeginTransaction(IsolationLevel.Serializable);
                    try
                    {
                        // The Referencia key for the project must be present, since its value is
                        // trimmed below. A missing key throws after the document row was inserted,
                        // and that insert is rolled back.
                        string referencia = ConfigurationManager.AppSettings["Referencia" + ProyectoID.ToString()];//Tomar si se requiere referencia.
                        // Values are collected in the order of Documento.Campos. When Campos is
                        // null the list stays empty and only the document id is sent.
                        List<string> lCampos = new List<string>();

                        //AGREGAR Documento.
                        AgregarDocumento(ProyectoID, ref DocIdRef, LoteID, Consecutivo, Documento, UsrID, Convert.ToInt32(sTypeError), Ruta,DocPID, Tran);

                        //Inserta en imgmega.
                        if (referencia.Trim().Equals("0"))
                        {
                            string tipoloteid = ConfigurationManager.AppSettings["TipoLoteId" + ProyectoID.ToString()];
                            string estadoid = ConfigurationManager.AppSettings["EstadoId" + ProyectoID.ToString()];
                            // Example: a TipoLoteId setting of 3, Consecutivo 42 and TipoDoc 7
                            // with Separador give
                            // _3-0000042-000-005-0000-<yyMMdd>-000-7-V1-V2.tif, where the date
                            // part is today's local date. For other documents Documento.Ext is
                            // appended as it is, so any dot must already be part of Ext.
                            string Nombre = "_" + tipoloteid + "-" + string.Format("{0:0000000}", Consecutivo) + "-000-005-0000-" + System.DateTime.Now.ToString("yyMMdd") + "-000-" + Documento.TipoDoc + "-V1-V2" + (Documento.Separador==true?".tif":Documento.Ext.ToString()).ToString();
                            // estadoid is converted here, so a missing EstadoId key reaches the
                            // procedure as 0.
                            InsertaImgMega(ProyectoID, LoteID, Consecutivo, Documento, Nombre, Convert.ToInt32(sTypeError), Convert.ToInt32(estadoid), Tran);
                        }

                        //MONTAR CAMPOS.
                        if (Documento.Campos != null)
                        {
                            //VALIDAR COLUMNAS.
                            foreach (CampoReceive c in Documento.Campos)
                            {
                                // A null value is sent as a database null.
                                if(c.Valor == null)
                                {
                                    lCampos.Add(null);
                                }
                                else
                                {
                                    lCampos.Add(c.Valor);
                                }
                            }
                        }

                        ///INSERTAR CAMPOS _TIPODOCV.
                        InsertarDocumento(DocIdRef, Documento.TipoDoc, Tran, lCampos);

                        // Committing after the field insert keeps the main row, the image row and
                        // the field values together: either all are stored or none are.
                        Tran.Commit();
                    }
                    catch
                    {
                        if (Conn.State == ConnectionState.Open)
                        {
                            Tran.Rollback();
                        }
                        throw;
                    }

                }// Fin del using Conn

            }
            catch (Exception ex)
            {
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }

                throw new Exception(msj);
            }
        }// Fin del método HacerTransaccion.

        //Crea Indices.
        private void AgregarDocumento(int ProyectoID, ref long DocIDRef, String LoteID, int consecutivo, DocReceive Documento, int UsrID, int TipoErrorID, String Ruta,long DocPID, DbTransaction transaccion)
        {
            //Declaración de variables y objetos.
            //Declaración de Listas.
            List<DbParameter> paramList = new List<DbParameter>();
            // Inserts the main document row through WSI_INSDIGITALIZAMAIN and writes the scalar it
            // returns into DocIDRef. When the provider is not System.Data.SqlClient nothing runs,
            // and DocIDRef keeps the caller's value.
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    //Agrega parametros.
                    CDataAddParam.AddParametro(ref paramList, ProyectoID, "iProyectoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, LoteID, "sLoteID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref paramList, consecutivo, "iConsecutivo", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, Documento.TipoDoc, "iTipoDocumentoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, UsrID, "iUsrID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, TipoErrorID, "iErrorID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, Ruta, "sRuta", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref paramList, DocPID, "DocPID", ParameterDirection.Input, DbType.Int64);

                    // Convert.ToInt64 turns a null scalar into 0 but throws for DBNull, which ends
                    // in the catch below.
                    DocIDRef = Convert.ToInt64(CDataAccessLayer.ExecuteScalar(ResourceProcedure.WSI_INSDIGITALIZAMAIN, paramList, transaccion));

                }// Fin del if DBProvider
                return;
            }
            catch (Exception ex)
            {
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }

                throw new Exception(msj);
            }
            finally
            {
                paramList.Clear();
            }
        }//Fin del método AgregarDocumento.

        /// <summary>
        /// Runs the type-specific procedure, for example WSI_InsDoc7 for DocType 7, with only the
        /// document id as parameter, through CDataAccessLayer on the caller's transaction.
        /// </summary>
        private void InsertarDocumento(long DocIDRef, int DocType, DbTransaction transaccion)
        {
            //Declaración de Listas.
            List<DbParameter> paramList = new List<DbParameter>();

            try
            {
                String proc = "WSI_InsDoc" + Convert.ToString(DocType);
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref paramList, DocIDRef, "iDocID", ParameterDirection.Input, DbType.Int64);
                }
                // The procedure name is built from DocType, so a type with no matching WSI_InsDoc
                // procedure fails only when the call executes.
                CDataAccessLayer.ExecuteNonQuery(proc, paramList, transaccion);
                return;
            }
            catch (Exception ex)
            {
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }

                throw new Exception(msj);
            }
            finally
            {
                paramList.Clear();
            }
        }//Fin del método InsertarDocumento.

        /// <summary>
        /// Builds the call to the WSI_InsDoc procedure for DocType as literal text. Campos is
        /// appended right after the id, so it must start with its own separator and hold already
        /// formatted values. For example, DocIDRef 1001, DocType 7 and Campos ", 'A', 'B'" give
        /// WSI_InsDoc7 1001, 'A', 'B' for SQL Server. Oracle wraps the call in BEGIN and END, and
        /// any other provider leaves the text empty.
        /// </summary>
        private void InsertarDocumento(long DocIDRef, int DocType, DbTransaction transaccion, string Campos)
        {
            try
            {
                String proc = "WSI_InsDoc" + Convert.ToString(DocType);
                String sSql = "";
                switch (BDbProvider)
                {
                    case "System.Data.OracleClient":
                        sSql = "BEGIN ";
                        sSql += "WSI_InsDoc" + Convert.ToString(DocType) + " (";
                        sSql += Convert.ToString(DocIDRef) + Campos;
                        sSql += ");";
                        sSql += "END;";
                        break;
                    case "System.Data.SqlClient":
                        sSql = proc + " " + Convert.ToString(DocIDRef) + Campos;
                        break;
                }
                CDataAccessLayer.ExecuteSQLNonQuery(sSql, transaccion);
            }
            catch (Exception ex)
            {
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }
                throw new Exception(msj);
            }
        }//Fin del método InsertarDocumento.

        private void InsertarDocumento(long DocIDRef, int DocType, DbTransaction transaccion, List<string> Campos)
        {
            try
            {
                String proc = "WSI_InsDoc" + Convert.ToString(DocType);
                // The Oracle client marks bind variables with a colon, SQL Server with @.
                string marcador = BDbProvider == "System.Data.OracleClient" ? ":" : "@";
                // The command is created on the transaction's own connection and enlisted in that
                // transaction, which SqlClient requires for any command on a connection with an
                // open local transaction.
                using (DbCommand cmd = transaccion.Connection.CreateCommand())
                {
                    cmd.Transaction = transaccion;
                    cmd.CommandType = CommandType.Text;
                    String sArgs = Convert.ToString(DocIDRef);
                    for (int i = 0; i < Campos.Count; i++)
                    {
                        DbParameter p = cmd.CreateParameter();
                        p.ParameterName = "p" + i.ToString();
                        p.DbType = DbType.String;
                        // The cast to object lets ?? replace a null value with DBNull.Value, which
                        // the provider needs in order to send a database null.
                        p.Value = (object)Campos[i] ?? DBNull.Value;
                        cmd.Parameters.Add(p);
                        sArgs += ", " + marcador + p.ParameterName;
                    }
                    String sSql = "";
                    switch (BDbProvider)
                    {
                        case "System.Data.OracleClient":
                            sSql = "BEGIN " + proc + " (" + sArgs + ");END;";
                            break;
                        // SQL Server runs text that starts with a procedure name as an EXECUTE of
                        // that procedure, because it is the first statement of the batch.
                        case "System.Data.SqlClient":
                            sSql = proc + " " + sArgs;
                            break;
                    }
                    cmd.CommandText = sSql;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }
                throw new Exception(msj);
            }
        }//Fin del método InsertarDocumento.

        /// <summary>
        /// Inserts the image row through WSI_INSERTAIMGMEGA within the caller's transaction, using
        /// the file name that HacerTransaccion built.
        /// </summary>
        private void InsertaImgMega(int ProyectoID, string LoteID, int consecutivo, DocReceive Documento, string Nombre, int TipoErrorID, int EstadoId, DbTransaction trans)
        {

            //Declaración de Listas.
            List<DbParameter> paramList = new List<DbParameter>();

            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    //Agrega parametros                    
                    CDataAddParam.AddParametro(ref paramList, ProyectoID, "iproyectoid", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, LoteID, "sLoteidnvo", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref paramList, consecutivo, "sconsecutivonvo", ParameterDirection.Input, DbType.Int32);                    
                    CDataAddParam.AddParametro(ref paramList, Documento.TipoDoc, "TipoDocumentoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, Nombre, "Nombre", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref paramList, TipoErrorID, "ErrorID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, EstadoId, "EstadoID", ParameterDirection.Input, DbType.Int32);                    
                }
                CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.WSI_INSERTAIMGMEGA, paramList, trans);
                return;
            }
            catch (Exception ex)
            {
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }

                throw new Exception(msj);
            }
            finally
            {
                paramList.Clear();
            }
        }//Fin del método InsertaImgMega.

        /// <summary>
        /// Calls WSI_UPLOTES_TOTALDOC for the batch on its own connection, outside any transaction
        /// of this class.
        /// </summary>
        private void ActualizarNumDoctos(string LoteId)
        {
            //Declaración de Listas.
            List<DbParameter> paramList = new List<DbParameter>();

            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    //Agrega parametros.                    
                    CDataAddParam.AddParametro(ref paramList, LoteId, "sLoteID", ParameterDirection.Input, DbType.String);
                }
                CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.WSI_UPLOTES_TOTALDOC, paramList, BDbProvider, BConnectionString);
                return;
            }
            catch (Exception ex)
            {
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }

                throw new Exception(msj);
            }
            finally
            {
                paramList.Clear();
            }
        }//Fin del método ActualizarNumDoctos.

        /// <summary>
        /// Deletes the file at ruta and, when DocPID is 0, the folder at PathDirectorio combined
        /// with ruta. Blank arguments throw before anything is deleted. A relative ruta is resolved
        /// against the process's current directory by File.Exists and File.Delete.
        /// </summary>
        [Obsolete]//20130515 Ejecusión de método eliminado y colocado en formatoimagenescs
        private void EliminaDirectorioImg(string PathDirectorio, string ruta,long DocPID)
        {
            try
            {
                if ((PathDirectorio.Trim() == string.Empty) || (ruta.Trim() == string.Empty))
                {
                    throw new Exception("Error en la Ruta:[" + PathDirectorio.ToString() + "][" + ruta.ToString() + "]");
                }

                if (File.Exists(ruta))
                {
                    File.Delete(ruta);
                }

                if ((DocPID == 0) && (Directory.Exists(Path.Combine(PathDirectorio, ruta))))
                {
                    // Directory.Delete without the recursive flag removes only an empty folder and
                    // throws IOException otherwise.
                    Directory.Delete(Path.Combine(PathDirectorio, ruta));
                }
            }
            catch (Exception ex)
            {
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }

                throw new Exception(msj);
            }
        }//Fin del método EliminaDirectorioImg.

        //Actualizar status de la imagen
        public bool UpdateStatusImage(int ProyId, long DocIdRef,long IdDocReemplazo, int Error, string xmlDocs)//20130627 Agregado Dpendencia de Documento
        {
            //Declaración de listas.
            List<DbParameter> paramList = new List<DbParameter>();
            // Updates the image status through WEB_UPDATESTATUSIMAGE, sending IdDocReemplazo as
            // DocID, DocIdRef as DocIdRef, and the xmlDocs text. It uses Conexion with
            // TimeoutComando when one was given and otherwise opens a connection from the
            // connection string.
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    //Agrega parametros.
                    CDataAddParam.AddParametro(ref paramList, ProyId, "ProyectoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, IdDocReemplazo, "DocID", ParameterDirection.Input, DbType.Int64);
                    CDataAddParam.AddParametro(ref paramList, DocIdRef, "DocIdRef", ParameterDirection.Input, DbType.Int64);                   
                    CDataAddParam.AddParametro(ref paramList, Error, "Error", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, xmlDocs, "xmlDocs", ParameterDirection.Input, DbType.String);
                }
                // Conexion is read through the property on each call, so a connection assigned
                // after construction is used from then on.
                if (Conexion == null)
                    return CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.WEB_UPDATESTATUSIMAGE, paramList, BDbProvider, BConnectionString);
                else
                    return CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.WEB_UPDATESTATUSIMAGE, paramList, Conexion, TimeoutComando);
            }
            catch (Exception ex)
            {
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }

                throw new Exception(msj);
            }
            finally
            {
                paramList.Clear();
            }
        }//Fin del método UpdateStatusImage.
        //Actualizar status de la imagen
        public bool UpdateStatusImage(int ProyId, long DocIdRef, long IdDocReemplazo, int Error, bool EsDocPadre)//20130627 Agregado Dpendencia de Documento
        {
            //Declaración de listas.
            List<DbParameter> paramList = new List<DbParameter>();
            // Calls the same procedure as the xmlDocs overload, but sends the EsDocPadre flag in
            // place of xmlDocs.
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    //Agrega parametros.
                    CDataAddParam.AddParametro(ref paramList, ProyId, "ProyectoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, IdDocReemplazo, "DocID", ParameterDirection.Input, DbType.Int64);
                    CDataAddParam.AddParametro(ref paramList, DocIdRef, "DocIdRef", ParameterDirection.Input, DbType.Int64);
                    CDataAddParam.AddParametro(ref paramList, EsDocPadre, "EsDocPadre", ParameterDirection.Input, DbType.Boolean);
                    CDataAddParam.AddParametro(ref paramList, Error, "Error", ParameterDirection.Input, DbType.Int32);
                }
                if(Conexion==null)
                return CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.WEB_UPDATESTATUSIMAGE, paramList, BDbProvider, BConnectionString);
                else
                    return CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.WEB_UPDATESTATUSIMAGE, paramList, Conexion, TimeoutComando);
            }
            catch (Exception ex)
            {
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }

                throw new Exception(msj);
            }
            finally
            {
                paramList.Clear();
            }
        }//Fin del método UpdateStatusImage.

        //Actualizar status de la imagen
        public bool UpdateStatusImageRoot(int ProyId, long DocID, int Error, int IdUsr)
        {
            //Declaración de listas.
            List<DbParameter> paramList = new List<DbParameter>();
            // Records the error value for the document through WEB_UPERROR, with TipoCatalogoID
            // fixed at 1 and the user id. Unlike the UpdateStatusImage overloads, it always opens
            // its own connection and does not use Conexion.
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    //Agrega parametros.
                    CDataAddParam.AddParametro(ref paramList, DocID, "DocId", ParameterDirection.Input, DbType.Int64);
                    CDataAddParam.AddParametro(ref paramList, Error, "valor", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, 1, "TipoCatalogoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref paramList, IdUsr, "usuarioId", ParameterDirection.Input, DbType.Int32);
                    
                }
                return CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.WEB_UPERROR, paramList, BDbProvider, BConnectionString);
            }
            catch (Exception ex)
            {
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }

                throw new Exception(msj);
            }
            finally
            {
                paramList.Clear();
            }
        }
        //Fin del método UpdateStatusImageRoot.

        //Procesar reemplazo al Actualizar Dependencias y Digitalizados
        public bool ProcesaReemplazoUDP(long DocIDViejo, long DocIDNevo)//20130627 Agregado Dependencia de Documento
        {
            //Declaración de listas.
            List<DbParameter> paramList = new List<DbParameter>();
            // Calls WEB_ProcesaReemplazo_UPD with the old and new document ids, on Conexion when
            // set or on a new connection otherwise, and returns CDataAccessLayer's result.
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    //Agrega parametros.                    
                    CDataAddParam.AddParametro(ref paramList, DocIDViejo, "DocIDViejo", ParameterDirection.Input, DbType.Int64);
                    CDataAddParam.AddParametro(ref paramList, DocIDNevo, "DocNuevo", ParameterDirection.Input, DbType.Int64);
                }
                if (Conexion == null)
                    return CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.WEB_ProcesaReemplazo_UPD, paramList, BDbProvider, BConnectionString);
                else
                    return CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.WEB_ProcesaReemplazo_UPD, paramList, Conexion, TimeoutComando);
            }
            catch (Exception ex)
            {
                string msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msj, ex);
                if (!(ex is SqlException))
                {
                    msj = msj + ex.Message;
                }

                throw new Exception(msj);
            }
            finally
            {
                paramList.Clear();
            }
        }//Fin del método ProcesaReemplazoUDP.
        #endregion
    }// Fin de la clase BusinessGuardaImg.
}// Fin del namespace
