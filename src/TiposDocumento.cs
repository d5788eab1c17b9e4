/*
 * Describes a document type within an expediente, together with its image, its field values and
 * its child types, which form a tree through TipoDocHijo. Most properties are getter and setter
 * pairs over private fields, and the rest are auto-properties. None of them validate or default
 * their values, so strings and arrays start null, numbers at 0 and flags at false.
 * DocReceive.ConvertToDocReceive reads part of these properties to build a received document.
 */
namespace Syvirix.WSImagenes
{
    public class TiposDocumento
    {
        // Variables locales
        private int pExpId;
        private int pTipoDocID;
        private long pDocID;
        private string pDescripcion;
        private string pTabla;
        private int pJerarquia;
        private bool pObligatorio;
        private int pOrdenDigital;
        private int pTipoDocPID;
        private bool pCaptura;
        private bool pSeparador;
        private bool pGuardarse;
        private bool pActivo;
        private byte[] pImg;
        private TiposDocumento[] pTipoDocHijos;
        private CamposDocumento[] pCampo;
        private int pExt;
        private string pCodigoId;
        private string pNombre;
        private bool pClon;
        private int pTipoDocClon;
        private string pNombreMostrar;
        private bool pEnvioImg;
        private int pResolucionId;
        private bool pObligatorioRFormas; 

        public string RutaImagen { get; set; }

        /// <summary>
        /// Null until assigned; DocReceive's conversion maps null to null and copies only
        /// NombreCampo and Valor from each entry.
        /// </summary>
        public CamposDocumento[] Campos
        {
            get { return pCampo; }
            set { pCampo = value; }
        }

        public int ExpId
        {
            get { return pExpId; }
            set { pExpId = value; }
        }

        /// <summary>
        /// DocID is a long, while TipoDocID and TipoDocPID are ints. TipoDocPID links to a parent
        /// by id, separately from the object references held in TipoDocHijo.
        /// </summary>
        public long DocID
        {
            get { return pDocID; }
            set { pDocID = value; }
        }

        public int TipoDocID
        {
            get { return pTipoDocID; }
            set { pTipoDocID = value; }
        }

        /// <summary>
        /// May carry a pipe-prefixed form; ConvertToDocReceive keeps only the text after the first
        /// pipe and throws if this is null.
        /// </summary>
        public string Descripcion
        {
            get { return pDescripcion; }
            set { pDescripcion = value; }
        }

        public string Tabla
        {
            get { return pTabla; }
            set { pTabla = value; }
        }

        public int Jerarquia
        {
            get { return pJerarquia; }
            set { pJerarquia = value; }
        }

        public bool Obligatorio
        {
            get { return pObligatorio; }
            set { pObligatorio = value; }
        }

        public int OrdenDigital
        {
            get { return pOrdenDigital; }
            set { pOrdenDigital = value; }
        }

        public int TipoDocPID
        {
            get { return pTipoDocPID; }
            set { pTipoDocPID = value; }
        }

        /// <summary>
        /// Children are full TiposDocumento objects, so the tree can be walked through references
        /// without looking anything up.
        /// </summary>
        public TiposDocumento[] TipoDocHijo
        {
            get { return pTipoDocHijos; }
            set { pTipoDocHijos = value; }
        }

        public bool Captura
        {
            get { return pCaptura; }
            set { pCaptura = value; }
        }

        public bool Separador
        {
            get { return pSeparador; }
            set { pSeparador = value; }
        }

        public bool Guardarse
        {
            get { return pGuardarse; }
            set { pGuardarse = value; }
        }

        public bool Activo
        {
            get { return pActivo; }
            set { pActivo = value; }
        }

        public byte[] Img
        {
            get { return pImg; }
            set { pImg = value; }
        }

        public int Ext
        {
            get { return pExt; }
            set { pExt = value; }
        }

        public string CodigoId
        {
            get { return pCodigoId; }
            set { pCodigoId = value; }
        }

        public string Nombre
        {
            get { return pNombre; }
            set { pNombre = value; }
        }

        public bool Clon
        {
            get { return pClon; }
            set { pClon = value; }
        }

        public int TipoDocClon
        {
            get { return pTipoDocClon; }
            set { pTipoDocClon = value; }
        }

        public string NombreMostrar
        {
            get { return pNombreMostrar; }
            set { pNombreMostrar = value; }
        }

        public bool EnvioImg
        {
            get { return pEnvioImg; }
            set { pEnvioImg = value; }
        }

        /// <summary>
        /// De esta variable depende la escala de la imagen.
        /// </summary>
        public int ResolucionId
        {
            // Not carried over by ConvertToDocReceive, so a DocReceive built from this type keeps
            // ResolucionId 0.
            get { return pResolucionId; }
            set { pResolucionId = value; }
        }

        public bool ObligatorioRFormas
        {
            get { return pObligatorioRFormas; }
            set { pObligatorioRFormas = value; }
        }

        public string DescripcionExpediente { get; set; }

        /// <summary>
        /// Indica el orden en que se va generar el PDF
        /// </summary>
        public short IndiceFisico { get; set; }

        public bool EsPredeterminado
        {
            get;
            set;
        }

        /// <summary>
        /// describe si un tipo documento usa la funcionalidad de multiTifff
        /// </summary>
        public bool MultiTiff
        {
            get;
            set;
        }
    }
}
