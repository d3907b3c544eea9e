/*
 * Escapes XML special characters with SecurityElement.Escape and writes the result raw, turning <,
 * >, &, " and ' into entities. Because WriteRaw is used, the text is escaped only once.
 */
using System;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;

namespace CrsWeb.Utility
{
    public class XmlSecuredTextWriter : XmlTextWriter
    {
        public XmlSecuredTextWriter(Stream w, Encoding encoding) : base(w, encoding) { }
        public XmlSecuredTextWriter(String filename, Encoding encoding) : base(filename, encoding) { }

        public override void WriteString(string text)
        {
            WriteRaw(SecurityElement.Escape(text));
        }
    }
}
