/*
 * Plain organisation record with code, parent id, department, name, licence and licence end date.
 * The date is kept as a string, and no validation attributes are applied.
 */
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Org
{
    public class OrgViewModel
    {
        public long Code { set; get; }
        public long ParentId {  set; get; }
        public string Dept { set; get; }
        public string Name { set; get; }
        public string Licence { set; get; }

        public string LicenceEnd {  set; get; }
    }
}
