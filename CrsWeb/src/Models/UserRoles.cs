/*
 * Two roles with explicit numbers, Admin as 1 and Auditor as 2, and no member for zero.
 */
namespace CrsWeb.Models;

public enum UserRoles
{
    Admin = 1,
    Auditor = 2
}
