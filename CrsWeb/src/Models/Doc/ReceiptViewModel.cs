/*
 * Gives XmlSerializer target types for receipt documents whose root element is DECLAR and turns
 * them into flat name-to-value maps through PrintFields. ReceiptFirstViewModel and
 * ReceiptSecondViewModel each pair a DECLARHEAD and a DECLARBODY element. Their PrintFields
 * getters read the deserialized body, format its two dates as dd.MM.yyyy and wrap the repeated
 * T1RXXXXG1S rows into a TAB1 table. ReceiptInfoViewModel is a separate settable summary with no
 * XML mapping. Body must be filled before PrintFields is read, since the getters dereference it
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using CrsWeb.Services.CRS.SOAP;

#nullable enable
namespace CrsWeb.Models.Doc;


#region TypeC1
/// <summary>
/// Root type for the first receipt variant; the XmlRoot name lets XmlSerializer accept a document
/// whose root element is DECLAR.
/// </summary>
[Serializable]
[XmlRoot(ElementName = "DECLAR")]
public class ReceiptFirstViewModel
{
    [XmlElement("DECLARHEAD")]
    public DeclarHead Head { get; set; } = null!;

    /// <summary>
    /// Head and Body start as null! only to satisfy nullable checks. Either stays null if its
    /// element is absent, and reading PrintFields with a null Body throws NullReferenceException.
    /// </summary>
    [XmlElement("DECLARBODY")]
    public ReceiptFirstBodyModel Body { get; set; } = null!;

    /// <summary>
    /// Excluded from XML and rebuilt on every read, so each caller gets its own dictionary and
    /// changes to it do not touch the model.
    /// </summary>
    [XmlIgnore]
    public Dictionary<string, object> PrintFields
    {
        get
        {
            // Keys repeat the XML element names. Dates come from the parsed DateTime? properties,
            // so an empty source string puts a null value under HDTERM or HDATE, and HZY is stored
            // as a boxed long.
            var data = new Dictionary<string, object>()
            {
                { "HTIN" , Body.HTIN},
                { "HNAME", Body.HNAME},
                { "HEMAIL", Body.HEMAIL},
                { "HDOCKOD", Body.HDOCKOD},
                { "HDOCNAME", Body.HDOCNAME},
                { "HFILENAME", Body.HFILENAME},
                { "HDOCSTAN", Body.HDOCSTAN},
                { "HPERIOD", Body.HPERIOD},
                { "HZY", Body.HZY},
                {  "HDTERM", Body.HDTERM?.ToString("dd.MM.yyyy") },
                { "HTIN1", Body.HTIN1 },
                { "HNAME1", Body.HNAME1 },
                { "HKBOS", Body.HKBOS },
                { "HBOS", Body.HBOS },
                { "HKBUH", Body.HKBUH },
                { "HBUH", Body.HBUH },
                { "HRESULT", Body.HRESULT },
                { "HDATE", Body.HDATE?.ToString("dd.MM.yyyy") },
                { "HTIME", Body.HTIME },
                { "HNUMREG", Body.HNUMREG },
                { "HSENDER", Body.HSENDER },
                { "TEXT", Body.TEXT }
            };

            // TAB1 is never empty. With rows present it gets one single-key dictionary per row, in
            // document order. With the list null or empty it gets a single row whose T1RXXXXG1S
            // value is null.
            if(Body.T1RXXXXG1S is not null && Body.T1RXXXXG1S.Count > 0)
            {
                List<Dictionary<string,object>> t1RXXXXG1S = [];
                // A null item keeps its position as a row with a null value, so three elements
                // with a null middle one still give three rows.
                foreach(var row in Body.T1RXXXXG1S) t1RXXXXG1S.Add(row is not  null ? new(){ { "T1RXXXXG1S", row } } : new(){ { "T1RXXXXG1S", null! } });
                data.Add("TAB1" , t1RXXXXG1S);
            }
            else data.Add("TAB1" , new List<Dictionary<string,object>>(){new(){ { "T1RXXXXG1S", null! } }});

            return data;
        }
    }
}

/// <summary>
/// Body of the first receipt variant; each property maps to the same-named child element of
/// DECLARBODY.
/// </summary>
public class ReceiptFirstBodyModel
{
    [XmlElement("HTIN")]
    public string HTIN { get; set; } = null!;

    [XmlElement("HNAME")]
    public string HNAME { get; set; } = null!;

    [XmlElement("HEMAIL")]
    public string? HEMAIL { get; set; }

    [XmlElement("HDOCKOD")]
    public string HDOCKOD { get; set; } = null!;

    [XmlElement("HDOCNAME")]
    public string HDOCNAME { get; set; } = null!;

    [XmlElement("HFILENAME")]
    public string HFILENAME { get; set; } = null!;

    [XmlElement("HDOCSTAN")]
    public string HDOCSTAN { get; set; } = null!;

    [XmlElement("HPERIOD")]
    public string HPERIOD { get; set; } = null!;

    [XmlElement("HZY")]
    public long HZY { get; set; }

    /// <summary>
    /// Parsed view of HDTERMString. Empty or missing text gives null. Otherwise the text must be
    /// exactly two day digits, two month digits and four year digits, and any other shape throws
    /// FormatException when the property is read, including from PrintFields.
    /// </summary>
    [XmlIgnore]
    public DateTime? HDTERM
    {
        get {
            if(string.IsNullOrEmpty(HDTERMString))
                return null;
            else
                return  DateTime.ParseExact(HDTERMString, "ddMMyyyy", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Raw text that XmlSerializer fills; HDTERM parses it, since this digit-only form is not one
    /// XmlSerializer reads as a DateTime.
    /// </summary>
    [XmlElement("HDTERM")]
    public string? HDTERMString { get; set; }

    [XmlElement("HTIN1")]
    public string HTIN1 { get; set; } = null!;

    [XmlElement("HNAME1")]
    public string HNAME1 { get; set; } = null!;

    [XmlElement("HKBOS")]
    public string HKBOS { get; set; } = null!;

    [XmlElement("HBOS")]
    public string HBOS { get; set; } = null!;

    [XmlElement("HKBUH")]
    public string HKBUH { get; set; } = null!;

    [XmlElement("HBUH")]
    public string HBUH { get; set; } = null!;

    [XmlElement("HRESULT")]
    public string HRESULT { get; set; } = null!;

    /// <summary>
    /// Same parsing rule as HDTERM, applied to HDATEString.
    /// </summary>
    [XmlIgnore]
    public DateTime? HDATE {
        get {
            if(string.IsNullOrEmpty(HDATEString))
                return null;
            else
                return  DateTime.ParseExact(HDATEString, "ddMMyyyy", CultureInfo.InvariantCulture);
        }
    }

    [XmlElement("HDATE")]
    public string? HDATEString { get; set; }

    [XmlElement("HTIME")]
    public string HTIME { get; set; } = null!;

    [XmlElement("HNUMREG")]
    public string HNUMREG { get; set; } = null!;

    /// <summary>
    /// XmlElement on a list makes each T1RXXXXG1S child of DECLARBODY one item, with no wrapper
    /// element. PrintFields treats a null list and an empty one alike.
    /// </summary>
    [XmlElement("T1RXXXXG1S")]
    public List<string?>? T1RXXXXG1S { get; set; }

    [XmlElement("HSENDER")]
    public string? HSENDER { get; set; }

    [XmlElement("TEXT")]
    public string? TEXT { get; set; }
}
#endregion

#region TypeC2
/// <summary>
/// Second receipt variant with the same DECLAR root as the first, so the caller must choose which
/// type to deserialize into before reading.
/// </summary>
[Serializable]
[XmlRoot(ElementName = "DECLAR")]
public class ReceiptSecondViewModel
{
    [XmlElement("DECLARHEAD")]
    public DeclarHead Head { get; set; } = null!;

    [XmlElement("DECLARBODY")]
    public ReceiptSecondBodyModel Body { get; set; } = null!;

    [XmlIgnore]
    public Dictionary<string, object> PrintFields
    {
        get
        {
            // Same keys as ReceiptFirstViewModel plus HKODSTI and HSTI, read from
            // ReceiptSecondBodyModel. The TAB1 handling below repeats the first variant's rule, so
            // the two getters have to be edited together to keep their outputs alike.
            var data = new Dictionary<string, object>()
            {
                { "HTIN" , Body.HTIN},
                { "HNAME", Body.HNAME},
                { "HEMAIL", Body.HEMAIL},
                { "HDOCKOD", Body.HDOCKOD},
                { "HDOCNAME", Body.HDOCNAME},
                { "HFILENAME", Body.HFILENAME},
                { "HDOCSTAN", Body.HDOCSTAN},
                { "HPERIOD", Body.HPERIOD},
                { "HZY", Body.HZY},
                {  "HDTERM", Body.HDTERM?.ToString("dd.MM.yyyy") },
                { "HTIN1", Body.HTIN1 },
                { "HNAME1", Body.HNAME1 },
                { "HKBOS", Body.HKBOS },
                { "HBOS", Body.HBOS },
                { "HKBUH", Body.HKBUH },
                { "HBUH", Body.HBUH },
                { "HKODSTI", Body.HKODSTI },
                { "HSTI", Body.HSTI },
                { "HRESULT", Body.HRESULT },
                { "HDATE", Body.HDATE?.ToString("dd.MM.yyyy") },
                { "HTIME", Body.HTIME },
                { "HNUMREG", Body.HNUMREG },
                { "HSENDER", Body.HSENDER },
                { "TEXT", Body.TEXT }
            };

            if(Body.T1RXXXXG1S is not null && Body.T1RXXXXG1S.Count > 0)
            {
                List<Dictionary<string,object>> t1RXXXXG1S = [];
                foreach(var row in Body.T1RXXXXG1S) t1RXXXXG1S.Add(row is not  null ? new(){ { "T1RXXXXG1S", row } } : new(){ { "T1RXXXXG1S", null! } });
                data.Add("TAB1" , t1RXXXXG1S);
            }
            else data.Add("TAB1" , new List<Dictionary<string,object>>(){new(){ { "T1RXXXXG1S", null! } }});

            return data;
        }
    }
}

/// <summary>
/// Plain settable summary of a receipt with no XML mapping or logic. ReceiveDate is a DateTime?,
/// while DeliveryDate is kept as text, so only ReceiveDate can be compared or formatted as a date
/// without parsing.
/// </summary>
public class ReceiptInfoViewModel
{
    public ReceiptType Type { get; set; }
    public DateTime? ReceiveDate { get; set; }
    public string? Receiver { get; set; }
    public string? Enterprise { get; set; }
    public string? ReceiptFileName { get; set; }
    public string? DeliveryDate { get; set; }
    public string? Text1 { get; set; }
    public string? Errors { get; set; }
    public string? Text2 { get; set; }
    public string? Sign { get; set; }
    public string? FileName { get; set; }
}

#endregion
