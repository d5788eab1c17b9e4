/*
 * Writes and reads a project's extractor configuration through stored procedures: the project
 * record, its document types and each type's metadata fields. Each public method rethrows whatever
 * its private counterpart throws, and each private method opens its own connection from the
 * connection string given to the constructor. Writes run in one transaction per call, committed
 * after the last procedure and rolled back on failure. The exception is then logged and replaced
 * by a new Exception with a Spanish message. Statements run only when the provider string is
 * exactly System.Data.SqlClient; with any other string the writes return false and the read
 * returns a relation whose metadata list is empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Syvirix.DAL;
using BusinessWsImagenes;
using System.Data.SqlClient;
using log4net;

namespace Syvirix.WSImagenes {
    public class BussinesExtractor {
        #region variables
        /// <summary>
        /// Shown to callers in place of any SqlException's text, so database details reach only the
        /// log.
        /// </summary>
        private const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";
        /// <summary>
        /// Every private method logs the original exception here before replacing it, because the
        /// replacement carries no inner exception.
        /// </summary>
        private ILog logger = LogManager.GetLogger("LoggerBusinessWsImagenes");
        #endregion

        #region Propiedades
        /// <summary>
        /// Compared by exact, case-sensitive string to "System.Data.SqlClient" before any
        /// parameters are built.
        /// </summary>
        private string BDbProvider { get; set; }
        /// <summary>
        /// Assigned to each new connection and passed to ExecuteDataSet; no connection is kept
        /// between calls.
        /// </summary>
        private string BConnectionString { get; set; }
        #endregion

        #region Constructor 
        public BussinesExtractor(string sDbProvider, string sConnectionString) {
            this.BDbProvider = sDbProvider;
            // DbProvider is set on the CDataAccessLayer type itself, so constructing any instance
            // changes the value seen by every other user of that type in the process.
            CDataAccessLayer.DbProvider = this.BDbProvider;
            this.BConnectionString = sConnectionString;
        }
        #endregion

        #region Metodos Extractor
        /// <summary>
        /// The catch rethrows unchanged, so callers see the wrapped Exception built in SaveProyect.
        /// </summary>
        public bool InsertaProyectoExtractor(CFGProyectoMega p) {
            try {
                return SaveProyect(p);
            } catch (Exception) {
                throw;
            }
        }
        /// <summary>
        /// Inserta la relacion de (1 proyecto => N documentos)
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public bool InsertaRelacion(CFGRelacion r) {
            // True only after the document type and all of its metadata rows were committed
            // together.
            try {
                return InsertRelacion(r);
            } catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// True means the update procedure ran and its transaction committed.
        /// </summary>
        public bool ActualizaCFGProyecto(CFGProyectoMega p) {
            try {
                return ActualizaCFGProy(p);
            } catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// Runs only the metadata delete procedure, keyed by these three ids; see EliminarRelacion.
        /// </summary>
        public bool EliminaRelacion(int ProyectoID, int ExpID, int TipoDocID) {
            try {
                return EliminarRelacion(ProyectoID, ExpID, TipoDocID);
            } catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// Returns the stored document type and its metadata list in the same CFGRelacion shape
        /// that ActualizaRelacion takes.
        /// </summary>
        public CFGRelacion EditaTipoDocumento(int ProyectoID, int ExpID, int TipoDocID) {
            try {
                return EditTipoDocumento(ProyectoID, ExpID, TipoDocID);
            } catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// Same all-or-nothing rule as InsertaRelacion, but through the update procedures.
        /// </summary>
        public bool ActualizaRelacion(CFGRelacion r) {
            try {
                return Actualizarelacion(r);
            } catch (Exception) {
                throw;
            }
        }
        /// <summary>
        /// Guarda la configuracion del Proyecto
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private bool SaveProyect(CFGProyectoMega p) {
            // Stays false unless the provider check passes and the commit succeeds.
            bool res = false;
            // One parameter list is reused for every procedure call in the method and emptied in
            // the finally block.
            List<DbParameter> pap = new List<DbParameter>();
            try {
                // A fresh connection for each call; the using block disposes it even when the
                // catch rethrows.
                using (DbConnection con = CDataAccessLayer.dpf.CreateConnection()) {
                    con.ConnectionString = BConnectionString;
                    //abre la conexion
                    con.Open();
                    //comienza la Transaccion
                    DbTransaction trans = con.BeginTransaction();
                    // Open and BeginTransaction sit outside this try, so a failure there skips the
                    // rollback and goes straight to the outer catch.
                    try {
                        // With any other provider string no parameters are added, no procedure
                        // runs, and the method returns false without committing.
                        if (BDbProvider == "System.Data.SqlClient") {
                            //metodo para parametrizar datos
                            CDataAddParam.AddParametro(ref pap, p.ProyectoID, "ProyID", ParameterDirection.Input, DbType.Int16);
                            // The project id above is sent as ProyID, while ActualizaCFGProy sends
                            // it as ProyectoID; each name must match its own procedure's
                            // parameter. ProyID, ExpID, DispositivoID and EstadoID go as Int16,
                            // the rest as Int32 or Boolean.
                            CDataAddParam.AddParametro(ref pap, p.ExpID, "ExpID", ParameterDirection.Input, DbType.Int16);
                            CDataAddParam.AddParametro(ref pap, p.Digicenter, "Digicenter", ParameterDirection.Input, DbType.Int32);
                            CDataAddParam.AddParametro(ref pap, p.ProyIDMega, "ProyIDMega", ParameterDirection.Input, DbType.Int32);
                            CDataAddParam.AddParametro(ref pap, p.DispositivoID, "DispositivoID", ParameterDirection.Input, DbType.Int16);
                            CDataAddParam.AddParametro(ref pap, p.EstadoID, "EstadoID", ParameterDirection.Input, DbType.Int16);
                            CDataAddParam.AddParametro(ref pap, p.TipoLoteID, "TipoLoteID", ParameterDirection.Input, DbType.Int32);
                            CDataAddParam.AddParametro(ref pap, p.EntidadID, "EntidadID", ParameterDirection.Input, DbType.Int32);
                            CDataAddParam.AddParametro(ref pap, p.UsrID, "UsrID", ParameterDirection.Input, DbType.Int32);
                            CDataAddParam.AddParametro(ref pap, p.GenerarArchivo, "GenerarArchivo", ParameterDirection.Input, DbType.Boolean);

                            //Ejecuta el registro de el Proyecto
                            CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.TMG_INS_CFGPROYMEGA, pap, trans);

                            //cierra la transaccion
                            trans.Commit();
                            // Set only after Commit returns, so a failing commit leaves through
                            // the catch instead of returning true.
                            res = true;
                        }
                        // When the provider check failed, the transaction is neither committed nor
                        // rolled back here, and the using block disposes the connection with it
                        // still open.
                        return res;
                    } catch (Exception) {
                        //si esta abierta y hubo error hace el rollback
                        if (con.State == ConnectionState.Open) {
                            // Rollback is attempted only while the connection is still open; the
                            // original exception is rethrown either way.
                            trans.Rollback();
                        }
                        // Goes to the outer catch, which logs and wraps it.
                        throw;
                    } finally {
                        // Empties the reused list on every exit path, whether the method returned
                        // or threw.
                        pap.Clear();
                    }
                }
            } catch (Exception ex) {
                // Example: a SqlException becomes Exception(BDMessage) with no database text; an
                // InvalidCastException with message M becomes "Ocurrio un error en la insercion de
                // la configuracion del proyecto. M".
                string msgErr = ex is SqlException ? BDMessage : "Ocurrio un error en la insercion de la configuracion del proyecto. ";
                // Logged before the message is extended, so the log line holds the prefix and the
                // full original exception.
                logger.Error(msgErr, ex);
                if (!(ex is SqlException)) {
                    msgErr += ex.Message;
                }
                // The new exception has no inner exception; the stack trace and SQL details
                // survive only in the log.
                throw new Exception(msgErr);
            }
        }
        /// <summary>
        /// Inserta Relacion documento a proyecto
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        private bool InsertRelacion(CFGRelacion r) {
            bool res = false;
            // Cleared after each procedure call, so every call receives only its own parameters.
            List<DbParameter> pap = new List<DbParameter>();
            try {
                using (DbConnection con = CDataAccessLayer.dpf.CreateConnection()) {
                    con.ConnectionString = BConnectionString;
                    //abre la conexion
                    con.Open();
                    //comienza la Transaccion
                    DbTransaction trans = con.BeginTransaction();
                    // The document type insert and every metadata insert share trans, so a failure
                    // in any metadata row also undoes the document type row.
                    try {
                        if (BDbProvider == "System.Data.SqlClient") {
                            //metodo para parametrizar datos
                            CDataAddParam.AddParametro(ref pap, r.CFGTipoDocMega.ProyectoID, "ProyectoID", ParameterDirection.Input, DbType.Int16);
                            // Values come from r.CFGTipoDocMega; if it is null, the
                            // NullReferenceException is thrown inside this try and triggers the
                            // rollback.
                            CDataAddParam.AddParametro(ref pap, r.CFGTipoDocMega.ExpID, "ExpID", ParameterDirection.Input, DbType.Int16);
                            CDataAddParam.AddParametro(ref pap, r.CFGTipoDocMega.TipodocID, "TipodocID", ParameterDirection.Input, DbType.Int16);
                            CDataAddParam.AddParametro(ref pap, r.CFGTipoDocMega.TipoDocMega, "TipoDocMega", ParameterDirection.Input, DbType.Int32);
                            CDataAddParam.AddParametro(ref pap, r.CFGTipoDocMega.ValidarMetadato, "ValidarMetadato", ParameterDirection.Input, DbType.String);
                            CDataAddParam.AddParametro(ref pap, r.CFGTipoDocMega.V1, "V1", ParameterDirection.Input, DbType.Int32);
                            CDataAddParam.AddParametro(ref pap, r.CFGTipoDocMega.V2, "V2", ParameterDirection.Input, DbType.Int32);
                            //Ejecuta el registro de la relacion (1 proyecto => N documentos)
                            CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.TMG_INS_TIPODOCMEGA, pap, trans);
                            //limpia el parametro
                            pap.Clear();

                            //recorre los metadatos
                            foreach (var m in r.CFGMetadatos) {
                                // One call with four parameters per metadata entry, clearing the
                                // list after each. Example: three metadata entries give three
                                // calls of four parameters each, not one call of twelve. An empty
                                // CFGMetadatos commits only the document type row; a null one
                                // throws and rolls everything back.
                                CDataAddParam.AddParametro(ref pap, m.ExpID, "ExpID", ParameterDirection.Input, DbType.Int16);
                                CDataAddParam.AddParametro(ref pap, m.TipodocID, "TipodocID", ParameterDirection.Input, DbType.Int16);
                                // CampoID is sent under the name MetadatoID, the same pairing
                                // EditTipoDocumento uses when it maps the MetadatoID column back
                                // into CampoID.
                                CDataAddParam.AddParametro(ref pap, m.CampoID, "MetadatoID", ParameterDirection.Input, DbType.Int32);
                                CDataAddParam.AddParametro(ref pap, m.Exportable, "Exportable", ParameterDirection.Input, DbType.Boolean);
                                //Ejecuta el registro de los metadatos (1 Documento => N metadatos)
                                CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.TMG_INS_CFGEXPMETADATA, pap, trans);
                                pap.Clear();
                            }
                            //cierra la transaccion
                            trans.Commit();
                            // Reached only when every metadata insert succeeded and the commit
                            // returned.
                            res = true;
                        }
                        return res;
                    } catch (Exception) {
                        //si esta abierta y hubo error hace el rollback
                        if (con.State == ConnectionState.Open) {
                            trans.Rollback();
                        }
                        throw;
                    } finally {
                        pap.Clear();
                    }
                }
            } catch (Exception ex) {
                // Same wrapping as SaveProyect, with this method's own prefix for non-SQL
                // failures.
                string msgErr = ex is SqlException ? BDMessage : "Ocurrio un error durante la insercion de la relacion de documentos. ";
                logger.Error(msgErr, ex);
                if (!(ex is SqlException)) {
                    msgErr += ex.Message;
                }
                throw new Exception(msgErr);
            }
        }

        /// <summary>
        /// Same flow as SaveProyect, but through the update procedure; here res and the parameter
        /// list are declared inside the outer try.
        /// </summary>
        private bool ActualizaCFGProy(CFGProyectoMega p) {
            try {
                bool res = false;
                List<DbParameter> pap = new List<DbParameter>();
                using (DbConnection con = CDataAccessLayer.dpf.CreateConnection()) {
                    con.ConnectionString = BConnectionString;
                    //abre la conexion
                    con.Open();
                    //comienza la Transaccion
                    DbTransaction trans = con.BeginTransaction();
                    // As in SaveProyect, a failure in Open or BeginTransaction bypasses this catch
                    // and its rollback.
                    try {
                        if (BDbProvider == "System.Data.SqlClient") {
                            //metodo para parametrizar datos
                            CDataAddParam.AddParametro(ref pap, p.ProyectoID, "ProyectoID", ParameterDirection.Input, DbType.Int16);
                            // Unlike SaveProyect, the project id above is named ProyectoID, to
                            // match the update procedure.
                            CDataAddParam.AddParametro(ref pap, p.ExpID, "ExpID", ParameterDirection.Input, DbType.Int16);
                            CDataAddParam.AddParametro(ref pap, p.Digicenter, "Digicenter", ParameterDirection.Input, DbType.Int32);
                            CDataAddParam.AddParametro(ref pap, p.ProyIDMega, "ProyIDMega", ParameterDirection.Input, DbType.Int32);
                            CDataAddParam.AddParametro(ref pap, p.DispositivoID, "DispositivoID", ParameterDirection.Input, DbType.Int16);
                            CDataAddParam.AddParametro(ref pap, p.EstadoID, "EstadoID", ParameterDirection.Input, DbType.Int16);
                            CDataAddParam.AddParametro(ref pap, p.TipoLoteID, "TipoLoteID", ParameterDirection.Input, DbType.Int32);
                            CDataAddParam.AddParametro(ref pap, p.EntidadID, "EntidadID", ParameterDirection.Input, DbType.Int32);
                            CDataAddParam.AddParametro(ref pap, p.UsrID, "UsrID", ParameterDirection.Input, DbType.Int32);
                            CDataAddParam.AddParametro(ref pap, p.GenerarArchivo, "GenerarArchivo", ParameterDirection.Input, DbType.Boolean);
                            //Ejecuta la actualizacion de el Proyecto
                            CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.TMG_UP_CFG_PROYMEGA, pap, trans);
                            pap.Clear();
                            //cierra la transaccion
                            trans.Commit();
                            // Set only after the update and the commit both succeed.
                            res = true;
                        }
                        return res;
                    } catch (Exception) {
                        //si esta abierta y hubo error hace el rollback
                        if (con.State == ConnectionState.Open) {
                            trans.Rollback();
                        }
                        throw;
                    } finally {
                        pap.Clear();
                    }
                }
            } catch (Exception ex) {
                string msgErr = ex is SqlException ? BDMessage : "Ocurrio un errror durante la actualizacion del proyecto. ";
                logger.Error(msgErr, ex);
                if (!(ex is SqlException)) {
                    msgErr += ex.Message;
                }
                throw new Exception(msgErr);
            }
        }

        /// <summary>
        /// Runs one delete procedure inside a transaction for the given ProyectoID, ExpID and
        /// TipoDocID.
        /// </summary>
        private bool EliminarRelacion(int ProyectoID, int ExpID, int TipoDocID) {
            try {
                bool res = false;
                List<DbParameter> pap = new List<DbParameter>();
                using (DbConnection con = CDataAccessLayer.dpf.CreateConnection()) {
                    con.ConnectionString = BConnectionString;
                    //abre la conexion
                    con.Open();
                    //comienza la Transaccion
                    DbTransaction trans = con.BeginTransaction();
                    try {
                        if (BDbProvider == "System.Data.SqlClient") {
                            //metodo para parametrizar datos
                            CDataAddParam.AddParametro(ref pap, ProyectoID, "ProyectoID", ParameterDirection.Input, DbType.Int16);
                            CDataAddParam.AddParametro(ref pap, ExpID, "ExpID", ParameterDirection.Input, DbType.Int16);
                            // TipodocID goes as Int32 here, while InsertRelacion and
                            // Actualizarelacion send it as Int16.
                            CDataAddParam.AddParametro(ref pap, TipoDocID, "TipodocID", ParameterDirection.Input, DbType.Int32);

                            //Ejecuta el borrado de metadatos 
                            CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.TMG_DEL_CFG_EXPMETADATA, pap, trans);
                            pap.Clear();
                            //cierra la transaccion
                            trans.Commit();
                            // True means the procedure ran and committed; the row count from
                            // ExecuteNonQuery is not checked, so true does not say that any row
                            // matched.
                            res = true;
                        }
                        return res;
                    } catch (Exception) {
                        //si esta abierta y hubo error hace el rollback
                        if (con.State == ConnectionState.Open) {
                            trans.Rollback();
                        }
                        throw;
                    } finally {
                        pap.Clear();
                    }
                }
            } catch (Exception ex) {
                string msgErr = ex is SqlException ? BDMessage : "Ocurrio un errror durante la eliminacion del documento. ";
                logger.Error(msgErr, ex);
                if (!(ex is SqlException)) {
                    msgErr += ex.Message;
                }
                throw new Exception(msgErr);
            }
        }

        /// <summary>
        /// Builds the result in steps: t is attached to r before the metadata query, and meta is
        /// attached only after the try/catch.
        /// </summary>
        private CFGRelacion EditTipoDocumento(int ProyectoID, int ExpID, int TipoDocID) {
            CFGRelacion r = new CFGRelacion();
            CFGTipoDocMega t = new CFGTipoDocMega();
            // Starts empty, so a type with no metadata yields an empty list rather than null.
            List<CFGExpMetadata> meta = new List<CFGExpMetadata>();
            
            try {
                List<DbParameter> pap = new List<DbParameter>();
                // The connection is opened, but the queries below receive the provider and
                // connection string instead of con; no transaction is begun on this read-only
                // path.
                using (DbConnection con = CDataAccessLayer.dpf.CreateConnection()) {
                    con.ConnectionString = BConnectionString;
                    //abre la conexion
                    con.Open();
                    try {
                        if (BDbProvider == "System.Data.SqlClient") {
                            //parametros de la busqueda de documentos
                            CDataAddParam.AddParametro(ref pap, ProyectoID, "ProyectoID", ParameterDirection.Input, DbType.Int16);
                            CDataAddParam.AddParametro(ref pap, ExpID, "ExpID", ParameterDirection.Input, DbType.Int16);
                            CDataAddParam.AddParametro(ref pap, TipoDocID, "TipodocID", ParameterDirection.Input, DbType.Int32);

                            //obtiene en mane de documentos
                            DataSet ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TMG_GET_TIPODOCMEGA, pap, BDbProvider, BConnectionString);
                            // Only the first row of the first table is read. An empty result makes
                            // Rows[0] throw, and a DBNull column makes Convert throw; either
                            // reaches the wrapped error below.
                            t.ProyectoID = Convert.ToInt32(ds.Tables[0].Rows[0]["ProyectoID"]);
                            t.ExpID = Convert.ToInt32(ds.Tables[0].Rows[0]["ExpID"]);
                            t.TipodocID = Convert.ToInt32(ds.Tables[0].Rows[0]["TipodocID"]);
                            t.ValidarMetadato = Convert.ToBoolean(ds.Tables[0].Rows[0]["ValidarMetadato"]);
                            t.V1 = Convert.ToInt32(ds.Tables[0].Rows[0]["V1"]);
                            t.V2 = Convert.ToInt32(ds.Tables[0].Rows[0]["V2"]);
                            t.TipoDocMega = Convert.ToInt32(ds.Tables[0].Rows[0]["TipoDocMega"]);
                            //limpia el parametro
                            pap.Clear();
                            r.CFGTipoDocMega = t;
                            //parametros de la busqueda de los metadatos ligados al documento
                            CDataAddParam.AddParametro(ref pap, ExpID, "ExpID", ParameterDirection.Input, DbType.Int16);
                            CDataAddParam.AddParametro(ref pap, TipoDocID, "TipodocID", ParameterDirection.Input, DbType.Int32);
                            //obtiene los metadatos
                            ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.TMG_GET_EXPMETADATA, pap, BDbProvider, BConnectionString);
                            // With zero rows, meta stays empty.
                            if (ds.Tables[0].Rows.Count > 0) {
                                foreach (DataRow row in ds.Tables[0].Rows) {
                                    CFGExpMetadata m = new CFGExpMetadata();
                                    m.ExpID = Convert.ToInt32(row["ExpID"]);
                                    m.TipodocID = Convert.ToInt32(row["TipodocID"]);
                                    // The MetadatoID column fills CampoID, the same pairing
                                    // InsertRelacion uses when it writes.
                                    m.CampoID = Convert.ToInt32(row["MetadatoID"]);
                                    m.Exportable = Convert.ToBoolean(row["Exportable"]);
                                    // ToString turns a DBNull Descripcion into an empty string
                                    // instead of throwing.
                                    m.NombreCampo = row["Descripcion"].ToString();
                                    meta.Add(m);
                                }
                            }
                        }
                    } catch (Exception) {
                        //si esta abierta y hubo error relanza la excepcion
                        if (con.State == ConnectionState.Open) {
                            // The connection is open once Open has succeeded, so errors from the
                            // queries are rethrown to the outer catch.
                            throw;
                        }
                    } finally {
                        pap.Clear();
                    }
                    // Also reached for a provider other than SqlClient; then only the empty
                    // metadata list is set here.
                    r.CFGMetadatos = meta;
                    return r;
                }
            } catch (Exception ex) {
                // The prefix names a read failure; SqlExceptions still give only BDMessage.
                string msgErr = ex is SqlException ? BDMessage : "Ocurrio un errror durante la obtencion de los datos del documento. ";
                logger.Error(msgErr, ex);
                if (!(ex is SqlException)) {
                    msgErr += ex.Message;
                }
                throw new Exception(msgErr);
            }
        }
        /// <summary>
        /// Actualiza Relacion documento a proyecto
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        private bool Actualizarelacion(CFGRelacion r) {
            // Mirrors InsertRelacion with update procedures: one type update, then one metadata
            // update per entry, all under one transaction.
            bool res = false;
            List<DbParameter> pap = new List<DbParameter>();
            try {
                using (DbConnection con = CDataAccessLayer.dpf.CreateConnection()) {
                    con.ConnectionString = BConnectionString;
                    //abre la conexion
                    con.Open();
                    //comienza la Transaccion
                    DbTransaction trans = con.BeginTransaction();
                    try {
                        if (BDbProvider == "System.Data.SqlClient") {
                            //metodo para parametrizar datos
                            CDataAddParam.AddParametro(ref pap, r.CFGTipoDocMega.ProyectoID, "ProyectoID", ParameterDirection.Input, DbType.Int16);
                            CDataAddParam.AddParametro(ref pap, r.CFGTipoDocMega.ExpID, "ExpID", ParameterDirection.Input, DbType.Int16);
                            CDataAddParam.AddParametro(ref pap, r.CFGTipoDocMega.TipodocID, "TipodocID", ParameterDirection.Input, DbType.Int16);
                            CDataAddParam.AddParametro(ref pap, r.CFGTipoDocMega.TipoDocMega, "TipoDocMega", ParameterDirection.Input, DbType.Int32);
                            CDataAddParam.AddParametro(ref pap, r.CFGTipoDocMega.ValidarMetadato, "ValidarMetadato", ParameterDirection.Input, DbType.String);
                            CDataAddParam.AddParametro(ref pap, r.CFGTipoDocMega.V1, "V1", ParameterDirection.Input, DbType.Int32);
                            CDataAddParam.AddParametro(ref pap, r.CFGTipoDocMega.V2, "V2", ParameterDirection.Input, DbType.Int32);
                            //Ejecuta la actualizacion de la relacion (1 proyecto => N documentos)
                            CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.TMG_UP_TIPO_DOCMEGA, pap, trans);
                            //limpia el parametro
                            pap.Clear();

                            //recorre los metadatos
                            foreach (var m in r.CFGMetadatos) {
                                // Only the metadata present in r.CFGMetadatos are sent, one update
                                // call per entry, with the list cleared between calls.
                                CDataAddParam.AddParametro(ref pap, m.ExpID, "ExpID", ParameterDirection.Input, DbType.Int16);
                                CDataAddParam.AddParametro(ref pap, m.TipodocID, "TipodocID", ParameterDirection.Input, DbType.Int16);
                                CDataAddParam.AddParametro(ref pap, m.CampoID, "MetadatoID", ParameterDirection.Input, DbType.Int32);
                                CDataAddParam.AddParametro(ref pap, m.Exportable, "Exportable", ParameterDirection.Input, DbType.Boolean);
                                //Ejecuta la actualizacion de los metadatos (1 Documento => N metadatos)
                                CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.TMG_UP_METADATA, pap, trans);
                                pap.Clear();
                            }
                            //cierra la transaccion
                            trans.Commit();
                            // Set only after every update and the commit succeed.
                            res = true;
                        }
                        return res;
                    } catch (Exception) {
                        //si esta abierta y hubo error hace el rollback
                        if (con.State == ConnectionState.Open) {
                            trans.Rollback();
                        }
                        throw;
                    } finally {
                        pap.Clear();
                    }
                }
            } catch (Exception ex) {
                // Same wrapping as the other writes, with this method's own prefix for non-SQL
                // failures.
                string msgErr = ex is SqlException ? BDMessage : "Ocurrio un error durante la insercion de la relacion de documentos. ";
                logger.Error(msgErr, ex);
                if (!(ex is SqlException)) {
                    msgErr += ex.Message;
                }
                throw new Exception(msgErr);
            }
        }
        #endregion
    }
}
