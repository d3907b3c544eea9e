using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;

namespace CrsWeb.Models.Statements
{
    /// <summary>
    /// Модель завантаження XML заяв
    /// </summary>
    public class StatementImportModel
    {
        /// <summary>
        /// Файл
        /// </summary>
        [DisplayName("Файл")]
        public List<IFormFile> File { get; set; }
        /// <summary>
        /// Це заява чи довідка
        /// </summary>
        public bool[] IsStatement { get; set; }
        /// <summary>
        /// Nothing in this model ties the lengths of IsStatement, IsDecision and File together, so
        /// callers indexing them in parallel must check the lengths themselves.
        /// </summary>
        public bool[] IsDecision { get; set; }
    }
}
