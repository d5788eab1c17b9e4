/*
 * Runs the workflow-tracking stored procedures for case files (expedientes): each public method
 * fills a DbParameter list, but only when the provider string equals "System.Data.SqlClient". It
 * then runs one named procedure from ResourceProcedure through CDataAccessLayer and returns the
 * DataSet, or a value read from its first rows. The provider and connection string are set once by
 * a constructor. The optional Conexion and TimeoutComando reroute a few methods onto a
 * caller-supplied connection. Composite paths chain the queries: TransitarExpedientePorTareaPIID
 * looks up permitted events and then calls TransitaExpediente, which finds the instance by key
 * before moving it; the creation overloads look up the initial state before inserting; the
 * ReservaExpedientesXEvento overloads flatten reservation DataSets into id arrays. Most methods
 * wrap failures in a plain Exception after logging, hiding SqlException text behind a generic
 * message.
 */
using BusinessWsImagenes;
using Syvirix.DAL;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace Syvirix.WSImagenes
{
    /// <summary>
    /// Instances hold no result state between calls: every method builds a fresh parameter list, so
    /// one instance can be reused for unrelated queries as long as the provider, connection string
    /// and optional connection stay valid.
    /// </summary>
    public class BusinessTracking
    {
        /// <summary>
        /// Every catch block writes to this named logger before rethrowing. For database errors it
        /// logs BDMessage, for anything else an empty message, and in both cases the full exception
        /// goes with it.
        /// </summary>
        readonly log4net.ILog logger = log4net.LogManager.GetLogger("LoggerBusinessWsImagenes");

        /// <summary>
        /// Replaces the message of any SqlException thrown to callers. The driver's text and stack
        /// survive only in the log, because the new Exception is built from this string alone and
        /// carries no inner exception.
        /// </summary>
        const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";

        /// <summary>
        /// Optional open connection. When it is non-null, ObtieneEstadoInicial,
        /// CreaExpedienteReproceso and the eight-argument CreaExpediente send their procedures
        /// through it with TimeoutComando. Every other method keeps using the connection string.
        /// </summary>
        private DbConnection conexion;

        /// <summary>
        /// Full constructor: besides storing the provider and connection string, it accepts a ready
        /// connection so that the connection-aware methods run on it from the start.
        /// </summary>
        public BusinessTracking(string sDbProvider, string sConnectionString, DbConnection conexion)
        {
            this.BDbProvider = sDbProvider;
            // DbProvider is set on the CDataAccessLayer type, not on this instance, so it holds
            // whichever provider the most recently constructed BusinessTracking supplied, for
            // every instance in the process.
            CDataAccessLayer.DbProvider = this.BDbProvider;
            this.BConnectionString = sConnectionString;
            this.conexion = conexion;
        }

        /// <summary>
        /// Leaves Conexion null, so the connection-aware methods fall back to the provider and
        /// connection string until a connection is assigned through the property.
        /// </summary>
        public BusinessTracking(string sDbProvider, string sConnectionString)
        {
            this.BDbProvider = sDbProvider;
            CDataAccessLayer.DbProvider = this.BDbProvider;
            this.BConnectionString = sConnectionString;
        }

        /// <summary>
        /// The provider comes from the "DbProvider" app setting. If that key is missing,
        /// AppSettings yields null, no provider comparison matches, and every method sends its
        /// procedure with an empty parameter list.
        /// </summary>
        public BusinessTracking(string sConnectionString)
        {
            this.BDbProvider = ConfigurationManager.AppSettings["DbProvider"];
            CDataAccessLayer.DbProvider = this.BDbProvider;
            this.BConnectionString = sConnectionString;
        }

        /// <summary>
        /// Obtiene o establece el TimeOut para la propiedad conecion.
        /// </summary>
        public int TimeoutComando { get; set; }

        /// <summary>
        /// Can be set or cleared at any time. The methods that check it do so on every call, so
        /// assigning null here routes them back to the connection string.
        /// </summary>
        public DbConnection Conexion
        {
            get
            {
                return this.conexion;
            }
            set
            {
                this.conexion = value;
            }
        }

        /// <summary>
        /// Each method compares this value against the literal "System.Data.SqlClient" before
        /// adding parameters. Any other provider name therefore reaches CDataAccessLayer with no
        /// parameters for the procedure.
        /// </summary>
        private string BDbProvider { get; set; }

        /// <summary>
        /// Passed with the provider on every call that does not go through Conexion or an explicit
        /// transaction.
        /// </summary>
        private string BConnectionString { get; set; }

        /// <summary>
        /// Transita el expediente a la tarea que reciba en el parametro "iTarea"
        /// </summary>
        /// <param name="iTarea">Id de la tarea del proceso a la que se ejecutara el proceso</param>
        /// <param name="docid">Expediente al que se ejecutara el proceso</param>
        /// <returns>Falso si no se transito la tarea, Verdadero si se transito la tarea</returns>
        public bool TransitarExpedientePorTareaPIID(int iTarea, long docid, int proyectoId, int FlujoId, int ProcesoID, int PIID, string UsrID, int PerfilUsuarioID, string IP)
        {
            // The permitted events are fetched first because the task is resolved by matching
            // TareaID inside this result, not by a separate lookup.
            DataSet dsEventos;
            //Busca los eventos que tiene dado de alta el expediente en tracking
            dsEventos = this.DevuelveEventosXprocesoIDPIID(ProcesoID, FlujoId, UsrID, PIID);
            // Holds the code returned by the transition procedure; it stays 0 only if the method
            // throws before the transition runs.
            int respondeTracking = 0;

            //Verifica que exista información del ds de eventos
            if (dsEventos == null || dsEventos.Tables.Count == 0 || dsEventos.Tables[0].Rows.Count == 0)
            {
                // These throws sit outside any try block, so the caller receives the message
                // exactly as written here. A failure inside the helper methods arrives already
                // rewrapped by their own catch blocks.
                throw new Exception("El usuario [" + UsrID + "], No tiene permisos para transitar el expediente en el proceso " + ProcesoID + ". Favor de comunicarse con el Administrador.");
            }
            else
            {
                //Busca la tarea a transitar
                DataRow[] dr = dsEventos.Tables[0].Select("TareaID=" + iTarea);
                //Verifica que exista información de la tarea a transitar
                if (dr == null || dr.Length == 0)
                {
                    // The task is found with a DataTable.Select filter built as "TareaID=" plus
                    // the number, for example iTarea 12 gives "TareaID=12". No match is treated as
                    // lacking rights, as the message says. When several rows match, only the first
                    // is used.
                    throw new Exception("No se obtuvo la tarea correspondiente [P:" + ProcesoID + "|F:" + FlujoId + "|T:" + iTarea + "|PI:" + PIID + "]. Favor de comunicarse con el administrador ya que el usuario [" + UsrID + "], No tiene permisos para transitar el expediente.");
                }
                else
                {
                    //Realiza el transito de la tarea
                    respondeTracking = this.TransitaExpediente(docid, Convert.ToInt32(dr[0]["EVENTOID"]), dr[0]["DESCRIPCION"].ToString(), PerfilUsuarioID, FlujoId, UsrID, IP);
                    // The first matching row supplies EVENTOID as the event to fire and
                    // DESCRIPCION as the observations text. Only the codes 999 and 888 count as a
                    // refused transition: a returned 0, 1 or any other value falls through and the
                    // method reports true.
                    if (respondeTracking == 999 || respondeTracking == 888)
                    {
                        return false;
                    }
                }
            }
            // Reached whenever the transition code is neither 999 nor 888.
            return true;
        }

        /// <summary>
        /// Busca los eventos X equipo
        /// </summary>
        /// <param name="eventoID">Evento del que se desean recuperar los equipos</param>
        public DataSet BuscaEquiposXEventoID(int eventoID)
        {
            // Starts as an empty DataSet, but it is always replaced by the procedure's result or
            // abandoned by the throw, so callers never see this instance.
            DataSet dsEventosXEquipo = new DataSet();

            // Each data method follows this shape: build parameters, execute, and on any failure
            // log and rethrow a plain Exception.
            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();
                // With a provider other than SqlClient, EventoID is never attached and the
                // procedure is called with no parameters.
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lParametros, eventoID, "EventoID", ParameterDirection.Input, DbType.Int32);
                }

                // The DataSet is returned exactly as the data layer produced it, with no check for
                // tables or rows, so callers must handle an empty result themselves.
                dsEventosXEquipo = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENE_EVENTOS_X_EQUIPO, lParametros, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                // Example: a SqlException gives the caller BDMessage only. An InvalidCastException
                // with message "Specified cast is not valid." gives an empty prefix plus that
                // text, so the caller sees the original message unchanged.
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                // Rethrowing as a new base Exception discards the original type. Callers cannot
                // catch SqlException or other specific types from these methods, only Exception
                // with a message.
                throw new Exception(mensaje);
            }
            return dsEventosXEquipo;
        }

        /// <summary>
        /// Obtiene el dataset con los estados configurados para el flujo especificado
        /// </summary>
        /// <param name="flujoID">Flujo del que se deseas recuperar los estados</param>
        /// <returns>Dataset con la información de los estados</returns>
        public DataSet ObtieneEstados(int flujoID)
        {
            // Declared without a value because the catch block always throws, so the return below
            // is reached only after a successful execute.
            DataSet dsEstados;
            try
            {

                List<DbParameter> lParametros = new List<DbParameter>();
                // The flow id is sent as "FlujoID". Other methods name the same value "iFlujoID",
                // so the parameter name must follow each procedure's signature rather than a
                // common convention.
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lParametros, flujoID, "FlujoID", ParameterDirection.Input, DbType.Int32);
                }
                // No emptiness check: a flow with no configured states comes back as whatever
                // DataSet the procedure yields.
                dsEstados = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENE_ESTADOS_POR_FLUJO, lParametros, this.BDbProvider, this.BConnectionString);

            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return dsEstados;
        }

        /// <summary>
        /// Inserta un nuevo evento al expediente
        /// </summary>
        /// <param name="docID">Expediente al que se ejecutara el proceso</param>
        /// <param name="eventoID">Evento a ejecutar</param>
        /// <param name="observaciones">Observaciones a insertar con el evento</param>
        /// <param name="perfilID">Perfil del usuario</param>
        /// <param name="flujoID">Flujo al que pertenecera el documento</param>
        /// <param name="userID">Usuario que ejecuta el evento</param>
        /// <param name="IP">IP del usuario que ejecuta el evento</param>
        /// <returns>Respuesta devuelta por el tracking al transitar la instancia</returns>
        public int TransitaExpediente(long docID, int eventoID, string observaciones, int perfilID, int flujoID,
            string userID, string IP)
        {
            // Reused for both procedure results: first the instance lookup, then the transition
            // response.
            DataSet dsInstancia;
            // Filled from the INSTANCIAID column of the lookup's first row and then sent to the
            // transition procedure.
            long instanciaID = 0;
            // Stays 0 unless the transition procedure returns a first cell; that cell becomes the
            // method's result.
            int response = 0;
            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();

                // The file id is sent as "Llave", the same key the instance lookup uses in
                // ObtieneInstanciaXDocID and the creation overloads.
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lParametros, docID, "Llave", ParameterDirection.Input, DbType.Int64);
                }
                // This is the same lookup ObtieneInstanciaXDocID performs, repeated inline so that
                // this method can validate the result before transitioning.
                dsInstancia = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENEINSTANCIAXLLAVE, lParametros, this.BDbProvider, this.BConnectionString);

                // A null result and an empty result produce the same message. Both are thrown
                // inside the try, so the catch rethrows them with the text intact, since they are
                // not SqlException.
                if (dsInstancia == null)
                {
                    throw new Exception("El expediente [" + docID + "] No tiene instancia. Favor de consultar a su administrador");
                }
                else if (dsInstancia.Tables.Count == 0 || dsInstancia.Tables[0].Rows.Count == 0)
                {
                    throw new Exception("El expediente [" + docID + "] No tiene instancia. Favor de consultar a su administrador");
                }

                // Only the first row is read. If the key maps to several instances, the first one
                // the procedure returns is the one that gets moved.
                instanciaID = Convert.ToInt64(dsInstancia.Tables[0].Rows[0]["INSTANCIAID"]);

                // Clearing is required before reuse: without it, the "Llave" parameter from the
                // lookup would also be sent to the transition procedure.
                lParametros.Clear();

                // The transition needs the instance, the event and audit data (observations, user,
                // terminal IP). The file id itself is not sent again.
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lParametros, instanciaID, "InstanciaID", ParameterDirection.Input, DbType.Int64);
                    CDataAddParam.AddParametro(ref lParametros, eventoID, "EventoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, observaciones, "Observaciones", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, userID, "sUsuarioID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, IP, "STerminalIP", ParameterDirection.Input, DbType.String);
                }

                // The transition result overwrites the lookup DataSet; only its first cell matters
                // from here on.
                dsInstancia = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_TRANSITARINSTANCIA, lParametros, this.BDbProvider, this.BConnectionString);

                // The first cell of the first row is the response code. If no table or row comes
                // back, the indexer's IndexOutOfRangeException is caught below and its message
                // passed on.
                response = Convert.ToInt32(dsInstancia.Tables[0].Rows[0][0]);
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            // TransitarExpedientePorTareaPIID treats 999 and 888 from here as failure; direct
            // callers have to interpret the code themselves.
            return response;
        }

        /// <summary>
        /// Obtiene la instancia del tracking que se asocio al expediente
        /// </summary>
        /// <param name="docID">Id del expediente del que se recuperara la instancia</param>
        /// <returns>Dataset con la instancia del expediente</returns>
        public DataSet ObtieneInstanciaXDocID(long docID)
        {
            // Set only on success; the catch always throws, so no partially built value escapes.
            DataSet dsInstancia;
            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();

                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // The key is sent as "Llave", the same parameter TransitaExpediente uses for
                    // its lookup.
                    CDataAddParam.AddParametro(ref lParametros, docID, "Llave", ParameterDirection.Input, DbType.Int64);
                }
                // Unlike TransitaExpediente, a file with no instance is not an error here: the
                // possibly empty DataSet is returned for the caller to inspect.
                dsInstancia = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENEINSTANCIAXLLAVE, lParametros, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return dsInstancia;
        }

        /// <summary>
        /// Busca los eventos configurados por flujo
        /// </summary>
        /// <param name="flujoID">Flujo del que se desean recuperar los eventos</param>
        public DataSet ObtieneEventosxFlujo(int flujoID)
        {
            // Receives the procedure's DataSet unmodified.
            DataSet dsEventos;
            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();
                // Only the flow id is sent; the procedure decides which events belong to the flow.
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lParametros, flujoID, "FlujoID", ParameterDirection.Input, DbType.Int32);
                }

                // Returned as is, so a flow with no events produces whatever empty shape the
                // procedure returns.
                dsEventos = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENE_EVENTOS_X_FLUJO, lParametros, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return dsEventos;
        }

        /// <summary>
        /// Inicializa el expediente en el tracking y lo coloca en el estado inicial
        /// </summary>
        /// <param name="docID">Expediente al que se le dara de alta en el tracking</param>
        /// <param name="perfilID">Perfil del usuario</param>
        /// <param name="observaciones">Observaciones a insertar en el alta del expediente</param>
        /// <param name="flujoID">Flujo al que pertenece el expediente</param>
        /// <param name="userID">Usuario que ejecuta la tarea</param>
        /// <param name="grupoID">Grupo del usuario que ejecuta la tarea</param>
        /// <param name="STerminalIP">IP del usuario que ejecuta la tarea</param>
        /// <returns>El ID de la instancia del tracking del expediente</returns>
        public long CreaExpediente(long docID, int perfilID, string observaciones, int flujoID, string userID, int grupoID, string STerminalIP)
        {
            // Always sent as iTipo 0; CreaExpedienteReproceso sends 1 to the sibling procedure for
            // cuts.
            int tipo = 0;
            // Looked up from the flow's initial-state procedure, so callers of this overload never
            // pick the starting state.
            int estadoID = 0;
            // Sent as 0 in iInstanciaID and then replaced by the id the insert procedure returns.
            long instanciaID = 0;

            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();

                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // The initial-state lookup takes only the flow id, named "iFlujoID" here.
                    CDataAddParam.AddParametro(ref lParametros, flujoID, "iFlujoID", ParameterDirection.Input, DbType.Int32);

                }
                // Reads the first cell of the first row without checks. An empty result surfaces
                // as the indexer's "no row at position 0" message after the catch; if several rows
                // exist, the first one wins.
                estadoID = Convert.ToInt32(CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENE_ESTADO_INICIAL, lParametros, this.BDbProvider, this.BConnectionString).Tables[0].Rows[0][0]);

                // Cleared so that iFlujoID is not sent to the insert procedure along with its own
                // parameters.
                lParametros.Clear();

                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // Eight values go to the insert procedure, including the looked-up state and
                    // the file id as "Llave".
                    CDataAddParam.AddParametro(ref lParametros, tipo, "iTipo", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, estadoID, "iEstadoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, userID, "sUsrID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, grupoID, "iGrupoID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, observaciones, "sObservaciones", ParameterDirection.Input, DbType.String);
                    // instanciaID is still 0 at this point, so the insert procedure always
                    // receives zero here.
                    CDataAddParam.AddParametro(ref lParametros, instanciaID, "iInstanciaID", ParameterDirection.Input, DbType.Int64);
                    CDataAddParam.AddParametro(ref lParametros, STerminalIP, "STerminalIP", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, docID, "Llave", ParameterDirection.Input, DbType.Int64);
                }              

                // The new instance id is the first cell of the insert's result, converted to
                // Int64.
                instanciaID = Convert.ToInt64(CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_AB_INSTANCIA, lParametros, this.BDbProvider, this.BConnectionString).Tables[0].Rows[0][0]);

                // Cleared after the last use; the list is local, so this has no effect outside the
                // method.
                lParametros.Clear();
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }
                throw new Exception(mensaje);
            }
            // Returns the id produced by the insert procedure, or the method has already thrown.
            return instanciaID;

        }


        /// <summary>
        /// Inicializa el expediente en el tracking en el estado indicado, dentro de la transacción recibida
        /// </summary>
        /// <param name="docID">Expediente al que se le dara de alta en el tracking</param>
        /// <param name="perfilID">Perfil del usuario</param>
        /// <param name="observaciones">Observaciones a insertar en el alta del expediente</param>
        /// <param name="flujoID">Flujo al que pertenece el expediente</param>
        /// <param name="userID">Usuario que ejecuta la tarea</param>
        /// <param name="grupoID">Grupo del usuario que ejecuta la tarea</param>
        /// <param name="STerminalIP">IP del usuario que ejecuta la tarea</param>
        /// <returns>El ID de la instancia del tracking del expediente</returns>
        public long CreaExpediente(long docID, int perfilID, string observaciones, int flujoID, string userID, int grupoID, string STerminalIP, int expid, int estadoId, DbTransaction tran)
        {
            // Sent as iTipo 0, the same value as the other creation overloads.
            int tipo = 0;
            // Sent as zero, then replaced by the procedure's returned id.
            long instanciaID = 0;

            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();

                // The caller supplies the state directly, so no initial-state lookup runs and none
                // of the single-initial-state checks of the eight-argument overload apply here.
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lParametros, tipo, "iTipo", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, estadoId, "iEstadoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, userID, "sUsrID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, grupoID, "iGrupoID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, observaciones, "sObservaciones", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, instanciaID, "iInstanciaID", ParameterDirection.Input, DbType.Int64);
                    CDataAddParam.AddParametro(ref lParametros, STerminalIP, "STerminalIP", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, docID, "Llave", ParameterDirection.Input, DbType.Int64);
                    // Adds ExpID to the insert, as the eight-argument overload also does.
                    CDataAddParam.AddParametro(ref lParametros, expid, "ExpID", ParameterDirection.Input, DbType.Int64);
                }                

                // Runs inside the caller's transaction through the overload that takes only the
                // transaction: the provider, connection string and Conexion are not used. Nothing
                // here commits or rolls back, so that stays with the caller.
                instanciaID = Convert.ToInt64(CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_AB_INSTANCIA, lParametros, tran).Tables[0].Rows[0][0]);

                lParametros.Clear();
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }
                // Even within a transaction, the error is rewrapped and the transaction is left
                // for the caller to roll back.
                throw new Exception(mensaje);
            }
            return instanciaID;

        }


        /// <summary>
        /// Inicializa el expediente en el tracking y lo coloca en el estado inicial
        /// </summary>
        /// <param name="docID">Expediente al que se le dara de alta en el tracking</param>
        /// <param name="perfilID">Perfil del usuario</param>
        /// <param name="observaciones">Observaciones a insertar en el alta del expediente</param>
        /// <param name="flujoID">Flujo al que pertenece el expediente</param>
        /// <param name="userID">Usuario que ejecuta la tarea</param>
        /// <param name="grupoID">Grupo del usuario que ejecuta la tarea</param>
        /// <param name="STerminalIP">IP del usuario que ejecuta la tarea</param>
        /// <returns>El ID de la instancia del tracking del expediente</returns>
        public long CreaExpediente(long docID, int perfilID, string observaciones, int flujoID, string userID, int grupoID, string STerminalIP, int expid)
        {
            // One variable holds both results: first the initial-state lookup, then the insert's
            // returned id.
            DataSet ds = null;
            int tipo = 0;
            int estadoID = 0;
            long instanciaID = 0;

            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();

                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // Only the flow id is needed to find the initial state.
                    CDataAddParam.AddParametro(ref lParametros, flujoID, "iFlujoID", ParameterDirection.Input, DbType.Int32);

                }
                // Routing: with no Conexion the connection string is used, otherwise the assigned
                // connection with TimeoutComando, which is 0 if it was never set.
                if (Conexion == null)
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENE_ESTADO_INICIAL, lParametros, this.BDbProvider, this.BConnectionString);
                }
                else
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENE_ESTADO_INICIAL, lParametros, Conexion, TimeoutComando);
                }

                // Three configuration checks precede the insert. For example, a flow with two rows
                // marked initial fails with the "more than one initial state" message instead of
                // silently taking the first.
                if (ds == null)
                {
                    throw new Exception("Error en la configuración del flujo [" + flujoID + "] del tracking, No existe un estado inicial. Consulte a su administrador");
                }
                else if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    throw new Exception("Error en la configuración del flujo [" + flujoID + "] del tracking, No existe un estado inicial. Consulte a su administrador");
                }
                else if (ds.Tables[0].Rows.Count > 1)
                {
                    throw new Exception("Error en la configuración del flujo [" + flujoID + "] del tracking, Existe mas de un estado inicial configuado. Consulte a su administrador");
                }

                // Reached only with exactly one row, so the state id is unambiguous.
                estadoID = Convert.ToInt32(ds.Tables[0].Rows[0][0]);

                // Cleared so the lookup's iFlujoID is not sent to the insert.
                lParametros.Clear();

                // Same insert parameters as the seven-argument overload, plus ExpID.
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lParametros, tipo, "iTipo", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, estadoID, "iEstadoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, userID, "sUsrID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, grupoID, "iGrupoID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, observaciones, "sObservaciones", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, instanciaID, "iInstanciaID", ParameterDirection.Input, DbType.Int64);
                    CDataAddParam.AddParametro(ref lParametros, STerminalIP, "STerminalIP", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, docID, "Llave", ParameterDirection.Input, DbType.Int64);
                    CDataAddParam.AddParametro(ref lParametros, expid, "ExpID", ParameterDirection.Input, DbType.Int64);
                }

                // The insert follows the same routing as the lookup, so both calls run through the
                // same connection when Conexion is set.
                if (Conexion == null)
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_AB_INSTANCIA, lParametros, this.BDbProvider, this.BConnectionString);
                }
                else
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_AB_INSTANCIA, lParametros, Conexion, TimeoutComando);
                }

                // The new instance id is read from the first cell without a row check; an empty
                // insert result surfaces through the catch.
                instanciaID = Convert.ToInt64(ds.Tables[0].Rows[0][0]);

                lParametros.Clear();
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }
                // The configuration exceptions above are caught here too and rethrown with their
                // messages unchanged.
                throw new Exception(mensaje);
            }
            return instanciaID;

        }

        /// <summary>
        /// Realiza el corte de la instancia del expediente para su reproceso
        /// </summary>
        /// <param name="docID">Expediente al que se le dara de alta en el tracking</param>
        /// <param name="perfilID">Perfil del usuario</param>
        /// <param name="observaciones">Observaciones a insertar en el alta del expediente</param>
        /// <param name="flujoID">Flujo al que pertenece el expediente</param>
        /// <param name="userID">Usuario que ejecuta la tarea</param>
        /// <returns>0 al terminar el proceso</returns>
        public int CreaExpedienteReproceso(long docID, int perfilID, string observaciones, int flujoID, string userID)
        {
            // Fixed at 0 and never changed; a failure is signaled only by the exception.
            int regreso = 0;
            // iTipo 1 is sent where the creation overloads send 0.
            int tipo = 1;
            // Always sent as zero in iInstanciaID; the instance is identified by the file id
            // instead.
            long instanciaID = 0;

            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();

                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lParametros, tipo, "iTipo", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, instanciaID, "iInstanciaID", ParameterDirection.Input, DbType.Int64);
                    // The file id is named "Docid" for this procedure, not "Llave" as in the
                    // lookup and insert procedures.
                    CDataAddParam.AddParametro(ref lParametros, docID, "Docid", ParameterDirection.Input, DbType.Int64);
                }                

                // Same Conexion routing as the creation overloads. The result DataSet is
                // discarded, so nothing the cut procedure returns reaches the caller.
                if (Conexion == null)
                {
                    CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_AC_CORTE_INSTANCIA, lParametros, this.BDbProvider, this.BConnectionString);
                }
                else
                {
                    CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_AC_CORTE_INSTANCIA, lParametros, Conexion, TimeoutComando);
                }
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }
                throw new Exception(mensaje);
            }
            return regreso;
        }

        /// <summary>
        /// Devuelve las instancias que se encuentran en el estado indicado
        /// </summary>
        /// <param name="iEstadoID">Estado en el que se desean buscar las instancias</param>
        /// <param name="flujoID">Flujo de la instancia</param>
        /// <param name="fechaProc">fecha ini busqueda</param>
        /// <param name="fechaProcH">fecha fin busqueda</param>
        public DataSet ObtieneExpedientesXEstado(int iEstadoID, int flujoID, string fechaProc, string fechaProcH)
        {
            // Filled from the by-state procedure and returned without inspection.
            DataSet dsInstancias;
            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lParametros, iEstadoID, "iEstadoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, flujoID, "iFlujoID", ParameterDirection.Input, DbType.Int32);
                    // The dates travel as strings with no parsing or format check here, so their
                    // format has to be whatever the procedure accepts.
                    CDataAddParam.AddParametro(ref lParametros, fechaProc, "dFEcha", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, fechaProcH, "dFEchah", ParameterDirection.Input, DbType.String);
                }
                // Same procedure as the two-argument overload; this one adds the two date
                // parameters.
                dsInstancias = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTEN_INSTANCIA_POR_ESTADO, lParametros, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return dsInstancias;

        }

        /// <summary>
        /// Devuelve las instancias que se encuentran en el estado indicado
        /// </summary>
        /// <param name="iEstadoID">Estado en el que se deseas buscar las instancias</param>
        /// <param name="flujoID">Flujo de la instancia</param>
        /// <returns>Dataset con instacias</returns>
        public DataSet ObtieneExpedientesXEstado(int iEstadoID, int flujoID)
        {
            // Holds the unfiltered by-state result.
            DataSet dsInstancias;
            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // Only the state and flow are sent; no date parameters are attached.
                    CDataAddParam.AddParametro(ref lParametros, iEstadoID, "iEstadoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, flujoID, "iFlujoID", ParameterDirection.Input, DbType.Int32);
                }
                // Uses the same procedure as the dated overload, so that procedure is called both
                // with and without the date parameters.
                dsInstancias = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTEN_INSTANCIA_POR_ESTADO, lParametros, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return dsInstancias;

        }

        /// <summary>
        /// Devuelve las instancias que se encuentran en el estado indicado y realiza la paginación
        /// </summary>
        /// <param name="estadoID">Estado en el que se deseas buscar las instancias</param>
        /// <param name="flujoID">Flujo de la instancia</param>
        /// <param name="fechaProc">fecha ini busqueda</param>
        /// <param name="fechaProcHasta">fecha fin busqueda</param>
        /// <param name="regIni">Registro inicial de la paginación</param>
        /// <param name="regFin">Tamaño de la página</param>
        /// <returns>Dataset con instacias</returns>
        public DataSet ObtieneInstanciasXEstado_FechaPag(int estadoID, int flujoID, string fechaProc, string fechaProcHasta, int regIni, int regFin)
        {
            // Declared outside the try so the finally block can reach it.
            List<DbParameter> lParametros = new List<DbParameter>();
            try
            {
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lParametros, estadoID, "iEstadoId", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, flujoID, "iFlujoId", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, fechaProc, "dFecha", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, fechaProcHasta, "dFechaH", ParameterDirection.Input, DbType.String);
                    // regIni is sent as "lastRow" and regFin as "pageSize". For example, regIni 40
                    // with regFin 20 asks for a page of 20 with lastRow 40; how lastRow is counted
                    // is defined by the procedure.
                    CDataAddParam.AddParametro(ref lParametros, regIni, "lastRow", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, regFin, "pageSize", ParameterDirection.Input, DbType.Int32);
                }

                // Returning from inside the try still runs the finally block, whether
                // ExecuteDataSet succeeds or throws.
                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_BUSCA_INST_X_ESTADO_FECHA_PAG, lParametros, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            finally
            {
                // Runs on every path. Because the list is local, clearing it has no effect beyond
                // this method.
                lParametros.Clear();
            }
        }


        /// <summary>
        /// Metodo para obtener los eventos por estado
        /// </summary>
        public DataSet ObtieneEventoXEstado(int estadoID, int tipo, int flujoID)
        {
            // Receives the event list for the given state.
            DataSet dsEventos;
            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // Only the state and the type reach the procedure; the flow argument is not
                    // part of this parameter list.
                    CDataAddParam.AddParametro(ref lParametros, estadoID, "EstadoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, tipo, "iTipo", ParameterDirection.Input, DbType.Int32);
                }
                // Returned as the procedure produced it.
                dsEventos = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENE_EVENTOS, lParametros, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return dsEventos;
        }


        /// <summary>
        /// Reserva las instancias que se encuentran en la base de datos para el evento indicado, de acuerdo al número de registros
        /// </summary>
        /// <param name="eventoID">Evento del workflow</param>
        /// <param name="registros">Número de registros a reservar</param>
        /// <param name="usuario">Usuario que realiza la reserva</param>
        /// <param name="terminalIP">IP del usuario que realiza la reserva</param>
        public DataSet ReservaExpedientesXEstado(int eventoID, int registros, string usuario, string terminalIP)
        {
            // Receives the reserved rows; ReservaExpedientesXEvento reads their first column as
            // file ids.
            DataSet dtExpedientes;
            try
            {

                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // The event identifies which queue to reserve from; registros is the requested
                    // count, and the user and terminal IP travel as audit data.
                    CDataAddParam.AddParametro(ref lParametros, eventoID, "iEventoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, registros, "iRegistros", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, usuario, "SUsuario", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, terminalIP, "STerminalIP", ParameterDirection.Input, DbType.String);
                }
                // A call that reserves: repeating it may hand out different rows, so callers
                // should use what it returns rather than query again.
                dtExpedientes = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_RESERVA_INSTANCIA_POR_EVENTO, lParametros, this.BDbProvider, this.BConnectionString);


            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            // Returned unchecked; ReservaExpedientesXEvento handles null or empty results.
            return dtExpedientes;
        }

        /// <summary>
        /// Narrows an existing view in place. For example, permisoId 3 sets the filter
        /// "permisoID=3", so the view then shows only rows whose permisoID is 3.
        /// </summary>
        public void FiltraDataset(int permisoId, ref DataView dsEstadosResp)
        {
            // There is no try block: if the view's table has no permisoID column, the DataView
            // raises its evaluation error directly to the caller, unwrapped and unlogged.
            dsEstadosResp.RowFilter = "permisoID=" + permisoId.ToString();
        }

        public DataSet DevuelveEventosXprocesoID(int ProcesoID, int flujoID, string usuario)
        {
            // Starts as null, but the catch always throws, so a null is returned only if the
            // procedure itself yields null.
            DataSet dsEventos = null;
            try
            {

                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // Process, flow and user select the events the user holds permissions for.
                    CDataAddParam.AddParametro(ref lParametros, ProcesoID, "iProcesoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, flujoID, "iFlujoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, usuario, "vUsrID", ParameterDirection.Input, DbType.String);
                }

                // Same query family as DevuelveEventosXprocesoIDPIID, but without the PIID filter.
                dsEventos = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_DEVUELVE_EVENTOS_POR_PERMISO, lParametros, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return dsEventos;
        }

        public DataSet DevuelveEventosXprocesoIDPIID(int ProcesoID, int flujoID, string usuario, int PIID)
        {
            // Same null start as the non-PIID variant; the value comes only from the procedure.
            DataSet dsEventos = null;
            try
            {

                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lParametros, ProcesoID, "iProcesoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, flujoID, "iFlujoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, usuario, "vUsrID", ParameterDirection.Input, DbType.String);
                    // PIID is the extra filter that sets this variant apart from
                    // DevuelveEventosXprocesoID.
                    CDataAddParam.AddParametro(ref lParametros, PIID, "PIID", ParameterDirection.Input, DbType.Int32);
                }

                // TransitarExpedientePorTareaPIID depends on this result carrying TareaID,
                // EVENTOID and DESCRIPCION columns in its first table.
                dsEventos = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_DEVUELVE_EVENTOS_POR_PERMISO_Y_PIID, lParametros, this.BDbProvider, this.BConnectionString);

            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return dsEventos;
        }

        public string[] ObtieneFlujos()
        {
            string[] wflujos;
            try
            {
                // Stays empty for every provider: the flows procedure is called without
                // parameters.
                List<DbParameter> lParametros = new List<DbParameter>();

                DataSet dsflujos = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENE_FLUJOS, lParametros, this.BDbProvider, this.BConnectionString);

                // Sized from the row count, so a flow table with no rows yields an empty array,
                // not null.
                wflujos = new string[dsflujos.Tables[0].Rows.Count];
                // Copies the Nombre column in row order; a DBNull name becomes an empty string
                // through ToString.
                for (int i = 0; i < wflujos.Length; i++)
                    wflujos[i] = dsflujos.Tables[0].Rows[i]["Nombre"].ToString();
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return wflujos;
        }

        public int ObtieneFlujo(string flujoDesc)
        {
            int regreso = 0;

            try
            {
                // The lookup is by flow name, sent as "Nombre".
                List<DbParameter> lParametros = new List<DbParameter>();

                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lParametros, flujoDesc, "Nombre", ParameterDirection.Input, DbType.String);
                }

                // Resolves a name to its flow id; ObtieneFlujos supplies the names this method
                // accepts.
                DataSet dsflujos = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENE_FLUJOXNOMBRE, lParametros, this.BDbProvider, this.BConnectionString);

                // Reads the first cell of the first row. An unknown name gives no row, and the
                // indexer's message is rethrown through the catch instead of a 0 being returned.
                regreso = Convert.ToInt32(dsflujos.Tables[0].Rows[0][0]);

            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            // Returns 0 only if the procedure's first cell converts to 0; a failed lookup throws.
            return regreso;
        }

        public DataSet ObtenEventosFlujoVisual(int eventoInicial)
        {
            // Starts empty, but it is always overwritten by the procedure's result or abandoned by
            // the throw.
            DataSet ds = new DataSet();

            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();
                // Without braces, only this single AddParametro call depends on the provider
                // check.
                if (this.BDbProvider == "System.Data.SqlClient")
                    CDataAddParam.AddParametro(ref lParametros, eventoInicial, "EventoID", ParameterDirection.Input, DbType.Int32);

                // Takes an initial event id and returns the procedure's DataSet as is.
                ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENE_EVENTOS_FLUJO_VISUAL, lParametros, this.BDbProvider, this.BConnectionString);


            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return ds;
        }        

        public DataSet ReservaExpXEventoVMC(int eventoID, int registros, string usuario, string fecIni, string fecFin, string terminalIP, int grupo)
        {
            DataSet dtExpedientes;
            {
                // The extra braces around this try only open a nested scope; the flow is the same
                // as in the other reservation methods.
                try
                {

                    List<DbParameter> lParametros = new List<DbParameter>();
                    if (this.BDbProvider == "System.Data.SqlClient")
                    {
                        // Same reservation inputs as ReservaExpedientesXEstado, plus a date range
                        // and an administrator group.
                        CDataAddParam.AddParametro(ref lParametros, eventoID, "iEventoID", ParameterDirection.Input, DbType.Int32);
                        CDataAddParam.AddParametro(ref lParametros, registros, "iRegistros", ParameterDirection.Input, DbType.Int32);
                        CDataAddParam.AddParametro(ref lParametros, usuario, "SUsuario", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref lParametros, terminalIP, "STerminalIP", ParameterDirection.Input, DbType.String);
                        // The date bounds are strings passed straight through, named "fecIni" and
                        // "fecFin".
                        CDataAddParam.AddParametro(ref lParametros, fecIni, "fecIni", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref lParametros, fecFin, "fecFin", ParameterDirection.Input, DbType.String);
                        // The group is sent under the name "grupoadmin".
                        CDataAddParam.AddParametro(ref lParametros, grupo, "grupoadmin", ParameterDirection.Input, DbType.String);
                    }
                    // Reserves through its own procedure, separate from the undated reservation.
                    dtExpedientes = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_RESERVAINSTANCIASXEVENTOF, lParametros, this.BDbProvider, this.BConnectionString);

                }
                catch (Exception ex)
                {
                    string mensaje = ex is SqlException ? BDMessage : string.Empty;
                    logger.Error(mensaje, ex);
                    if (!(ex is SqlException))
                    {
                        mensaje += ex.Message;
                    }

                    throw new Exception(mensaje);
                }
                // Returned unchecked; unlike the ReservaExpedientesXEvento wrappers, the rows are
                // not converted to ids.
                return dtExpedientes;
            }
        }

        /// <summary>
        /// Obtiene los estados dependientes de un evento
        /// </summary>
        /// <param name="Estado">Estado del que se desean recuperar los eventos</param>
        /// <param name="flujoID">Flujo al que pertenece el estado</param>
        public DataSet ObtieneEstadosXevento(string Estado, int flujoID)
        {
            // Receives the procedure's result for the given state and flow.
            DataSet dsEstados;
            try
            {

                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // Flow first, then state. The state arrives as a string and is handed to the
                    // parameter helper without conversion here.
                    CDataAddParam.AddParametro(ref lParametros, flujoID, "FlujoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, Estado, "EstadoID", ParameterDirection.Input, DbType.Int32);
                }
                // Returned as is, with no emptiness check.
                dsEstados = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENEEVENTOSXEDOFIN, lParametros, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return dsEstados;
        }

        public DataSet ObtieneProcesosTracking(int EstadoID)
        {
            // Declared outside the try, although only the try block uses it.
            List<DbParameter> lParametros = new List<DbParameter>();
            DataSet ds = new DataSet();

            try
            {
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // Only the state id is sent.
                    CDataAddParam.AddParametro(ref lParametros, EstadoID, "EstadoID", ParameterDirection.Input, DbType.Int32);
                }
                // Returns the processes the procedure links to the state.
                ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENE_PROCESOS, lParametros, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return ds;
        }

        /// <summary>
        /// Reserva expedientes de la base de tracking por evento del flujo
        /// </summary>
        /// <param name="iEventoID">Evento por el que se reservan los expedientes</param>
        /// <param name="registros">Número de expedientes a reservar</param>
        /// <param name="usr">Usuario que realiza la reserva</param>
        /// <param name="ip">IP del usuario que realiza la reserva</param>
        /// <returns>Arreglo con los ids de los expedientes reservados</returns>
        public long[] ReservaExpedientesXEvento(int iEventoID, int registros, int flujoID, string usr, string ip)
        {
            // Starts empty so that a null or empty reservation yields a zero-length array, never
            // null.
            long[] iExpedientes = new long[0];

            // The using block disposes the DataSet once the ids are copied. Exceptions from
            // ReservaExpedientesXEstado pass through unchanged, since they were already wrapped
            // there.
            using (DataSet dtExpedientes = ReservaExpedientesXEstado(iEventoID, registros, usr, ip))
            {
                if (dtExpedientes != null)
                {
                    // Requires at least one table with at least one row before allocating the
                    // result array.
                    if ((dtExpedientes.Tables.Count > 0) && (dtExpedientes.Tables[0].Rows.Count > 0))
                    {
                        iExpedientes = new long[dtExpedientes.Tables[0].Rows.Count];
                        // Counts from 0 to Rows.Count minus 1, the same range as j less than
                        // Rows.Count.
                        for (int j = 0; j <= dtExpedientes.Tables[0].Rows.Count - 1; j++)
                        {
                            // The first column of each row becomes a file id. For example, rows
                            // holding 101 and 205 produce the array {101, 205}.
                            iExpedientes[j] = Convert.ToInt64(dtExpedientes.Tables[0].Rows[j][0]);
                        }
                    }
                }
            }
            return iExpedientes;
        }

        /// <summary>
        /// Elimina expediente de la cola de tracking
        /// </summary>
        /// <param name="docId">documento en tracking</param>
        public void EliminaExpIdTracking(long docId)
        {
            // Built outside the try and used only for the delete call.
            List<DbParameter> lParametros = new List<DbParameter>();
            try
            {
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // The file id is sent as "Llave", the key used by the instance lookup and
                    // insert procedures.
                    CDataAddParam.AddParametro(ref lParametros, docId, "Llave", ParameterDirection.Input, DbType.Int64);
                }
                // Runs as a non-query and its return value is discarded, so the caller gets no
                // count of removed rows; success only means that no exception was raised.
                CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.TK_Eli_ExpTracking, lParametros, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
        }

        /// <summary>
        /// Obtiene expedientes de la base de tracking por estado
        /// </summary>
        /// <param name="estado">Id de estado del que se necesita obtener los expedientes</param>
        /// <param name="grupoID">Id del grupo del cual se necesita los expedients</param>
        /// <param name="noIdentidad">Id del usuario del grupo del que se necesita obtener los expedientes</param>
        /// <returns>DataSet con los datos de los expedientes</returns>
        public DataSet GetExpedientesFromEstados(int estado, int grupoID, int noIdentidad)
        {
            // Starts as null, but the catch always throws, so on return it holds the procedure's
            // DataSet.
            DataSet ds = null;
            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // These parameter names include the "@" prefix, unlike most methods above;
                    // each name has to match what the helper and procedure expect for this call.
                    CDataAddParam.AddParametro(ref lParametros, estado, "@EstadoID", ParameterDirection.Input, DbType.Int32);
                    // A zero group or user leaves that parameter out entirely. For example,
                    // grupoID 0 with noIdentidad 15 sends only @EstadoID and @UserID.
                    if (grupoID != 0)
                    {
                        CDataAddParam.AddParametro(ref lParametros, grupoID, "@GrupoCreadorID", ParameterDirection.Input, DbType.Int32);
                    }
                    if (noIdentidad != 0)
                    {
                        CDataAddParam.AddParametro(ref lParametros, noIdentidad, "@UserID", ParameterDirection.Input, DbType.Int32);
                    }
                }
                // Runs the procedure with however many of the three parameters were attached.
                ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CNP_GETEXPEDIENTESFROMESTADOS, lParametros, this.BDbProvider, this.BConnectionString);
                // Renames every column of the first table to upper case, for example "EstadoID"
                // becomes "ESTADOID", so callers see upper-case names. A result with no tables
                // fails here and goes through the catch.
                foreach (DataColumn dc in ds.Tables[0].Columns)
                    dc.ColumnName = dc.ColumnName.ToUpper();
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return ds;
        }

        public DataSet GetEstadosDeExpedientes(int noIdentidad, DateTime fechaInicial, DateTime fechaFinal)
        {
            // Set only by the procedure call.
            DataSet ds = null;
            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // The user filter is always sent here, even when it is zero.
                    CDataAddParam.AddParametro(ref lParametros, noIdentidad, "@UserID", ParameterDirection.Input, DbType.Int32);
                    // Dates are formatted as eight digits, year then month then day, and the time
                    // of day is dropped, so the whole final day falls into the filter as the
                    // procedure reads it.
                    CDataAddParam.AddParametro(ref lParametros, string.Format("{0:yyyyMMdd}", fechaInicial), "@FechaInicial", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, string.Format("{0:yyyyMMdd}", fechaFinal), "@FechaFinal", ParameterDirection.Input, DbType.String);
                }
                // Returns the states of the user's files between the two formatted dates.
                ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CNP_GETESTADOSDEEXPEDIENTES, lParametros, this.BDbProvider, this.BConnectionString);
                // Upper-cases the first table's column names, as GetExpedientesFromEstados does.
                foreach (DataColumn dc in ds.Tables[0].Columns)
                    dc.ColumnName = dc.ColumnName.ToUpper();
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return ds;
        }

        public DataSet GET_InstXLlaveYExtado(int estadoId, long llave)
        {
            // Holds the lookup result.
            DataSet ds = null;
            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // Both filters are always sent: the state id and the file key as a 64-bit
                    // value.
                    CDataAddParam.AddParametro(ref lParametros, estadoId, "@EstadoId", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, llave, "@Llave", ParameterDirection.Input, DbType.Int64);
                }
                // Returns the instance matching both key and state; no row check happens here.
                ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CNP_GET_INSTXLLAVEYEXTADO, lParametros, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return ds;
        }

        public DataSet GetInfoXEstadosUser(int tipoDocId, int userId, int error, string estados)
        {
            // Holds the procedure's result.
            DataSet ds = null;
            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lParametros, tipoDocId, "@TipoDocId", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, userId, "@UserId", ParameterDirection.Input, DbType.Int32);
                    // error is passed as an integer flag; what its values select is defined by the
                    // procedure.
                    CDataAddParam.AddParametro(ref lParametros, error, "@Error", ParameterDirection.Input, DbType.Int32);
                    // All states go in one string parameter; splitting it is left to the
                    // procedure.
                    CDataAddParam.AddParametro(ref lParametros, estados, "@Estados", ParameterDirection.Input, DbType.String);
                }
                // Returned as is, with column names untouched, unlike the upper-casing methods
                // above.
                ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CNP_GET_INFOXESTADOSUSER, lParametros, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return ds;
        }

        /// <summary>
        /// Obtiene documentos por campo
        /// </summary>
        /// <param name="tiposDocID">Tipos de documentos separados por comas</param>
        /// <param name="campo">Campo a extraer</param>
        /// <returns>Dataset con documentos</returns>
        public DataSet Get_DocumentosXCampo(string tiposDocID, string campo)
        {
            // Holds the procedure's result.
            DataSet ds = null;
            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lParametros, tiposDocID, "@TiposDocID", ParameterDirection.Input, DbType.String);
                    // Campo names the field the procedure extracts; it is sent as plain text.
                    CDataAddParam.AddParametro(ref lParametros, campo, "@Campo", ParameterDirection.Input, DbType.String);
                }
                // Returned unmodified for the caller to read.
                ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.CNP_GET_DOCUMENTOSXCAMPO, lParametros, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return ds;
        }

        /// <summary>
        /// The file-type id comes second here, before registros; the six-argument
        /// ReservaExpedientesXEvento passes its arguments in this order.
        /// </summary>
        public DataSet ReservaExpXEstadoYExpID(int eventoID, int ExpId, int registros, string usuario, string terminalIP)
        {
            // Receives the reserved rows.
            DataSet dtExpedientes;
            try
            {

                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lParametros, eventoID, "iEventoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, registros, "iRegistros", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, usuario, "SUsuario", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, terminalIP, "STerminalIP", ParameterDirection.Input, DbType.String);
                    // ExpId is sent as "ExpTipoId", the extra filter over
                    // ReservaExpedientesXEstado.
                    CDataAddParam.AddParametro(ref lParametros, ExpId, "ExpTipoId", ParameterDirection.Input, DbType.Int32);
                }
                // Uses a separate procedure that reserves by event and file type.
                dtExpedientes = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_RESERVA_INSTANCIA_X_EVENTO_X_EXPID, lParametros, this.BDbProvider, this.BConnectionString);


            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return dtExpedientes;
        }

        /// <summary>
        /// Same as ReservaExpXEventoVMC plus a file-type filter, with the type id in third
        /// position.
        /// </summary>
        public DataSet ReservaExpXEventoVMCyExpID(int eventoID, int registros, int expID, string usuario, string fecIni, string fecFin, string terminalIP, int grupo)
        {
            DataSet dtExpedientes;
            {
                // The inner braces only open a scope; the flow matches the other reservation
                // methods.
                try
                {

                    List<DbParameter> lParametros = new List<DbParameter>();
                    if (this.BDbProvider == "System.Data.SqlClient")
                    {
                        CDataAddParam.AddParametro(ref lParametros, eventoID, "iEventoID", ParameterDirection.Input, DbType.Int32);
                        CDataAddParam.AddParametro(ref lParametros, registros, "iRegistros", ParameterDirection.Input, DbType.Int32);
                        CDataAddParam.AddParametro(ref lParametros, usuario, "SUsuario", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref lParametros, terminalIP, "STerminalIP", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref lParametros, fecIni, "fecIni", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref lParametros, fecFin, "fecFin", ParameterDirection.Input, DbType.String);
                        // The group is sent as "grupoadmin" and the type id as "ExpTipoId".
                        CDataAddParam.AddParametro(ref lParametros, grupo, "grupoadmin", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref lParametros, expID, "ExpTipoId", ParameterDirection.Input, DbType.Int32);
                    }
                    // Runs its own procedure rather than the one used by ReservaExpXEventoVMC.
                    dtExpedientes = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_RESERVAINSTXEVENTOFXEXP, lParametros, this.BDbProvider, this.BConnectionString);

                }
                catch (Exception ex)
                {
                    string mensaje = ex is SqlException ? BDMessage : string.Empty;
                    logger.Error(mensaje, ex);
                    if (!(ex is SqlException))
                    {
                        mensaje += ex.Message;
                    }

                    throw new Exception(mensaje);
                }
                // Returns the DataSet; no conversion to ids happens here.
                return dtExpedientes;
            }
        }

        /// <summary>
        /// Exporta los expedientes del estado y rango de fechas en una cadena de texto plano
        /// </summary>
        /// <param name="EstadoID">Estado de los expedientes a exportar</param>
        /// <param name="FechaIni">Fecha inicial</param>
        /// <param name="FechaFin">Fecha final</param>
        /// <returns>Cadena con las lineas exportadas</returns>
        public string ExportarExpediente(int EstadoID, string FechaIni, string FechaFin)
        {
            // Replaced by the procedure's result before it is read.
            DataSet ds = new DataSet();
            // Stays empty when the result has no table or no rows, so an empty string means there
            // is nothing to export.
            string resp_txt = string.Empty;

            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // The state and both date bounds are sent; the dates pass through as strings.
                    CDataAddParam.AddParametro(ref lParametros, EstadoID, "@EstadoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lParametros, FechaIni, "@Fecha_ini", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, FechaFin, "@Fecha_fin", ParameterDirection.Input, DbType.String);
                }

                // Each row of the first table carries one piece of the export in its first column.
                ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.GET_VALIJAXESTADO, lParametros, this.BDbProvider, this.BConnectionString);

                // Joins the first column of every row with no separator. For example, rows "abc"
                // and "def" give "abcdef", so line breaks appear only if the rows contain them.
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    resp_txt = string.Join("", ds.Tables[0].AsEnumerable().Select(x => x[0].ToString()).ToArray());

            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return resp_txt;
        }


        /// <summary>
        /// Exporta los expedientes del rango de fechas en una cadena de texto plano
        /// </summary>
        /// <param name="FechaIni">Fecha inicial</param>
        /// <param name="FechaFin">Fecha final</param>
        /// <returns>Cadena con las lineas exportadas</returns>
        public string ExportarExpedientePorFecha(string FechaIni, string FechaFin)
        {
            // Overwritten by the date-only export procedure's result.
            DataSet ds = new DataSet();
            // An empty string is returned when there are no rows.
            string resp_txt = string.Empty;

            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // Only the date range is sent; no state filter exists in this variant.
                    CDataAddParam.AddParametro(ref lParametros, FechaIni, "@Fecha_ini", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lParametros, FechaFin, "@Fecha_fin", ParameterDirection.Input, DbType.String);
                }

                // A separate procedure from ExportarExpediente.
                ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.GET_VALIJAXFECHA, lParametros, this.BDbProvider, this.BConnectionString);

                // Same concatenation as ExportarExpediente: the first column of each row is joined
                // with no separator.
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    resp_txt = string.Join("", ds.Tables[0].AsEnumerable().Select(x => x[0].ToString()).ToArray());

            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }

                throw new Exception(mensaje);
            }
            return resp_txt;
        }

        public long[] ReservaExpedientesXEvento(int iEventoID, int registros, int flujoID, int expID, string usr, string ip)
        {
            // An empty array is the result whenever nothing is reserved.
            long[] iExpedientes = new long[0];

            // The arguments are reordered to match ReservaExpXEstadoYExpID, where the type id
            // precedes the count. Swapping them would reserve the wrong number of files.
            using (DataSet dtExpedientes = ReservaExpXEstadoYExpID(iEventoID, expID, registros, usr, ip))
            {
                if (dtExpedientes != null)
                {
                    // Only a result with at least one row allocates the id array.
                    if ((dtExpedientes.Tables.Count > 0) && (dtExpedientes.Tables[0].Rows.Count > 0))
                    {
                        iExpedientes = new long[dtExpedientes.Tables[0].Rows.Count];
                        for (int j = 0; j <= dtExpedientes.Tables[0].Rows.Count - 1; j++)
                        {
                            // Reads each row's first column as a 64-bit file id, in row order.
                            iExpedientes[j] = Convert.ToInt64(dtExpedientes.Tables[0].Rows[j][0]);
                        }
                    }
                }
            }
            return iExpedientes;
        }

        public int ObtieneEstadoInicial(int flujoID)
        {
            try
            {
                List<DbParameter> lParametros = new List<DbParameter>();
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    // The flow id is sent as "iFlujoID", as in the creation overloads.
                    CDataAddParam.AddParametro(ref lParametros, flujoID, "iFlujoID", ParameterDirection.Input, DbType.Int32);

                }
                DataSet ds;
                // Same Conexion routing as the eight-argument CreaExpediente, so a lookup and a
                // creation done in sequence can share one connection.
                if (Conexion == null)
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENE_ESTADO_INICIAL, lParametros, this.BDbProvider, this.BConnectionString);
                }
                else
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_OBTIENE_ESTADO_INICIAL, lParametros, Conexion, TimeoutComando);
                }

                // Null, no table and no rows all give the same configuration message. Unlike the
                // eight-argument CreaExpediente, several rows are not rejected: the first one is
                // returned.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    throw new Exception(String.Format("Error en la configuración del flujo [{0}] del tracking. No existe un estado inicial. Consulte a su administrador", flujoID));
                }

                lParametros.Clear();
                // The first cell of the first row is the initial state id; its value suits the
                // transaction overload of CreaExpediente.
                return Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            }
            catch (Exception ex)
            {
                // The configuration message thrown above is caught here and rethrown with the same
                // text.
                string mensaje = ex is SqlException ? BDMessage : String.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }
                throw new Exception(mensaje);
            }
        }

        public DataSet ReservaExpedientePorFechaVMC(int eventoId, int registros, int expedienteId, string usuario, string fechaInicial, string fechaFinal, string terminalIP, int grupo)
        {
            try
            {
                List<DbParameter> parameters = new List<DbParameter>();
                // Parameters are added per provider name, with a case for each.
                switch (this.BDbProvider)
                {
                    // For OracleClient, and for any provider in the default case, the list stays
                    // empty and the procedure is called without parameters.
                    case "System.Data.OracleClient":
                        break;
                    case "System.Data.SqlClient":
                        CDataAddParam.AddParametro(ref parameters, eventoId, "iEventoID", ParameterDirection.Input, DbType.Int32);
                        CDataAddParam.AddParametro(ref parameters, registros, "iRegistros", ParameterDirection.Input, DbType.Int32);
                        CDataAddParam.AddParametro(ref parameters, usuario, "SUsuario", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref parameters, terminalIP, "STerminalIP", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref parameters, fechaInicial, "fecIni", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref parameters, fechaFinal, "fecFin", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref parameters, grupo, "grupoadmin", ParameterDirection.Input, DbType.String);

                        // A zero expedienteId leaves "ExpTipoId" out, so one method covers both
                        // the filtered and the unfiltered reservation.
                        if (expedienteId != 0)
                        {
                            CDataAddParam.AddParametro(ref parameters, expedienteId, "ExpTipoId", ParameterDirection.Input, DbType.Int32);
                        }
                        break;
                    default:
                        break;
                }

                // Returns inside the try; the DataSet comes back unconverted, as in the other
                // reservation methods.
                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TK_RESERVAINSTANCIASXFECHAEVNT, parameters, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                string mensaje = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(mensaje, ex);
                if (!(ex is SqlException))
                {
                    mensaje += ex.Message;
                }
                // Rewrapped like every other data method: callers see BDMessage for SQL failures
                // and the original message otherwise.
                throw new Exception(mensaje);
            }
        }
    }
}
