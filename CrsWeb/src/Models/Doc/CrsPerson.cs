/*
 * Holds a person's data for a report, along with the parts nested in it: tax numbers, names,
 * addresses, birth details and, at the end, a payment. Most enum-valued fields are kept twice,
 * once as a typed value for code and once as a string that the XML and JSON serializers read and
 * write. The typed setters rewrite the string, and the string setters parse it back. A string that
 * names no enum member gives a null typed value, but the text itself is kept and written out
 * again. Read-only XxxSpecified properties let XmlSerializer skip elements and attributes whose
 * content is blank.
 */
using ComponentsCommon.Validation.Attributes;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CrsWeb.Models.Doc
{
    [Serializable()]
    [XmlType()]
    public class Person
    {
        /// <summary>
        /// Ignored by both XML and JSON, so it never leaves the in-memory model.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public long Id { get; set; }

        /// <summary>
        /// Set only through the ResCountryCode setter. While it is null, the getter rebuilds the
        /// list from ResCountryCodeJSON instead.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        private List<CrsCountryCode> _resCountryCode { get; set; }

        /// <summary>
        /// Once a typed list has been assigned, even an empty one, the getter returns it and no
        /// longer reads the strings. Before that, each read parses ResCountryCodeJSON into a new
        /// list, so adding items to the returned list changes nothing that is stored.
        /// </summary>
        [JsonIgnore()]
        [XmlIgnore()]
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
        public List<CrsCountryCode> ResCountryCode
        {
            get
            {
                if (_resCountryCode != null)
                {
                    return _resCountryCode;
                }
                // This branch runs when only the strings have been filled, as after reading XML or
                // JSON. The null test in the filter is needed because Enum.IsDefined throws on a
                // null value. The name match is case-sensitive, so a lowercased member name is
                // dropped too.
                if(ResCountryCodeJSON != null)
                {
                    // A code string that is not a CrsCountryCode member is left out, as in
                    // Organisation.
                    var _ResCountryCode = ResCountryCodeJSON.Where(s => s != null && System.Enum.IsDefined(typeof(CrsCountryCode), s)).Select(s => System.Enum.Parse<CrsCountryCode>(s)).ToList();
                    return _ResCountryCode;
                }
                return null;
            }
            set
            {
                // A null value clears both lists. An empty list also empties ResCountryCodeJSON,
                // so no old codes are serialized.
                if(value != null && value.Count > 0)
                {
                    // Member names are stored in the same order as the input, so a list of two
                    // codes gives two name strings. The caller's list object itself is kept, so
                    // later edits to it show through the getter but not in the strings.
                    ResCountryCodeJSON = value.Select(s => s.ToString()).ToList();
                    _resCountryCode = value;
                }
                else
                {
                    ResCountryCodeJSON = value == null ? null : new List<string>();
                    // An empty list is stored rather than null, so later reads return that empty
                    // list instead of falling back to the strings.
                    _resCountryCode = value;
                }
            }
        }

        /// <summary>
        /// This is the form both serializers use for residence countries. Because the raw strings
        /// are kept, a code that ResCountryCode filters out still survives reading and writing.
        /// </summary>
        [XmlElement("ResCountryCode")]
        [JsonProperty("ResCountryCode")]
        public List<string> ResCountryCodeJSON { get; set; }




        [XmlElement("TIN")]
        public List<Tin> Tin { get; set; }

        /// <summary>
        /// XmlSerializer writes the TIN elements only when this is true, meaning at least one entry
        /// has an issuing-country string or a non-empty number. When it is true, every entry is
        /// written, blank ones included. When no entry has content, the whole list is left out.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public bool TinSpecified
        {
            get
            {
                if(this.Tin != null && this.Tin.Count() > 0)
                {
                    return this.Tin.Any(s => s.IssuedByJSONSpecified || !String.IsNullOrEmpty(s.Value));
                }
                return false;
            }
        }


        [XmlElement("Name")]
        public List<Name> Name { get; set; }

        /// <summary>
        /// Governs whether the Name elements are written at all. When it is true, every entry in
        /// the list goes out.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public bool NameSpecified
        {
            get
            {
                if (this.Name != null && this.Name.Count() > 0)
                {
                    // Counts as present when any entry has a name type, a non-empty first or last
                    // name or its type, or a general suffix. The Suffix test is true when no item
                    // is empty, so an empty Suffix list also counts. Null FirstName, LastName,
                    // Suffix, MiddleName or GenerationIdentifier on an entry count as missing.
                    return this.Name.Any(s => s.NameTypeJSONSpecified || !String.IsNullOrEmpty(s.FirstName?.Value) || !String.IsNullOrEmpty(s.FirstName?.xnlNameType) || !String.IsNullOrEmpty(s.GeneralSuffix)
                    || (s.Suffix != null && !s.Suffix.Any(i => String.IsNullOrEmpty(i))) || (s.MiddleName != null && s.GenerationIdentifier != null && !s.MiddleName.Any(i => String.IsNullOrEmpty(i.Value) || String.IsNullOrEmpty(i.xnlNameType))
                    && s.GenerationIdentifier.Any(i => String.IsNullOrEmpty(i))) || !String.IsNullOrEmpty(s.LastName?.Value) || !String.IsNullOrEmpty(s.LastName?.xnlNameType));
                }
                return false;
            }
        }


        [XmlElement("Address")]
        public List<CrsRepAddress> Address { get; set; }

        /// <summary>
        /// An entry counts if it has a legal address type string, a fixed address with any filled
        /// part, free-form text, or a country code string. The string forms are what is tested, so
        /// a code that did not parse into the enum still counts.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public bool AddressSpecified
        {
            get
            {
                if (this.Address != null && this.Address.Count() > 0)
                {
                    return this.Address.Any(s => s.LegalAddressTypeJSONSpecified || s.AddressFixSpecified || !String.IsNullOrEmpty(s.AddressFree) || s.CountryCodeJSONSpecified);
                }
                return false;
            }
        }


        [XmlElement("Nationality")]
        public List<CrsCountryCode> Nationality { get; set; }

        /// <summary>
        /// Only the list's size matters here. The items are already enum members, so there is no
        /// blank text to look for.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public bool NationalitySpecified { 
            get 
            { 
                if(this.Nationality != null && this.Nationality.Count() > 0)
                {
                    return true;
                }
                return false;
            } 
        }



        public BirthInfo BirthInfo { get; set; }

        /// <summary>
        /// BirthInfo is written only when it has a country (a code string or a former name), a
        /// city, a city subentity, or a date flagged by BirthDateSpecified. A BirthInfo whose
        /// BirthDate was set directly, without the flag and with nothing else filled, is dropped.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public bool BirthInfoSpecified
        {
            get
            {
                if (this.BirthInfo != null && (this.BirthInfo.CountryInfoSpecified || !String.IsNullOrEmpty(this.BirthInfo.City) || this.BirthInfo.BirthDateSpecified ||
                    !String.IsNullOrEmpty(this.BirthInfo.CitySubentity)))
                {
                    return true;
                }
                return false;
            }
        }






        /// <summary>
        /// Kept out of both output formats, and starts as false rather than null.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public bool? ResCountryCodeChanged { get; set; } = false;
    }



    /// <summary>
    /// A tax identification number with its issuing country. The number is the element's text and
    /// the country is its issuedBy attribute.
    /// </summary>
    [Serializable()]
    [XmlType()]
    public class Tin
    {
        [XmlIgnore()]
        [JsonIgnore()]
        public long Id { get; set; }

        [XmlIgnore()]
        [JsonIgnore()]
        public RecordAction Action { get; set; }

        [XmlIgnore()]
        [JsonIgnore()]
        public bool IsVerified { get; set; }

        /// <summary>
        /// Both fields describe the same issuing country, and each of the two public setters writes
        /// both of them.
        /// </summary>
        private CrsCountryCode? _issuedByValue;
        private string _issuedByJSON { get; set; }


        [DisplayName("Код країни, яка видала ідентифікаційний №")]
        [XmlIgnore()]
        [JsonIgnore()]
        public CrsCountryCode? IssuedBy
        {
            get
            {
                return this._issuedByValue;
            }
            set
            {
                _issuedByValue = value;
                // The typed value becomes its member name for output. Null clears the text, so
                // IssuedByJSONSpecified turns false and no attribute is written.
                _issuedByJSON = value != null ? value.ToString() : null;
            }
        }

        [JsonProperty("IssuedBy")]
        [XmlAttribute("issuedBy")]
        public string IssuedByJSON
        {
            get
            {
                return this._issuedByJSON;
            }
            set
            {
                // Empty or unknown text gives a null IssuedBy while the text itself is kept. For
                // example, a code that is not a CrsCountryCode member leaves IssuedBy null, but
                // IssuedByJSON and the issuedBy attribute still carry it.
                this._issuedByValue = string.IsNullOrEmpty(value) || !Enum.IsDefined(typeof(CrsCountryCode), value) ? (CrsCountryCode?)null : System.Enum.Parse<CrsCountryCode>(value);
                this._issuedByJSON = value;
            }
        }

        /// <summary>
        /// Stops an empty issuedBy attribute from being written. Null or empty text hides it; any
        /// other text, even an unparsed code, shows it.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public bool IssuedByJSONSpecified
        {
            get
            {
                if (string.IsNullOrEmpty(this._issuedByJSON))
                {
                    return false;
                }

                return true;
            }
        }


        [DisplayName("Ідентифікаційний №")]
        [XmlText()]
        [MaxLengthLocalized(200)]
        public string Value { get; set; }
    }


    /// <summary>
    /// One name form of the person. NameType and NameTypeJSON mirror each other the way IssuedBy
    /// and IssuedByJSON do in Tin.
    /// </summary>
    [Serializable()]
    [XmlType()]
    public class Name
    {
        [XmlIgnore()]
        [JsonIgnore()]
        public long Id { get; set; }

        [XmlIgnore()]
        [JsonIgnore()]
        public RecordAction Action { get; set; }




        //статусне звернення - загальне звернення
        [DisplayName("Статусне звернення")]
        [MaxLengthLocalized(200)]
        public string PrecedingTitle { get; set; }



        //список титулів
        [XmlIgnore()]
        [JsonIgnore()]
        public List<KeyValue> TitleRaw { get; set; }

        /// <summary>
        /// Only these string lists are serialized, since the KeyValue lists beside them are ignored
        /// by both serializers. GenerationIdentifier and Suffix follow the same layout.
        /// </summary>
        [XmlElement("Title")]
        public List<string> Title { get; set; }





        //власне ім’я
        public Name_FirstName FirstName { get; set; }


        //середнє ім’я/по-батькові
        [XmlElement("MiddleName")]
        public List<Name_MiddleName> MiddleName { get; set; }

        /// <summary>
        /// True when any entry has text or any entry has a type. If every entry lacks both, all
        /// MiddleName elements are left out.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public bool MiddleNameSpecified
        {
            get
            {
                if(MiddleName != null && MiddleName.Count() > 0)
                {
                    if(MiddleName.Any(a => !string.IsNullOrEmpty(a.Value)) || MiddleName.Any(a => !string.IsNullOrEmpty(a.xnlNameType)))
                    {
                        return true;
                    }
                }
                return false;
            }
        }




        //префікс ім’я
        public Name_NamePrefix NamePrefix { get; set; }

        /// <summary>
        /// Any non-null prefix counts, even one with empty text and type, so an empty NamePrefix
        /// element is written in that case.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public bool NamePrefixSpecified
        {
            get
            {
                if(NamePrefix != null)
                {
                    return true;
                }

                return false;
            }
        }



        //прізвище- загальне звернення
        public Name_LastName LastName { get; set; }



        //список ГЕНЕРАЦІЙНИХ ІДЕНТИФІКАТОРІВ

        [XmlIgnore()]
        [JsonIgnore()]
        public List<KeyValue> GenIdRaw { get; set; }
        [XmlElement("GenerationIdentifier")]
        public List<string> GenerationIdentifier { get; set; }




        //список СУФІКСІВ
        [XmlIgnore()]
        [JsonIgnore()]
        public List<KeyValue> SuffixRaw { get; set; }
        [XmlElement("Suffix")]
        public List<string> Suffix { get; set; }
        [DisplayName("Загальний суфікс")]
        [MaxLengthLocalized(200)]
        public string GeneralSuffix { get; set; }




        private CrsNameType? _nameType;
        private string _nameTypeJSON;


        [DisplayName("Тип імені")]
        [XmlIgnore()]
        [JsonIgnore()]
        public CrsNameType? NameType
        {
            
            get
            {
                return this._nameType;
            }
            // CrsNameType.Null is treated as having no type, so NameType reads back null. The
            // member's name is still stored as the string, which makes NameTypeJSONSpecified true.
            set
            {
                this._nameType = value == null || value == CrsNameType.Null ? null : value;
                this._nameTypeJSON = value == null ? null : value.ToString();
            }
              
        }

        [JsonProperty("nameType")]
        [XmlAttribute("nameType")]
        public string NameTypeJSON
        {
            get
            {
                return this._nameTypeJSON;
            }
            set
            {
                // Only exact member names parse. Empty text, unknown text or the Null member all
                // give a null NameType, and the raw text is kept for output in every case.
                if(!String.IsNullOrEmpty(value) && Enum.IsDefined(typeof(CrsNameType), value))
                {
                    var crsNameType = System.Enum.Parse<CrsNameType>(value);
                    _nameType = crsNameType == CrsNameType.Null ? null : crsNameType;
                }
                else
                {
                    _nameType = null;
                }
                this._nameTypeJSON = value;
            }
        }


        /// <summary>
        /// Hides the nameType attribute when the stored text is null or empty.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public bool NameTypeJSONSpecified
        {
            get
            {
                if (string.IsNullOrEmpty(this._nameTypeJSON))
                {
                    return false;
                }

                return true;
            }
        }
    }




    /// <summary>
    /// Value becomes the element text and xnlNameType an attribute of the same name. The
    /// middle-name, prefix and last-name classes below use the same layout.
    /// </summary>
    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class Name_FirstName
    {
        [XmlAttribute()]
        [DisplayName("Тип власного імені")]
        [MaxLengthLocalized(200)]
        public string xnlNameType { get; set; }


        [RequiredLocalized]
        [MaxLengthLocalized(200)]
        [DisplayName("Власне ім'я")]
        [XmlText()]
        public string Value { get; set; }
    }


    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class Name_MiddleName
    {
        [XmlIgnore()]
        [JsonIgnore()]
        public long Id { get; set; }
        [XmlAttribute()]
        [DisplayName("Тип середнього імені")]
        [MaxLengthLocalized(200)]
        public string xnlNameType { get; set; }
        [DisplayName("Середнє ім’я/по батькові")]
        [MaxLengthLocalized(200)]
        [XmlText()]
        public string Value { get; set; }
    }



    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class Name_NamePrefix
    {
        [XmlAttribute()]
        [MaxLengthLocalized(200)]
        [DisplayName("Тип префіксу")]
        public string xnlNameType { get; set; }
        [DisplayName("Префікс імені")]
        [MaxLengthLocalized(200)]
        [XmlText()]
        public string Value { get; set; }
    }




    [Serializable()]
    public class Name_LastName
    {
        [XmlAttribute()]
        [MaxLengthLocalized(200)]
        [DisplayName("Тип прізвища")]
        public string xnlNameType { get; set; }
        [DisplayName("Прізвище")]
        [MaxLengthLocalized(200)]
        [RequiredLocalized]
        [XmlText()]
        public string Value { get; set; }
    }



    /// <summary>
    /// One address. The country code and the legal address type each use the typed-plus-string
    /// pairing seen in Tin and Name.
    /// </summary>
    [Serializable()]
    [XmlType()]
    public class CrsRepAddress
    {
        private CrsCountryCode? _countryCode;
        private string _countryCodeJSON;

        [XmlIgnore()]
        [JsonIgnore()]
        public long Id { get; set; }
        [XmlIgnore()]
        [JsonIgnore()]
        public RecordAction Action { get; set; }



        [DisplayName("Код країни")]
        [XmlIgnore()]
        [JsonIgnore()]
        public CrsCountryCode? CountryCode
        {
            get
            {
                return this._countryCode;
            }
            set
            {
                _countryCode = value;
                // Writes the member name as the element text. Null clears it, which hides the
                // CountryCode element.
                _countryCodeJSON = value != null ? value.ToString() : null;
            }
        }


        [XmlIgnore()]
        [JsonIgnore()]
        public bool CountryCodeJSONSpecified
        {
            get
            {
                if (string.IsNullOrEmpty(this._countryCodeJSON))
                {
                    return false;
                }

                return true;
            }
        }

        [XmlElement("CountryCode")]
        [JsonProperty("CountryCode")]
        public string CountryCodeJSON
        {
            get
            {
                return this._countryCodeJSON;
            }
            set
            {
                // Unknown text keeps its value: CountryCode reads null, while CountryCodeJSON and
                // CountryCodeJSONSpecified still report the code, so it is written back out.
                this._countryCode = string.IsNullOrEmpty(value) || !Enum.IsDefined(typeof(CrsCountryCode), value) ? (CrsCountryCode?)null : System.Enum.Parse<CrsCountryCode>(value);
                this._countryCodeJSON = value;
            }
        }


        //адреса строго фіксована
        [XmlElement("AddressFix")]
        public AddressFix AddressFix { get; set; }

        /// <summary>
        /// False when AddressFix is null or all nine of its fields are null or empty. A single
        /// filled field, such as PostCode alone, is enough to write the whole element.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public bool AddressFixSpecified
        {
            get
            {
                if(this.AddressFix == null || (String.IsNullOrEmpty(this.AddressFix.BuildingIdentifier) &&
                    String.IsNullOrEmpty(this.AddressFix.City) && String.IsNullOrEmpty(this.AddressFix.SuiteIdentifier)
                     && String.IsNullOrEmpty(this.AddressFix.FloorIdentifier) && String.IsNullOrEmpty(this.AddressFix.CountrySubentity)
                     && String.IsNullOrEmpty(this.AddressFix.POB) && String.IsNullOrEmpty(this.AddressFix.DistrictName) &&
                     String.IsNullOrEmpty(this.AddressFix.PostCode) && String.IsNullOrEmpty(this.AddressFix.Street)))
                {
                    return false;
                }
                return true;
            }
        }



        [XmlElement("AddressFree")]
        [DisplayName("Адреса (довільна форма)")]
        [MaxLengthLocalized(4000)]
        public string AddressFree { get; set; }


        private CrsLegalAddressType? _legalAddressTypeValue;

        private string _legalAddressTypeJSON;




        [XmlIgnore()]
        [JsonIgnore()]
        [DisplayName("Тип адреси")]
        public CrsLegalAddressType? LegalAddressTypeValue
        {
            get
            {
                return this._legalAddressTypeValue;
            }
            set
            {
                // As with NameType, the Null member reads back as a null typed value, but its name
                // is still stored as the attribute text.
                this._legalAddressTypeValue = value == null || value == CrsLegalAddressType.Null ? null : value;
                this._legalAddressTypeJSON = value == null ? null : value.ToString();
            }
        }


        [JsonProperty("legalAddressType")]
        [XmlAttribute("legalAddressType")]
        public string LegalAddressTypeJSON
        {
            get
            {
                return this._legalAddressTypeJSON;
            }
            set
            {
                // Parses only exact member names. Anything else, or the Null member, gives a null
                // typed value while the text is kept.
                if (!String.IsNullOrEmpty(value) && Enum.IsDefined(typeof(CrsLegalAddressType), value))
                {
                    var legAddressType = System.Enum.Parse<CrsLegalAddressType>(value);
                    _legalAddressTypeValue = legAddressType == CrsLegalAddressType.Null ? null : legAddressType;
                }
                else
                {
                    _legalAddressTypeValue = null;
                }
                this._legalAddressTypeJSON = value;
            }
        }


        [XmlIgnore()]
        [JsonIgnore()]
        public bool LegalAddressTypeJSONSpecified
        {
            get
            {
                if (string.IsNullOrEmpty(this._legalAddressTypeJSON))
                {
                    return false;
                }

                return true;
            }
        }
    }


    /// <summary>
    /// Plain structured address parts with no logic of their own. AddressFixSpecified tests every
    /// one of them.
    /// </summary>
    [Serializable()]
    [XmlType()]
    public class AddressFix
    {
        [DisplayName("Вулиця")]
        [MaxLengthLocalized(200)]
        public string Street { get; set; }
        [DisplayName("№ будинку")]
        [MaxLengthLocalized(200)]
        public string BuildingIdentifier { get; set; }
        [DisplayName("№ офісу (квартири)")]
        [MaxLengthLocalized(200)]
        public string SuiteIdentifier { get; set; }
        [DisplayName("№ поверху")]
        [MaxLengthLocalized(200)]
        public string FloorIdentifier { get; set; }
        [DisplayName("Район")]
        [MaxLengthLocalized(200)]
        public string DistrictName { get; set; }
        [DisplayName("Абонентська скринька")]
        [MaxLengthLocalized(200)]
        public string POB { get; set; }
        [DisplayName("Поштовий індекс")]
        [MaxLengthLocalized(200)]
        public string PostCode { get; set; }
        [DisplayName("Місто")]
        [MaxLengthLocalized(200)]
        public string City { get; set; }
        [DisplayName("Регіон країни")]
        [MaxLengthLocalized(200)]
        public string CountrySubentity { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class BirthInfo
    {
        [XmlIgnore()]
        [JsonIgnore()]
        public long Id { get; set; }


        private System.DateTime? _birthDateValue;
        [XmlIgnore()]
        [DisplayName("Дата народження")]
        public System.DateTime? BirthDateValue
        {
            get
            {
                return this._birthDateValue;
            }
            // Maps this nullable date onto the non-null BirthDate that XmlSerializer writes, and
            // sets its flag. Clearing it resets BirthDate to DateTime.MinValue and hides the
            // element. Reading XML fills only BirthDate and BirthDateSpecified, so BirthDateValue
            // stays null afterwards.
            set
            {
                this._birthDateValue = value;
                if (value != null)
                {
                    this.BirthDate = value.Value;
                    this.BirthDateSpecified = true;
                }
                else
                {
                    this.BirthDate = default(System.DateTime);
                    this.BirthDateSpecified = false;
                }
            }
        }

        /// <summary>
        /// The xs:date type writes only the date part, so any time of day is dropped on output.
        /// </summary>
        [XmlElement(DataType = "date")]
        public System.DateTime BirthDate { get; set; }

        [XmlIgnore()]
        [JsonIgnore()]
        public bool BirthDateSpecified { get; set; }


        [DisplayName("Місто народження")]
        [MaxLengthLocalized(200)]
        public string City { get; set; }
        [DisplayName("Район міста народження")]
        [MaxLengthLocalized(200)]
        public string CitySubentity { get; set; }

        public CountryInfo CountryInfo { get; set; }

        /// <summary>
        /// The country block counts when it has a code string, parsed or not, or a former country
        /// name.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public bool CountryInfoSpecified
        {
            get
            {
                if (this.CountryInfo != null && (this.CountryInfo.CountryCodeJSONSpecified || !String.IsNullOrEmpty(this.CountryInfo.FormerCountryName)))
                {
                    return true;
                }
                return false;
            }
        }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class CountryInfo
    {
        /// <summary>
        /// Typed view of the birth country. Its setter writes the member name into the string field
        /// declared at the end of the class.
        /// </summary>
        [DisplayName("Код країни народження")]
        [XmlIgnore()]
        [JsonIgnore()]
        public CrsCountryCode? CountryCode
        {
            get
            {
                return this._countryCode;
            }
            set
            {
                _countryCode = value;
                _countryCodeJSON = value != null ? value.ToString() : null;
            }
        }


        [XmlElement("CountryCode")]
        [JsonProperty("CountryCode")]
        public string CountryCodeJSON
        {
            get
            {
                return this._countryCodeJSON;
            }
            set
            {
                // Same rule as the address country code: unknown text gives a null CountryCode but
                // stays in CountryCodeJSON and is still written.
                this._countryCode = string.IsNullOrEmpty(value) || !Enum.IsDefined(typeof(CrsCountryCode), value) ? (CrsCountryCode?)null : System.Enum.Parse<CrsCountryCode>(value);
                this._countryCodeJSON = value;
            }
        }

        [XmlIgnore()]
        [JsonIgnore()]
        public bool CountryCodeJSONSpecified
        {
            get
            {
                if (string.IsNullOrEmpty(this._countryCodeJSON))
                {
                    return false;
                }

                return true;
            }
        }



        [DisplayName("Попередня назва країни")]
        [MaxLengthLocalized(200)]
        public string FormerCountryName { get; set; }

        /// <summary>
        /// Hides an empty FormerCountryName element.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public bool FormerCountryNameSpecified
        {
            get
            {
                return !String.IsNullOrEmpty(FormerCountryName);
            }
        }



        private CrsCountryCode? _countryCode;
        private string _countryCodeJSON;
    }



    [Serializable()]
    [XmlType()]
    public class Payment
    {
        [XmlIgnore()]
        [JsonIgnore()]
        public long Id { get; set; }
        [XmlIgnore()]
        [JsonIgnore()]
        public RecordAction Action { get; set; }

        /// <summary>
        /// Falls back to CRS501 when the string is empty or is not a member name; for example,
        /// "ABC" reads as CRS501. The stored string is left as it is, so the unknown text is still
        /// what gets serialized.
        /// </summary>
        [JsonIgnore()]
        [XmlIgnore()]
        public CrsPaymentType PaymentType
        {
            get
            {
                if(String.IsNullOrEmpty(this.PaymentTypeJSON) || !Enum.IsDefined(typeof(CrsPaymentType), this.PaymentTypeJSON))
                {
                    return CrsPaymentType.CRS501;
                }

                return System.Enum.Parse<CrsPaymentType>(this.PaymentTypeJSON);
            }
            set
            {
                // Stores the member name. A value outside the enum, such as a cast integer,
                // becomes digits that the getter then reads back as CRS501.
                this.PaymentTypeJSON = value.ToString();
            }
        }

        [JsonProperty("Type")]
        [XmlElement("Type")]
        public string PaymentTypeJSON { get; set; }

        [XmlElement("PaymentAmnt")]
        public Amount PaymentAmnt { get; set; }
    }

}
