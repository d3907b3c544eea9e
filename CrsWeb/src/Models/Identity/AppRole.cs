/*
 * Application role type for Identity that adds nothing to CustomRole and passes both constructors
 * through to it.
 */
using ComponentsCommon.Services.Identity.Models;

namespace CrsWeb.Models.Identity
{
    public class AppRole : CustomRole
    {
        public AppRole() : base() { }
        public AppRole(string roleName) : base(roleName) { }
    }
}
