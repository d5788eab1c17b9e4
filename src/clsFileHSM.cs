/*
 * Plain holder for one file's bytes and the identifiers and descriptive data that go with it. Each
 * property reads and writes its private field with no checks.
 */
using System;

namespace Syvirix.WSImagenes
{
    public class clsFileHSM
    {
        #region variables

        private byte[] arrayFile;
        /// <summary>
        /// Ext is text here, whereas DocReceive and clsPackage keep the extension as an int id.
        /// </summary>
        private string ext;
        private Int32 consecutivo;
        private Boolean separador;
        /// <summary>
        /// Stored as a string, so this type enforces no date format or range.
        /// </summary>
        private String fechaDigitalizacion;
        private Int32 tipoDocID;
        private String descripcion;
        /// <summary>
        /// DocID, DocPID and CreatedBy are 64-bit, matching the Int64 document ids in DocReceive;
        /// TipoDocID and TipoDocIdGrupo are 32-bit.
        /// </summary>
        private Int64 docId;
        private Int64 docPId;
        private Int32 _TipoDocIdGrupo;
        private Int64 createdBy;
        #endregion
        #region set y get

        public Int32 TipoDocIdGrupo
        {
            get { return _TipoDocIdGrupo; }
            set { _TipoDocIdGrupo = value; }
        }
        public byte[] ArrayFile
        {
            get { return arrayFile; }
            set { arrayFile = value; }
        }
        public string Ext
        {
            get { return ext; }
            set { ext = value; }
        }

        public Int32 Consecutivo
        {
            get { return consecutivo; }
            set { consecutivo = value; }
        }
        public Boolean Separador
        {
            get { return separador; }
            set { separador = value; }
        }

        public String FechaDigitalizacion
        {
            get { return fechaDigitalizacion; }
            set { fechaDigitalizacion = value; }
        }

        public Int32 TipoDocID
        {
            get { return tipoDocID; }
            set { tipoDocID = value; }
        }
        public String Descripcion
        {
            get { return descripcion; }
            set { descripcion = value; }
        }
        public Int64 DocID
        {
            get { return docId; }
            set { docId = value; }
        }
        public Int64 DocPID
        {
            get { return docPId; }
            set { docPId = value; }
        }
        public Int64 CreatedBy
        {
            get { return createdBy; }
            set { createdBy = value; }
        }
        #endregion
    }
}
