// ReSharper disable InconsistentNaming
namespace CrsWeb.Models;

/// <summary>
/// Holds role names as string constants, and each value spells its member name exactly. Changing a
/// value renames the role everywhere the constant is used.
/// </summary>
public static class UserRole
{
    public const string Developer = "Developer";
    public const string Admin = "Admin";
    public const string DealersAdmin = "DealersAdmin";
    public const string Dealer = "Dealer";
    public const string HistoryUser = "HistoryUser";
    public const string ContentUser = "ContentUser";
    public const string Api = "Api";
    public const string TaxUser = "TaxUser";
    public const string LicenseReviewer = "LicenseReviewer";
}
