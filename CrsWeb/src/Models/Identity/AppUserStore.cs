using ComponentsCommon.Interfaces;
using ComponentsCommon.Services.Identity.Store;
using Microsoft.Extensions.Logging;

namespace CrsWeb.Models.Identity
{
    /// <summary>
    /// User store of the application over the common AppUsers tables.
    /// </summary>
    public class AppUserStore : CustomUserStore<AppUser>
    {
        public AppUserStore(ILogger<CustomUserStore<AppUser>> logger, IDb db) : base(logger, db)
        {
        }
    }
}
