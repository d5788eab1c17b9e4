/*
 * Serializes parameter and batch lists to XML strings. StringParam and LoteDocs share one routine
 * that serializes their runtime type, so a StringParam becomes a Reg root with one Param element
 * per string.
 */
namespace BusinessWsImagenes.DataObject
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    public class XMLSerializedObject
    {
        public string SerializeToXML()
        {
            XmlSerializer serializer =
                new XmlSerializer(this.GetType());
            XmlSerializerNamespaces ns =
                new XmlSerializerNamespaces();
            // An empty prefix-to-namespace mapping stops the serializer from adding xsi and xsd
            // declarations to the root element.
            ns.Add("", "");

            XmlWriterSettings settings =
                new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;

            StringWriter stringWriter =
                new StringWriter();
            using (XmlWriter xmlWriter =
                XmlWriter.Create(stringWriter, settings))
            {
                serializer.Serialize(xmlWriter, this, ns);
            }
            // Disposing the XmlWriter first flushes it, and reading stringWriter before that could
            // return incomplete XML.
            return stringWriter.ToString();
        }
    }

    [XmlRoot("Reg")]
    public class StringParam : XMLSerializedObject
    {
        private List<string> names;

        public StringParam()
        {
            this.names = new List<string>();
        }

        /// <summary>
        /// The list is get-only and created in the constructor, so deserialization fills it in
        /// place, and an empty list writes no Param elements.
        /// </summary>
        [XmlElement("Param")]
        public List<string> Names
        {
            get { return this.names; }
        }
    }

    [XmlRoot("Rows")]
    public class LoteDocs : XMLSerializedObject
    {
        private List<LoteDoc> documentos;

        public LoteDocs()
        {
            this.documentos = new List<LoteDoc>();
        }

        [XmlElement("Row")]
        public List<LoteDoc> Documentos
        {
            get { return this.documentos; }
        }
    }
}
