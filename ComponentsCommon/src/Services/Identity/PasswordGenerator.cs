/*
 * Generates random passwords that meet configurable rules for character classes, length and
 * distinct characters, using the cryptographic random number generator. One character from each
 * required class is inserted at a random position. Random characters from randomly chosen classes
 * are then added until both the length and the distinct count are met.
 */
using System.Security.Cryptography;

namespace ComponentsCommon.Services.Identity;

public class PasswordGenerator
{
    public bool RequireUppercase { get; set; }

    public bool RequireNonAlphanumeric { get; set; }

    public bool RequireDigit { get; set; }

    public bool RequireLowercase { get; set; }

    public int RequiredLength { get; set; }

    public int RequiredUniqueChars { get; set; }

    /// <summary>
    /// The defaults are 8 characters, 4 distinct, and all four classes required.
    /// </summary>
    public PasswordGenerator()
    {
        RequiredLength = 8;
        RequiredUniqueChars = 4;
        RequireDigit = true;
        RequireLowercase = true;
        RequireNonAlphanumeric = true;
        RequireUppercase = true;
    }

    public string GenerateRandomPassword()
    {
        string[] chars =
        [
            "ABCDEFGHJKLMNOPQRSTUVWXYZ", 
            "abcdefghijkmnopqrstuvwxyz", 
            "0123456789", 
            "!@$?_-"
        ];
        List<char> chArray = [];

        if (RequireUppercase)
            chArray.Insert(Next(0, chArray.Count),
                chars[0][Next(0, chars[0].Length)]);

        if (RequireLowercase)
            chArray.Insert(Next(0, chArray.Count),
                chars[1][Next(0, chars[1].Length)]);

        if (RequireDigit)
            chArray.Insert(Next(0, chArray.Count),
                chars[2][Next(0, chars[2].Length)]);

        if (RequireNonAlphanumeric)
            chArray.Insert(Next(0, chArray.Count),
                chars[3][Next(0, chars[3].Length)]);

        // i starts at the current count and grows with each insert. With the defaults, 4 required
        // characters are placed first, and the loop stops once there are at least 8 characters and
        // at least 4 distinct ones.
        for (int i = chArray.Count; i < RequiredLength || chArray.Distinct().Count() < RequiredUniqueChars; i++)
        {
            // Each class is equally likely to be picked whatever its size, so a digit is as likely
            // as a letter.
            string rcs = chars[Next(0, chars.Length)];
            chArray.Insert(Next(0, chArray.Count),
                rcs[Next(0, rcs.Length)]);
        }

        return new string(chArray.ToArray());
    }

    /// <summary>
    /// The upper bound is exclusive. When the range is empty, as with Next(0, 0) on the first
    /// insert, it returns minValue instead of throwing.
    /// </summary>
    private static int Next(int minValue, int maxValue)
        => maxValue <= minValue ? minValue : RandomNumberGenerator.GetInt32(minValue, maxValue);
}
