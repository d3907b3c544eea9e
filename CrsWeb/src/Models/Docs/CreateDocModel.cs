/*
 * Form input for creating a report: message type, optional organisation code and a required
 * organisation name. The organisation name's display label is kept in Ukrainian.
 */
using System.ComponentModel;
using CrsWeb.Models.Doc;
using ComponentsCommon.Validation.Attributes;

namespace CrsWeb.Models.Docs
{
    /// <summary>
    /// Модель для створення звіту
    /// </summary>
    public class CreateDocModel
    {
        public CrsMessageTypeIndic Type { get; set; }

        public long? OrgCode { get; set; }

        [RequiredLocalized]
        [DisplayName("ПФУ, за яку подається звіт")]
        public string OrgName { get; set; }
    }
}
