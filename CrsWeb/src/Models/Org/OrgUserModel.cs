/*
 * Two user models for organisations. OrgUserModel is a form with a required, length-capped name,
 * email and password, plus the organisation tree and an Access map from long keys to flags.
 * OrgUserModelOld is a separate shape keyed by organisation code, holding EDRPOU, phone, a
 * regex-checked tax number, name, job, group and role fields.
 */
using ComponentsCommon.Validation.Attributes;
using CrsWeb.Resources.Models;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Org
{
    public class OrgUserModel
    {
        public long Id { get; set; }

        [RequiredLocalized()]
        [DisplayName("П.І.Б")]
        [MaxLengthLocalized(200)]
        public string? Name {get;set;}

        [RequiredLocalized()]
        [EmailAddress(ErrorMessageResourceType = typeof(Resources.Models.MessagesResource), ErrorMessageResourceName = "FieldMustBeEmail")]
        [DataType(DataType.EmailAddress)]
        [DisplayName("Email")]
        [MaxLengthLocalized(200)]
        public string? Email { get; set; }

        /// <summary>
        /// Uses the plain Required attribute with a message from the shared validation resources
        /// instead of RequiredLocalized. The 7 to 100 length range matches the password change
        /// form.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(ComponentsCommon.Resources.ValidationMessages), ErrorMessageResourceName = "RequiredAttribute")]
        [DisplayName("Пароль")]
        [MinLengthLocalized(7)]
        [MaxLengthLocalized(100)]
        [DataType(DataType.Password)]
        public string? Password { get; set; }

        public List<OrgTreeViewModel>? Orgs { get; set; }

        public Dictionary<long,bool>? Access { get; set; }

        public OrgUserModel() { }
    }
    public class OrgUserModelOld
    {
        public long OrgCode { get; set; }

        [RequiredLocalized]
        [Display(Name = "Edrpou", ResourceType = typeof(Resources.Models.GlobalResource))]
        public string? Edrpou { get; set; }

        /// <summary>
        /// Serialised as "CODE" in JSON; the other properties keep their own names.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("CODE")]
        public long Code { get; set; }

        public bool AddUserByPhone { get; set; }

        [Display(Name = "phone", ResourceType = typeof(Resources.Models.GlobalResource))]
        public string? Phone { get; set; }

        /// <summary>
        /// Accepts 8 to 10 digits, or two Ukrainian letters of either case followed by exactly six
        /// digits. For example "12345678" and "АБ123456" match, but "1234567" and "АБ1234567" do
        /// not. This is the same pattern as OrgUtils.PatternEdrpou.
        /// </summary>
        [Display(Name = "Inn", ResourceType = typeof(Resources.Models.GlobalResource))]
        [RegularExpression("^(\\d{8,10}|[ЙЦУКЕНГШЩЗХЇФІВАПРОЛДЖЄЯЧСМИТЬБЮйцукенгшщзхїфівапролджєячсмитьбю]{2}\\d{6})$", ErrorMessageResourceType = typeof(Resources.Models.MessagesResource), ErrorMessageResourceName = "innRules")]
        public string? Drfo { get; set; }

        [Display(Name = "userFio", ResourceType = typeof(Resources.Models.GlobalResource))]
        public string? Name { get; set; }
        public long GroupId {  get; set; }

        [Display(Name = "post", ResourceType = typeof(Resources.Models.GlobalResource))]
        public string? Job { get; set; }

        /// <summary>
        /// Roles, Role and RoleName are separate properties; nothing in this class links the
        /// selected Role to an entry in the map.
        /// </summary>
        public Dictionary<long, string>? Roles { get; set; }
        public long Role { get; set; }
        public string? RoleName { get; set; }

    }
}
