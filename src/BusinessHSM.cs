using System;
using System.Configuration;
using System.Data;
using System.IO;
using Syvirix.DAL;
using log4net;

namespace Syvirix.WSImagenes
{
    /// <summary>
    /// Storage (HSM) entry points for the burner, the path rules and the valija flows: the format
    /// masks, the parameters of a project and the storing of a document. The work is done by
    /// CargaParametros, BusinessGuardaImg and BusinessDispositivo.
    /// </summary>
    public class BusinessHSM
    {
        #region **_Propiedades_**

        private ILog logger = LogManager.GetLogger("LoggerBusinessWsImagenes");

        private string BDbProvider { get; set; }

        private string BConnectionString { get; set; }

        #endregion

        #region **_Constructor_**
        /// <summary>
        /// Metodo constructor.
        /// </summary>
        /// <param name="sDbProvider">Proveedor de la conexión.</param>
        /// <param name="sConnectionString">Cadena de conexión.</param>
        public BusinessHSM(string sDbProvider, string sConnectionString)
        {
            BDbProvider = sDbProvider;
            CDataAccessLayer.DbProvider = this.BDbProvider;
            BConnectionString = sConnectionString;
        }
        #endregion

        /// <summary>
        /// The format mask of a storage property ("LoteCFG", "DocIDCFG"), e.g. "00000000".
        /// </summary>
        public string GetMascara(string sPropiedad)
        {
            return new BusinessGuardaImg(this.BDbProvider, this.BConnectionString).GetMascara(sPropiedad);
        }

        /// <summary>
        /// The parameters (Parametro, Valor) of the client of an expediente type.
        /// </summary>
        public DataSet GetParametrosProyecto(int ExpedienteID)
        {
            return new CargaParametros(this.BDbProvider, this.BConnectionString).CargaParametrosCliente(ExpedienteID);
        }

        /// <summary>
        /// Stores one document: opens a batch for it on the device named by the client parameter
        /// "DispositivoID", registers the document and its fields (DocID comes back filled) and, when
        /// its type keeps an image (Guardarse), writes the image at the path of the storage Version.
        /// FisNameFile and FileName get that path and its file name; MsgImg and DescRes are the
        /// caller's and are left as they come.
        /// </summary>
        public void GuardarArchivoPackage(long DocPID, int Consecutivo, int ProyectoID, ref string FileName, ref long DocID, int UserID,
            DocReceive Documento, ref string MsgImg, int Version, string DescRes, ref string FisNameFile, int RemoteStorage, int ExpedienteID)
        {
            try
            {
                DataRow[] drDispositivo = GetParametrosProyecto(ExpedienteID).Tables[0].Select("Parametro = 'DispositivoID'");
                if (drDispositivo.Length == 0)
                {
                    throw new Exception("No se encontro el parametro 'DispositivoID'");
                }
                DataRow dispositivo = new BusinessDispositivo(this.BDbProvider, this.BConnectionString)
                    .HSM_GetDispositivoDisponible(Convert.ToInt32(drDispositivo[0]["Valor"]), Documento.SizeFile);
                string rutaFis = dispositivo["RutaFis"].ToString();

                // The batch id starts with the julian date yyyyddd.
                string fechaJuliana = DateTime.Now.ToString("yyyy") + DateTime.Now.DayOfYear.ToString("000");
                string ruta = string.Empty;
                string loteID = string.Empty;
                BusinessGuardaImg guarda = new BusinessGuardaImg(this.BDbProvider, this.BConnectionString);
                guarda.FnAgregarLoteTransaccional(ConfigurationManager.AppSettings["Referencia" + ProyectoID.ToString()], ref ruta, ref loteID,
                    rutaFis, fechaJuliana, Consecutivo, ProyectoID, UserID.ToString());
                guarda.HacerTransaccion(ProyectoID, ref DocID, loteID, Consecutivo, UserID, ruta, DocPID, Documento, RemoteStorage);

                FisNameFile = ToolHSM.GetRutaIMG(Version, rutaFis, ruta, ProyectoID, loteID, Convert.ToInt32(DocID), GetMascara("LoteCFG"));
                FileName = Path.GetFileName(FisNameFile);
                if (Documento.Guardarse)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FisNameFile));
                    ToolImage.HSM_SaveFile(FisNameFile, Documento.Img);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }
    }
}
