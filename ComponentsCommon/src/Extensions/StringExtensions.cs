/*
 * String helpers: converting text to a nullable value type, rewriting digit runs as formatted
 * phone numbers, and stripping everything except ASCII digits.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ComponentsCommon.Extensions;

public static class StringExtensions
{
  public static T? ToNullable<T>(this string? s) where T : struct
  {
    T? result = new T?();
    // Null, empty or whitespace-only text yields null. Other text goes to Convert.ChangeType with
    // invariant culture, which throws on unconvertible input.
    if (!string.IsNullOrEmpty(s) && s.Trim().Length > 0)
      result = (T?) Convert.ChangeType((object) s, typeof (T), (IFormatProvider) CultureInfo.InvariantCulture);
    return result;
  }

  public static bool TryFormatPhoneNumber(this string? source, out string result)
  {
    result = string.Empty;

    if (string.IsNullOrWhiteSpace(source))
    {
      return false;
    }

    // char.IsDigit also accepts non-ASCII Unicode digits, unlike the [0-9] pattern in
    // NumbersString.
    var modifiedSource = string.Join("", source.Where(c => char.IsDigit(c)));
    if (modifiedSource.Length == 0)
    {
      return false;
    }

    var resultBuilder = new StringBuilder();

    try
    {
      // Each pass consumes one number from the front of the digits and emits "+38 (0XX)
      // XXX-XX-XX". For example, "380501234567" loses "38", then "0", and becomes "+38 (050)
      // 123-45-67". Any digits left over start another number.
      while (modifiedSource.Length > 0)
      {
        var phone = new StringBuilder();
        phone.Append("+38 (0");

        // Only one prefix is removed: "38" or else a leading "8", and then a single leading "0".
        if (modifiedSource.StartsWith("38"))
        {
          modifiedSource = modifiedSource[2..];
        }
        else if (modifiedSource.StartsWith("8"))
        {
          modifiedSource = modifiedSource[1..];
        }

        if (modifiedSource.StartsWith("0"))
        {
          modifiedSource = modifiedSource[1..];
        }

        if (modifiedSource.Length >= 2)
        {
          phone.Append(modifiedSource[..2]);
          modifiedSource = modifiedSource[2..];
        }
        else
        {
          // Short input gives partial output; for example, "1" becomes "+38 (01) ".
          phone.Append(modifiedSource);
          modifiedSource = string.Empty;
        }

        phone.Append(") ");

        if (modifiedSource.Length >= 3)
        {
          phone.Append(modifiedSource[..3]);
          modifiedSource = modifiedSource[3..];
        }
        else
        {
          phone.Append(modifiedSource);
          modifiedSource = string.Empty;
        }

        if (modifiedSource.Length >= 2)
        {
          phone.Append("-");
          phone.Append(modifiedSource[..2]);
          modifiedSource = modifiedSource[2..];
        }
        else
        {
          phone.Append(modifiedSource);
          modifiedSource = string.Empty;
        }

        if (modifiedSource.Length >= 2)
        {
          phone.Append("-");
          phone.Append(modifiedSource[..2]);
          modifiedSource = modifiedSource[2..];
        }
        else
        {
          phone.Append(modifiedSource);
          modifiedSource = string.Empty;
        }

        // "; " separates numbers only when more digits remain.
        if (modifiedSource.Length > 0)
          phone.Append("; ");

        resultBuilder.Append(phone.ToString());
      }

      result = resultBuilder.ToString();
    }
    catch
    {
      return false;
    }

    return true;
  }

  public static string NumbersString(this string str)
  {
    return Regex.Replace(str, "[^0-9]", "");
  }
}
