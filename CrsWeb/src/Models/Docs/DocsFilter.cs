/*
 * Filter criteria for the document list: a date range, group, organisation name, editor, sets of
 * types and statuses, year, month and registration number.
 */
using System.ComponentModel;
using CrsWeb.Models.Doc;

namespace CrsWeb.Models.Docs
{
    public class DocsFilter
    {
        /// <summary>
        /// YearSelected starts non-null, so reading it before binding gives a string, not null.
        /// </summary>
        public DocsFilter()
        {
            YearSelected = "";
        }

        public DateTime? From { get; set; }

        public DateTime? To { get; set; }

        public DocsGroup Group { get; set; }

        [DisplayName("Найменування ПФУ")]
        public string PFUName { get; set; }

        public List<string> TypeList { get; set; }

        [DisplayName("Редактор")]
        public string Editor { get; set; }

        public List<int?> StatusList { get; set; }

        public string YearSelected { get; set; }

        /// <summary>
        /// MonthSelected is a byte, so an unbound value is 0, never null.
        /// </summary>
        public byte MonthSelected { get; set; }

        [DisplayName("Реєстраційний № в Переліку ПФУ")]
        public string SendingCompanyIn { get; set; }
    }
}
