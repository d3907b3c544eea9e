using System;
using System.Xml.Serialization;

namespace CrsWeb.Models.Statement
{
    /// <summary>
    /// XML-модель Додаток до титулу нотаріуса
    /// </summary>
    [Serializable]
    [XmlRoot("DECLAR", Namespace = "", IsNullable = false)]
    public class DocStmtAttachmentXmlModel
    {
        /// <summary>
        /// This uses the same DHead as the statement model, so header changes affect both forms.
        /// </summary>
        [XmlElement("DECLARHEAD")]
        public DHead DECLARHEAD { get; set; }

        /// <summary>
        /// The body type is anonymous, so the schema has no named type for it. Its members have no
        /// nullability attributes, so null strings are left out, while HNUM, being a long, is
        /// always written, even as 0.
        /// </summary>
        [XmlElement("DECLARBODY")]
        public DBodyStmtAttachment DECLARBODY { get; set; }
        /// <summary>
        /// As in the statement model, this field becomes xsi:noNamespaceSchemaLocation, here naming
        /// the attachment form's schema.
        /// </summary>
        [XmlAttribute(Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "J1360102.XSD";
    }

    /// <summary>
    /// HFILL and FILLDOC are strings here but DateTime? in DocAttachmentStmtModel, and R01G1B is a
    /// string here but byte[] there, so mapping between the two must convert each of them.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public class DBodyStmtAttachment
    {
        /// <summary>
        /// Дата реєстрації органами ДПС
        /// </summary>
        public string HFILL { get; set; }
        /// <summary>
        /// Номер облікової картки
        /// </summary>
        public long HNUM { get; set; }
        /// <summary>
        /// Код органу доходів і зборів
        /// </summary>
        public string HSTI { get; set; }

        /// <summary>
        /// Прізвище, ім'я та по батькові (найменування) платника податках
        /// </summary>
        public string HNAME { get; set; }
        /// <summary>
        /// Ідентифікаційний код/реєстраційний номер облікової картки платника податків
        /// </summary>
        public string HTIN { get; set; }
        /// <summary>
        /// Назва документа
        /// </summary>
        public string NAMEDOC { get; set; }
        /// <summary>
        /// Номер документа
        /// </summary>
        public string NUMDOC { get; set; }
        /// <summary>
        /// Дата документа
        /// </summary>
        public string FILLDOC { get; set; }
        /// <summary>
        /// XML-файл з реєстрами
        /// </summary>
        public string R01G1S { get; set; }
        /// <summary>
        /// DocData
        /// </summary>
        public string R01G1B { get; set; }
        /// <summary>
        /// Штамп або прізвище керівника або представника
        /// </summary>
        public string HBOS { get; set; }
    }
}
