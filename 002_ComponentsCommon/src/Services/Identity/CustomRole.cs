using Microsoft.AspNetCore.Identity;

namespace ComponentsCommon.Services.Identity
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
