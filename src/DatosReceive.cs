/*
 * Carries one received data item: a document type id, a reference id, a table name, a value and a
 * TipoDoc number. Each property only reads or writes its private backing field, with no checks.
 */
namespace Syvirix.WSImagenes
{
    public class DatosReceive
    {
        #region Variables
        /// <summary>
        /// Backing fields start at their defaults, 0 for the ints and null for the strings, until a
        /// setter runs.
        /// </summary>
        private int pDocTypeID;
        private string pReferenciaID;
        private string pTabla;
        private string pValor;
        private int pTipoDoc;
        #endregion

        public int DocTypeID
        {
            get
            {
                return pDocTypeID;
            }

            set
            {
                pDocTypeID = value;
            }
        }

        public string ReferenciaID
        {
            get
            {
                return pReferenciaID;
            }

            set
            {
                pReferenciaID = value;
            }
        }

        public string Tabla
        {
            get
            {
                return pTabla;
            }

            set
            {
                pTabla = value;
            }
        }

        public string Valor
        {
            get
            {
                return pValor;
            }

            set
            {
                pValor = value;
            }
        }

        public int TipoDoc
        {
            get
            {
                return pTipoDoc;
            }

            set
            {
                pTipoDoc = value;
            }
        }
    }
}
