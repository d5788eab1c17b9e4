/*
 * Holds a lot id and a path together with sParamCliente and sDatosExpediente values, as plain
 * settable properties with no checks.
 */
namespace Syvirix.WSImagenes
{
    public class CParametrosHSM
    {
        #region variables
        string loteId;
        string ruta;
        #endregion

        public string LoteId { get => loteId; set => loteId = value; }
        public string Ruta { get => ruta; set => ruta = value; }
        public sParamCliente sCFGCliente { get; set; }
        public sDatosExpediente sCFGExpediente { get; set; }
    }
}
