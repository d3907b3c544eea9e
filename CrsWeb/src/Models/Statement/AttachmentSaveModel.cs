/*
 * Plain data carrier for saving a statement attachment: an Id plus report and firm fields under
 * their given names, with REP_DATE and N4 nullable so either date may be absent.
 */
using System;

namespace CrsWeb.Models.Statement
{
    public class AttachmentSaveModel
    {
        public long Id { get; set; }
        public DateTime? REP_DATE { get; set; }
        public long N1 { get; set; }
        public string REP_DPANM { get; set; }
        public string FIRM_NAME { get; set; }
        public string FIRM_EDRPOU { get; set; }
        public string N2 { get; set; }
        public string N3 { get; set; }
        public DateTime? N4 { get; set; }
        public string N8 { get; set; }
        public string FIRM_RUK { get; set; }
    }
}
