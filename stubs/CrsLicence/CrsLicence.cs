// Stands in for CrsLicence, the licence-key decoder of the product's maker, which cannot be had.
// Only the members the web application calls are here. It decodes no key: GetInfo hands back a
// model with no organisation and no price list, so every licence check refuses (no licence is
// ever granted through this stand-in).
namespace CrsLicence;

public static class CrsLicence
{
    /// <summary>
    /// Decodes a licence key. The stand-in cannot read keys and returns an empty model.
    /// </summary>
    public static LicModel GetInfo(byte[] key) => new LicModel();
}

/// <summary>
/// Decoded licence: the organisation it was issued to and its price-list entries.
/// </summary>
public class LicModel
{
    public string Edrpou { get; set; }
    public string Dept { get; set; }
    public LicPrice[] Price { get; set; }
}

/// <summary>
/// One licensed product (module code) with its end date.
/// </summary>
public class LicPrice
{
    public int Num { get; set; }
    public int EndYear { get; set; }
    public int EndMonth { get; set; }
    public int EndDay { get; set; }
}
