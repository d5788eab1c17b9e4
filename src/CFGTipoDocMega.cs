namespace Syvirix.WSImagenes
{
    /// <summary>
    /// Maps a document type to its identifiers in bulk digitization.
    /// </summary>
    public class CFGTipoDocMega
    {
        /// <summary>
        /// contiene el ID del proyecto
        /// </summary>
        public int ProyectoID { get; set; }

        /// <summary>
        /// Contiene el ID del expediente 
        /// </summary>
        public int ExpID { get; set; }
        
        /// <summary>
        /// contiene el ID del tipo de documento al cuál se le asocia el ID de 
        /// documento en Digitalización Masiva.
        /// </summary>
        public int TipodocID { get; set; }
        
        /// <summary>
        /// contiene el valor utilizado para identificar el tipo de documento en 
        /// Digitalización Masiva
        /// </summary>
        public int TipoDocMega { get; set; }
        
        /// <summary>
        /// representa el valor de la liga entre el elemento DigitalizacionMassiva 
        /// y la sección IndexingInfo, denotado por ifTipoDocumento.
        /// </summary>
        public int V1 { get; set; }
        
        /// <summary>
        /// representa el valor que lleva el campo DocType del XML IndexingInfo.
        /// </summary>
        public int V2 { get; set; }

        /// <summary>
        /// Registra si el documento es el que se valida en los metadatos
        /// </summary>
        public bool ValidarMetadato { get; set; }
    }
}
