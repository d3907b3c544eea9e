/*
 * Abstract base holding the raw report content as a byte array, shared by the API request models.
 */
using CrsWeb.Models.Doc;

namespace CrsWeb.Models.Api
{
    public abstract class ApiReportData
    {
        public byte[] Body { get; set; }
    }
}
