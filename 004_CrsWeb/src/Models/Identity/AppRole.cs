using Microsoft.AspNetCore.Identity;

namespace CrsWeb.Models.Identity
{
    /// <summary>
    /// Role with int keys, passed with AppUser to the claims factory.
    /// </summary>
    public class AppRole : IdentityRole<int>
    {
        public AppRole() : base() { }
        public AppRole(string roleName) : base(roleName) { }
    }
}
