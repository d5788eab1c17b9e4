/*
 * Reads the catalogue of file extensions from the CFG_GETEXTENSION procedure and turns each row
 * into a clsExtension. GetExtensiones calls the private ObtieneCatExtensiones, which runs only for
 * the System.Data.SqlClient provider. That method either goes through the connection string or
 * reuses a connection supplied to the constructor or through Conexion, together with
 * CommandTimeout. For any other provider both methods return null instead of an array.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Syvirix.DAL;


namespace Syvirix.WSImagenes
{


        /// <summary>
        /// The two constructors differ only in whether a DbConnection is kept; both also write the
        /// provider into CDataAccessLayer.
        /// </summary>
        public class CargaExtension
        {
            private const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";
            private ILog logger = LogManager.GetLogger("LoggerBusinessWsImagenes");
            /// <summary>
            /// When null, queries go through the connection string; when set, they go through this
            /// connection and CommandTimeout.
            /// </summary>
            private DbConnection conexion;

            public CargaExtension(string sDbProvider, string sConnectionString, DbConnection conexion)
            {
                BDbProvider = sDbProvider;
                CDataAccessLayer.DbProvider = BDbProvider;
                BConnectionString = sConnectionString;
                this.conexion = conexion;
            }

            public CargaExtension(string sDbProvider, string sConnectionString)
            {
                BDbProvider = sDbProvider;
                CDataAccessLayer.DbProvider = BDbProvider;
                BConnectionString = sConnectionString;
            }


            private String BDbProvider {get; set;}

            private String BConnectionString{get; set;}

            /// <summary>
            /// Connection Object(Default = null)
            /// </summary>
            public DbConnection Conexion
            {
                get { return this.conexion; }
                set { this.conexion = value; }
            }

            /// <summary>
            /// define el tiempo máximo que están autorizadas las operaciones ejecutadas en base de datos.
            /// </summary>
            public int CommandTimeout { get; set; }

            /// <summary>
            /// Executes a CFG_GetExtension
            /// </summary>
            /// <returns>Dataset</returns>
            private System.Data.DataSet ObtieneCatExtensiones()
            {

                List<DbParameter> lstParams = new List<DbParameter>();

                try
                {

                    // Only SQL Server is handled; every other provider returns null before any
                    // database call, and GetExtensiones passes that null on.
                    switch (BDbProvider)
                    {
                        case "System.Data.SqlClient":
                            break;
                        default:
                            return null;
                    }
                    DataSet ds = null;

                    // Conexion is read at call time, so a connection assigned after construction
                    // is used by the next call.
                    if (Conexion == null)
                    {
                        ds = CDataAccessLayer.ExecuteDataSet(BusinessWsImagenes.ResourceProcedure.CFG_GETEXTENSION, lstParams, BDbProvider, BConnectionString);
                    }
                    else {
                        // CommandTimeout stays 0 unless the caller sets it, and that 0 is passed
                        // on as is.
                        ds = CDataAccessLayer.ExecuteDataSet(BusinessWsImagenes.ResourceProcedure.CFG_GETEXTENSION, lstParams,Conexion, CommandTimeout);

                    }
                    return ds;

                }
                catch (Exception o)
                {
                    // Uses the same message rule as BusinessValija: a SqlException yields
                    // BDMessage, anything else yields its own text.
                    string message = o is SqlException ? BDMessage : string.Empty;
                    logger.Error(message, o);
                    if(!(o is SqlException))
                    message += o.Message;                    
                    throw new Exception(message);
                }
                finally 
                {
                    lstParams.Clear();
                }
            }

            /// <summary>
            /// convierte el catálogo de extensiones a estructura externa (arreglo).
            /// </summary>
            /// <returns>Devuelve las extensiones como un arreglo</returns>
            public clsExtension[] GetExtensiones()
            {
                try
                {

                    clsExtension[] ClsExtension = null;

                    int i = 0;

                    DataSet ds = ObtieneCatExtensiones();
                    // Another provider runs nothing: no extensions.
                    if (ds == null)
                        return null;

                    if (ds.Tables.Count > 0)
                    {
                        // The array is sized to the row count of the first table, so 3 rows give
                        // slots 0 to 2. If the data set has no tables, the array stays null.
                        Array.Resize(ref ClsExtension, ds.Tables[0].Rows.Count);
                    }

                    // Rows are read by the index i, which moves in step with the foreach loop. A
                    // null SizeMax comes from CFG_GETEXTENSION as 0.
                    foreach (DataRow rowDentroExpedientes in ds.Tables[0].Rows)
                    {
                        clsExtension Cls_Extension = new clsExtension();

                        // Convert.ToInt32 throws on a DBNull cell, so ExtID and SizeMax must hold
                        // values. A null Descripcion becomes an empty string, since
                        // Convert.ToString returns empty for DBNull.
                        Cls_Extension.ExtID = Convert.ToInt32(ds.Tables[0].Rows[i]["ExtID"]);

                        Cls_Extension.Descripcion = Convert.ToString(ds.Tables[0].Rows[i]["Descripcion"]);

                        Cls_Extension.Manejador = Convert.ToString((ds.Tables[0].Rows[i]["Manejador_asociado"] == System.DBNull.Value) ? string.Empty : ds.Tables[0].Rows[i]["Manejador_asociado"]);

                        Cls_Extension.Sizemax = Convert.ToInt32(ds.Tables[0].Rows[i]["SizeMax"]);

                        // Activo is never assigned, so every returned clsExtension has Activo
                        // false.
                        ClsExtension[i] = Cls_Extension;

                        i++;

                    }

                    return ClsExtension;

                }
                catch (Exception err)
                {
                    // The rethrow keeps the original stack trace. Errors already logged and
                    // wrapped by ObtieneCatExtensiones are logged a second time here.
                    logger.Error(err);
                    throw;
                }
            }

            
        }
    }
