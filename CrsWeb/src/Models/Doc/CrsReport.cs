/*
 * Describes the CRS_OECD XML message for XmlSerializer and Newtonsoft.Json. The root holds one
 * MessageSpec header and a list of CrsBody entries, and each CrsBody holds a reporting FI and
 * groups of account and pool reports. Enum-valued header fields are stored as strings in the *JSON
 * properties, which carry the element and JSON names. Typed wrapper properties, hidden from both
 * serializers, parse and write those strings. The *Specified properties on AccountReport follow
 * the XmlSerializer convention, so an element is written only when it holds some data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Xml;
using System.ComponentModel.DataAnnotations;
using CrsWeb.Models.Docs;
using System.Xml.Schema;
using ComponentsCommon.Validation.Attributes;

namespace CrsWeb.Models.Doc
{
    [Serializable()]
    [XmlRoot("CRS_OECD")]
    public class CrsReportXmlModel
    {
        [XmlElement("MessageSpec")]
        public MessageSpec MessageSpec { get; set; }

        [XmlElement("CrsBody")]
        public List<CrsBody> CrsBody { get; set; }

        /// <summary>
        /// Written as the version attribute of the CRS_OECD root element, not as a child element.
        /// </summary>
        [XmlAttribute("version", AttributeName = "version")]
        public string Version { get; set; }
   }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class MessageSpec
    {
        [DisplayName("Реєстраційний № в Переліку ПФУ")]
        [MaxLengthLocalized(200)]
        public string SendingCompanyIN { get; set; }

        /// <summary>
        /// Typed view over TransmittingCountryJSON, which holds the value that is actually
        /// serialized.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [DisplayName("Код країни відправника")]
        
        public CrsCountryCode? TransmittingCountry
        {
            get
            {
                // Enum.IsDefined with a string matches member names exactly, so an unknown or
                // differently cased code reads back as null instead of making Enum.Parse throw.
                if (String.IsNullOrEmpty(TransmittingCountryJSON) ||
                    !Enum.IsDefined(typeof(CrsCountryCode), TransmittingCountryJSON))
                {
                    return null;
                }
                return Enum.Parse<CrsCountryCode>(TransmittingCountryJSON);
            }
            set
            {
                // Setting null clears the stored string, so XmlSerializer leaves the element out;
                // any other value is stored as its enum member name.
                TransmittingCountryJSON = value != null ? value.ToString() : null;
            }
        }
        /// <summary>
        /// Raw string that is actually serialized; it keeps the TransmittingCountry name in both
        /// XML and JSON so the typed property can stay hidden.
        /// </summary>
        [JsonProperty("TransmittingCountry")]
        [XmlElement("TransmittingCountry")]
        public string TransmittingCountryJSON { get; set; }

        [DisplayName("Код країни отримувача")]
        [XmlIgnore]
        [JsonIgnore]
        
        public CrsCountryCode? ReceivingCountry
        {
            get
            {
                // Same fallback as TransmittingCountry: an empty or unrecognised string gives
                // null.
                if (String.IsNullOrEmpty(ReceivingCountryJSON) ||
                    !Enum.IsDefined(typeof(CrsCountryCode), ReceivingCountryJSON))
                {
                    return null;
                }
                return Enum.Parse<CrsCountryCode>(ReceivingCountryJSON);
            }
            set
            {
                ReceivingCountryJSON = value != null ? value.ToString() : null;
            }
        }

        [JsonProperty("ReceivingCountry")]
        [XmlElement("ReceivingCountry")]
        public string ReceivingCountryJSON { get; set; }

        [DisplayName("Тип повідомлення")]
        [JsonIgnore]
        [XmlIgnore]
        public CrsMessageType MessageType
        {
            get
            {
                if (String.IsNullOrEmpty(MessageTypeJSON) ||
                    !Enum.IsDefined(typeof(CrsMessageType), MessageTypeJSON))
                {
                    // This property is not nullable, unlike the country codes, so a missing or
                    // unrecognised MessageType reads as CRS; the fallback is not written back to
                    // MessageTypeJSON.
                    return CrsMessageType.CRS;
                }
                return Enum.Parse<CrsMessageType>(MessageTypeJSON);
            }
            set
            {
                MessageTypeJSON = value.ToString();
            }
        }

        [JsonProperty("MessageType")]
        [XmlElement("MessageType")]
        public string MessageTypeJSON { get; set; }

        [DisplayName("Застереження")]
        [MaxLengthLocalized(4000)]
        public string Warning { get; set; }

        [DisplayName("Контактні дані")]
        [MaxLengthLocalized(4000)]
        public string Contact { get; set; }

        [DisplayName("Унікальний ідентифікатор повідомлення")]
        
        [MaxLengthLocalized(170)]
        public string MessageRefId { get; set; }
        
        [DisplayName("Тип звіту")]
        [XmlIgnore]
        [JsonIgnore]
        public CrsMessageTypeIndic MessageTypeIndic
        {
            get
            {
                if (String.IsNullOrEmpty(MessageTypeIndicJSON) ||
                    !Enum.IsDefined(typeof(CrsMessageTypeIndic), MessageTypeIndicJSON))
                {
                    // A missing or unrecognised indicator reads as CRS701, and
                    // MessageTypeIndicJSON is left unchanged.
                    return CrsMessageTypeIndic.CRS701;
                }
                return Enum.Parse<CrsMessageTypeIndic>(MessageTypeIndicJSON);
            }
            set
            {
                MessageTypeIndicJSON = value.ToString();
            }
        }

        [JsonProperty("MessageTypeIndic")]
        [XmlElement("MessageTypeIndic")]
        public string MessageTypeIndicJSON { get; set; }

        /// <summary>
        /// Each array item becomes its own CorrMessageRefId element, with no wrapping element.
        /// </summary>
        [XmlElement("CorrMessageRefId")]
        public string[] CorrMessageRefId { get; set; }

        [DisplayName("Звітний період")]
        [XmlElement(DataType = "date")]
        public DateTime? ReportingPeriod { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public DateTime? Timestamp { get; set; }

        /// <summary>
        /// Serialized text form of Timestamp, with milliseconds and no offset; a time of 14:07:09
        /// and 123 ms is written as the date, then T14:07:09.123.
        /// </summary>
        [JsonProperty("Timestamp")]
        [XmlElement("Timestamp")]
        public string TimestampStr
        {
            get
            {
                if (Timestamp != null)
                    return Timestamp.Value.ToString("yyyy-MM-dd'T'HH:mm:ss.fff");
                else
                    return null;
            }
            set
            {
                // DateTime.Parse throws FormatException on text it cannot read, so a malformed
                // Timestamp fails deserialization; null clears Timestamp.
                if (value != null)
                    Timestamp = DateTime.Parse(value);
                else
                    Timestamp = null;
            }
        }
    }

    [Serializable()]
    [XmlType()]
    public class CrsBody
    {
        /// <summary>
        /// This property has no XmlElement attribute, so XmlSerializer uses the property name
        /// ReportingFI as the element name.
        /// </summary>
        public OrganisationExtension ReportingFI { get; set; }

        /// <summary>
        /// Each group is written as a repeated ReportingGroup element directly under CrsBody.
        /// </summary>
        [XmlElement("ReportingGroup")]
        public List<ReportingGroup> ReportingGroup { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class ReportingGroup
    {
        /// <summary>
        /// The AccountReport and PoolReport lists are written as repeated sibling elements with no
        /// wrapper.
        /// </summary>
        [XmlElement("AccountReport")]
        public List<AccountReport> AccountReport { get; set; }

        [XmlElement("PoolReport")]
        public List<PoolReport> PoolReport { get; set; }
    }

    [Serializable()]
    [XmlType()]
    public class AccountReport 
    {
        public DocSpec DocSpec { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public bool DocSpecSpecified
        {
            get
            {
                // DocSpec is written only when it exists and at least one of its type indicator or
                // reference fields is set; a DocSpec with only empty strings is dropped.
                return DocSpec != null && (
                    DocSpec.DocTypeIndicJSONSpecified ||
                    !String.IsNullOrEmpty(DocSpec.CorrDocRefId) ||
                    !String.IsNullOrEmpty(DocSpec.CorrMessageRefId) ||
                    !String.IsNullOrEmpty(DocSpec.DocRefId)
                );
            }
        }

        public AccountNumber AccountNumber { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public bool AccountNumberSpecified
        {
            get
            {
                // AccountNumber is omitted unless it has a number value or at least one of its
                // type or status flags is specified.
                return AccountNumber != null && (
                   AccountNumber.UndocumentedAccountSpecified ||
                   AccountNumber.AcctNumberTypeJSONSpecified ||
                   AccountNumber.ClosedAccountSpecified ||
                   AccountNumber.DormantAccountSpecified ||
                   !String.IsNullOrEmpty(AccountNumber.Value)
                );
            }
        }

        public AccountHolder AccountHolder { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public bool AccountHolderSpecified
        {
            get
            {
                // Defers to AccountHolder.ItemsSpecified, so a holder with no items is left out.
                return AccountHolder != null && AccountHolder.ItemsSpecified;                               
            }
        }

        [XmlElement("ControllingPerson")]
        public List<ControllingPerson> ControllingPerson { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public bool ControllingPersonSpecified
        {
            get
            {
                // The list counts as present only if at least one person has a type, or has an
                // Individual with a name, TIN, address or birth info specified; a list of entries
                // that are all empty counts as absent.
                if (ControllingPerson != null && ControllingPerson.Count > 0)
                {
                    return ControllingPerson.Any(s => s.CtrlgPersonTypeSpecified ||
                       (
                           s.Individual != null &&
                           (s.Individual.NameSpecified ||
                           s.Individual.TinSpecified ||
                           s.Individual.AddressSpecified ||
                           s.Individual.BirthInfoSpecified)
                       ));
                }
                else 
                    return false;
            }
        }

        public Amount AccountBalance { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public bool AccountBalanceSpecified
        {
            get
            {
                // The balance element needs either a currency code or a value.
                return AccountBalance != null && (AccountBalance.CurrCodeJSONSpecified || AccountBalance.ValueXMLSpecified);
            }
        }

        [XmlElement("Payment")]
        public List<Payment> Payment { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public bool PaymentSpecified
        {
            get
            {
                // An empty list is treated the same as null, so no Payment elements are written.
                return Payment != null && Payment.Count > 0;
            }
        }
    }
}
