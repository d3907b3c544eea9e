/*
 * Models an organisation's data: tax residence countries, identification numbers, names and
 * addresses. OrganisationExtension is a variant that also carries a DocSpec header. Coded values
 * follow one pattern throughout: a nullable enum property for the program and a string property
 * that XML and JSON serialize. Setting either one updates the other, and text that is not an enum
 * name stays as text alongside a null enum. The ...Specified members follow the XmlSerializer
 * convention, and AccountHolder also uses several of them to decide whether any organisation data
 * is present.
 */
using System;
using Newtonsoft.Json;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Doc
{
	[Serializable, XmlType]
	public class Organisation
	{
		/// <summary>ИД в БД</summary>
		[XmlIgnore, JsonIgnore]
		public long Id { get; set; }

		#region Код страны налогового резидентства

		/// <summary>
		/// Uses the parsed list, so a list whose strings are all unknown codes counts as not
		/// specified.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public bool ResCountryCodeSpecified => ResCountryCode != null && ResCountryCode.Count > 0;

		[XmlIgnore, JsonIgnore]
		private List<CrsCountryCode>? _resCountryCode { get; set; }

		[JsonIgnore, XmlIgnore]
		public List<CrsCountryCode>? ResCountryCode
		{
			// An explicitly set list takes priority; otherwise the list is parsed from the strings
			// on each read, so edits to that returned list are not kept. An unknown code is
			// left out of the list.
			get
			{
				if (_resCountryCode != null) return _resCountryCode;

				if (ResCountryCodeJSON != null)
				{
					var list = ResCountryCodeJSON.Where(s => s != null && Enum.IsDefined(typeof(CrsCountryCode), s)).Select(s => Enum.Parse<CrsCountryCode>(s)).ToList();
					return list;
				}
				
				return null;
			}
			set
			{
				// The setter needs a non-null list. It copies the codes into strings but keeps the
				// list object itself. Later edits to that list therefore show up in reads of
				// ResCountryCode, but not in the serialized strings.
				ResCountryCodeJSON = value!.Select(s => s.ToString()).ToList();
				_resCountryCode = value;
			}
		}

		[JsonProperty("ResCountryCode"), XmlElement("ResCountryCode")]
		public List<string>? ResCountryCodeJSON { get; set; }

		#endregion


		#region Идентификационный номер 

		[XmlElement("IN")]
		public List<InType> In { get; set; }

		/// <summary>Задан ли</summary>
		[XmlIgnore, JsonIgnore]
		public bool InSpecified
		{
			get
			{
				if (In == null || In.Count == 0) return false;
				// One entry with a non-null type, a non-null value or an issuing country is
				// enough, even if the type or value is an empty string.
				return In.Any(s => s.INType != null || s.Value != null || s.IssuedByJSONSpecified);
			}
		}

		#endregion


		#region Название раздела "Реквизиты структуры, в которой работает контролирующее лицо"

		[XmlElement("Name")]
		public List<OrganisationName> Name { get; set; }

		[XmlIgnore, JsonIgnore]
		public bool NameSpecified
		{
			get
			{
				if (this.Name == null || this.Name.Count == 0)
					return false;
				// Names count when any entry has a name type string or non-empty name text.
				return Name.Any(s => s.NameTypeJSONSpecified || !string.IsNullOrEmpty(s.Value));
			}
		}

		#endregion


		#region Адрес

		[XmlElement("Address")]
		public List<CrsRepAddress> Address { get; set; }

		[XmlIgnore, JsonIgnore]
		public bool AddressSpecified
		{
			get
			{
				if (Address == null || Address.Count == 0)
					return false;
				// An address counts when any entry has a legal address type, a fixed address, free
				// text or a country code.
				return Address.Any(s => s.LegalAddressTypeJSONSpecified || s.AddressFixSpecified || !string.IsNullOrEmpty(s.AddressFree) || s.CountryCodeJSONSpecified);
			}
		}
		#endregion


		#region ФЛАГИ ДЛЯ ВНУТРЕННЕГО ИСПОЛЬЗОВАНИЯ

		[JsonIgnore, XmlIgnore]
		public bool? ResCountryCodeChanged { get; set; } = false;

		#endregion
	}


	[Serializable, XmlType]
	public class OrganisationExtension
	{
		/// <summary>ИД в БД</summary>
		[XmlIgnore, JsonIgnore]
		public long Id { get; set; }

		#region Код страны налогового резидентства
		/// <summary>
		/// Reads follow the same rule as in Organisation: a list set through this property is
		/// returned as is, otherwise a new list is built from the strings on each read.
		/// </summary>
		[XmlElement("ResCountryCode"), JsonIgnore, XmlIgnore]
		public List<CrsCountryCode?>? ResCountryCode
		{
			get
			{
				if (_resCountryCode != null) return _resCountryCode;

				if (ResCountryCodeJSON != null)
				{
					// Unlike Organisation, unknown codes become null entries instead of being left
					// out, so the list keeps the same length and order as the strings.
					var list = ResCountryCodeJSON.Select(s => Enum.IsDefined(typeof(CrsCountryCode), s) ? Enum.Parse<CrsCountryCode>(s) : (CrsCountryCode?)null).ToList();
					return list;
				}
				
				return null;
			}
			set
			{
				// Nullable ToString gives an empty string for a null entry. A list holding a null
				// and one code becomes an empty string plus the code's name, and reading those
				// strings back turns the empty string into null again.
				ResCountryCodeJSON = value!.Select(s => s.ToString()).ToList()!;
				_resCountryCode = value;
			}
		}

		[XmlIgnore, JsonIgnore]
		private List<CrsCountryCode?>? _resCountryCode { get; set; }

		[JsonProperty("ResCountryCode"), XmlElement("ResCountryCode")]
		public List<string>? ResCountryCodeJSON { get; set; }

		#endregion


		#region Идентификационный номер 

		[XmlElement("IN")]
		public List<InType> In { get; set; }

		#endregion


		#region Название раздела "Реквизиты структуры, в которой работает контролирующее лицо"

		[XmlElement("Name")]
		public List<OrganisationName> Name { get; set; }
		#endregion


		#region Адрес

		[XmlElement("Address")]
		public List<CrsRepAddress> Address { get; set; }

		/// <summary>
		/// Same test as Organisation.AddressSpecified.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public bool AddressSpecified
		{
			get
			{
				if (Address == null || Address.Count == 0)
					return false;
				return Address.Any(s => s.LegalAddressTypeJSONSpecified || s.AddressFixSpecified || !string.IsNullOrEmpty(s.AddressFree) || s.CountryCodeJSONSpecified);
			}
		}
		#endregion

		#region Заголовок

		/// <summary>
		/// Header of the data block, serialized as a DocSpec element carrying its reference
		/// identifiers.
		/// </summary>
		public DocSpec? DocSpec { get; set; }
		#endregion
	}


	/// <summary> Идентификационный номер(а) налогоплательщика</summary>
	[Serializable, XmlType]
	public class InType
	{
		/// <summary>ИД в БД</summary>
		[XmlIgnore, JsonIgnore]
		public long Id { get; set; }

		/// <summary>Действие в БД с записью</summary>
		[XmlIgnore, JsonIgnore]
		public RecordAction Action { get; set; }

		/// <summary>Сигнал о том, что значение проверено (для генерации нового файла)</summary>
		[XmlIgnore, JsonIgnore]
		public bool IsVerified { get; set; }

		#region Код страны, которая выдала ИНН - IssuedBy

		/// <summary>
		/// String form of IssuedBy that the serializers read and write; both setters keep it in
		/// step with the enum.
		/// </summary>
		private string? _issuedByJSON { get; set; }

		[XmlIgnore, JsonIgnore, DisplayName("Код країни, яка видала ідентифікаційний №")]
		public CrsCountryCode? IssuedBy
		{
			get { return _issuedByValue; }
			set
			{
				_issuedByValue = value;
				_issuedByJSON = value?.ToString();
			}
		}
		private CrsCountryCode? _issuedByValue;

		[JsonProperty("IssuedBy"), XmlAttribute("issuedBy")]
		public string? IssuedByJSON
		{
			get { return _issuedByJSON; }
			set
			{
				// Empty or unknown text leaves IssuedBy null, but the text is still written back
				// as the issuedBy attribute.
				_issuedByValue = string.IsNullOrEmpty(value) || !Enum.IsDefined(typeof(CrsCountryCode), value)
					? null
					: Enum.Parse<CrsCountryCode>(value);
				_issuedByJSON = value;
			}
		}

		/// <summary>
		/// When false, XmlSerializer leaves out the issuedBy attribute.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public bool IssuedByJSONSpecified => !string.IsNullOrEmpty(_issuedByJSON);

		#endregion


		/// <summary>Тип идентификационного номера, используемого юрисдикцией эмитента</summary>
		[XmlAttribute, DisplayName("Тип ідентифікаційного №")]
		[MaxLengthLocalized(200)]
		public string INType { get; set; } = null!;

		/// <summary>Значение идентификационного номера</summary>
		[XmlText, DisplayName("Ідентифікаційний №")]
		[MaxLengthLocalized(200)]
		public string Value { get; set; } = null!;
	}


	[Serializable, XmlType]
	public class OrganisationName
	{
		public OrganisationName() { }
		/// <summary>
		/// An empty type leaves NameType untouched. A type that is not an enum name sets NameType
		/// to null, which also clears the string form, so unlike NameTypeJSON this constructor does
		/// not keep unknown text.
		/// </summary>
		public OrganisationName(string typeValue, string name)
		{
			if (!string.IsNullOrEmpty(typeValue))
				NameType = Enum.IsDefined(typeof(CrsNameType), typeValue)
					? Enum.Parse<CrsNameType>(typeValue)
					: null;
			Value = name;
		}

		/// <summary>ИД в БД</summary>
		[XmlIgnore, JsonIgnore]
		public long Id { get; set; }

		/// <summary>Действие в БД с записью</summary>
		[XmlIgnore, JsonIgnore]
		public RecordAction Action { get; set; }

		[DisplayName("Тип найменування"), XmlIgnore, JsonIgnore]
		public CrsNameType? NameType
		{
			get { return _nameType; }
			set
			{
				// CrsNameType.Null clears the typed value, while the string still receives the
				// enum name.
				_nameType = (value == null || value == CrsNameType.Null) ? null : value;
				_nameTypeJSON = value?.ToString();
			}
		}
		private CrsNameType? _nameType;

		[XmlAttribute("nameType"), JsonProperty("nameType")]
		public string? NameTypeJSON
		{
			get { return _nameTypeJSON; }
			set
			{
				// Unknown text is kept as written, with a null NameType.
				if (!string.IsNullOrEmpty(value) && Enum.IsDefined(typeof(CrsNameType), value))
				{
					var type = Enum.Parse<CrsNameType>(value);
					_nameType = (type == CrsNameType.Null) ? null : type;
				}
				else
				{
					_nameType = null;
				}
				_nameTypeJSON = value;
			}
		}

		/// <summary>
		/// Controls whether XmlSerializer writes the nameType attribute.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public bool NameTypeJSONSpecified => !string.IsNullOrEmpty(_nameTypeJSON);
		private string? _nameTypeJSON;

		/// <summary>
		/// The name is the element's text, written after the nameType attribute, and is limited to
		/// 200 characters.
		/// </summary>
		[XmlText, DisplayName("Найменування")]
		[MaxLengthLocalized(200)]
		public string Value { get; set; } = null!;
	}


	/// <summary>Заголовок</summary>
	[Serializable, XmlType(AnonymousType = true)]
	public class DocSpec
	{
		#region Код типа сообщения - DocTypeIndic

		[XmlIgnore, JsonIgnore]
		public CrsDocTypeIndic? DocTypeIndic
		{
			get { return _docTypeIndic; }
			set
			{
				_docTypeIndic = value;
				_docTypeIndicJSON = value?.ToString();
			}
		}
		private CrsDocTypeIndic? _docTypeIndic;

		[JsonProperty("DocTypeIndic"), XmlElement("DocTypeIndic")]
		public string? DocTypeIndicJSON
		{
			get { return _docTypeIndicJSON; }
			set
			{
				// Empty or unknown text gives a null DocTypeIndic, but the text is still written
				// as the element content.
				_docTypeIndic = string.IsNullOrEmpty(value) || !Enum.IsDefined(typeof(CrsDocTypeIndic), value)
					? null
					: Enum.Parse<CrsDocTypeIndic>(value);
				_docTypeIndicJSON = value;
			}
		}

		/// <summary>
		/// When false, XmlSerializer omits the DocTypeIndic element.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public bool DocTypeIndicJSONSpecified => !string.IsNullOrEmpty(_docTypeIndicJSON);
		private string? _docTypeIndicJSON;

		#endregion


		/// <summary>Уникальный идентификатор блока данных</summary>
		[DisplayName("Унікальний ідентифікатор блоку даних")]
		[MaxLengthLocalized(200)]
		public string DocRefId { get; set; } = null!;

		public string? CorrMessageRefId { get; set; }

		/// <summary>Уникальный идентификатор предыдущего блока данных</summary>
		[MaxLengthLocalized(200)]
		[DisplayName("Унікальний ідентифікатор попереднього блоку даних")]
		public string? CorrDocRefId { get; set; }
	}
}
