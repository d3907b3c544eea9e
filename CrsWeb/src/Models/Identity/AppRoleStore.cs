using ComponentsCommon.Interfaces;
using ComponentsCommon.Services.Identity.Store;
using Microsoft.Extensions.Logging;

namespace CrsWeb.Models.Identity
{
    /// <summary>
    /// Role store of the application over the common AppRoles table.
    /// </summary>
    public class AppRoleStore : CustomRoleStore<AppRole>
    {
        public AppRoleStore(ILogger<CustomRoleStore<AppRole>> logger, IDb db) : base(logger, db)
        {
        }
    }
}
