/*
 * Organisation form model serialised with upper-case JSON keys and validated for EDRPOU/RNOKPP,
 * name, address parts and zip. A constructor fills it from a certificate's subject. DtOrgViewModel
 * adds a nested PERSON and OrgParticipantModel adds IDUSER and ISORG; both inherit every field and
 * attribute.
 */
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Org
{
    public class OrgViewModelOld
    {

        [System.Text.Json.Serialization.JsonPropertyName("CODE")]
        public long Code { set; get; }

        /// <summary>
        /// Length and format come from EdrpouRnokppLength and EdrpouRnokppRegex using
        /// CommonRegex.EdrpouRnokpp. MaxLengthLocalized(10) caps the value on top of them.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("EDRPOU")]
        [DisplayName("ЄДРПОУ/РНОКПП")]
        [RequiredLocalized()]
        [EdrpouRnokppLength()]
        [EdrpouRnokppRegex(CommonRegex.EdrpouRnokpp)]
        [MaxLengthLocalized(10)]
        public string? Edrpou { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("NAME")]
        [DisplayName("Найменування/Власне ім’я ПРІЗВИЩЕ")]
        [MaxLengthLocalized(500)]
        [RequiredLocalized()]
        public string? Name { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("LOCALITY")]
        [DisplayName("Населений пункт")]
        [MaxLengthLocalized(256)]
        public string? Locality { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("REGION")]
        [DisplayName("Область/Район")]
        [MaxLengthLocalized(256)]
        public string? Region { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("STREET")]
        [DisplayName("Адреса (вулиця і номер будівлі)")]
        [MaxLengthLocalized(256)]
        public string? Street { get; set; }

        /// <summary>
        /// Minimum and maximum are both 5, so a given value must be exactly five characters. No
        /// required attribute is applied.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("ZIP")]
        [DisplayName("Індекс")]
        [StringLengthLocalized(5, MinimumLength = 5)]
        public string? Zip { get; set; }

        public OrgViewModelOld() { }

        /// <summary>
        /// Copies six subject fields from the certificate. Code is not set and stays 0. ci.subject
        /// is dereferenced directly, so it must not be null.
        /// </summary>
        public OrgViewModelOld(CSPLibNET.UACertificateInfo ci)
        {
            Edrpou = ci.subject.EDRPOU;
            Name = ci.subject.organizationName;
            Locality = ci.subject.locality;
            Region = ci.subject.province;
            Street = ci.subject.address;
            Zip = ci.subject.postalCode;
        }
    }
    /// <summary>
    /// Adds the responsible person under the JSON key "PERSON"; a null value leaves it out of
    /// validation of the nested object.
    /// </summary>
    public class DtOrgViewModel : OrgViewModelOld
    {
        [System.Text.Json.Serialization.JsonPropertyName("PERSON")]
        public PersonViewModel? Person { set; get; }
    }

    /// <summary>
    /// Adds the owning user id and an organisation flag under "IDUSER" and "ISORG".
    /// </summary>
    public class OrgParticipantModel : OrgViewModelOld
    {
        [System.Text.Json.Serialization.JsonPropertyName("IDUSER")]
        public long IdUser { set; get; }

        [System.Text.Json.Serialization.JsonPropertyName("ISORG")]
        public bool IsOrg { set; get; }
    }

}
