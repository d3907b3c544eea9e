using System.Security.Claims;

namespace Components.Utility
{
    public static class ClaimsPrincipalExtensions
    {
        /// <summary>
        /// User id from the NameIdentifier claim; 0 when there is none or it is not a number.
        /// </summary>
        public static long GetUserId(this ClaimsPrincipal user)
        {
            return long.TryParse(user?.FindFirstValue(ClaimTypes.NameIdentifier), out var id) ? id : 0;
        }

        /// <summary>
        /// True when the user has at least one of the roles.
        /// </summary>
        public static bool IsInAnyRole(this ClaimsPrincipal user, params string[] roles)
        {
            return roles != null && roles.Any(user.IsInRole);
        }
    }
}
