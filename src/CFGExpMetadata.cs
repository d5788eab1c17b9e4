namespace Syvirix.WSImagenes
{
    /// <summary>
    /// Metadata field of a document type for the MEGA export.
    /// </summary>
    public class CFGExpMetadata
    {
        /// <summary>
        /// contiene el ID del expediente
        /// </summary>
        public int ExpID { get; set; }

        /// <summary>
        /// contiene el ID del tipo de documento
        /// </summary>
        public int TipodocID { get; set; }

        /// <summary>
        /// Registra si el metadato del tipo de documento se debe registrar en el archivo XML de exportación, que lee MEGA
        /// </summary>
        public bool Exportable { get; set; }
        
        /// <summary>
        /// Registra el nombre del campo que lea y almacenará  MEGA
        /// </summary>
        public string NombreCampo { get; set; }

        public int CampoID { get; set; }
    }
}
