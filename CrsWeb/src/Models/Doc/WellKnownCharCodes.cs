/*
 * nameof makes each constant's value its own name, so renaming a constant also changes its string.
 */
namespace CrsWeb.Models.Doc;

public static class WellKnownCharCodes
{
    public const string J1499102 = nameof(J1499102);
    public const string J1499202 = nameof(J1499202);
    public const string J1408701 = nameof(J1408701);
    public const string J1308701 = nameof(J1308701);
    public const string J1360102 = nameof(J1360102);
}
