/*
 * Update request body: the inherited Body bytes plus the optional id of the stored document.
 */
namespace CrsWeb.Models.Api
{
    /// <summary>
    /// Тіло для відбору звіту у бд
    /// </summary>
    public class ApiUpdateReportRequest : ApiReportData
    {
        public long? DocId { get; set; }
    }
}
