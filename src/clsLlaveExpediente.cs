/*
 * Groups expediente key fields under their parent document type's id.
 */
namespace Syvirix.WSImagenes
{
    public class clsLlaveExpediente
    {
        public int TipoDocIDPadre { get; set; }
        public clsLlaveCampo[] Campos { get; set; }
    }
}
