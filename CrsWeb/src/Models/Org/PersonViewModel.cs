/*
 * Contact person of an organisation, serialised with upper-case JSON keys. It holds a tax number,
 * name, position, two phones, email, driver's licence number and default and driver flags. Number,
 * name, position and email are required, and the licence number becomes required only when
 * IsDriver is true. DtPersonViewModel adds the parent organisation's code and EDRPOU and an
 * IsOrgPerson flag.
 */
using ComponentsCommon.Validation.Attributes;
using FoolProof.Core;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Org
{
    public class PersonViewModel
    {
        [System.Text.Json.Serialization.JsonPropertyName("CODE")]
        public long Code { set; get; }

        /// <summary>
        /// Uses the same length, pattern and 10-character cap as the organisation's Edrpou field.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("NUM")]
        [DisplayName("РНОКПП")]
        [RequiredLocalized()]
        [EdrpouRnokppLength()]
        [EdrpouRnokppRegex(CommonRegex.EdrpouRnokpp)]
        [MaxLengthLocalized(10)]
        public string? Num { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("NAME")]
        [RequiredLocalized()]
        [MaxLengthLocalized(256)]
        [DisplayName("Власне ім’я та прізвище")]
        public string Name { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("POSITION")]
        [RequiredLocalized()]
        [MaxLengthLocalized(256)]
        [DisplayName("Посада")]
        public string? Position { get; set; }

        /// <summary>
        /// RequiredIfTrue reads IsDriver on the same object. With IsDriver false a missing number
        /// is accepted; with true it must be given. Any value given must be exactly 9 characters
        /// either way.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("DRIVERLICENUM")]
        [DisplayName("Номер посвідчення водія")]
        [RequiredIfTrue("IsDriver",
        ErrorMessageResourceName = "PropertyValueRequired",
        ErrorMessageResourceType = typeof(Resources.Models.MessagesResource))]
        [StringLengthLocalized(9, MinimumLength = 9)]
        public string? DriverLiceNum { get; set; }

        /// <summary>
        /// Both phone fields are only capped at 20 characters; DataType affects rendering, not
        /// validation.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("NUMTEL")]
        [DisplayName("Основний телефон")]
        [MaxLengthLocalized(20)]
        [DataType(DataType.PhoneNumber)]
        public string? NumTel { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("MOBTEL")]
        [DisplayName("Мобільний телефон")]
        [MaxLengthLocalized(20)]
        [DataType(DataType.PhoneNumber)]
        public string? MobTel { get; set; }

        /// <summary>
        /// Required and checked by EmailAddress, with the format message taken from the shared
        /// messages resource.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("EMAIL")]
        [DisplayName("Електронна адреса")]
        [RequiredLocalized()]
        [MaxLengthLocalized(256)]
        [DataType(DataType.EmailAddress)]
        [EmailAddress(ErrorMessageResourceType = typeof(Resources.Models.MessagesResource), ErrorMessageResourceName = "FieldMustBeEmail")]
        public string? Email { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("ISDEFAULT")]
        [DisplayName("Додати відповідальну особу в е-ТТН")]
        public bool IsDefault { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("ISDRIVER")]
        [DisplayName("Водій")]
        public bool IsDriver { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("IDPARENT")]
        public long IdParent { get; set; }
    }
    /// <summary>
    /// Flattened row variant that carries the parent organisation's code and EDRPOU beside the
    /// person's own fields.
    /// </summary>
    public class DtPersonViewModel : PersonViewModel
    {
        [System.Text.Json.Serialization.JsonPropertyName("PARENTCODE")]
        public long ParentCode { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("PARENTEDRPOU")]
        public string ParentEdrpou { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("ISORGPERSON")]
        public bool IsOrgPerson { get; set; }
    }
}
