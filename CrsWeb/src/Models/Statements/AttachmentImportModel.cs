using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ComponentsCommon.Validation.Attributes;
using ComponentsCommon.Validation.FileTypes;
using Microsoft.AspNetCore.Http;

namespace CrsWeb.Models.Statements
{
    /// <summary>
    /// Модель вкладень заяв
    /// </summary>
    public class AttachmentImportModel
    {
        /// <summary>
        /// Файл
        /// </summary>
        [DisplayName("Файл")]
        [RequiredLocalized]
        [FileType(FileTypeKind.Xml)]
        public IFormFile File { get; set; }
        /// <summary>
        /// ID заяви
        /// </summary>
        public long StatementId { get; set; }
    }
    /// <summary>
    /// Модель XML заяв
    /// </summary>
    public class AttachmentXmlImportStatements
    {
        /// <summary>
        /// ID
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// Дата
        /// </summary>
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Код документу
        /// </summary>
        public string CharCode { get; set; }
        /// <summary>
        /// Назва
        /// </summary>
        public string? Name { get; set; }
        /// <summary>
        /// Номер ПФУ
        /// </summary>
        public string? PfuNum { get; set; }
        /// <summary>
        /// Назва нотаріального округу
        /// </summary>
        public string? PfuName { get; set; }
    }
}
