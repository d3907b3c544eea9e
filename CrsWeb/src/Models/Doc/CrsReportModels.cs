/*
 * Holds the stored form of a report and the view models around it. CrsReportDataModel extends the
 * MessageSpec header with record fields and text forms of its enum properties. GetParams turns
 * that header and record data into Dapper parameters with uppercase names. CrsReportInfoDataModel
 * and CrsAccountReportDataModel hold a reporting FI and its flattened account reports.
 * CrsAccountReportDataModel checks birth country data on either the holder or its controlling
 * persons, depending on IsJur. PaymentViewModel and AccountViewModel carry the fields used for
 * payment and account rows.
 */
using ComponentsCommon.Extensions;
using ComponentsCommon.Validation.Attributes;
using CrsWeb.Models.Docs;
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace CrsWeb.Models.Doc
{
    /// <summary>
    /// The *Text properties read and write through the inherited typed enum properties, which in
    /// turn store strings in the *JSON fields.
    /// </summary>
    public class CrsReportDataModel: MessageSpec
    {
        public long Id { get; set; }

        [XmlIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public string TransmittingCountryText
        {
            get
            {
                // ToString on an empty nullable returns an empty string, not null, so an unset
                // country comes out as "".
                return TransmittingCountry.ToString();
            }
            set
            {
                // Null or empty text clears the country; any other text must parse as a
                // CrsCountryCode, or Enum.Parse throws ArgumentException.
                TransmittingCountry = string.IsNullOrEmpty(value) ? null : (CrsCountryCode)Enum.Parse(typeof(CrsCountryCode), value);
            }
        }

        [XmlIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public string ReceivingCountryText
        {
            get
            {
                return ReceivingCountry.ToString();
            }
            set
            {
                ReceivingCountry = string.IsNullOrEmpty(value) ? null : (CrsCountryCode)Enum.Parse(typeof(CrsCountryCode), value);
            }
        }

        /// <summary>
        /// Read-only, so it reports CRS when MessageTypeJSON is empty or unrecognised, through the
        /// inherited fallback.
        /// </summary>
        [XmlIgnore]

        [System.Text.Json.Serialization.JsonIgnore]
        public string MessageTypeText => MessageType.ToString();

        [XmlIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public string MessageTypeIndicText
        {
            get
            {
                return MessageTypeIndic.ToString();
            }
            set
            {
                // This setter has no empty check, unlike the country setters: null makes
                // Enum.Parse throw ArgumentNullException, and empty or unknown text throws
                // ArgumentException.
                MessageTypeIndic = (CrsMessageTypeIndic)Enum.Parse(typeof(CrsMessageTypeIndic), value);
            }
        }

        public long DocumentCode { get; set; }

        public string RegNum { get; set; }

        public DateTime? ReceiptFirstDate { get; set; }

        public bool ReceiptFirstAccepted { get; set; }

        public DateTime? ReceiptSecondDate { get; set; }

        public bool ReceiptSecondAccepted { get; set; }
        /// <summary>
        /// Holds a ReportStatus value as an int; StatusName casts it back and gets its text through
        /// GetDescription.
        /// </summary>
        public int Status { get; set; }

        public string StatusName => ((ReportStatus)Status).GetDescription();

        public string EdrpouSender { get; set; }
        public long OrgMainCode { get; set; }
        public long OrgPFUCode { get; set; }
        public string Editor { get; set; }
        public int FormId { get; set; }
        public bool Deleted { get; set; }
        public string XmlName { get; set; }
        public int? GateId { get; set; }

        [XmlIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        [DisplayName("Примітка")]
        [MaxLengthLocalized(200)]
        public string Note { get; set; }

        [XmlIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public DateTime? SignDate { get; set; }

        [XmlIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public DateTime? SendDate { get; set; }

        [XmlIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public DateTime? NotificationDate { get; set; }

        public DocStan DocStan { get; set; }

        [XmlIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public string EditorIpn { get; set; }

        public List<CrsReportInfoDataModel> ReportInfos { get; set; }

        /// <summary>
        /// Enum header fields go through the *Text properties, so an unset country is passed as an
        /// empty string and an unset message type or indicator as CRS or CRS701. Booleans become 1
        /// or 0, and DocStan becomes its integer value. Id, Note, SignDate, SendDate,
        /// NotificationDate, CorrMessageRefId and ReportInfos are not added.
        /// </summary>
        public DynamicParameters GetParams()
        {
            var ret = new DynamicParameters();
            ret.Add("SENDING_COMPANY_IN", SendingCompanyIN);
            ret.Add("TRANSMITTING_COUNTRY", TransmittingCountryText);
            ret.Add("RECEIVING_COUNTRY", ReceivingCountryText);
            ret.Add("MESSAGE_TYPE", MessageTypeText);
            ret.Add("WARNING", Warning);
            ret.Add("CONTACT", Contact);
            ret.Add("MESSAGE_REF_ID", MessageRefId);
            ret.Add("MESSAGE_TYPE_INDIC", MessageTypeIndicText);
            ret.Add("REPORTING_PERIOD", ReportingPeriod);
            // Timestamp is passed as a DateTime, not as TimestampStr, so the millisecond text
            // format does not apply here.
            ret.Add("TIME_STAMP", Timestamp);
            ret.Add("DOC_CODE", DocumentCode);
            ret.Add("REG_NUM", RegNum);
            ret.Add("RECEIPT_FIRST_DATE", ReceiptFirstDate);
            ret.Add("RECEIPT_SECOND_DATE", ReceiptSecondDate);
            ret.Add("RECEIPT_FIRST_ACCEPTED", ReceiptFirstAccepted ? 1 : 0);
            ret.Add("RECEIPT_SECOND_ACCEPTED", ReceiptSecondAccepted ? 1 : 0);
            ret.Add("STATUS", Status);
            ret.Add("EDRPOU_SENDER", EdrpouSender);
            ret.Add("EDITOR", Editor);
            ret.Add("ORG_MAIN_CODE", OrgMainCode);
            ret.Add("ORG_PFU_CODE", OrgPFUCode);
            ret.Add("FORM_ID", FormId);
            ret.Add("DELETED", Deleted ? 1 : 0);
            ret.Add("XML_NAME", XmlName);
            ret.Add("GATE_ID", GateId);
            ret.Add("C_DOC_STAN", (int)DocStan);
            ret.Add("EDITOR_IPN", EditorIpn);
            return ret;
        }
    }

    /// <summary>
    /// Pairs one reporting FI with its account reports, in the same grouping that CrsBody uses for
    /// XML.
    /// </summary>
    public class CrsReportInfoDataModel
    {
        public OrganisationExtension ReportingFI { get; set; }

        public List<CrsAccountReportDataModel> AccountReports { get; set; }
    }

    /// <summary>
    /// Flattened account report, with the holder held directly in Individual or Organisation; IsJur
    /// decides whether Validate checks the controlling persons or Individual.
    /// </summary>
    public class CrsAccountReportDataModel : IValidatableObject
    {
        public long Id { get; set; }
        public long ReportingFiId { get; set; }

        public bool IsJur { get; set; }

        public DocSpec DocSpec { get; set; }

        public CrsAcctHolderType? AcctHolderType { get; set; }

        public Person Individual { get; set; }
        public Organisation Organisation { get; set; }

        public AccountNumber AccountNumber { get; set; }

        public List<ControllingPerson> ControllingPerson { get; set; }
        
        public Amount AccountBalance { get; set; }

        public List<Payment> Payment { get; set; }

        /// <summary>
        /// Returns one result per conflict, and an empty list means the report is valid. Both
        /// branches require that a birth country code and a former country name are not both
        /// filled; a former name of only whitespace counts as empty.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();

            if (IsJur)
            {
                if (ControllingPerson != null && ControllingPerson.Count > 0)
                {
                    for (int i = 0; i < ControllingPerson.Count; i++)
                    {
                        // Persons without an Individual, birth info or country info are skipped.
                        if (ControllingPerson[i].Individual != null && ControllingPerson[i].Individual.BirthInfo != null && ControllingPerson[i].Individual.BirthInfo.CountryInfo != null)
                        {
                            if (ControllingPerson[i].Individual.BirthInfo.CountryInfo.CountryCode != null
                            && !string.IsNullOrWhiteSpace(ControllingPerson[i].Individual.BirthInfo.CountryInfo.FormerCountryName))
                            {
                                // Member names carry the list index, for example
                                // ControllingPerson[2] for the third person, so the error attaches
                                // to that person's fields.
                                results.Add(new ValidationResult(
                                        "Може бути заповнено лише одне з полів \"Код країни народження\" або \"Попередня назва країни\".",
                                        new List<string>() { $"ControllingPerson[{i}].Individual.BirthInfo.CountryInfo.CountryCode", $"ControllingPerson[{i}].Individual.BirthInfo.CountryInfo.FormerCountryName" }));
                            }
                        }
                    }
                }
            }
            else
            {
                // Individual must be non-null when IsJur is false, because it is dereferenced here
                // without a check.
                if (Individual.BirthInfo != null && Individual.BirthInfo.CountryInfo != null)
                {
                    if (Individual.BirthInfo.CountryInfo.CountryCode != null
                    && !string.IsNullOrWhiteSpace(Individual.BirthInfo.CountryInfo.FormerCountryName))
                    {
                        // Both field names are listed, so the message can attach to each of the
                        // two fields.
                        results.Add(new ValidationResult(
                                "Може бути заповнено лише одне з полів \"Код країни народження\" або \"Попередня назва країни\".",
                                new List<string>() { $"Individual.BirthInfo.CountryInfo.FormerCountryName", $"Individual.BirthInfo.CountryInfo.CountryCode" }));
                    }
                }
            }               

            return results;
        }
    }

    public class PaymentViewModel
    {
        public long Id { get; set; }
        public RecordAction Action { get; set; }  

        [RequiredLocalized]
        [DisplayName("Тип виплати (надходження)")]
        public CrsPaymentType? PaymentType { get; set; }

        public string PaymentTypeText { get; set; }

        [DisplayName("Код валюти")]
        public CrsCurrCode? CurrCode { get; set; }
        public string CurrCodeFull { get; set; }

        [RequiredLocalized]
        [DisplayName("Сума виплати (надходження)")]
        public decimal? Value { get; set; }

        /// <summary>
        /// True only when an amount has been entered, following the same *Specified naming used for
        /// XML output.
        /// </summary>
        public bool ValueSpecified => Value != null;

    }

    public class AccountViewModel
    {
        public long Id { get; set; }
        public string Number { get; set; }
        public bool IsJur { get; set; }
        public decimal? Balance { get; set; }
        public string BalanceCurrCode { get; set; }
        public long Payments { get; set; }
        public string HolderName { get; set; }
    }

}
