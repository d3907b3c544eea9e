/*
 * Display data for one signature: its time, signer's Ipn and name, certificate details and file
 * name.
 */
namespace CrsWeb.Models.Doc
{
    public class SignInfoViewModel
    {
        public DateTime? Date { get; set; }
        public string Ipn { get; set; }
        public string Username { get; set; }
        public string CertInfo { get; set; }
        public string FileName { get; set; }
    }
}
