/*
 * Holds an organization's editable record and its lists of names, identification numbers and
 * addresses. Each field has attribute limits, and a Validate step consults IOrgStore taken from
 * the validation context. Validate adds errors for an API token the store rejects, a malformed
 * EDRPOU on entries without ParentId, and an EDRPOU the store reports as taken. UserOrgModel
 * extends the record with user and role ids. OrgName turns a stored type value of "0" into no
 * type.
 */
using ComponentsCommon.Validation.Attributes;
using CrsWeb.Resources.Models;
using FoolProof.Core;
using Newtonsoft.Json;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace CrsWeb.Models.Org;

public class OrgModel : IValidatableObject
{
	public long Code { get; set; }

	//if null then filial
	[RequiredIf("ParentId", Operator.EqualTo, null, "Поле \"ЄДРПОУ\" необхідно заповнити.")]
	[Display(Name = nameof(Resources.Models.GlobalResource.Edrpou), ResourceType = typeof(Resources.Models.GlobalResource))]
	[MaxLengthLocalized(200)]
	public string? Edrpou { get; set; }

	[DisplayName("Реєстраційний № в Переліку ПФУ")]
	[RequiredLocalized]
	[MaxLengthLocalized(200)]
	public string Dept { get; set; }

	public string Name { get; set; }

	public long? ParentId { get; set; }

	[DisplayName("Дата реєстрації в Переліку ПФУ")]
	public DateTime? PFUStartDate { get; set; }

	[DisplayName("Дата зняття з обліку в ПФУ")]
	public DateTime? PFUEndDate { get; set; }

	public List<OrgName> Names { get; set; }

	public List<IdentNum> IdentNums { get; set; }

	/// <summary>
	/// Serialized to JSON under the key ResCountryCode, not Residency.
	/// </summary>
	[DisplayName("Код країни резиденства")]
	[JsonProperty("ResCountryCode")]
	public string Residency { get; set; }

	public List<Address> Addresses { get; set; }

	[DisplayName("Найменування")]
	[MaxLengthLocalized(200)]
	public string TaxInspName { get; set; }

	[DisplayName("Код")]
	[MaxLengthLocalized(200)]
	public string TaxInspCode { get; set; }

	[DisplayName("Контактні дані")]
	[MaxLengthLocalized(4000)]
	public string Contacts { get; set; }

	/// <summary>
	/// Capped at 48 characters; Validate also asks the store whether this token may be used for
	/// this Code.
	/// </summary>
	[DisplayName("API токен")]
	[MaxLengthLocalized(48)]
	public string ApiKey { get; set; }

	/// <summary>
	/// Set only inside Validate from the validation context's services, so it stays null until
	/// Validate runs.
	/// </summary>
	private IOrgStore _orgStore;

	public OrgModel()
	{

	}

	/// <summary>
	/// Copies only Code, Edrpou, Dept and Name; the lists and other fields stay null.
	/// </summary>
	public OrgModel(BratavexContextOrg org)
	{
		Code = org.Code;
		Edrpou = org.Edrpou;
		Dept = org.Dept;
		Name = org.Name;
	}

	/// <summary>
	/// Compares the same four fields the constructor copies, using ordinal string equality, where
	/// two nulls count as equal. IdUser and IdRole are ignored. This is an overload taking
	/// UserOrgModel, not an override of object.Equals.
	/// </summary>
	public bool Equals(UserOrgModel org)
	{
		if (Code != org.Code)
			return false;

		if (Edrpou != org.Edrpou)
			return false;

		if (Dept != org.Dept)
			return false;

		if (Name != org.Name)
			return false;

		return true;
	}

