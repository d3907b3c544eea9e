namespace ComponentsCommon.Validation.Attributes;

public static class CommonRegex
{
    /// <summary>
    /// Validates emails like:<br/>
    /// Valid: test@example.com; tEsT.tEST@ExAmPlE.CoM;
    /// t-e-s-t.lalala@example.lalala.com;
    /// t_e_s_t.lalala@ex4mpl3.lalala-test.com;<br/>
    /// Invalid: testtest@example; test@ex_ample.com; test@example.c; testtest@ex__ple.com;
    /// </summary>
    public const string Email = @"^(?!.*[\._-]{2,})[a-zA-Z0-9]+([._-][a-zA-Z0-9]+)*@[a-zA-Z0-9]+([.-][a-zA-Z0-9]+)*\.[a-zA-Z]{2,}$";

    /// <summary>
    /// Exactly "+380" followed by nine digits, 13 characters in all, for example "+380501234567".
    /// </summary>
    public const string PhoneNumber = @"^\+380\d{9}$";

    /// <summary>
    /// Requires spaces around both dashes, for example "+38 (050) 123 - 45 - 67".
    /// </summary>
    public const string FormattedPhoneNumber = @"^\+38 \(0\d{2}\) \d{3} - \d{2} - \d{2}$";

    /// <summary>
    /// Validates numeric and literal ukrainian codes 8..10 or 8 chars
    /// </summary>
    public const string EdrpouRnokpp = "^([0-9]{8,10}|[АБВГДЕЄЖЗИІКЛМНОПРСТУФХЦЧШЩЮЯ]{2}[0-9]{6})$";

    /// <summary>
    /// Validates numeric and literal ukrainian codes 10 chars
    /// </summary>
    public const string Rnokpp = "^([0-9]{10}|[АБВГДЕЄЖЗИІКЛМНОПРСТУФХЦЧШЩЮЯ]{2}[0-9]{6})$";

    ///<summary>
    /// Validates EDDR numbers
    /// </summary>
    public const string Eddr = "^[0-9]{8}[-][0-9]{5}$";

    /// <summary>
    /// Allows one to three integer digits and up to ten decimals. Range is not checked, so "999.5"
    /// matches.
    /// </summary>
    public const string LatitudeLongitude = @"^-?[0-9]{1,3}(?:\.[0-9]{1,10})?$";

    /// <summary>
    /// "UA" followed by 17 digits, 19 characters in all.
    /// </summary>
    public const string Katottg = @"^UA[0-9]{17}$";
    
    /// <summary>
    /// Exactly five digits, and leading zeros are kept.
    /// </summary>
    public const string Zip = @"^[0-9]{5}$";

    /// <summary>
    /// Two or three letters from the listed Cyrillic capitals, then six digits.
    /// </summary>
    public const string DriverLicense = @"^[АБВГДЕЄЖЗИІКЛМНОПРСТУФХЦЧШЩЮЯ]{2,3}[0-9]{6}$";
}
