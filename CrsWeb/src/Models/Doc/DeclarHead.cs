/*
 * Plain data classes shaped for XmlSerializer. DeclarHead carries the TIN, document codes, region,
 * period and state numbers, fill date and software name, and it holds an optional LinkedDocs. Each
 * Doc entry in LinkedDocs repeats the document codes and adds a file name.
 */
using System.Collections.Generic;

namespace CrsWeb.Models.Doc
{
    public class DeclarHead
    {
        public string TIN { get; set; }
        public string C_DOC { get; set; }
        public string C_DOC_SUB { get; set; }
        public string C_DOC_VER { get; set; }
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
        /// IsNullable makes a null LINKED_DOCS be written as an element marked xsi:nil instead of
        /// being left out.
        /// </summary>
        [System.Xml.Serialization.XmlElement(IsNullable = true)]
        public LinkedDocs LINKED_DOCS { get; set; }
        public string D_FILL { get; set; }
        public string SOFTWARE { get; set; }
    }

    public class LinkedDocs
    {
        /// <summary>
        /// With no wrapper element, each list item is written as a repeated DOC element directly
        /// inside LINKED_DOCS.
        /// </summary>
        [System.Xml.Serialization.XmlElement("DOC")]
        public List<Doc> DOC { get; set; }
    }

    public class Doc
    {
        public string C_DOC { get; set; }
        public string C_DOC_SUB { get; set; }
        public string C_DOC_VER { get; set; }
        public int C_DOC_TYPE { get; set; }
        public int C_DOC_CNT { get; set; }
        public int C_DOC_STAN { get; set; }
        public string FILENAME { get; set; }

        /// <summary>
        /// NUM and TYPE go out as attributes on each DOC element rather than as child elements.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public int NUM { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public int TYPE { get; set; }
    }
}
