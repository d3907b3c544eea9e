/*
 * Display data for one sending event: when it happened, its text, file name and signature.
 */
namespace CrsWeb.Models.Doc
{
    public class SendInfoViewModel
    {
        public DateTime? Date { get; set; }
        public string Text { get; set; }
        public string FileName { get; set; }
        public string Sign { get; set; }
    }
}
