/*
 * Describes one batch document whose id, type and insert flag serialize as attributes of its XML
 * element.
 */
namespace BusinessWsImagenes.DataObject
{
    using System;
    using System.Xml.Serialization;

    public class LoteDoc
    {
        [XmlAttribute("docId")]
        public long ID { get; set; }

        [XmlAttribute("tipoDoc")]
        public short Type { get; set; }

        [XmlAttribute("insert")]
        public bool IsNew { get; set; }
    }
}
