/*
 * Tree node for an organisation: code, name, EDRPOU, an access flag and a list of Pfu child nodes.
 */
using ComponentsCommon.Validation.Attributes;

namespace CrsWeb.Models.Org
{
    public class OrgTreeViewModel
    {
        public long Code { get; set; }
        public string? Name { get; set; }
        public string? EDRPOU { get; set; }
        public bool Access { get; set; }
        public List<OrgPfuTreeViewModel>? Pfu { get; set; }

    }
}
