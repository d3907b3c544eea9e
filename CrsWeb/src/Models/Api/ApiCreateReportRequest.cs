/*
 * Request body for creating a report, made only of the Body bytes it inherits.
 */
namespace CrsWeb.Models.Api
{
    public class ApiCreateReportRequest : ApiReportData
    {
    }
}
