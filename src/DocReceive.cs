/*
 * Carries one received document: its image bytes, its field values and its child documents. It
 * also converts a TiposDocumento into that shape. ConvertToDocReceive copies part of the
 * TiposDocumento properties into a new instance, trims the description down to the text after its
 * first pipe, and converts the field array through llenaCamposDocRec. It then copies every
 * writable property onto a second instance with Clonar2 and returns that second instance. Clonar
 * does the same property copy publicly, and DeepCopy makes an independent copy by a JSON round
 * trip.
 */
using System;

namespace Syvirix.WSImagenes
{
    public class DocReceive
    {
        // Variables locales
        private string pTabla;
        private string pDescripcion;
        private Int64 pDocID;
        private int pTipoDoc;
        private int pTipoDocPID;
        private bool pSeparador;
        private bool pGuardarse;
        private Byte[] pImg;
        private CampoReceive[] pCampo;
        private DocReceive[] pTipoDocHijos;
        private int pExt;
        private Int64 sizeFile;
        private int pResolucionId;
        private int accion;

        public int Accion
        {
            get { return accion; }
            set { accion = value; }
        }

        public string Tabla
        {
            get { return pTabla; }
            set { pTabla = value; }
        }
        public string Descripcion
        {
            get { return pDescripcion; }
            set { pDescripcion = value; }
        }
        public Int64 DocID
        {
            get { return pDocID; }
            set { pDocID = value; }
        }
        public int TipoDoc
        {
            get { return pTipoDoc; }
            set { pTipoDoc = value; }
        }
        public int TipoDocPID
        {
            get { return pTipoDocPID; }
            set { pTipoDocPID = value; }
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
        public Byte[] Img
        {
            get { return pImg; }
            set { pImg = value; }
        }
        public CampoReceive[] Campos
        {
            get { return pCampo; }
            set { pCampo = value; }
        }
        /// <summary>
        /// Child documents form a tree of the same type; ConvertToDocReceive does not convert
        /// TiposDocumento children, so this stays null on a converted object.
        /// </summary>
        public DocReceive[] TipoDocHijo
        {
            get { return pTipoDocHijos; }
            set { pTipoDocHijos = value; }
        }

        public int Ext
        {
            get { return pExt; }
            set { pExt = value; }
        }
        public Int64 SizeFile
        {
            get { return sizeFile; }
            set { sizeFile = value; }
        }
        public int ResolucionId
        {
            get { return pResolucionId; }
            set { pResolucionId = value; }
        }

        public int IndiceFisico { get; set; }

        /// <summary>
        /// almacena la ruta del dicumento virtual recibo por parte del cliente.
        /// </summary>
        public string Ruta { get; set; }

        /// <summary>
        /// almacena un valor si un docuemnto esta asociado a un tiff
        /// </summary>
        public bool EsVirtual { get; set; }

        /// <summary>
        /// almacena el orden que tiene el documento dentro del lote.
        /// </summary>
        public double OrdenVisor { get; set; }

        /// <summary>
        /// almacena la versión del documento.
        /// </summary>
        public int VersionDocumento{ get; set; }

        public string LoteID { get; set; }

        public long DocIDroot { get; set; }

        public static DocReceive ConvertToDocReceive( TiposDocumento ClsTD)
        {
            try
            {
                // Accion, SizeFile, ResolucionId, Ruta, EsVirtual, OrdenVisor, VersionDocumento,
                // LoteID, DocIDroot and TipoDocHijo are not filled below and keep their default
                // values.
                DocReceive ClsDocReceive = new DocReceive();
                DocReceive ClsDocReceive2 = new DocReceive();
                // With a null ClsTD no property is set, and the returned object holds only
                // defaults.
                if (ClsTD != null)
                {
                    ClsDocReceive.Tabla = ClsTD.Tabla;
                    // Example: "  Padre|__Hijo " trims to "Padre|__Hijo" and becomes "Padre|Hijo".
                    // The pipe at index 5 keeps "|Hijo", and removing pipes leaves "Hijo". Text
                    // with no pipe is kept whole after trimming. A null Descripcion throws here.
                    string xDescripcion = ClsTD.Descripcion.Trim().Replace("|__", "|");
                    int xOut = xDescripcion.IndexOf("|");
                    if (xOut != -1)
                    {
                        xDescripcion = xDescripcion.Substring(xOut).Trim().Replace("|", "");
                    }
                    ClsDocReceive.Descripcion = xDescripcion.Trim();
                    ClsDocReceive.DocID = ClsTD.DocID;
                    ClsDocReceive.TipoDoc = ClsTD.TipoDocID;
                    ClsDocReceive.TipoDocPID = ClsTD.TipoDocPID;
                    ClsDocReceive.Separador = ClsTD.Separador;
                    ClsDocReceive.Guardarse = ClsTD.Guardarse;
                    ClsDocReceive.Img = ClsTD.Img;
                    ClsDocReceive.Ext = ClsTD.Ext;
                    // IndiceFisico widens from short in TiposDocumento to int here.
                    ClsDocReceive.IndiceFisico = ClsTD.IndiceFisico;
                    ClsDocReceive.Campos = llenaCamposDocRec(ClsTD.Campos);
                }
                // Clonar2 copies property values, not contents, so the returned object shares the
                // Img and Campos arrays with the first instance and Img with ClsTD.
                Clonar2(ClsDocReceive, ClsDocReceive2);
                return ClsDocReceive2;
            }
            catch (Exception err)
            {
                // Only the message survives; the exception type and stack are replaced by a plain
                // Exception.
                throw new Exception(err.Message);
            }
        }

        /// <summary>
        /// Returns null for a null input; otherwise it returns a new array of the same length, so
        /// an empty input gives an empty array. Only NombreCampo and Valor are copied into each
        /// CampoReceive.
        /// </summary>
        private static CampoReceive[] llenaCamposDocRec(CamposDocumento[] camposTD)
        {
            CampoReceive[] pCampos = null;
            if (camposTD != null) {
                Array.Resize<CampoReceive>(ref pCampos, camposTD.Length);
                int xHijo = 0;
                for (xHijo = 0; xHijo <= camposTD.Length - 1; xHijo++)
                {
                    CampoReceive pCampoLocal = new CampoReceive();
                    pCampoLocal.NombreCampo = camposTD[xHijo].NombreCampo;
                    pCampoLocal.Valor = camposTD[xHijo].Valor;
                    pCampos[xHijo] = pCampoLocal;
                }
            }

            return pCampos;
        }

        /// <summary>
        /// Properties are taken from src's type, and each writable one is set on tgt with SetValue.
        /// tgt must therefore be an instance of that type or a subtype, or reflection throws.
        /// Read-only properties are skipped, and reference values are shared, not copied.
        /// </summary>
        public static void Clonar(object src, object tgt)
        {
            foreach (var xField in src.GetType().GetProperties())
            {
                if (xField.CanWrite)
                {
                    //Assumption: both types have the same exact property:
                    var xValue = xField.GetValue(src, null);
                    xField.SetValue(tgt, xValue, null);
                }
            }
        }

        /// <summary>
        /// Performs the same copy as Clonar, but any reflection error is rethrown as a plain
        /// Exception carrying only its message.
        /// </summary>
        private static void Clonar2(object src, object tgt)
        {
            try {
                foreach (var xField in src.GetType().GetProperties())
                {
                    if (xField.CanWrite)
                    {
                        //Assumption: both types have the same exact property:
                        var xValue = xField.GetValue(src, null);
                        xField.SetValue(tgt, xValue, null);
                    }
                }
            }
            catch (Exception err)
            {
                throw new Exception(err.Message);
            }
        }


        /// <summary>
        /// Serializes with Newtonsoft.Json and reads the text back, so arrays and nested objects
        /// become new instances. Only what the serializer writes by default survives; for
        /// DocReceive that is its public properties, with byte arrays travelling as base64.
        /// </summary>
        public static T DeepCopy<T>(T item)
        {
            string serialized = Newtonsoft.Json.JsonConvert.SerializeObject(item);
            T result = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(serialized);
            return result;
        }
    }
}
