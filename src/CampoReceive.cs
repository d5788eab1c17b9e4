/*
 * Carries one received field as name, value, data type id and the CampoLlaveConsulta flag; the
 * derived class adds TipoDatoIDCliente and Regla.
 */
namespace Syvirix.WSImagenes
{
    public class CampoReceive
    {
        public string NombreCampo { get; set; }
        public string Valor { get; set; }
        public int TipoDatoID { get; set; }
        public bool CampoLlaveConsulta { get; set; }
    }

    public class CampoReceiveAdicionales : CampoReceive
    {
        public int TipoDatoIDCliente { get; set; }
        public string Regla { get; set; }
    }
}
