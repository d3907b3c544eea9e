/*
 * Combines the given role names into the comma-separated Roles list, where any listed role grants
 * access.
 */
using System.Linq;
using Microsoft.AspNetCore.Authorization;

namespace Components.Filters
{
    public class RolesAttribute : AuthorizeAttribute
    {
        public RolesAttribute(params string[] roles) 
        {
            this.Roles = string.Join(",", roles);
        }
    }
}
