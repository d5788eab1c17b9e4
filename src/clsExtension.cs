/*
 * Holds one entry of the file extension catalogue as CargaExtension.GetExtensiones fills it: id,
 * description, handler name and maximum size.
 */
using System;

namespace Syvirix.WSImagenes
{
    public class clsExtension
    {
        #region variables
        private int extID;
        private string descripcion;
        private string manejador;
        private Boolean activo;
        /// <summary>
        /// Filled from the SizeMax column; this type does not define its unit.
        /// </summary>
        private int sizemax;
        #endregion

        #region set y get

        public int ExtID
        {
            get { return extID; }
            set { extID = value; }
        }

        public string Descripcion
        {
            get { return descripcion; }
            set { descripcion = value; }
        }

        public string Manejador
        {
            get { return manejador; }
            set { manejador = value; }

        }

        /// <summary>
        /// GetExtensiones never sets Activo, so catalogue entries read there always report false.
        /// </summary>
        public Boolean Activo
        {
            get { return activo; }
            set { activo = value; }
        }

        public int Sizemax
        {
            get { return sizemax; }
            set { sizemax = value; }
        }
        #endregion
    }
}
