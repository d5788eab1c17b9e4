/*
 * Serves stored documents and case files (expedientes) to a viewer. It runs stored procedures
 * through the Syvirix.DAL layer, resolves each document's storage path with BusinessHSMTool, reads
 * the file from disk or from an OPC package, decrypts it with the project's cipher classes and,
 * for whole case files, merges the pages into one PDF through the Aspose-backed converter. Every
 * constructor records the provider and connection string and registers the Aspose licenses before
 * any other method can run. Documents whose lot is offline are not read: offline requests are
 * created or reported, written to history, and an HTML message is returned instead. Most methods
 * log a failure and rethrow a new Exception whose text hides database details.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using log4net;
using Syvirix.DAL;
using System.Configuration;
using System.IO.Packaging;
using System.IO;
using Aspose.Pdf;
using Aspose.Words;
using Aspose.Cells;
using System.Text;
using ToPdf.Syvirix.Convert;
using SyviRix.Criptografia;
using BusinessWsImagenes;

namespace Syvirix.WSImagenes
{
    /// <summary>
    /// Each instance keeps its own provider, connection string and optional connection. Each
    /// constructor also writes the static CDataAccessLayer.DbProvider, a value shared by all
    /// instances, so the most recently constructed instance's provider is the one stored there.
    /// </summary>
    public class BusinessVisor
    {
        /// <summary>
        /// Text returned to callers in place of a SqlException's own message; the database error
        /// itself goes only to the log.
        /// </summary>
        private const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";
        /// <summary>
        /// log4net logger used by most catch blocks in the class before they rethrow.
        /// </summary>
        private readonly ILog logger = LogManager.GetLogger("LoggerBusinessWsImagenes");
        /// <summary>
        /// License text read by RegistraAspose and handed in turn to the PDF, Words and Cells
        /// license objects.
        /// </summary>
        private static string lic = "<ASPOSE_LICENSE_XML>";

        /// <summary>
        /// Command timeout passed to the data layer only on calls that run through Conexion; calls
        /// that build their own connection from BConnectionString do not use it.
        /// </summary>
        public int TimeoutComando { get; set; }
        private DbConnection conexion;
        /// <summary>
        /// When non-null, ObtenerExpediente(long) and both ValidaCampoLlave overloads run on this
        /// connection instead of opening one from the connection string; every other query in the
        /// class ignores it.
        /// </summary>
        public DbConnection Conexion { get { return conexion; } set { conexion = value; } }

        /// <summary>
        /// Constructor Sobrecargado de la logica de negocio
        /// </summary>
        /// <param name="sDbProvider">Nombre del Provedor de Datos</param>
        /// <param name="sConnectionString">Connection String del Motor de Base de datos</param>
        public BusinessVisor(string sDbProvider, string sConnectionString, DbConnection conexion)
        {
            // The provider string decides later whether parameters are attached: only
            // "System.Data.SqlClient" gets them.
            BDbProvider = sDbProvider;
            // Written on the data layer class itself, so it is shared rather than kept per
            // instance.
            CDataAccessLayer.DbProvider = BDbProvider;
            BConnectionString = sConnectionString;
            // Stores the caller's connection; this class never disposes it.
            this.conexion = conexion;
            // Called from every constructor, so Aspose is licensed before any method of the
            // instance runs.
            RegistraAspose();
        }


        /// <summary>
        /// Same as the first constructor but leaves Conexion null, so every query opens its
        /// connection from sConnectionString and TimeoutComando goes unused.
        /// </summary>
        public BusinessVisor(string sDbProvider, string sConnectionString)
        {
            BDbProvider = sDbProvider;
            CDataAccessLayer.DbProvider = BDbProvider;
            BConnectionString = sConnectionString;
            RegistraAspose();
        }

        /// <summary>
        /// Constructor Standar de l logica de negocio
        /// </summary>
        /// <param name="sConnectionString">Connection String del Motor de Base de datos</param>
        public BusinessVisor(string sConnectionString)
        {
            // The provider comes from the "DbProvider" app setting. If that key is missing the
            // provider is null: most procedures then run with an empty parameter list, and the
            // ValidaCampoLlave methods return null.
            BDbProvider = ConfigurationManager.AppSettings["DbProvider"];
            CDataAccessLayer.DbProvider = BDbProvider;
            BConnectionString = sConnectionString;
            RegistraAspose();
        }


        /// <summary>
        /// Builds one UTF-8 memory stream from lic and feeds it to the three Aspose license objects
        /// one after another.
        /// </summary>
        public void RegistraAspose()
        {

            using (MemoryStream dd = new MemoryStream(UTF8Encoding.UTF8.GetBytes(lic)))
            {
                new Aspose.Pdf.License().SetLicense(dd);
                // SetLicense reads the stream forward, so it is rewound before the next product
                // reads it. Without the seek, Words and Cells would start at the position the
                // previous call left behind.
                dd.Seek(0, SeekOrigin.Begin);
                new Aspose.Words.License().SetLicense(dd);
                dd.Seek(0, SeekOrigin.Begin);
                new Aspose.Cells.License().SetLicense(dd);
            }
        }

        /// <summary>
        /// Nombre del Proveedor (SqlServer, Oracle)
        /// </summary>
        private string BDbProvider { get; set; }

        /// <summary>
        /// Cadena de Conexion al Motor de Base de Datos
        /// </summary>
        private string BConnectionString { get; set; }

 

        /// <summary>
        /// Obtiene toda la informacion del en la logica del proceso WEB_OBTENEREXPEDIENTE
        /// </summary>
        /// <param name="DocID">Identificador del Documento padre</param>
        /// <returns>Retorna un DataSet</returns>
        public DataSet ObtenerExpediente(long DocID)
        {
            try
            {
                // Filled only for SQL Server; for any other provider the procedure is called with
                // no parameters.
                List<DbParameter> Params = new List<DbParameter>();

                if (BDbProvider == "System.Data.SqlClient")
                {
                    //Parametros para el proceso WEB_OBTENEREXPEDIENTE
                    CDataAddParam.AddParametro(ref Params, DocID, "@DocID", ParameterDirection.Input, DbType.Int64);
                }

                // Uses the injected connection with TimeoutComando when present, otherwise a
                // connection built from provider and connection string.
                if (Conexion == null)
                    return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_OBTENEREXPEDIENTE, Params, BDbProvider, BConnectionString);
                else
                    return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_OBTENEREXPEDIENTE, Params, Conexion, TimeoutComando);

            }
            catch (Exception Err)
            {
                // Error pattern repeated across the class. A SqlException is reported as BDMessage
                // alone. Any other exception becomes an empty prefix plus its own message, so its
                // text passes through unchanged. The log entry gets the same prefix and the full
                // exception. Example: a NullReferenceException yields a new Exception whose
                // Message equals the original Message.
                string Mensaje = (Err is SqlException ? BDMessage : string.Empty);
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                // The new exception carries no inner exception, so callers see only the text; the
                // original type and stack are kept only in the log.
                throw new Exception(Mensaje);
            }
        }

        /// <summary>
        /// Obtiene toda la informacion del en la logica del proceso WEB_OBTENEREXPEDIENTE
        /// </summary>
        /// <param name="DocID">Identificador del Documento padre</param>
        /// <returns>Retorna un DataSet</returns>
        public DataSet ObtenerExpediente(long DocID, DbTransaction dbTransaction)
        {
            try
            {
                List<DbParameter> Params = new List<DbParameter>();

                if (BDbProvider == "System.Data.SqlClient")
                {
                    //Parametros para el proceso WEB_OBTENEREXPEDIENTE
                    CDataAddParam.AddParametro(ref Params, DocID, "@DocID", ParameterDirection.Input, DbType.Int64);
                }

                // Runs inside the caller's transaction. Conexion and TimeoutComando are not
                // consulted, and committing or rolling back stays with the code that owns the
                // transaction.
                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_OBTENEREXPEDIENTE, Params, dbTransaction);


            }
            catch (Exception Err)
            {
                string Mensaje = (Err is SqlException ? BDMessage : string.Empty);
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }
        }


        /// <summary>
        /// Obtiene el campo si existe
        /// </summary>
        /// <param name="Tabla">Nombre de la tabla</param>
        /// <param name="nombreCampo">Nombre del campo</param>
        /// <param name="Valor">Valor a verificar</param>
        /// <param name="expId">Expediente ID</param>
        /// <param name="ClienteID">Cliente ID</param>
        public object ValidaCampoLlave(string Tabla, string nombreCampo, string Valor, int expId, int ClienteID = 0)
        {
            // Returns the first cell of the first WEB_VERIFICALLAVE table as a string, or null
            // when the provider isn't SQL Server.
            object Columna = null;
            List<DbParameter> Params = new List<DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref Params, Tabla, "Tabla", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref Params, nombreCampo, "nombreCampo", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref Params, Valor, "Valor", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref Params, expId, "expId", ParameterDirection.Input, DbType.Int32);
                    // ClienteID is sent only when positive; the default 0, or a negative value,
                    // leaves the parameter out of the call entirely.
                    if (ClienteID > 0)
                    {
                        CDataAddParam.AddParametro(ref Params, ClienteID, "ClienteID", ParameterDirection.Input, DbType.Int32);
                    }
                    DataSet ds = null;
                    if (Conexion == null)
                        ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_VERIFICALLAVE, Params, BDbProvider, BConnectionString);
                    else
                        ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_VERIFICALLAVE, Params, Conexion, TimeoutComando);

                    // An empty result table makes Rows[0] throw. The catch turns that into "Error
                    // en la Obtencion de los Campos Llave." followed by the index error's text. A
                    // DBNull cell becomes an empty string, not null.
                    Columna = ds.Tables[0].Rows[0][0].ToString();
                }
                else
                {
                    // Non-SQL Server providers skip the query; the finally block still runs.
                    return null;
                }
                return Columna;
            }
            catch (Exception Err)
            {
                // Unlike most methods here, non-SQL failures get a fixed prefix in front of the
                // original message.
                string Mensaje = (Err is SqlException ? BDMessage : "Error en la Obtencion de los Campos Llave.");
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }
            finally
            {
                // Runs on every exit, including the early null return and the rethrow.
                Params.Clear();
            }
        }

        /// <summary>
        /// Overload that also sends NombreMostrar and returns the whole first table. A call with
        /// exactly five arguments binds to the object-returning overload, because C# prefers the
        /// candidate that needs no default values; the fifth int is then taken as ClienteID. To
        /// reach this overload, pass six arguments or name nombreMostrar.
        /// </summary>
        public DataTable ValidaCampoLlave(string Tabla, string nombreCampo, string Valor, int expId, int nombreMostrar, int ClienteID = 0)
        {
            DataTable Columna = null;
            List<DbParameter> Params = new List<DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref Params, Tabla, "Tabla", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref Params, nombreCampo, "nombreCampo", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref Params, Valor, "Valor", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref Params, expId, "expId", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref Params, nombreMostrar, "NombreMostrar", ParameterDirection.Input, DbType.Int32);
                    if (ClienteID > 0)
                    {
                        CDataAddParam.AddParametro(ref Params, ClienteID, "ClienteID", ParameterDirection.Input, DbType.Int32);
                    }
                    DataSet ds = null;
                    if (Conexion == null)
                        ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_VERIFICALLAVE, Params, BDbProvider, BConnectionString);
                    else
                        ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_VERIFICALLAVE, Params, Conexion, TimeoutComando);

                    // Returns the table itself, so the caller sees every row the procedure
                    // produced. A result with no rows gives an empty table, while a result with no
                    // tables makes Tables[0] throw into the catch.
                    Columna = ds.Tables[0];
                }
                else
                {
                    return null;
                }
                return Columna;
            }
            catch (Exception Err)
            {
                string Mensaje = (Err is SqlException ? BDMessage : "Error en la Obtencion de los Campos Llave.");
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }
            finally
            {
                Params.Clear();
            }
        }


        /// <summary>
        /// Obtiene el campo si existe
        /// </summary>
        /// <param name="Tabla">Nombre de la tabla</param>
        /// <param name="nombreCampo">Nombre del campo</param>
        /// <param name="Valor">Valor a verificar</param>
        /// <param name="expId">Expediente ID</param>
        /// <param name="docId">docId ID</param>
        public object ValidaCampoLlaveActualiza(string Tabla, string nombreCampo, string Valor, int expId, long docId)
        {
            // Checks a key value while updating document docId. The WEB_VERIFICALLAVEACTUALIZA
            // scalar is returned as the data layer gives it, with no string conversion.
            object Columna = null;

            List<DbParameter> Params = new List<DbParameter>();

            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref Params, Tabla, "Tabla", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref Params, nombreCampo, "nombreCampo", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref Params, Valor, "Valor", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref Params, expId, "expId", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref Params, docId, "docId", ParameterDirection.Input, DbType.Int64);

                    // Always opens its own connection from the connection string, even when
                    // Conexion is set.
                    Columna = CDataAccessLayer.ExecuteScalar(ResourceProcedure.WEB_VERIFICALLAVEACTUALIZA, Params, BDbProvider, BConnectionString);
                }
                else
                {
                    return null;
                }

                return Columna;
            }
            catch (Exception Err)
            {
                string Mensaje = (Err is SqlException ? BDMessage : "Error en la Obtencion de los Campos Llave.");
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }
            finally
            {
                Params.Clear();
            }
        }

        /// <summary>
        /// Funcion para Generar la ruta de una imagen exenta de firma.
        /// </summary>
        /// <param name="Img">Recibe un Array de bytes</param>
        /// <returns>Retorna un Array de bytes</returns>
        private byte[] ImageWithOutFir(byte[] Img)
        {
            // Returns the same array instance; no copy is made, so changes to the result change
            // the caller's buffer.
            return Img;
        }

        /// <summary>
        /// Funcion para Generar la ruta de una imagen cifrada.
        /// </summary>
        /// <param name="Imagen">Recibe un Array de bytes</param>
        /// <returns>Retorna un Array de bytes</returns>
        private byte[] ImageWithOutCif(byte[] Imagen, int CifradoID)
        {

            // Builds a new BusinessSecurity per call with this instance's provider and connection
            // string, and lets it undo the cipher identified by CifradoID.
            BusinessSecurity dBusinessSecurity = new BusinessSecurity(BDbProvider, BConnectionString);
            return dBusinessSecurity.Decryp(Imagen, CifradoID);
        }

        /// <summary>
        /// Genera el DataSet de LoteFL para el expediente.
        /// </summary>
        /// <param name="ExpedienteID">Identificador del expediente</param>
        /// <returns>DataSet</returns>
        private DataSet GetLotesFLExpediente(long ExpedienteID)
        {
            // Lists the lots of a case file; ProcesarLoteFL reads NumSolicitud, ProyectoID, LoteID
            // and Status from each row.
            List<DbParameter> Params = new List<DbParameter>();

            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref Params, ExpedienteID, "ExpedienteID", ParameterDirection.Input, DbType.Int64);
                }

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_GetLotesFLExpediente, Params, BDbProvider, BConnectionString);

            }
            catch (Exception Err)
            {
                string Mensaje = (Err is SqlException ? BDMessage : string.Empty);
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }
            finally
            {
                Params.Clear();
            }
        }

        /// <summary>
        /// Obtiene el DataSet de los CDID de los lotes.
        /// </summary>
        /// <param name="loteid">Identificador de lote</param>
        /// <returns>DataSet</returns>
        private DataSet GetCDIDLote(string loteid)
        {
            // Looks up the CD record of a lot; GetRutaImagenFL expects CDID and Descripcion
            // columns in the first row.
            List<DbParameter> Params = new List<DbParameter>();

            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref Params, loteid, "loteid", ParameterDirection.Input, DbType.String);
                }

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_GETCDID_LOTE, Params, BDbProvider, BConnectionString);

            }
            catch (Exception Err)
            {
                string Mensaje = (Err is SqlException ? BDMessage : string.Empty);
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }
        }

        /// <summary>
        /// Builds the on-disk path of an image whose lot is offline, using the CD description in
        /// the device position. The optional version argument is passed to HSM_GetRutaArchivo
        /// alongside the row's own version column.
        /// </summary>
        private string GetRutaImagenFL(long DocID, DataSet ds_propsDocID, int version = 0)
        {
            string CDDir = string.Empty;

            try
            {
                // The lot id comes from the first row of the document's properties; an empty table
                // throws before any lookup.
                DataSet dsCDID = GetCDIDLote(ds_propsDocID.Tables[0].Rows[0]["LoteID"].ToString());
                // If the procedure returns no tables, CDDir stays empty and the path is built with
                // an empty string as the device.
                if (dsCDID.Tables.Count > 0)
                {
                    // A CDID of 0 stops the lookup with the not-backed-up message. Example: LoteID
                    // "L7" with CDID 0 throws "Error, el lote[L7] se encuentra fuera de línea sin
                    // antes ser Respaldado...".
                    if (Convert.ToInt32(dsCDID.Tables[0].Rows[0]["CDID"]) == 0)
                    {
                        throw new Exception("Error, el lote[" + ds_propsDocID.Tables[0].Rows[0]["LoteID"].ToString() + "] se encuentra fuera de línea sin antes ser Respaldado. Favor de comunicarse con el administrador.");
                    }
                    else
                    {
                        CDDir = dsCDID.Tables[0].Rows[0]["Descripcion"].ToString();
                    }
                }

                BusinessHSMTool HsmTool = new BusinessHSMTool(BDbProvider, BConnectionString);

                return HsmTool.HSM_GetRutaArchivo(Convert.ToInt32(ds_propsDocID.Tables[0].Rows[0]["version"]),
                                                DocID,
                                                CDDir,
                                                ds_propsDocID.Tables[0].Rows[0]["ruta"].ToString(),
                                                ds_propsDocID.Tables[0].Rows[0]["Proyectoid"].ToString(),
                                                ds_propsDocID.Tables[0].Rows[0]["LoteID"].ToString(), version);
            }
            catch (Exception Err)
            {
                // Logs and rethrows the same exception, so the caller's catch decides how it is
                // wrapped.
                logger.Error(Err);
                throw;
            }

        }

        /// <summary>
        /// Builds the HTML message shown for an image whose lot is offline. When bGeneraSolicitudFL
        /// is true it also files or reports an offline request for every lot of the case file and
        /// records each in history.
        /// </summary>
        private string ProcesarLoteFL(DataSet ds_propsDocID, long ExpedienteID, int Usr_Sol, long DocID, bool bGeneraSolicitudFL, string IP)
        {
            string Solicitud = string.Empty;

            try
            {
                // The path is resolved first, so a lot taken offline without backup fails here
                // even when no request is to be generated.
                string ruta = GetRutaImagenFL(DocID : DocID, ds_propsDocID: ds_propsDocID);

                if (bGeneraSolicitudFL)
                {
                    DataSet dsLotesFLExp = GetLotesFLExpediente(ExpedienteID);

                    if (dsLotesFLExp.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow drLotesFL in dsLotesFLExp.Tables[0].Rows)
                        {
                            // A NumSolicitud of 0 creates a new request; any other value is
                            // reported as it stands with its Status label. Example: rows (0) and
                            // (12, Status 4), with InsSolicitud returning 57, give "Se registro la
                            // solicitud fuera de línea Num.[57] con estatus Pendiente<br/>Ya
                            // existe una Solicitud fuera de línea Num.[12] con estatus En
                            // Proceso<br/>".
                            if (Convert.ToInt32(drLotesFL["NumSolicitud"]) == 0)
                            {
                                int proyectoID = Convert.ToInt32(drLotesFL["ProyectoID"]);
                                string loteID = drLotesFL["LoteID"].ToString();

                                // When the provider isn't SQL Server, InsSolicitud returns 0 and
                                // the message reports request number 0.
                                int numSolicitud = InsSolicitud(proyectoID, loteID, Usr_Sol);

                                // New requests are reported with the status 1 label; the status is
                                // not read back from the database.
                                Solicitud = Solicitud + "Se registro la solicitud fuera de línea Num.[" + numSolicitud.ToString() + "] con estatus " + getEstatusSolictudFL(1) + "<br/>";
                                // History is written once per lot, so a case file with three lots
                                // gets three history rows for a single view.
                                AlmacenaRegHistoricoFL(ExpedienteID, numSolicitud, Usr_Sol, IP);
                            }
                            else
                            {
                                // Existing requests are logged in history again on every view,
                                // under the same request number.
                                Solicitud = Solicitud + "Ya existe una Solicitud fuera de línea Num.[" + drLotesFL["NumSolicitud"].ToString() + "] con estatus " + getEstatusSolictudFL(Convert.ToInt32(drLotesFL["Status"])) + "<br/>";
                                AlmacenaRegHistoricoFL(ExpedienteID, Convert.ToInt64(drLotesFL["NumSolicitud"]), Usr_Sol, IP);
                            }
                        }
                    }
                    else
                    {
                        // Only reached when request generation was asked for; with
                        // bGeneraSolicitudFL false, an empty lot list is not an error.
                        throw new Exception("No existen Lotes a procesar para el Expediente. Lote[" + ds_propsDocID.Tables[0].Rows[0]["LoteID"]?.ToString() + "]Doc[" + ExpedienteID.ToString() + "]<br/>Consulte con el Administrador.");
                    }

                    // The location line is added after the loop, so it comes first in the final
                    // text.
                    Solicitud = "Imagen fuera de línea, Ubicación CD: " + ruta + "<br/>" + Solicitud;
                }
                else
                {
                    // Without request generation, the message gives only the CD location.
                    Solicitud = "Imagen fuera de línea<br/>Comuniquese con su Administrador, Ubicación CD: " + ruta;
                }

                return Solicitud;
            }
            catch (Exception Err)
            {
                logger.Error(Err);
                throw;
            }
        }

        /// <summary>
        /// Maps a request status to its label: 1 Pendiente, 4 En Proceso, 5 Pendiente[r]. Any other
        /// value, such as 2 or 3, yields an empty string, so the message ends with "con estatus "
        /// and nothing after it.
        /// </summary>
        private string getEstatusSolictudFL(int status)
        {
            try
            {
                string estatus = string.Empty;

                switch (status)
                {
                    case 1: estatus = "Pendiente"; break;
                    case 4: estatus = "En Proceso"; break;
                    case 5: estatus = "Pendiente[r]"; break;
                }

                return estatus;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Creates an offline request for one lot and returns the number the procedure gives back
        /// as a scalar. The result is 0 when the provider isn't SQL Server, and a null scalar also
        /// converts to 0 under Convert.ToInt32.
        /// </summary>
        private int InsSolicitud(int ProyectoID, string LoteID, int Usr_Sol)
        {
            int numSolicitud = 0;

            List<DbParameter> Params = new List<DbParameter>();

            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref Params, ProyectoID, "ProyectoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref Params, LoteID, "LoteID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref Params, Usr_Sol, "Usr_Sol", ParameterDirection.Input, DbType.Int32);
                    numSolicitud = Convert.ToInt32(CDataAccessLayer.ExecuteScalar(ResourceProcedure.HSM_INSSOLICITUDFL, Params, BDbProvider, BConnectionString));
                }

                return numSolicitud;
            }
            catch (Exception Err)
            {
                string Mensaje = (Err is SqlException ? BDMessage : string.Empty);
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }
            finally
            {
                Params.Clear();
            }
        }

        /// <summary>
        /// Records in the consult history that a user viewed an offline request. The row is filed
        /// under the case file's parent document, not under ExpedienteID itself.
        /// </summary>
        private void AlmacenaRegHistoricoFL(long ExpedienteID, long NumSolicitudFL, int UserID, string IP)
        {
            try
            {
                // Takes the first cell of the first table. No rows makes Rows[0] throw, and a
                // DBNull cell makes Convert.ToInt64 throw.
                long DocidPadre = Convert.ToInt64(Get_HSM_DocidPadreExp(ExpedienteID).Tables[0].Rows[0][0]);

                // A parent id of 0 is rejected with an error instead of writing a history row.
                if (DocidPadre != 0)
                {
                    List<DbParameter> Params = new List<DbParameter>();

                    if (BDbProvider == "System.Data.SqlClient")
                    {
                        // The parent DocID, not the case file id, goes into the Docid parameter.
                        CDataAddParam.AddParametro(ref Params, DocidPadre, "Docid", ParameterDirection.Input, DbType.Int64);
                        CDataAddParam.AddParametro(ref Params, NumSolicitudFL, "NumSolicitudFL", ParameterDirection.Input, DbType.Int64);
                        CDataAddParam.AddParametro(ref Params, UserID, "UserID", ParameterDirection.Input, DbType.Int32);
                        CDataAddParam.AddParametro(ref Params, IP, "Direccion_ip", ParameterDirection.Input, DbType.String);
                    }

                    CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.HSM_INSHISTCONSULTASFL, Params, BDbProvider, BConnectionString);
                }
                else
                {
                    // Lands in this method's own catch, which adds an empty prefix, so the text
                    // reaches the caller unchanged; ProcesarLoteFL then rethrows it as is.
                    throw new Exception("Error no se pudo Obtener el Docid Padre [" + ExpedienteID.ToString() + "]. Conumiquese con el Admistrador.");
                }
            }
            catch (Exception Err)
            {
                string Mensaje = (Err is SqlException ? BDMessage : string.Empty);
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }
        }

        /// <summary>
        /// Returns the parent record of a case file from HSM_GETREGPADRE; AlmacenaRegHistoricoFL
        /// reads its first cell as the parent DocID.
        /// </summary>
        public DataSet Get_HSM_DocidPadreExp(long ExpedienteID)
        {
            List<DbParameter> Params = new List<DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    // The case file id is sent under the parameter name DocID.
                    CDataAddParam.AddParametro(ref Params, ExpedienteID, "DocID", ParameterDirection.Input, DbType.Int64);
                }

                DataSet ds_Doc = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_GETREGPADRE, Params, BDbProvider, BConnectionString);

                // A result with no tables is an error; a table with no rows is returned as is and
                // left to the caller.
                if (ds_Doc.Tables.Count == 0)
                {
                    // Caught by the catch below and rethrown with the same text, since it isn't a
                    // SqlException.
                    throw new Exception("Error al obtener el documento padre.[" + ExpedienteID.ToString() + "]");
                }

                return ds_Doc;
            }
            catch (Exception Err)
            {
                string Mensaje = (Err is SqlException ? BDMessage : string.Empty);
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }
            finally
            {
                Params.Clear();
            }
        }

        /// <summary>
        /// Returns the document type catalog from WEB_GETTIPOSDOCUMENTO. For providers other than
        /// SQL Server it returns an empty DataSet without querying.
        /// </summary>
        public DataSet TiposDocumento()
        {
            List<DbParameter> Params = new List<DbParameter>();
            try
            {
                DataSet Archivos = new DataSet();
                
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref Params, DBNull.Value, "ExpedienteID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref Params, DBNull.Value, "TipoDocID", ParameterDirection.Input, DbType.Int32);
                    Archivos = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_GETTIPOSDOCUMENTO, BDbProvider, BConnectionString);
                }
                return Archivos;
            }
            catch (Exception Err)
            {
                string Mensaje = (Err is SqlException ? BDMessage : string.Empty);
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }
            finally
            {
                Params.Clear();
            }
        }
        /// <summary>
        /// Obtiene  el dataSet de los hijos del documento
        /// </summary>
        public DataSet ObtieneHijosConDocType(long DocId, int DocType)
        {
            // Returns the child documents of DocId filtered by DocType, as WEB_DOCHIJOS returns
            // them.
            List<DbParameter> Params = new List<DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref Params, DocId, "DocId", ParameterDirection.Input, DbType.Int64);
                    CDataAddParam.AddParametro(ref Params, DocType, "DocType", ParameterDirection.Input, DbType.Int32);
                }
                
                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_DOCHIJOS, Params, BDbProvider, BConnectionString);
            }
            catch (Exception Err)
            {
                string Mensaje = (Err is SqlException ? BDMessage : string.Empty);
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }
            finally
            {
                Params.Clear();
            }
        }

        /// <summary>
        /// Obtiene el dataset con los valores de la imagenes a buscar en el CD. 
        /// </summary>
        public DataSet Get_HSM_RegresaRuta(long DocID)
        {
            // The first row of this result drives both ContestaImagenHSMFL overloads and
            // GetRutaImagenFL. It holds separador, EstadoLoteid, version, Dispositivo, ruta,
            // Proyectoid, LoteID, CifradoID and Extension for the document.
            List<DbParameter> Params = new List<DbParameter>();

            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref Params, DocID, "docid", ParameterDirection.Input, DbType.Int64);
                }

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_WEB_REGRESARUTA, Params, BDbProvider, BConnectionString);

            }
            catch (Exception Err)
            {
                string Mensaje = (Err is SqlException ? BDMessage : string.Empty);
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }
            finally
            {
                Params.Clear();
            }
        }


        /// <summary>
        /// Obtiene el objeto PackageFile de la ruta de imagen
        /// </summary>
        /// <param name="DocID">Identificador del documento imagen</param>
        /// <param name="PathImg">Ruta de la imagen</param>
        private clsFileHSM GetFilePackge(long DocID, string PathImg)
        {
            // Reads one part out of an Open Packaging Conventions file. The part is found through
            // the package-level relationship whose id is "DocId_" plus the DocID; for example,
            // DocID 1234 gives "DocId_1234".
            try
            {
                string relId = "DocId_" + DocID.ToString();

                clsFileHSM packageFile = new clsFileHSM();

                // Opened read-only with FileMode.Open, so a missing file throws instead of
                // creating a package.
                using (Package package = Package.Open(PathImg, FileMode.Open, FileAccess.Read))
                {
                    // The relationship target is used as a URI relative to the package root, which
                    // is the form GetPart is given here.
                    string PackagePriFileName = package.GetRelationship(relId).TargetUri.ToString();

                    using (Stream stream = package.GetPart(new Uri(PackagePriFileName, UriKind.Relative)).GetStream(FileMode.Open, FileAccess.Read))
                    {
                        // Only ArrayFile is filled; Ext and Separador keep their defaults.
                        byte[] ms = ToolImage.getByte(stream);
                        packageFile.ArrayFile = ms;
                    }
                }

                return packageFile;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Obtiene la extension para la manipulacion del documento de acuerdo a la configuracion del app.config
        /// </summary>
        /// <param name="streamFile">Recibe el stream del archivo en memoria</param>
        public string GetExtension(Stream streamFile)
        {
            // Reads the stream as XML and returns the text of the last Ext element inside the
            // first Archivo element. Example: <Archivo><Ext>.pdf</Ext><Ext>.tif</Ext></Archivo>
            // returns ".tif". With no Ext element the result is an empty string.
            string Ext = string.Empty;
            XmlDocument document = new XmlDocument();
            // External resources such as DTDs are not resolved while the text loads.
            document.XmlResolver = null;
            // Reading starts at the stream's current position, so a caller that has already read
            // from it must rewind first.
            document.LoadXml(new StreamReader(streamFile).ReadToEnd());
            // With no Archivo element the node list indexer returns null, and the next call throws
            // NullReferenceException; nothing in this method catches it.
            foreach (XmlElement node in ((XmlElement)document.GetElementsByTagName("Archivo")[0]).GetElementsByTagName("Ext"))
            {
                Ext = node.InnerXml;
            }
            return Ext;
        }

        /// <summary>
        /// Ontiene la extension de la imagen con version seleccionada
        /// </summary>
        /// <param name="DocID">identificador del rootDocID</param>
        private DataSet Get_ExtensionVersion(long DocID)
        {
            // Calls Inserta_VersionArchivo with action 1 and a JSON body carrying the DocID; for
            // example, DocID 55 becomes {"DocID":55}. The procedure name is a literal here, not a
            // ResourceProcedure entry.
            List<DbParameter> Params = new List<DbParameter>();

            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref Params, 1, "ACCION", ParameterDirection.Input, DbType.Int64);
                    CDataAddParam.AddParametro(ref Params, "{\"DocID\":" + DocID.ToString() + "}", "JSON", ParameterDirection.Input, DbType.String);
                }

                return CDataAccessLayer.ExecuteDataSet("Inserta_VersionArchivo", Params, BDbProvider, BConnectionString);
            }
            catch (Exception Err)
            {
                string Mensaje = (Err is SqlException ? BDMessage : string.Empty);
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }
            finally
            {
                Params.Clear();
            }
        }

        /// <summary>
        /// Returns one document's file after decryption, or, for an offline lot, a result without
        /// file bytes plus a message in Solicitud. Steps: fetch the property row, branch on lot
        /// state, stop early for separators, build the path, read the file, decrypt, and set the
        /// extension.
        /// </summary>
        public clsFileHSM ContestaImagenHSMFL(int Usr_Sol, long DocID, ref string Solicitud, long expDocId, bool bGeneraSolicitudFL, string IP, int version = 0)
        {
            clsFileHSM ImagenByte = new clsFileHSM();
            string PathImg = null;
            // Read outside the try: a missing FirExt or CifExt key makes Trim throw a
            // NullReferenceException that is neither logged nor wrapped.
            string Firext = ConfigurationManager.AppSettings["FirExt"].Trim().ToUpper();
            string Cifext = ConfigurationManager.AppSettings["CifExt"].Trim().ToUpper();
            try
            {
                DataSet _ds_propsDocID = Get_HSM_RegresaRuta(DocID);

                // A null DataSet and an empty first table both produce the same not-found message.
                if (_ds_propsDocID == null)
                {
                    throw new Exception("No existe el Documento Solicitado. DocID: " + DocID.ToString() + "<br/>Comuniquese con el Administrador.");
                }
                else if (_ds_propsDocID.Tables[0].Rows.Count <= 0)
                {
                    throw new Exception("No existe el Documento Solicitado. DocID: " + DocID.ToString() + "<br/>Comuniquese con el Administrador.");
                }

                // Separador is copied into the result before any branch, so the offline result and
                // early returns carry it too.
                ImagenByte.Separador = Convert.ToBoolean(_ds_propsDocID.Tables[0].Rows[0]["separador"]);

                // EstadoLoteid 2 is the only state handled as offline. The file is not read,
                // ArrayFile and Ext stay unset, and the explanation goes back through Solicitud.
                if (Convert.ToInt32(_ds_propsDocID.Tables[0].Rows[0]["EstadoLoteid"]) == 2)
                {
                    Solicitud = ProcesarLoteFL(_ds_propsDocID, expDocId, Usr_Sol, DocID, bGeneraSolicitudFL, IP);
                }
                else
                {
                    // Returns with only Separador set, before any path is built or any file is
                    // read.
                    if (ImagenByte.Separador)
                    {
                        return ImagenByte;
                    }


                    BusinessHSMTool HsmTool = new BusinessHSMTool(BDbProvider, BConnectionString);

                    // For online lots the device position takes the row's Dispositivo column,
                    // whereas the offline path uses the CD description.
                    PathImg = HsmTool.HSM_GetRutaArchivo(Convert.ToInt32(_ds_propsDocID.Tables[0].Rows[0]["version"]),
                                                    DocID,
                                                    _ds_propsDocID.Tables[0].Rows[0]["Dispositivo"].ToString(),
                                                    _ds_propsDocID.Tables[0].Rows[0]["ruta"].ToString(),
                                                    _ds_propsDocID.Tables[0].Rows[0]["Proyectoid"].ToString(),
                                                    _ds_propsDocID.Tables[0].Rows[0]["LoteID"].ToString(),
                                                    version);

                    // This check sits inside the outer try, so its message reaches the caller
                    // through the general wrapper unchanged.
                    if (!File.Exists(PathImg))
                        throw new Exception("No existe el Archivo en la ruta indicada: [" + PathImg + "]");
                    try
                    {
                        using (FileStream img = new FileStream(PathImg, FileMode.Open, FileAccess.Read))
                        {
                            FileInfo file = new FileInfo(PathImg);
                            // CifradoID comes from the same property row and selects the
                            // decryption routine in BusinessSecurity.
                            int CifradoID = Convert.ToInt32(_ds_propsDocID.Tables[0].Rows[0]["CifradoID"]);
                            byte[] Imagen = new byte[file.Length];
                            // A file larger than Int32.MaxValue bytes makes Convert.ToInt32 throw
                            // OverflowException, which the inner catch reports together with the
                            // path.
                            img.Read(Imagen, 0, Convert.ToInt32(img.Length));
                            img.Close();
                            // FileInfo.Extension includes the dot and is upper-cased here;
                            // "scan.abc" gives ".ABC". The FirExt and CifExt settings, after Trim
                            // and ToUpper, must include the dot to match.
                            string extension = file.Extension.ToUpper();

                            if (extension == Firext)
                                ImagenByte.ArrayFile = ImageWithOutFir(Imagen);
                            else if (extension == Cifext)
                                ImagenByte.ArrayFile = ImageWithOutCif(Imagen, CifradoID);
                            else
                                ImagenByte.ArrayFile = Imagen;
                            BusinessSecurity dBusinessSecurity = new BusinessSecurity(BDbProvider, BConnectionString);
                            ImagenByte.ArrayFile = dBusinessSecurity.Decryp(Imagen, CifradoID);
                            // The extension returned to the caller comes from the row's Extension
                            // column, not from the file name.
                            ImagenByte.Ext = _ds_propsDocID.Tables[0].Rows[0]["Extension"].ToString();
                        }
                    }
                    catch (Exception Err)
                    {
                        // Load failures are rewrapped with the path; the outer catch then passes
                        // this text on unchanged.
                        throw new Exception("Error al Cargar el Archivo: [" + PathImg + "] ::" + Err.Message + "<br/>Comuniquese con el Administrador.");
                    }
                }

                return ImagenByte;
            }
            catch (Exception Err)
            {
                string Mensaje = (Err is SqlException ? BDMessage : string.Empty);
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }
        }

        /// <summary>
        /// Reads one client parameter for a document from CFG_Get_ValorParametroXDocid and converts
        /// its Valor column to T. It returns default(T), meaning 0 for int and null for string,
        /// when there is no DataSet, table or row, or when Valor is DBNull. Example: Valor "30"
        /// with T int gives 30, while "abc" with T int throws FormatException, which the catch
        /// rewraps with its message.
        /// </summary>
        public T ObtieneValorParametroCliente<T>(long docID, string parametro)
        {
            T retorno;
            retorno = default(T);
            List<DbParameter> Params = new List<DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    Syvirix.DAL.CDataAddParam.AddParametro(ref Params, docID, "@DocID", ParameterDirection.Input, System.Data.DbType.Int64);
                    Syvirix.DAL.CDataAddParam.AddParametro(ref Params, parametro, "@Parametro", ParameterDirection.Input, System.Data.DbType.String);
                }

                // The using disposes the DataSet once the value has been converted.
                using (DataSet ds_parametros = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CFG_Get_ValorParametroXDocid, Params, BDbProvider, BConnectionString))
                {

                    if (ds_parametros != null &&
                        ds_parametros.Tables.Count > 0 &&
                        ds_parametros.Tables[0].Rows.Count > 0 &&
                        ds_parametros.Tables[0].Rows[0]["Valor"] !=DBNull.Value) 
                    { 
                        
                        // Convert.ChangeType works through IConvertible, so T must be a type it
                        // can convert to; only the first row is read.
                        retorno= (T)Convert.ChangeType(ds_parametros.Tables[0].Rows[0]["Valor"], typeof(T));
                       
                    }



                   
                }

            }
            catch (Exception Err)
            {
                string Mensaje = (Err is SqlException ? BDMessage : string.Empty);
                logger.Error(Mensaje, Err);
                if (!(Err is SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }


            return retorno;
        }

        /// <summary>
        /// Variant without the Solicitud output. It never looks at EstadoLoteid, so the path is
        /// resolved and the file read whatever the lot state. Errors are logged and rethrown as
        /// they are instead of being rewrapped.
        /// </summary>
        public clsFileHSM ContestaImagenHSMFL(int Usr_Sol, long DocID, long expDocId, string IP, int version = 0)
        {
            clsFileHSM ImagenByte = new clsFileHSM();
            string PathImg = null;
            string Firext = ConfigurationManager.AppSettings["FirExt"].Trim().ToUpper();
            string Cifext = ConfigurationManager.AppSettings["CifExt"].Trim().ToUpper();

            try
            {
                DataSet _ds_propsDocID = Get_HSM_RegresaRuta(DocID);

                // An empty first table gives the not-found message with the DocID.
                if (_ds_propsDocID.Tables[0].Rows.Count <= 0)
                {
                    throw new Exception("No existe el Documento Solicitado. DocID: " + DocID.ToString() + "<br/>Comuniquese con el Administrador.");
                }

                ImagenByte.Separador = Convert.ToBoolean(_ds_propsDocID.Tables[0].Rows[0]["separador"]);

                // Separator entries return at once with only Separador set.
                if (ImagenByte.Separador)
                {
                    return ImagenByte;
                }



                BusinessHSMTool HsmTool = new BusinessHSMTool(BDbProvider, BConnectionString);

                // The path is built from the same row columns as in the other overload, with
                // Dispositivo in the device position.
                PathImg = HsmTool.HSM_GetRutaArchivo(Convert.ToInt32(_ds_propsDocID.Tables[0].Rows[0]["version"]),
                                                DocID,
                                                _ds_propsDocID.Tables[0].Rows[0]["Dispositivo"].ToString(),
                                                _ds_propsDocID.Tables[0].Rows[0]["ruta"].ToString(),
                                                _ds_propsDocID.Tables[0].Rows[0]["Proyectoid"].ToString(),
                                                _ds_propsDocID.Tables[0].Rows[0]["LoteID"].ToString(),
                                                version);

                if (!File.Exists(PathImg))
                    throw new Exception("No existe el Archivo en la ruta indicada: [" + PathImg + "]");
                try
                {
                    using (FileStream img = new FileStream(PathImg, FileMode.Open, FileAccess.Read))
                    {
                        FileInfo file = new FileInfo(PathImg);
                        int CifradoID = Convert.ToInt32(_ds_propsDocID.Tables[0].Rows[0]["CifradoID"]);
                        byte[] Imagen = new byte[file.Length];
                        // Files over Int32.MaxValue bytes make Convert.ToInt32 throw
                        // OverflowException, which is reported by the inner catch.
                        img.Read(Imagen, 0, Convert.ToInt32(img.Length));
                        img.Close();
                        // The upper-cased extension includes the dot, so it compares against the
                        // trimmed, upper-cased FirExt and CifExt settings.
                        string extension = file.Extension.ToUpper();

                        if (extension == Firext)
                            ImagenByte.ArrayFile = ImageWithOutFir(Imagen);
                        else if (extension == Cifext)
                            ImagenByte.ArrayFile = ImageWithOutCif(Imagen, CifradoID);
                        else
                            ImagenByte.ArrayFile = Imagen;
                        BusinessSecurity dBusinessSecurity = new BusinessSecurity(BDbProvider, BConnectionString);
                        ImagenByte.ArrayFile = dBusinessSecurity.Decryp(Imagen, CifradoID);
                        ImagenByte.Ext = _ds_propsDocID.Tables[0].Rows[0]["Extension"].ToString();
                    }
                }
                catch (Exception Err)
                {
                    // Wraps load failures with the path. The outer catch rethrows with throw;, so
                    // this is the exact exception the caller receives.
                    throw new Exception("Error al Cargar el Archivo: [" + PathImg + "] ::" + Err.Message + "<br/>Comuniquese con el Administrador.");
                }

                return ImagenByte;
            }
            catch (Exception Err)
            {
                logger.Error(Err);
                throw;
            }
        }


        /// <summary>
        /// Merges selected documents from one or more case files into a single PDF and returns its
        /// bytes. For each root, the case file's image list is fetched, filtered to docIDs,
        /// decrypted with that root's cipher and appended by file type. Pages follow the order of
        /// lstDocidRoot, then the row order of each listing; proyID is not read.
        /// </summary>
        public byte[] ContestaExpedientePDF(List<long> lstDocidRoot, List<long> docIDs, int proyID)
        {
            string publicKey = string.Empty;
            string privateKey = string.Empty;
            // Passed by reference to every decryption call; this method never reads it back.
            string errorDescription = string.Empty;
            Pdf pdf = new ToPdf.Syvirix.Convert.Pdf();

            try
            {
                foreach (long docIdRoot in lstDocidRoot)
                {
                    using (DataSet dt = Get_Exp_Img(docIdRoot))
                    {
                        // Any root without rows ends the whole call with null and discards the
                        // pages already added for earlier roots.
                        if (dt.Tables.Count == 0 || dt.Tables[0].Rows.Count == 0)
                        {
                            return null;
                        }

                        EnumerableRowCollection<DataRow> enRow = dt.Tables[0].AsEnumerable();
                        // The cipher of the first row applies to every file of that root.
                        int CifradoID = System.Convert.ToInt32(enRow.First()["CifradoID"]);
                        // Deferred LINQ query: it runs when the loop below enumerates it. Each row
                        // scans docIDs with List.Contains, and a root whose rows match no id adds
                        // nothing.
                        EnumerableRowCollection<DataRow> filteredRows = enRow.Where(dr => docIDs.Contains(System.Convert.ToInt64(dr["DocID"])));

                        // Escoger la llave correcta segun el cifrado seleccionado
                        if (CifradoID > 0)
                        {
                            BusinessWebScan bussWebScan = new BusinessWebScan(BDbProvider, BConnectionString);
                            using (DataSet dsLlaves = bussWebScan.ObtieneLlaveCentral())
                            {
                                // The central key table is fetched once per encrypted root and
                                // searched for the matching CifradoID; its PublicKey and Keypair
                                // columns supply the two key strings.
                                DataRow drCifrado = dsLlaves.Tables[0].AsEnumerable().FirstOrDefault(p => System.Convert.ToInt32(p["CifradoID"]) == CifradoID);
                                publicKey = drCifrado["PublicKey"].ToString();
                                privateKey = drCifrado["Keypair"].ToString();
                            }
                        }

                        // Agregar el contenido de las imagenes al pdf
                        foreach (DataRow dr in filteredRows)
                        {
                            var arhivo = dr["RutaImagen"].ToString();
                            var extension = dr["Extension"].ToString();
                            // Files are read directly from the RutaImagen path of the listing, not
                            // resolved through BusinessHSMTool.
                            var data = File.ReadAllBytes(arhivo);
                            // 1 uses DES with both keys, 2 uses RSA with the public key string
                            // only, and 3 uses AES with both keys; any other value, including 0,
                            // leaves data as read.
                            switch (CifradoID)
                            {
                                case 1:
                                    DES des = new DES();
                                    data = des.Decrypt(data, publicKey, privateKey, ref errorDescription);
                                    break;
                                case 2:
                                    RSA rsa = new RSA();
                                    data = rsa.Decrypt(data, publicKey, ref errorDescription);
                                    break;
                                case 3:
                                    AES aes = new AES();
                                    data = aes.Decrypt(data, publicKey, privateKey, ref errorDescription);
                                    break;
                            }

                            // The comparison is lowercase, so ".TIF" goes to the image branch.
                            // Extensions not listed, such as ".txt", are skipped without error.
                            switch (extension.ToLower())
                            {
                                case ".doc":
                                case ".docx":
                                    pdf.AddDocxToPdf(new MemoryStream(data));
                                    break;

                                case ".xls":
                                case ".xlsx":
                                    pdf.AddXlsxToPdf(new MemoryStream(data));
                                    break;

                                case ".ppt":
                                case ".pptx":
                                    pdf.AddPptxToPdf(new MemoryStream(data));
                                    break;

                                case ".pdf":
                                    pdf.AddPdfToPdf(new MemoryStream(data));
                                    break;

                                case ".jpg":
                                case ".tif":
                                case ".bmp":
                                case ".png":
                                case ".tiff":
                                case ".jpeg":
                                    pdf.AddImgToPdf(data);
                                    break;
                            }
                        }
                    }
                }
                // The PDF is produced only after all roots are processed.
                byte[] arr = pdf.Get_Pdf();
                return arr;
            }
            catch (Exception Err)
            {
                // Logs the exception and rethrows the same object to the caller.
                logger.Error(Err);
                throw Err;
            }
        }

        /// <summary>
        /// Lists the image files of a case file from WEB_OBTENEREXPEDIENTEIMAGEN;
        /// ContestaExpedientePDF reads CifradoID, DocID, RutaImagen and Extension from its rows.
        /// </summary>
        public DataSet Get_Exp_Img(long docIdRoot)
        {
            List<DbParameter> Params = new List<DbParameter>();

            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref Params, docIdRoot, "DocID", ParameterDirection.Input, DbType.Int64);
                }

                DataSet ds_Doc = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_OBTENEREXPEDIENTEIMAGEN, Params, BDbProvider, BConnectionString);

                // A result with no tables is an error; an empty table is returned, and
                // ContestaExpedientePDF answers it with null.
                if (ds_Doc.Tables.Count == 0)
                {
                    throw new Exception("Error al obtener el documento padre.[" + docIdRoot.ToString() + "]");
                }

                return ds_Doc;
            }
            catch (Exception Err)
            {
                string Mensaje = (Err is System.Data.SqlClient.SqlException ? BDMessage : string.Empty);
                logger.Error(Mensaje, Err);
                if (!(Err is System.Data.SqlClient.SqlException))
                    Mensaje += Err.Message;
                throw new Exception(Mensaje);
            }
            finally
            {
                Params.Clear();
            }
        }
    }
}
