/*
 * XmlSerializer shape of a CRS_OECD root element, holding one MessageSpec and one CrsBody child
 * under those element names.
 */
using CrsWeb.Models.Doc;
using System.Xml.Serialization;

namespace CrsWeb.Models.Api
{
    [XmlRoot("CRS_OECD")]
    // Контейнер для запиту та відповіді API
    public class CRS_OECD
    {
        [XmlElement("MessageSpec")]
        public MessageSpec MessageSpec { get; set; }

        [XmlElement("CrsBody")]
        public CrsBody CrsBody { get; set; }
    }
}