	/// <summary>
	/// Requires IOrgStore to be resolvable from the context. Both store calls are awaited
	/// synchronously through Result. Up to three errors can be returned, and an empty list means
	/// the object is valid.
	/// </summary>
	public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
	{
		List<ValidationResult> l = new List<ValidationResult>();

		_orgStore = validationContext.GetService<IOrgStore>();

		// A null or empty key skips the token check; otherwise a false result from the store adds
		// an error against ApiKey.
		if (!string.IsNullOrEmpty(ApiKey))
		{
			var tokenCheck = _orgStore.ValidateTokenAsync(Code, ApiKey);
			if (!tokenCheck.Result)
			{
				l.Add(new ValidationResult("Поточний токен вже використовується, згенеруйте будь ласка ще один.", new List<string>() { nameof(ApiKey) }));
			}
		}

		// only for root org with Edrpou
		if (!ParentId.HasValue)
		{
			//валідація ЄДРПОУ
			Match edrpouMask = Regex.Match(Edrpou, @"^(\d{8,10}|[ЙЦУКЕНГШЩЗХЇФІВАПРОЛДЖЄЯЧСМИТЬБЮйцукенгшщзхїфівапролджєячсмитьбю]{2}\d{6})$");

			// The pattern accepts 8 to 10 digits, or two Cyrillic letters followed by six digits.
			// For example, 12345678 and АБ123456 pass, while the seven-digit 1234567 fails.
			if (!edrpouMask.Success)
				l.Add(new ValidationResult(string.Format(Resources.Models.GlobalResource.EdrpouRules, Resources.Models.GlobalResource.Edrpou), new List<string>() { nameof(Edrpou) }));
		}

		// Runs for every entry, including those with a parent; a non-empty string from the store
		// is itself used as the error text.
		var code = _orgStore.CheckEdrpouUnique(Edrpou, Code);
		if (!string.IsNullOrEmpty(code.Result))
		{
			l.Add(new ValidationResult(code.Result, new List<string>() { nameof(Edrpou) }));
		}
	
		return l;
	}
}

public class UserOrgModel : OrgModel
{
	public long IdUser { get; set; }

	public long IdRole { get; set; }

	public UserOrgModel()
	{

	}

	/// <summary>
	/// IdRole comes from org.Role, and IdUser stays 0.
	/// </summary>
	public UserOrgModel(BratavexContextOrg org) : base(org)
	{
		IdRole = org.Role;
	}
}

/// <summary>
/// Flat pairing of organization and user fields, with no logic.
/// </summary>
public class OrgUserInfo
{
	public long OrgCode { get; set; }

	public string OrgEdrpou { get; set; }

	public string OrgName { get; set; }

	public long UserCode { get; set; }

	public string UserName { get; set; }

	public string UserPhone { get; set; }
}

/// <summary>
/// typeValue is the serialized form, written as Type in both JSON and XML. Type itself is ignored
/// by both serializers and is the view used for editing and validation.
/// </summary>
public class OrgName
{
	private string _typeValue;

	public long Id { get; set; }

	public long Org { get; set; }

	[DisplayName("Найменування")]
	[RequiredLocalized]
	[MaxLengthLocalized(200)]
	public string Name { get; set; }

	[JsonProperty("Type")]
	[XmlElement("Type")]
	public string typeValue
	{
		get => _typeValue;
		set => _typeValue = value;
	}

	[XmlIgnore]
	[JsonIgnore]
	public bool typeSpecified { get; set; }

	[XmlIgnore]
	[JsonIgnore]
	[DisplayName("Тип найменування")]
	[MaxLengthLocalized(200)]
	public string? Type
	{
		get
		{
			// A raw "0" reads back as null, so a deserialized "0" shows as no type.
			if (_typeValue == "0") return null;

			return _typeValue;
		}
		set
		{
			// Assigning "0" clears the value to null and sets typeSpecified to false. Assigning a
			// new, different value stores it and sets typeSpecified to true.
			if (value != "0" && _typeValue != value)
			{
				_typeValue = value;
				typeValue = value;
				typeSpecified = true;
			}
			else
			{
				_typeValue = null;
				typeValue = null;
				typeSpecified = false;
			}
		}
	}
}

/// <summary>
/// Serialized to JSON as IN, INType and issuedBy. Num is required, and Country is limited to two
/// characters.
/// </summary>
public class IdentNum
{
	public long Id { get; set; }

	public long Org { get; set; }

	[DisplayName("Ідентифікаційний №")]
	[MaxLengthLocalized(200)]
	[RequiredLocalized]
	[JsonProperty("IN")]
	public string Num { get; set; }

	[DisplayName("Тип ідентифікаційного №")]
	[JsonProperty("INType")]
	[MaxLengthLocalized(200)]
	public string Type { get; set; }

	[DisplayName("Код країни, яка видала ідентифікаційний №")]
	[JsonProperty("issuedBy")]
	[MaxLengthLocalized(2)]
	public string Country { get; set; }

	public long? ParentId { get; set; }
}
