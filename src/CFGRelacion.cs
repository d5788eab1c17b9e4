/*
 * Pairs one document type's Digitalización Masiva mapping with its metadata field settings.
 */
using System.Collections.Generic;
namespace Syvirix.WSImagenes
{
    public class CFGRelacion
    {
        public CFGTipoDocMega CFGTipoDocMega { get; set; }
        public List<CFGExpMetadata> CFGMetadatos { get; set; }
    }
}
