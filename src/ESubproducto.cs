/*
 * Holds one subproduct row as read/write properties with defaults and no validation.
 * RFlujos.ObtieneESubproducto fills it from a DataTable row, and CargaSubproductoAExpediente
 * copies its values onto an expediente before a folio and document are created.
 */
namespace Syvirix.WSImagenes
{
    public class ESubproducto
    {
        /// <summary>
        /// Two-letter code from ValGlobal.TipoExpedienteCve. It is only computed when the row is
        /// loaded, so changing EsLote or EsDigitalizado later leaves this value stale unless it is
        /// set again.
        /// </summary>
        private string _TipoExpedienteCVE = string.Empty;
        private int _FamiliaID = 0;
        private int _ProductoID = 0;
        /// <summary>
        /// The expediente type id; CargaSubproductoAExpediente copies it into the expediente's
        /// ExpID, which CreaFolio then passes to the folio lookup.
        /// </summary>
        private int _TipoExpediente = 0;
        private string _DescripcionFamilia = string.Empty;
        private string _DescripcionProducto = string.Empty;
        private string _DescripcionSubproducto = string.Empty;
        /// <summary>
        /// ObtieneESubproducto does not read this from the row, so there it stays 0 unless a caller
        /// sets it.
        /// </summary>
        private int _ProyectoID = 0;
        private int _SIRHDestinoDigital = 0;
        private int _SIRHDestinoFisico = 0;
        /// <summary>
        /// Defaults to true, so a new instance counts as digitized until a row says otherwise; with
        /// EsLote false the derived code is then "ED".
        /// </summary>
        private bool _EsDigitalizado = true;
        private bool _EsLote = false;
        private string _NombreFolioLlave = string.Empty;
        private string _Prefijo = string.Empty;
        private string _NombreSIRHDestinoFisico = string.Empty;

        public int FamiliaID
        {
            get { return _FamiliaID; }
            set { _FamiliaID = value; }
        }

        public int ProductoID
        {
            get { return _ProductoID; }
            set { _ProductoID = value; }
        }

        public string DescripcionFamilia
        {
            get { return _DescripcionFamilia; }
            set { _DescripcionFamilia = value; }
        }

        public string DescripcionProducto
        {
            get { return _DescripcionProducto; }
            set { _DescripcionProducto = value; }
        }

        public string DescripcionSubproducto
        {
            get { return _DescripcionSubproducto; }
            set { _DescripcionSubproducto = value; }
        }

        public int ProyectoID
        {
            get { return _ProyectoID; }
            set { _ProyectoID = value; }
        }

        public int TipoExpediente
        {
            get { return _TipoExpediente; }
            set { _TipoExpediente = value; }
        }

        public int SIRHDestinoDigital
        {
            get { return _SIRHDestinoDigital; }
            set { _SIRHDestinoDigital = value; }
        }

        public int SIRHDestinoFisico
        {
            get { return _SIRHDestinoFisico; }
            set { _SIRHDestinoFisico = value; }
        }

        public bool EsDigitalizado
        {
            get { return _EsDigitalizado; }
            set { _EsDigitalizado = value; }
        }

        public bool EsLote
        {
            get { return _EsLote; }
            set { _EsLote = value; }
        }

        public string TipoExpedienteCve
        {
            get { return _TipoExpedienteCVE; }
            set { _TipoExpedienteCVE = value; }
        }

        public string NombreFolioLlave
        {
            get { return _NombreFolioLlave; }
            set { _NombreFolioLlave = value; }
        }

        public string Prefijo
        {
            get { return _Prefijo; }
            set { _Prefijo = value; }
        }

        public string NombreSIRHDestinoFisico
        {
            get { return _NombreSIRHDestinoFisico; }
            set { _NombreSIRHDestinoFisico = value; }
        }
    }
}
