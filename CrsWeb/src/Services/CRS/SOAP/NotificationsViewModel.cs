/*
 * Plain view data: a list of file names that starts empty, a total count, and per-organization
 * entries with a code, a name and a count. Orgs stays null until it is assigned.
 */
using System.Collections.Generic;

namespace CrsWeb.Services.CRS.SOAP
{
    public class NotificationsViewModel
    {

        public List<string> Files { get; set; } = new List<string>();
        public long TotalCount { get; set; }
        public List<NotificationsOrgViewModel> Orgs { get; set; }
    }
    public class NotificationsOrgViewModel
    {
        public long Code { get; set; }
        public string Name { get; set; }
        public long Count { get; set; }
    }
}
