/*
 * One row of the document list, with identity, names, type, editor, change time, status and sender
 * details.
 */
using ComponentsCommon.Extensions;
using CrsWeb.Models.Doc;

namespace CrsWeb.Models.Docs
{
    public class DocsViewModel
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string NamePFU { get; set; }
        public string Type { get; set; }
        public DateTime ChangeDate { get; set; }
        public string Editor { get; set; }
        public ReportStatus Status { get; set; }
        /// <summary>
        /// Computed on every read from the current Status through the GetDescription extension, so
        /// it always follows Status and has no setter.
        /// </summary>
        public string StateName => Status.GetDescription();
        public string EdrpouSender { get; set; }

        public long OrgMainCode { get; set; }

        public bool IsDeleted { get; set; }

        public string SendingCompanyIn { get; set; }
    }
}
