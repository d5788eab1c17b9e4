/*
 * Builds the two-letter expediente type code: L or E for lote or not, then D or N for digitized or
 * not, so a lote that is not digitized gives "LN".
 */
namespace Syvirix.WSImagenes
{
    public class ValGlobal
    {  


        public static string TipoExpedienteCve(bool xEsLote, bool xEsDigitalizado)
        {
            string xTipoExpedienteCVE = string.Empty;

            if (xEsLote)
            {
                xTipoExpedienteCVE = "L";
            }
            else
            {
                xTipoExpedienteCVE = "E";
            }

            if (xEsDigitalizado)
            {
                xTipoExpedienteCVE = xTipoExpedienteCVE + "D";
            }
            else
            {
                xTipoExpedienteCVE = xTipoExpedienteCVE + "N";
            }

            return xTipoExpedienteCVE;

        }

        


    }
}
