/*
 * Holds the definition of one document field: identifiers, data type, length bounds, flags, mask,
 * rule, action, display order and a current value. It is made of auto-properties only, with no
 * logic or validation.
 */
namespace Syvirix.WSImagenes
{
    public class CamposDocumento
    {
        #region Variables
        bool pFolioAutomatico;
        #endregion
        public int CampoId { get; set; }
        public string Nombre { get; set; }
        public string NombreCampo { get; set; }
        public string TipoDato { get; set; }
        /// <summary>
        /// LenghtMax and LenghtMin are plain ints; nothing here keeps LenghtMin at or below
        /// LenghtMax, so any such check belongs to the code that reads them.
        /// </summary>
        public int LenghtMax { get; set; }
        public int LenghtMin { get; set; }
        public bool Obligatorio { get; set; }
        public bool Mostrar { get; set; }
        public string Mascara { get; set; }
        public string Regla { get; set; }
        public string Accion { get; set; }
        public string ProConsulta { get; set; }
        public int TemplateId { get; set; }
        public bool PedirScaner { get; set; }
        public int PermisoID { get; set; }
        public int TipoDatoIDCliente { get; set; }
        public int TipoDatoID { get; set; }
        public string Valor { get; set; }
        public bool CampoLlaveConsulta { get; set; }
        public bool EsEditable { get; set; }
        public int OrdenMostrar { get; set; }
        public bool ObligatorioRFormas { get; set; }
        public bool FolioAutomatico { get; set; }
    }
}
