/*
 * Minimal list view of an organisation user: id, display name and login.
 */
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Org
{
    public class OrgUserViewModel
    {
        public long Id { get; set; }
        public string? Name { get; set; }
        public string? Login { get; set; }
    }
}
