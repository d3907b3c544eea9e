using System.Collections.Generic;
using CrsWeb.Models.Doc;

namespace CrsWeb.Models.Api
{
    /// <summary>
    /// Organisation as the import API lists it: the main organisation and its sub-organisations.
    /// </summary>
    public class OrgApiModel
    {
        public string Edrpou { get; set; }

        public string SendingCompanyIN { get; set; }

        public string Name { get; set; }

        public bool IsMain { get; set; }

        public List<OrganisationName> Names { get; set; }

        public List<InType> IdentNums { get; set; }
    }
}
