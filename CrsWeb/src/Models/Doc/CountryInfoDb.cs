/*
 * Pairs a record Id with an optional CRS country code and a former country name.
 */
using ComponentsCommon.Validation.Attributes;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Дані по країні
/// </summary>
public class CountryInfoDb
{
    public int Id { get; set; }
    public CrsCountryCode? CrsCountryCode { get; set; }
    public string FormerCountryName { get; set; }
}
