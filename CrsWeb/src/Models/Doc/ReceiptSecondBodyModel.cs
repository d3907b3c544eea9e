/*
 * Maps a receipt body in XML to properties, one element per property with the same name. Two date
 * fields stay as raw strings for serialization and are also exposed as DateTime? through members
 * that XmlSerializer ignores. Every other value stays a string, except HZY.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CrsWeb.Models.Doc
{
    public class ReceiptSecondBodyModel
    {
        [XmlElement("HTIN")] public string HTIN { get; set; }
        [XmlElement("HNAME")] public string HNAME { get; set; }
        [XmlElement("HEMAIL")] public string HEMAIL { get; set; }
        [XmlElement("HDOCKOD")] public string HDOCKOD { get; set; }
        [XmlElement("HDOCNAME")] public string HDOCNAME { get; set; }
        [XmlElement("HFILENAME")] public string HFILENAME { get; set; }
        [XmlElement("HDOCSTAN")] public string HDOCSTAN { get; set; }
        [XmlElement("HPERIOD")] public string HPERIOD { get; set; }

        /// <summary>
        /// HZY is parsed as a long, so non-numeric text in this element makes deserialization
        /// throw.
        /// </summary>
        [XmlElement("HZY")] public long HZY { get; set; }

        /// <summary>
        /// Read-only and parsed on every access. Empty or missing text gives null. Any text that is
        /// not exactly two-digit day, two-digit month and four-digit year without separators makes
        /// ParseExact throw FormatException.
        /// </summary>
        [XmlIgnore]
        public DateTime? HDTERM =>
            !string.IsNullOrEmpty(HDTERMString)
                ? DateTime.ParseExact(HDTERMString, "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture)
                : null;

        [XmlElement("HDTERM")] public string HDTERMString { get; set; }

        [XmlElement("HTIN1")] public string HTIN1 { get; set; }
        [XmlElement("HNAME1")] public string HNAME1 { get; set; }
        [XmlElement("HKBOS")] public string HKBOS { get; set; }
        [XmlElement("HBOS")] public string HBOS { get; set; }
        [XmlElement("HKBUH")] public string HKBUH { get; set; }
        [XmlElement("HBUH")] public string HBUH { get; set; }
        [XmlElement("HKODSTI")] public string HKODSTI { get; set; }
        [XmlElement("HSTI")] public string HSTI { get; set; }
        [XmlElement("HRESULT")] public string HRESULT { get; set; }

        /// <summary>
        /// A two-way wrapper over HDATEString. Reading parses the text in the same ddMMyyyy form as
        /// HDTERM. Writing formats the value back into that form, and assigning null clears the
        /// string.
        /// </summary>
        [XmlIgnore]
        public DateTime? HDATE
        {
            get => !string.IsNullOrEmpty(HDATEString)
                ? DateTime.ParseExact(HDATEString, "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture)
                : null;
            set => HDATEString = value?.ToString("ddMMyyyy");
        }


        [XmlElement("HDATE")] public string HDATEString { get; set; }
        [XmlElement("HTIME")] public string HTIME { get; set; }
        [XmlElement("HNUMREG")] public string HNUMREG { get; set; }

        /// <summary>
        /// With XmlElement on a list, each repeated T1RXXXXG1S element becomes one entry, with no
        /// wrapping parent element.
        /// </summary>
        [XmlElement("T1RXXXXG1S")] public List<string> T1RXXXXG1S { get; set; }
        [XmlElement("HSENDER")] public string HSENDER { get; set; }
        [XmlElement("TEXT")] public string TEXT { get; set; }
    }
}
