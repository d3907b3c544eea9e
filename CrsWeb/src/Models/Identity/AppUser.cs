using ComponentsCommon.Services.Identity.Models;

namespace CrsWeb
{
    /// <summary>
    /// Application user: the common user with the organisation code (EDRPOU) it was registered
    /// for and whether it has accepted the privacy policy.
    /// </summary>
    public class AppUser : CustomUser
    {
        public string Edrpou { get; set; }

        public bool IsPrivatePolicyAccepted { get; set; }
    }
}
