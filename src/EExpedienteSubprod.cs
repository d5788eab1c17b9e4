/*
 * Plain holder of one expediente's subproduct data. It keeps the folio, the family, product and
 * subproduct ids and descriptions, the project, the digital and physical SIRH destinations, and
 * several flags. Every property reads and writes its own backing field with no checks, and the
 * class computes nothing.
 */
using System;

namespace Syvirix.WSImagenes
{
    public class EExpedienteSubprod
    {
        private int _DocID;
        /// <summary>
        /// Set once per instance from the local clock at construction, so an object never given a
        /// date reports when it was created.
        /// </summary>
        private DateTime _FechaCreacion = DateTime.Now;
        /// <summary>
        /// String fields start as empty strings rather than null, so they can be read without a
        /// null check until a caller assigns null.
        /// </summary>
        private string _Folio = string.Empty;
        /// <summary>
        /// Numeric ids start at 0 and flags at false, so an unset id cannot be told apart from a
        /// real 0.
        /// </summary>
        private int _ExpID;
        private int _FamiliaID;
        private int _ProductoID;
        private string _DescripcionFamilia = string.Empty;
        private string _DescripcionProducto = string.Empty;
        private string _DescripcionSubproducto = string.Empty;
        private int _ProyectoID;
        private int _SIRHDestinoDigital;
        private int _SIRHDestinoFisico;
        private bool _EsDigitalizado;
        private bool _EsLote;
        private string _TipoExpedienteCve = string.Empty;
        private string _NombreFolioLlave = string.Empty;
        private string _Prefijo = string.Empty;
        private string _NombreSIRHDestinoFisico = string.Empty;

        /// <summary>
        /// DocID is an int here, while DocReceive and TiposDocumento hold document ids as 64-bit
        /// values. Copying from them needs an explicit cast, and values beyond the int range do not
        /// fit.
        /// </summary>
        public int DocID
        {
            get { return _DocID; }
            set { _DocID = value; }
        }

        public DateTime FechaCreacion
        {
            get { return _FechaCreacion; }
            set { _FechaCreacion = value; }
        }

        public string Folio
        {
            get { return _Folio; }
            set { _Folio = value; }
        }

        public int ExpID
        {
            get { return _ExpID; }
            set { _ExpID = value; }
        }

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
            get { return _TipoExpedienteCve; }
            set { _TipoExpedienteCve = value; }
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
