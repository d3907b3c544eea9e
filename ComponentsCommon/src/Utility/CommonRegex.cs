/*
 * Holds regular-expression pattern strings, each anchored with ^ and $ so a match must cover the
 * whole input.
 */
namespace ComponentsCommon.Utility;

public static class CommonRegex
{
    public const string PhoneNumber = @"^\+380\d{9}$";

    public const string FormattedPhoneNumber = @"^\+38 \(0\d{2}\) \d{3} - \d{2} - \d{2}$";

    public const string EdrpouRnokpp = @"^([0-9]{5,10}|[АБВГДЕЄЖЗИІКЛМНОПРСТУФХЦЧШЩЮЯ]{2}[0-9]{6})$";

    /// <summary>
    /// Allows an optional minus, one to three digits and up to ten decimals, with no range check,
    /// so "999.5" matches.
    /// </summary>
    public const string LatitudeLongitude = @"^-?[0-9]{1,3}(?:\.[0-9]{1,10})?$";

    public const string Katottg = @"^UA[0-9]{17}$";

    public const string Zip = @"^[0-9]{5}$";

    public const string DriverLicense = @"^[АБВГДЕЄЖЗИІКЛМНОПРСТУФХЦЧШЩЮЯ]{2,3}[0-9]{6}$";
}
