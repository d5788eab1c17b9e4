namespace Syvirix.WSImagenes
{
    /// <summary>
    /// Project settings for bulk digitization (MEGA).
    /// </summary>
    public class CFGProyectoMega
    {

        /// <summary>
        /// contiene el ID del proyecto
        /// </summary>
        public short ProyectoID { get; set; }

        /// <summary>
        /// Contiene el ID del expediente
        /// </summary>
        public int ExpID { get; set; }
        
        /// <summary>
        /// contiene el identificador del campo Digicenter
        ///  y determina si envía o no las imagenes en formato TIFF (valores 1=sí, 2=no)
        /// </summary>
        public int Digicenter { get; set; }

        /// <summary>
        /// contiene el identificador del proyecto en Digitalización Masiva (MEGA)
        /// </summary>
        public int ProyIDMega { get; set; }

        /// <summary>
        /// contiene el ID del dispositivo/scanner que se utilizará 
        /// </summary>
        public int DispositivoID { get; set; }

        /// <summary>
        /// contiene el estado del lote (valornormal para un lote es 1, que son lotes nuevos, de acuerdo al cátalogo de estatus)
        /// </summary>
        public int EstadoID { get; set; }

        /// <summary>
        /// contiene TipoLoteID (el tipo de lote de que se trate, 
        /// de acuerdo al catálogo de tipos de lotes que se tenga).
        /// </summary>
        public int TipoLoteID { get; set; }

        /// <summary>
        /// Contiene el entidadID del UI
        /// </summary>
        public int EntidadID { get; set; }

        /// <summary>
        /// contiene el usr del UI
        /// </summary>
        public int UsrID { get; set; }

        /// <summary>
        /// Determina si sale el PDF o no
        /// </summary>
        public bool GenerarArchivo { get; set; }
    }
}
