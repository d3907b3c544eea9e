namespace CrsWeb.Models.Api
{
    /// <summary>
    /// Модель для конвертації даних у XML або XLSX
    /// </summary>
    public class ApiConvertReportRequest : ApiReportData
    {
        /// <summary>
        /// Тип конвертації - 
        /// XML або XLSX
        /// </summary>
        public string ConvertType { get; set; }

        /// <summary>
        /// Чи конвертувати у закодований у Base64
        /// </summary>
        public bool IsBase64 { get; set; }
    }
}
