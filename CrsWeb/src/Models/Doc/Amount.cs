/*
 * Holds a money amount. For XML it is written as an element with a currCode attribute and the
 * decimal as its text; for JSON it is written as CurrCode and Value. The string and enum forms of
 * the currency code are kept in step by each other's setters.
 */
using ComponentsCommon.Validation.Attributes;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Сума грошових коштів.
/// </summary>
[Serializable]
[XmlType]
public class Amount
{
    private CrsCurrCode? _currCodeValue { get; set; }
    private string _currCodeJSON { get; set; }
    /// <summary>
    /// Код валюти в XML файлі
    /// </summary>
    [XmlAttribute(AttributeName = "currCode")]
    [JsonProperty("CurrCode")]
    public string CurrCodeJSON
    {
        get => _currCodeJSON;
        set
        {
            // Any string that is not a defined CrsCurrCode member name sets the enum form to null
            // but is still stored as is, so an unknown code still goes back out unchanged.
            _currCodeValue = !String.IsNullOrEmpty(value) && Enum.IsDefined(typeof(CrsCurrCode), value)
                ? (CrsCurrCode?)Enum.Parse<CrsCurrCode>(value)
                : null;
            _currCodeJSON = value;
        }
    }
    /// <summary>
    /// XmlSerializer reads this XxxSpecified flag, so a null or empty code leaves the currCode
    /// attribute out.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public bool CurrCodeJSONSpecified => !String.IsNullOrEmpty(_currCodeJSON);
    /// <summary>
    /// Код валюти
    /// </summary>
    [DisplayName("Код валюти")]
    [XmlIgnore]
    [JsonIgnore]
    public CrsCurrCode? CurrCodeValue
    {
        get => _currCodeValue;
        set
        {
            _currCodeValue = value;
            // Null clears both forms; otherwise the enum member name becomes the serialized
            // string.
            _currCodeJSON = value?.ToString();
        }
    }
    /// <summary>
    /// Залишок на рахунку
    /// </summary>
    [DisplayName("Залишок на рахунку")]
    [XmlIgnore]
    public decimal? Value { get; set; }
    [XmlText]
    [JsonIgnore]
    public decimal ValueXML 
    { 
        // A null Value reads as zero here; ValueXMLSpecified is what tells the serializer whether
        // to emit the text at all.
        get => Value ?? decimal.Zero; 
        set => Value = value; 
    }
    [XmlIgnore]
    [JsonIgnore]
    public bool ValueXMLSpecified => Value != null;
}
