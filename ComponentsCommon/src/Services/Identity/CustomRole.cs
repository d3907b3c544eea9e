/*
 * Role entity keyed by int, with a constructor that sets the role name.
 */
using Microsoft.AspNetCore.Identity;

namespace ComponentsCommon.Services.Identity.Models
{
    public class CustomRole : IdentityRole<int>
    {
        public CustomRole()
        {
        }

        public CustomRole(string roleName) : base(roleName)
        {
        }
    }
}
