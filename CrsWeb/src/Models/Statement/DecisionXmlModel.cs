/*
 * Maps the refusal-decision XML, whose root is DECLAR, onto objects for XmlSerializer. DeclarHead
 * holds the DECLARHEAD header fields, and DecisionDocModel holds the DECLARBODY fields, which
 * XmlElement renames from their XML names. DecisionDocModel also has ignored and computed members
 * that never reach the XML, such as CreateDate, which is parsed from the HDATE string. PrintFields
 * flattens the body into a name-to-value dictionary.
 */
using CrsWeb.Models.Doc;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CrsWeb.Models.Statement
{
    /// <summary>
    /// Рішення про відмову
    /// Для зрчучності і зручності(щоб не парсити кожен раз) зчитування з бд.
    /// (у таблиці ставальна просто строка в XML)
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "DECLAR")]
    public class DecisionXmlModel
    {
        /// <summary>
        /// заголовок
        /// </summary>
        [XmlElement("DECLARHEAD")]
        public DeclarHead Head { get; set; }
        /// <summary>
        /// тіло
        /// </summary>
        [XmlElement("DECLARBODY")]
        public DecisionDocModel Body { get; set; }

        /// <summary>
        /// для зчитування тіла для base64str, а також при
        /// виведені формату для сервісу
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, object> PrintFields
        {
            get
            {
                // Built afresh on every read, so later changes to Body appear on the next call;
                // Body must be set, or reading this throws. CRDATE is CreateDate formatted as
                // dd.MM.yyyy, and it is null when HDATE is empty.
                return new()
                {
                    { "DPANM", Body.Dpanm},
                    { "PNUM", Body.Pnum},
                    { "CRDATE", Body.CreateDate?.ToString("dd.MM.yyyy")},
                    { "N1", Body.N1 == 1 ? "X" : "" },
                    { "N2", Body.N2 == 1 ? "X" : "" },
                    { "NAMEPFU", Body.NamePfu},
                    { "NUMPFU", Body.NumPfu},
                    { "N3", Body.N3 },
                    { "POS", Body.Pos },
                    { "RUK", Body.Ruk }
                };
            }
        }
    }

    public class DeclarHead
    {
        public string TIN { get; set; }
        public string C_DOC { get; set; }
        public string C_DOC_SUB { get; set; }
        public string C_DOC_VER { get; set; }
        /// <summary>
        /// Value-type fields such as these ints are always written, as 0 when never set.
        /// </summary>
        public int C_DOC_TYPE { get; set; }
        public int C_DOC_CNT { get; set; }
        public int C_REG { get; set; }
        public int C_RAJ { get; set; }
        public int PERIOD_MONTH { get; set; }
        public int PERIOD_TYPE { get; set; }
        public int PERIOD_YEAR { get; set; }
        public int C_STI_ORIG { get; set; }
        public int C_DOC_STAN { get; set; }
        /// <summary>
        /// With IsNullable, a null value is written as a LINKED_DOCS element marked xsi:nil instead
        /// of being left out.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public LinkedDocs LINKED_DOCS { get; set; }
        public string D_FILL { get; set; }
        public string SOFTWARE { get; set; }
    }

    /// <summary>
    /// для зчитування xml форма 1117 #0604202
    /// </summary>
    public class DecisionDocModel
    {
        /// <summary>
        /// Excluded from the XML, so deserialization leaves it at 0.
        /// </summary>
        [XmlIgnore]
        public long DocStmtId { get; set; }
        [XmlIgnore]
        public DateTime? CreateDate
        {
            get
            {
                // Reads HDATE as exactly eight digits in day, month, year order using the
                // invariant culture. Null or empty gives null; any other shape makes ParseExact
                // throw FormatException when the property is read.
                return string.IsNullOrEmpty(CrDate) ? null :
                    DateTime.ParseExact(CrDate, "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// З бази податкової та пенсійні фонди 
        /// "НАЙМЕНУВАННЯ ДЕРЖАВНОЇ ПОДАТКОВОЇ ІНСПЕКЦІЇ"
        /// </summary>
        [XmlElement("HSTI")]
        public string Dpanm { get; set; }
        /// <summary>
        /// З бази податкової та пенсійні фонди 
        /// "ХСTI"
        /// </summary>
        [XmlElement("HNUM")]
        public string Pnum { get; set; }
        /// <summary>
        /// генерит ШАРП, цей рядок, перетворюється каст
        /// в дату по CreateDate
        /// </summary>
        [XmlElement("HDATE")]
        public string CrDate { get; set; }
        /// <summary>
        /// відмовити у реєстрації платника єдиного внеску
        /// </summary>
        [XmlElement("H1")]
        public int N1 { get; set; }
        /// <summary>
        /// XmlSerializer pairs this with N1 by name: N1 is written only when this is true, and on
        /// reading it becomes true when H1 is present; otherwise N1 stays 0.
        /// </summary>
        [XmlIgnore]
        public bool N1Specified { get; set; }
        /// <summary>
        /// відмовити у реєстрації застрахованої
        /// </summary>
        [XmlElement("H2")]
        public int N2 { get; set; }
        /// <summary>
        /// Same pairing for N2 and the H2 element.
        /// </summary>
        [XmlIgnore]
        public bool N2Specified { get; set; }
        /// <summary>
        /// з бд для підстановки назви пфу
        /// </summary>
        [XmlElement("R01G1S")]
        public string NamePfu { get; set; }
        /// <summary>
        /// з бд для реєстраційного номеру пфу
        /// </summary>
        [XmlElement("R02G1S")]
        public string NumPfu { get; set; }
        /// <summary>
        /// Довідка останній рядок
        /// </summary>
        [XmlElement("R03G1S")]
        public string N3 { get; set; }
        /// <summary>
        /// посада
        /// </summary>
        [XmlElement("HPOST")]
        public string Pos { get; set; }
        /// <summary>
        /// підпис(ПІБ)
        /// </summary>
        [XmlElement("HEXECUTOR")]
        public string Ruk { get; set; }

        // Критерій чи заповнювати даннми з Табл. ЦА(ДПА з БД)
        //false ==  пфу
        //true ==ДПА
        [XmlIgnore]
        public bool IsPfuRst { get; set; }
    }
}
