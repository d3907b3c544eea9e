/*
 * Plain data carriers for an incoming message: certificate fields, an action paired with an
 * untyped payload, and a base message with an organization id, Edrpou and file name, which the
 * model extends with three byte arrays, a MailHeader and a list of certificate entries.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CrsWeb.Services.CRS.SOAP
{
    public class IncommingMailMessageCertInfo
    {
        public string Serial { get; set; }
        public string IssuerSN { get; set; }
        public string SN { get; set; }
    }

    public class IncommingMailMessageInfo
    {
        public IncommingMailMessageAction Action { get; set; }

        /// <summary>
        /// Typed as object, so readers must cast it to whatever type the writer stored.
        /// </summary>
        public object Data { get; set; }
    }

    public class IncommingMailMessage
    {
        public long IdOrg { get; set; }
        public string Edrpou { get; set; }
        public string FileName { get; set; }
    }
    public class IncommingMailMessageModel : IncommingMailMessage
    {
        public byte[] EncryptedDoc { get; set; }
        public byte[] Doc { get; set; }
        public byte[] SignedDoc { get; set; }
        public MailHeader MailHeader { get; set; }
        public List<IncommingMailMessageCertInfo> CryptInfoList { get; set; }
    }
}
