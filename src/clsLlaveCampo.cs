/*
 * Holds one expediente key field: name, value text and data type code.
 */
namespace Syvirix.WSImagenes
{
    public class clsLlaveCampo
    {
        public string Campo { get; set; }
        public string Valor { get; set; }
        public int TipoDato { get; set; }
    }
}
