using ComponentsCommon.Interfaces;
using System.Text.Json.Serialization;
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel;
using Newtonsoft.Json;

namespace CrsWeb.Models.Org;

/// <summary>
/// Модель даних адреси
/// </summary>
public class Address
{
    /// <summary>
    ///     Id адреси
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public long Id { get; set; }

    /// <summary>
    ///     Id організації
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public long Org { get; set; }

    /// <summary>
    /// Backing store for Type. It is a property rather than a field, so it is private and only
    /// reachable through Type.
    /// </summary>
    private string? _type { get; set; }

    /// <summary>
    ///     Тип адреси
    /// </summary>
    [DisplayName("Тип адреси")]
    [MaxLengthLocalized(200)]
    [JsonProperty("legalAddressType")]
    public string? Type
    {
        get => _type;
        // This mapping also runs during Newtonsoft deserialization through the "legalAddressType"
        // name, so JSON carrying "0" reads back as null. The getter never returns "0".
        set 
        {
            // "0" is treated as "no type selected", so it becomes null instead of the literal
            // string. A form select whose empty option posts 0 therefore leaves the address
            // without a type. Any other value, including an empty string, is stored unchanged.
            if (value == "0")
            {
                _type = null;
                return;
            }
            _type = value;
        } 
    }

    /// <summary>
    ///     Код країни
    /// </summary>
    [DisplayName("Код країни")]
    [MaxLengthLocalized(2)]
    [JsonProperty("CountryCode")]
    public string? Country { get; set; }

    /// <summary>
    ///     Поштовий індекс
    /// </summary>
    [DisplayName("Поштовий індекс")]
    [MaxLengthLocalized(200)]
    [JsonProperty("PostCode")]
    public string? Index { get; set; }

    /// <summary>
    ///     Абонентська скринька
    /// </summary>
    [DisplayName("Абонентська скринька")]
    [MaxLengthLocalized(200)]
    [JsonProperty("POB")]
    public string? Box { get; set; }

    /// <summary>
    ///     Регіон країни
    /// </summary>
    [DisplayName("Регіон країни")]
    [MaxLengthLocalized(200)]
    [JsonProperty("CountrySubentity")]
    public string? Region { get; set; }

    /// <summary>
    ///     Місто
    /// </summary>
    [DisplayName("Місто")]
    [MaxLengthLocalized(200)]
    public string? City { get; set; }

    /// <summary>
    ///     Район
    /// </summary>
    [DisplayName("Район")]
    [MaxLengthLocalized(200)]
    [JsonProperty("DistrictName")]
    public string? District { get; set; }

    /// <summary>
    ///     Вулиця
    /// </summary>
    [DisplayName("Вулиця")]
    [MaxLengthLocalized(200)]
    public string? Street { get; set; }

    /// <summary>
    ///     № будинку
    /// </summary>
    [DisplayName("№ будинку")]
    [MaxLengthLocalized(200)]
    [JsonProperty("BuildingIdentifier")]
    public string? Building { get; set; }

    /// <summary>
    ///     № офісу (квартири)
    /// </summary>
    [DisplayName("№ офісу (квартири)")]
    [MaxLengthLocalized(200)]
    [JsonProperty("SuiteIdentifier")]
    public string? OfficeApartment { get; set; }

    /// <summary>
    ///     № поверху
    /// </summary>
    [DisplayName("№ поверху")]
    [MaxLengthLocalized(200)]
    [JsonProperty("FloorIdentifier")]
    public string? Floor { get; set; }

    /// <summary>
    ///     Адреса довільною формою
    /// </summary>
    [DisplayName("Адреса (довільна форма)")]
    [MaxLengthLocalized(4000)]
    [JsonProperty("AddressFree")]
    public string? FreeForm { get; set; }
}
