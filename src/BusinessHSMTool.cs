/*
 * Resolves storage paths for lots and documents, and builds two report data sets: the historical
 * query and the FL request status. Both come from stored procedures run through CDataAccessLayer.
 * Each public method calls private query helpers, which add parameters only for the SqlClient
 * provider, run a procedure named in ResourceProcedure, and log any failure before wrapping it in
 * a plain Exception. The path methods pick a layout from a Version value; versions 2 and 3
 * zero-pad the DocID to the length of a mask read through BusinessHSM. The report methods swap
 * DocIDs for their parent from BusinessVisor before joining or numbering rows.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using Syvirix.DAL;
using System.Data.SqlClient;
using System.Data;
using System.IO;

///Importar la página de recursos, que invoca el HSM.
using BusinessWsImagenes;
using log4net;

namespace Syvirix.WSImagenes
{
    /// <summary>
    /// Comentarios generales
    /// </summary>
    public class BusinessHSMTool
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
        public BusinessHSMTool(string sDbProvider, string sConnectionString)
        {
            // The provider is written to a static member of CDataAccessLayer, so it is shared by
            // every object that sets it, and the last constructor to run decides its value.
            BDbProvider = sDbProvider;
            CDataAccessLayer.DbProvider = this.BDbProvider;
            BConnectionString = sConnectionString;
        }

        #endregion

        #region **_obtiene la ruta del lote_**

        /// <summary>
        /// Obtiene la ruta del lote
        /// </summary>
        /// <param name="ProyectoID">produccion.ProyectoID</param>
        /// <param name="LoteID">produccion.LoteID</param>
        /// <returns>Dataset</returns>
        private DataSet GetRutaLote(int ProyectoID, string LoteID)
        {
            // Lista de parametros.
            List<DbParameter> lstParam = new List<DbParameter>();

            try
            {
                // With any provider other than System.Data.SqlClient, no parameters are added and
                // the procedure still runs with an empty list.
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParam, LoteID, "LoteID", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParam, ProyectoID, "ProyectoID", ParameterDirection.Input, DbType.Int32);
                }

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_GETRUTALOTE, lstParam, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                // A SqlException is replaced by the generic BDMessage, so the caller never sees
                // database details; any other exception's own message is appended to an empty
                // prefix. Only the message goes into the new Exception, and the original type and
                // stack survive only in the log.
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
                // Runs on both the return path and the throw path.
                lstParam.Clear();
            }
        }

        /// <summary>
        /// Obtiene la ruta del lote
        /// </summary>
        /// <param name="ProyectoID">produccion.ProyectoID</param>
        /// <param name="LoteID">produccion.LoteID</param>
        /// <returns>String</returns>
        public string HSM_GetRutaLotePackage(int ProyectoID, string LoteID)
        {
            string RutaLote = string.Empty;
            DataSet DSRutaLote;
            // Set only for versions 1 to 3; it stays false for any other Version, so the final
            // check throws.
            bool BVersion = false;
            try
            {
                DSRutaLote = this.GetRutaLote(ProyectoID, LoteID);
                // No table or no row is treated as an unknown lot and throws the error in the else
                // branch.
                if (DSRutaLote.Tables.Count > 0 && DSRutaLote.Tables[0].Rows.Count > 0)
                {
                    // ToString on a DBNull column gives an empty string, so a null field fails
                    // this check as well as a blank one. All four fields must be present whatever
                    // the version.
                    if (string.IsNullOrEmpty(DSRutaLote.Tables[0].Rows[0]["RutaFis"].ToString().Trim()) ||
                        string.IsNullOrEmpty(DSRutaLote.Tables[0].Rows[0]["ProyectoID"].ToString().Trim()) ||
                        string.IsNullOrEmpty(DSRutaLote.Tables[0].Rows[0]["LoteID"].ToString().Trim()) ||
                        string.IsNullOrEmpty(DSRutaLote.Tables[0].Rows[0]["ruta"].ToString().Trim()))
                    {
                        throw new Exception("Error al obtener los datos de la ruta del lote. Comuniquese con el administrador[" + ProyectoID.ToString() + "|" + LoteID);
                    }

                    // Only the first row is read; any further rows returned by the procedure are
                    // ignored.
                    switch (Convert.ToInt16(DSRutaLote.Tables[0].Rows[0]["Version"]))
                    {
                        case 1:
                            // For version 1, a ruta equal to exactly "Package" is rejected; the
                            // comparison is case-sensitive and untrimmed.
                            if (DSRutaLote.Tables[0].Rows[0]["ruta"].ToString() == "Package" || string.IsNullOrEmpty(DSRutaLote.Tables[0].Rows[0]["ruta"].ToString().Trim()))
                            {
                                throw new Exception("Error al obtner la ruta del lote (incongruencia con la Version No.1");
                            }
                            // IndexOf < 0 rejects a RutaFis with no backslash; one that starts
                            // with a backslash, a UNC path such as \\server\share, passes.
                            if (DSRutaLote.Tables[0].Rows[0]["RutaFis"].ToString().IndexOf("\\") < 0)
                            {
                                throw new Exception("La ruta no esta configurada para el Lote ver.1. Comuniquese con el administrador");
                            }

                            BVersion = true;
                            // The file path is combined and then cut back to its directory.
                            // RutaFis "D:\Img" and ruta "L01\paquete.zip" give "D:\Img\L01". If
                            // ruta is rooted, Path.Combine returns ruta alone and RutaFis is
                            // dropped.
                            RutaLote = Path.GetDirectoryName(System.IO.Path.Combine(DSRutaLote.Tables[0].Rows[0]["RutaFis"].ToString(), DSRutaLote.Tables[0].Rows[0]["ruta"].ToString()));
                            break;
                        case 2:
                            BVersion = true;
                            // Versions 2 and 3 build the same path, RutaFis\ProyectoID\LoteID. For
                            // example, "E:\Lotes", 12 and "A0001" give "E:\Lotes\12\A0001".
                            RutaLote = Path.Combine(DSRutaLote.Tables[0].Rows[0]["RutaFis"].ToString(), (DSRutaLote.Tables[0].Rows[0]["ProyectoID"]).ToString() + "\\" + DSRutaLote.Tables[0].Rows[0]["LoteID"].ToString());
                            break;
                        case 3:
                            BVersion = true;
                            RutaLote = Path.Combine(DSRutaLote.Tables[0].Rows[0]["RutaFis"].ToString(), (DSRutaLote.Tables[0].Rows[0]["ProyectoID"]).ToString() + "\\" + DSRutaLote.Tables[0].Rows[0]["LoteID"].ToString());
                            break;
                        default:
                            BVersion = false;
                            break;
                    }
                }
                else
                {
                    throw new Exception("Error al Obtener la informacion del Lote");
                }

                // Both the version flag and a non-empty path are required; any other outcome
                // throws the generic lot-path message.
                if (BVersion && !string.IsNullOrEmpty(RutaLote))
                {
                    return RutaLote;
                }
                else
                {
                    throw new Exception("Error al Obtener la ruta del Lote. Comuniquese con el administrador.");
                }
            }
            catch (Exception ex)
            {
                // Logs and rethrows unchanged, so the specific messages thrown above reach the
                // caller as they are.
                logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Obtienen la ruta del archivo
        /// </summary>
        /// <param name="DocID">produccion.DocID</param>
        /// <returns>String</returns>
        public string HSM_GetRutaArchivo(int version, long DocID, string Dispositivo_CDID, string ruta, string Proyectoid, string LoteID, int versionRemplazo)
        {
            // Stays empty for a version outside 1 to 3, and in that case the method returns an
            // empty string instead of throwing.
            string RutaArchivo = string.Empty;
            try
            {
                switch (version)
                {
                    case 1:
                        // Version 1 expects ruta to be relative to the device root, because a
                        // rooted ruta would make Path.Combine discard Dispositivo_CDID.
                        if (!System.IO.Path.IsPathRooted(ruta.Trim()))
                        {
                            RutaArchivo = Path.Combine(Dispositivo_CDID.Trim(), ruta.Trim());
                        }
                        else
                        {
                            // No exception is thrown here; this bracketed message text is returned
                            // in place of a path, so callers must tell it apart from a real path.
                            RutaArchivo = "{Error en la localización del documento. Favor de comunicarse con el Administrador.Detalles:[Ruta:" + ruta.Trim() + "|CDID:" + Dispositivo_CDID.Trim() + ".}";
                        }
                        break;
                    case 2:
                        // A new BusinessHSM is built on each call from this object's provider and
                        // connection string.
                        BusinessHSM bHsm = new BusinessHSM(this.BDbProvider, this.BConnectionString);
                        string mask = bHsm.GetMascara("LoteCFG");
                        // Only the mask's length is used: the DocID is left-padded with zeros to
                        // that many characters. DocID 4521 with an 8-character mask gives
                        // "00004521", and Ruta becomes "Proyectoid\LoteID\00004521". A DocID
                        // longer than the mask is left unpadded.
                        string Ruta = string.Format("{0}\\{1}\\{2}", Proyectoid, LoteID, DocID.ToString().PadLeft(mask.Length, '0'));
                        RutaArchivo = Path.Combine(Dispositivo_CDID.Trim(), Ruta);
                        break;
                    case 3:
                        BusinessHSM _bHsm = new BusinessHSM(this.BDbProvider, this.BConnectionString);
                        // Version 3 reads the mask from the DocIDCFG entry instead of LoteCFG; the
                        // padding works the same way.
                        mask = _bHsm.GetMascara("DocIDCFG");
                        string _Ruta = string.Format("{0}\\{1}\\{2}", Proyectoid, LoteID, DocID.ToString().PadLeft(mask.Length, '0'));
                        // A positive versionRemplazo is appended after a dot, so "...\00004521"
                        // with 2 becomes "...\00004521.2". Zero or a negative value adds nothing.
                        if (versionRemplazo > 0)
                        {
                            _Ruta = string.Format("{0}.{1}", _Ruta, versionRemplazo);
                        }
                        RutaArchivo = Path.Combine(Dispositivo_CDID.Trim(), _Ruta);
                        break;
                }

                return RutaArchivo;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }
        #endregion

        #region **_Obtiene la misma informacion que el visor de hsm (Consulta historica)_**
        
        /// <summary>
        /// ConsultaHistorica
        /// </summary>
        /// <param name="Fechaini">Fecha inicial</param>
        /// <param name="FechaFin">Fecha Final</param>
        /// <returns>Dataset</returns>
        public DataSet ConsultaHistorica(string Fechaini, string FechaFin)
        {
            try
            {
                DataSet ds = this.Hist_GetRegHistoricosFL(Fechaini, FechaFin);
                // A null result or an empty first table is returned as it is, and none of the
                // later steps run.
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    return ds;
                }

                //Apartir de aqui agregar la funcionalidad de localizar el docid padre y sustituir el docid detalle.
                ds = this.Hist_ValidarDocidPadres(ds);

                //Obtenga los tiposdocumentos unicos de la solicitud.
                DataTable dtTipoDocumentos = new DataTable();
                // The distinct TipoDocumento values are taken after the parent substitution, so
                // they are the parents' types. One field query then runs per distinct type.
                dtTipoDocumentos = ds.Tables[0].DefaultView.ToTable(true, new string[] { "TipoDocumento" });


                //Almancener los campos de cada uno de los documentos.
                DataSet dtCampos = new DataSet();
                // This counter gives each field table a unique name, because DataSet.Tables.Add
                // rejects a second table whose name is already in the set.
                int TablaNum = 0;
                //Recorre los tipos documentos que exista en la solicitud
                foreach (DataRow dr in dtTipoDocumentos.Rows)
                {
                    string _DocidS = string.Empty;
                    //Concatena los docid de la solicitud.
                    foreach (DataRow DocidRow in ds.Tables[0].Rows)
                    {
                        // The list is built from every row, not only the rows of the current type,
                        // so each type gets the same string. With DocIDs 10 and 20 it is "|10|20",
                        // with a leading separator.
                        _DocidS = _DocidS + "|" + DocidRow["DocID"].ToString();
                    }

                    TablaNum++;
                    DataTable _dtIndZ = new DataTable();

                    // Only the second table of the procedure's result is used. Copy gives a table
                    // that belongs to no DataSet, so it can be added to dtCampos.
                    _dtIndZ = this.Hist_ObtieneCamposXTipodoc(Convert.ToInt32(dr["TipoDocumento"]), _DocidS).Tables[1].Copy();
                    _dtIndZ.TableName = "TablaNum" + TablaNum.ToString();
                    dtCampos.Tables.Add(_dtIndZ);
                }


                //Joinean la tabla general de docid con los campos para enviarlo al reporting.
                System.Data.DataTable dtFinal;
                dtFinal = new System.Data.DataTable();
                // The field tables of every type are merged into the first, so documents of all
                // types find their match.
                for (int t = 1; t < dtCampos.Tables.Count; t++)
                    dtCampos.Tables[0].Merge(dtCampos.Tables[t]);
                // Rows of ds.Tables[0] whose DocID has no match in the merged field table are left
                // out of the result.
                dtFinal = this.JoinTablas(ds.Tables[0], dtCampos.Tables[0]);


                DataSet dsReturn = new DataSet();
                // The returned set holds a single table, the joined one named Resultado.
                dsReturn.Tables.Add(dtFinal);
                return dsReturn;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }


        /// <summary>
        /// Obtener registros consulta historica.
        /// </summary>
        /// <param name="Fechaini">inicio</param>
        /// <param name="FechaFin">termino</param>
        /// <returns>System.Data.</returns>
        private DataSet Hist_GetRegHistoricosFL(string Fechaini, string FechaFin)
        {
            // Lista de parametros.
            List<DbParameter> lstParam = new List<DbParameter>();

            try
            {
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParam, Fechaini, "Fechaini", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParam, FechaFin, "FechaFin", ParameterDirection.Input, DbType.String);
                }

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_HISTCONSULTASFLFECHAS, lstParam, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                // Same wrapping as in GetRutaLote: BDMessage for a SqlException, the exception's
                // own message otherwise.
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

        /// <summary>
        /// Valida el Docid, que no sea detalle. Si es detalle, obtiene el padre.).
        /// </summary>
        /// <param name="ds">Dataset</param>
        /// <returns>Dataset</returns>
        private DataSet Hist_ValidarDocidPadres(DataSet ds)
        {
            try
            {
                BusinessVisor bv = new BusinessVisor(this.BDbProvider, this.BConnectionString);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Only rows with EsPadre 0 are looked up. The parent's DocID and type
                    // overwrite the row in place, and setting EsPadre to 1 marks the row as a
                    // parent from then on.
                    if (Convert.ToInt32(dr["EsPadre"]) == 0) //Se debe de buscar el papa.
                    {
                        dr.BeginEdit();
                        // Reads the first row of the lookup's first table, so the lookup must
                        // return a row for each detail DocID or the indexing throws.
                        DataSet dsPapa = bv.Get_HSM_DocidPadreExp(Convert.ToInt64(dr["DocID"]));
                        dr["DocID"] = dsPapa.Tables[0].Rows[0]["DocidPadre"];
                        dr["TipoDocumento"] = dsPapa.Tables[0].Rows[0]["TipoDoc"];
                        dr["EsPadre"] = 1; //Declara que ya es el docid padre que hace representacion del exp.
                        dr.EndEdit();
                    }
                }

                // The same DataSet object that came in is modified and returned.
                return ds;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }


        /// <summary>
        /// Obtiene los campos de cada documento de un Lote. (Consulta Historica)
        /// </summary>
        /// <param name="TipoDoc">Docs.TipoDoc</param>
        /// <param name="Docid">Docs.Docid</param>
        /// <returns>Dataset</returns>
        private DataSet Hist_ObtieneCamposXTipodoc(int TipoDoc, string Docid)
        {
            // Lista de parametros.
            List<DbParameter> lstParam = new List<DbParameter>();

            try
            {
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParam, TipoDoc, "TipoDoc", ParameterDirection.Input, DbType.Int32);
                    // Docid carries the pipe-separated list built in ConsultaHistorica, not a
                    // single number.
                    CDataAddParam.AddParametro(ref lstParam, Docid, "Docid", ParameterDirection.Input, DbType.String);
                }

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_HISTCONSULTASFLTIPODOC, lstParam, this.BDbProvider, this.BConnectionString);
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

        /// <summary>
        /// Consolida la tabla dtGeneral y la tabla dtCampos.
        /// </summary>
        /// <param name="dtGeneral">Tabla 1.</param>
        /// <param name="dtCampos">Tabla 2.</param>
        /// <returns>Data table.</returns>
        private DataTable JoinTablas(DataTable dtGeneral, DataTable dtCampos)
        {
            DataTable dtResultado = new DataTable("Resultado");
            // The result has a fixed set of nine columns; Folio is the only value taken from
            // dtCampos, and its other columns are not carried over.
            DataColumn dtColumna = new DataColumn("Num", System.Type.GetType("System.Int64"));
            DataColumn dtColumna1 = new DataColumn("DocID", System.Type.GetType("System.Int64"));
            DataColumn dtColumna2 = new DataColumn("Folio", System.Type.GetType("System.String")); //Folio del expediente
            DataColumn dtColumna3 = new DataColumn("FechaIngresoHist", System.Type.GetType("System.String"));
            DataColumn dtColumna4 = new DataColumn("NombreArea", System.Type.GetType("System.String"));
            DataColumn dtColumna5 = new DataColumn("NombreUsuario", System.Type.GetType("System.String"));
            DataColumn dtColumna6 = new DataColumn("NumSolicitudFL", System.Type.GetType("System.Int32"));
            DataColumn dtColumna7 = new DataColumn("EstatusActualSolicitudFL", System.Type.GetType("System.String"));
            DataColumn dtColumna8 = new DataColumn("Observacion", System.Type.GetType("System.String"));


            dtResultado.Columns.Add(dtColumna);
            dtResultado.Columns.Add(dtColumna1);
            dtResultado.Columns.Add(dtColumna2);
            dtResultado.Columns.Add(dtColumna3);
            dtResultado.Columns.Add(dtColumna4);
            dtResultado.Columns.Add(dtColumna5);
            dtResultado.Columns.Add(dtColumna6);
            dtResultado.Columns.Add(dtColumna7);
            dtResultado.Columns.Add(dtColumna8);

            try
            {
                int numItemDet = 0;
                // Each general row is compared with the field rows in order, and the break keeps
                // only the first match, so one general row yields at most one result row. Num
                // counts matched rows only: general DocIDs 5, 7 and 9, with field rows for 5 and
                // 9, give Num 1 and 2, and 7 is dropped.
                foreach (DataRow drDocs in dtGeneral.Rows)
                {
                    foreach (DataRow drFolio in dtCampos.Rows)
                    {
                        if (Convert.ToInt64(drDocs["DocID"]) == Convert.ToInt64(drFolio["DocID"]))
                        {
                            numItemDet++;
                            DataRow drNewRow = dtResultado.NewRow();
                            drNewRow["Num"] = numItemDet;
                            drNewRow["DocID"] = Convert.ToInt64(drDocs["DocID"]);
                            drNewRow["Folio"] = drFolio["Folio"].ToString();
                            drNewRow["FechaIngresoHist"] = drDocs["FechaIngresoHist"].ToString();
                            drNewRow["NombreArea"] = drDocs["NombreArea"].ToString();
                            drNewRow["NombreUsuario"] = drDocs["NombreUsuario"].ToString();
                            // The Int32 column converts the string when the value is stored.
                            drNewRow["NumSolicitudFL"] = drDocs["NumSolicitudFL"].ToString();
                            drNewRow["EstatusActualSolicitudFL"] = drDocs["EstatusActualSolicitudFL"].ToString();
                            drNewRow["Observacion"] = drDocs["Observacion"].ToString();
                            dtResultado.Rows.Add(drNewRow);
                            break;
                        }

                    }

                }
                return dtResultado;
            }
            catch (Exception ob)
            {
                logger.Error(ob);
                throw;
            }

        }
        #endregion

        #region **_Obtiene la misma informacion que el visor de hsm (Estatus de solicitudes FL)_**

        /// <summary>
        /// Obtiene el estatus de las solicitudes FL.
        /// </summary>
        /// <param name="Fechaini">Fecha inicio</param>
        /// <param name="FechaFin">Fecha fin</param>
        /// <param name="UserID">hsm.Usuario</param>
        /// <param name="EstatusSFL">hsm.solicitudfl.estatus</param>
        /// <returns>Dataset</returns>
        public DataSet EstatusSolicitudFL(string Fechaini, string FechaFin, int UserID, string EstatusSFL)
        {
            DataSet ds = null;
            try
            {
                ds = this.GetRegSolicitudFL(Fechaini, FechaFin, UserID, EstatusSFL);
                // As in ConsultaHistorica, null or an empty first table comes back unchanged,
                // before any columns are added.
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    return ds;
                }
                // Unlike the historical query, no join is done here; every row is rewritten to its
                // parent and numbered.
                ds = this.ValidarDocidPadresyObtenCampos(ds);

                return ds;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Obtener los registros
        /// </summary>
        /// <param name="Fechaini">Fecha inicio</param>
        /// <param name="FechaFin">Fecha fin</param>
        /// <param name="UserID">hsm.Usuario</param>
        /// <param name="EstatusSFL">hsm.solicitudfl.estatus</param>
        /// <returns>Dataset</returns>
        private DataSet GetRegSolicitudFL(string Fechaini, string FechaFin, int UserID, string EstatusSFL)
        {
            // Lista de parametros.
            List<DbParameter> lstParam = new List<DbParameter>();

            try
            {
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParam, Fechaini, "Fechaini", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParam, FechaFin, "FechaFin", ParameterDirection.Input, DbType.String);
                    CDataAddParam.AddParametro(ref lstParam, UserID, "UserID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParam, EstatusSFL, "EstatusSFL", ParameterDirection.Input, DbType.String);
                }

                // Same SqlClient-only parameters and exception wrapping as the other query
                // helpers.
                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.NOSEUSA_HSM_CONSULTASESTATUSFL, lstParam, this.BDbProvider, this.BConnectionString);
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

        /// <summary>
        /// Valida el Docid, que no sea detalle. Si es detalle, obtiene el padre.).
        /// </summary>
        /// <param name="ds">Dataset</param>
        /// <returns>Dataset</returns>
        private DataSet ValidarDocidPadresyObtenCampos(DataSet ds)
        {
            try
            {
                // Adding these columns throws if the procedure's result already has a column named
                // TipoDocumento or Num, so that result must not contain them.
                ds.Tables[0].Columns.Add("TipoDocumento", System.Type.GetType("System.Int64"));
                ds.Tables[0].Columns.Add("Num", System.Type.GetType("System.Int64"));

                BusinessVisor bv = new BusinessVisor(this.BDbProvider, this.BConnectionString);
                int NumItem = 0;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    NumItem++;
                    dr.BeginEdit();
                    // Every row is looked up, whether or not it is already a parent, and the
                    // lookup's first table must have a first row.
                    DataSet dsPapa = bv.Get_HSM_DocidPadreExp(Convert.ToInt64(dr["DocID"]));
                    // "docid" reaches the DocID column because, when no exact match exists,
                    // DataRow column lookup matches names without regard to case.
                    dr["docid"] = dsPapa.Tables[0].Rows[0]["DocidPadre"];
                    dr["TipoDocumento"] = dsPapa.Tables[0].Rows[0]["TipoDoc"];
                    // Num is the row's 1-based position in the table's row order.
                    dr["Num"] = NumItem;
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
        #endregion
    }
}
