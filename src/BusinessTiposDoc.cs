/*
 * Builds the document types of one project, each with its fields, from the two tables returned by
 * BusinessVisor.TiposDocumento(). Table 0 holds the types and table 1 holds the fields. A field
 * belongs to a type when column 18 of the field row and column 24 of the type row give the same
 * string. Both constructors set the static data-layer provider exactly as BusinessSolFL does.
 */
using Syvirix.DAL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;


namespace Syvirix.WSImagenes
{
    public class BusinessTiposDoc
    {
        #region Members

        private const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";
        /// <summary>
        /// Set only by the three-argument constructor or the Conexion property.
        /// </summary>
        private DbConnection conexion;
        private log4net.ILog logger = log4net.LogManager.GetLogger("LoggerBusinessWsImagenes");

        #endregion

        #region Constructors

        /// <summary>
        /// Same as the two-argument constructor, but it also keeps the supplied connection.
        /// </summary>
        public BusinessTiposDoc(
                        string sDbProvider,
                        string sConnectionString,
                        DbConnection conexion
                    )
        {
            
            BDbProvider = sDbProvider;
            CDataAccessLayer.DbProvider = BDbProvider;
            BConnectionString = sConnectionString;

            this.conexion = conexion;
        }

        public BusinessTiposDoc(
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

        public int TimeoutComando { get; set; }

        public DbConnection Conexion
        {
            get { return conexion; }
            set { conexion = value; }
        }

        private string BDbProvider { get; set; }
        private string BConnectionString { get; set; }
        #endregion

        /// <summary>
        /// Obtiene una lista con los tipos de documentos definidos por el cliente
        /// </summary>
        public TiposDocumento[] TiposDocumento(int ProyID)
        {
            try
            {
                TiposDocumento[] result = null;

                DataSet ds = new DataSet();

                // The visor is built from this instance's provider and connection string and
                // returns types for every project, so the filter that follows is needed. Select
                // returns a separate array, so removing rows while looping over it does not
                // disturb the loop.
                BusinessVisor oBVisor = new BusinessVisor(BDbProvider,
                                                    BConnectionString);

                ds = oBVisor.TiposDocumento();
                // Only the types of the requested project (column 0, its ExpID) are kept.
                foreach (DataRow drOtro in ds.Tables[0].Select(ds.Tables[0].Columns[0].ColumnName + " <> " + ProyID.ToString()))
                    ds.Tables[0].Rows.Remove(drOtro);

                // k always equals i, because every remaining type row produces exactly one entry.
                int i = 0;
                int x = 0;
                int k = 0;
                int j = 0;

                // Sized after the filter, so it holds one slot per type of ProyID.
                result = new TiposDocumento[ds.Tables[0].Rows.Count];

                for (i = 0; i <= ds.Tables[0].Rows.Count - 1; i++)
                {
                    result[k] = new TiposDocumento();

                    // Columns are read by position. Nulls become 0 or the empty string for the ID,
                    // description and table name, but Convert.ToBoolean and Convert.ToInt32 throw
                    // on a DBNull in columns 5, 6, 2, 20 and 7.
                    result[k].TipoDocID = Convert.ToInt32((ds.Tables[0].Rows[i][1]) == DBNull.Value ? 0 : ds.Tables[0].Rows[i][1]);
                    result[k].Descripcion = Convert.ToString(ds.Tables[0].Rows[i][4] == DBNull.Value ? string.Empty : ds.Tables[0].Rows[i][4]);
                    result[k].Tabla = Convert.ToString(ds.Tables[0].Rows[i][24] == DBNull.Value ? string.Empty : ds.Tables[0].Rows[i][24]);
                    result[k].Obligatorio = Convert.ToBoolean(ds.Tables[0].Rows[i][5]);
                    result[k].OrdenDigital = Convert.ToInt32(ds.Tables[0].Rows[i][6]);
                    result[k].TipoDocPID = Convert.ToInt32(ds.Tables[0].Rows[i][2]);
                    result[k].Separador = Convert.ToBoolean(ds.Tables[0].Rows[i][20]);
                    result[k].Activo = Convert.ToBoolean(ds.Tables[0].Rows[i][7]);
                    
                    List<CamposDocumento> lstCamposDocumento = new List<CamposDocumento>();
                    x = 0;
                    // Every field row is checked for every type, so the cost grows with types
                    // times fields. A type whose column 24 is null compares as the empty string.
                    for (x = 0; x <= ds.Tables[1].Rows.Count - 1; x++)
                    {
                        if (ds.Tables[1].Rows[x][18].ToString() == ds.Tables[0].Rows[i][24].ToString())
                        {
                            CamposDocumento campoDocto = new CamposDocumento();

                            campoDocto.CampoId = Convert.ToInt32(ds.Tables[1].Rows[x][2]);
                            campoDocto.Nombre = Convert.ToString(ds.Tables[1].Rows[x][3]);
                            campoDocto.NombreCampo = Convert.ToString(ds.Tables[1].Rows[x][4]);
                            campoDocto.TipoDato = Convert.ToString(ds.Tables[1].Rows[x][5]);
                            campoDocto.LenghtMax = Convert.ToInt32(ds.Tables[1].Rows[x][6]);
                            campoDocto.LenghtMin = Convert.ToInt32(ds.Tables[1].Rows[x][7]);
                            campoDocto.Obligatorio = Convert.ToBoolean(ds.Tables[1].Rows[x][8]);
                            campoDocto.Mostrar = Convert.ToBoolean(ds.Tables[1].Rows[x][9]);
                            campoDocto.Mascara = Convert.ToString(ds.Tables[1].Rows[x][10] == DBNull.Value ? "" : ds.Tables[1].Rows[x][10]);
                            campoDocto.Regla = Convert.ToString(ds.Tables[1].Rows[x][11] == DBNull.Value ? "" : ds.Tables[1].Rows[x][11]);
                            campoDocto.Accion = Convert.ToString(ds.Tables[1].Rows[x][12] == DBNull.Value ? "" : ds.Tables[1].Rows[x][12]);
                            campoDocto.PedirScaner = Convert.ToBoolean(ds.Tables[1].Rows[x][13] == DBNull.Value ? false : ds.Tables[1].Rows[x][13]);
                            // A missing permission becomes -1, while missing text columns become
                            // the empty string and missing flags become false.
                            campoDocto.PermisoID = Convert.ToInt32(ds.Tables[1].Rows[x][14] == DBNull.Value ? -1 : ds.Tables[1].Rows[x][14]);
                            campoDocto.CampoLlaveConsulta = Convert.ToBoolean(ds.Tables[1].Rows[x][16] == DBNull.Value ? false : ds.Tables[1].Rows[x][16]);
                            j += 1;

                            lstCamposDocumento.Add(campoDocto);
                        }
                    }

                    // A type with no matching field rows gets an empty array rather than null.
                    result[k].Campos = lstCamposDocumento.ToArray();
                    j = 0;
                    if (result[k] == null)
                    {
                        result[k] = null;
                    }

                    k += 1;
                }

                return result;
            }
            catch (Exception ex)
            {
                // Logged and rethrown unchanged, so callers see the original exception.
                logger.Error(ex);
                throw;
            }
        }

    }
}
