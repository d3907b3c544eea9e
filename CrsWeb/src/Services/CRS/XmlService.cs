/*
 * Checks uploaded XML byte arrays against XSD schemas embedded as assembly resources and returns
 * the problems found as a list of label and message pairs, which is empty when the document
 * passes. Each public method wraps the bytes in a memory stream, loads the schemas it needs into
 * an XmlSchemaSet, compiles it and validates, numbering each violation through a counter captured
 * by the callback. ValidateXmlByXSD also picks a domestic or international schema set from the
 * root's namespace prefixes and checks both the file's bytes and its declared encoding. The
 * reporting group check validates a lone fragment against one element declaration, found by
 * walking the compiled schema through two private helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.IO;

namespace CrsWeb.Services.CRS {

    /// <summary>
    /// Holds no state: every call builds its own schema set, so nothing carries over between calls.
    /// </summary>
    public class XmlService : IXmlService {
        public XmlService() { }

        #region Validate Methods Start
        /// <summary>
        /// Returns encoding errors first, then numbered XSD errors; a parse or schema failure ends
        /// the check with one "XSD check fail: " entry instead. isInternational is set to false
        /// before anything can throw, so the out value is defined even when the method fails early.
        /// </summary>
        public List<KeyValuePair<string, string>> ValidateXmlByXSD(byte[] xmlBytesArray, out bool isInternational) {
            using (MemoryStream xmlMemoryStream = new MemoryStream(xmlBytesArray)) {
                List<KeyValuePair<string, string>> errors = new List<KeyValuePair<string, string>>();
                isInternational = false;
                try {
                    XDocument doc = XDocument.Load(xmlMemoryStream);
                    // Maps each namespace declared on the root to its prefix, with the default
                    // xmlns declaration keyed by the empty string; for example xmlns:crs="..."
                    // gives the key "crs". Grouping by prefix and keeping the first URI per group
                    // means ToDictionary cannot fail on a repeated key.
                    var namespaces = doc.Root.Attributes().Where(a => a.IsNamespaceDeclaration)
                        .GroupBy(a => a.Name.Namespace == XNamespace.None ? String.Empty : a.Name.LocalName,
                                 a => XNamespace.Get(a.Value))
                        .ToDictionary(g => g.Key, g => g.First());

                    // True when any declared prefix equals one of these four; only the prefix text
                    // matters, not the URI it is bound to, and declarations on descendant elements
                    // are not looked at.
                    isInternational = namespaces.IntersectBy(new List<string>() { "crs", "ftc", "stf", "cfc" }, x => x.Key).Any();

                    XmlSchemaSet schema = new XmlSchemaSet();

                    if (!isInternational) {
                        using (Stream xsdStream = typeof(XmlService).Assembly.GetManifestResourceStream("CrsWeb.Data.XSD.CRS00101.xsd")) {
                            XmlReader reader = XmlReader.Create(xsdStream);
                            schema.Add("", reader);
                        }
                    } else {
                        // International reports are validated against these five embedded schemas
                        // together.
                        List<string> internationalXsdManifestNames = new List<string>() {
                            "CrsWeb.Data.XSD.CommonTypesFatcaCrs_v2.0.xsd",
                            "CrsWeb.Data.XSD.CrsXML_v2.0.xsd",
                            "CrsWeb.Data.XSD.FatcaTypes_v1.2.xsd",
                            "CrsWeb.Data.XSD.isocrstypes_v1.1.xsd",
                            "CrsWeb.Data.XSD.oecdcrstypes_v5.0.xsd"
                        };
                        if (internationalXsdManifestNames.Any()) {
                            foreach (var internationalXsdManifestName in internationalXsdManifestNames) {
                                using (Stream internationalXsdStream = typeof(XmlService).Assembly.GetManifestResourceStream(internationalXsdManifestName)) {
                                    // XmlSchema.Read gets no event handler, so a malformed schema
                                    // throws and is reported through the outer catch as a check
                                    // failure.
                                    XmlSchema internationalXsdSchema = XmlSchema.Read(internationalXsdStream, null);
                                    schema.Add(internationalXsdSchema);
                                }
                            }
                        }
                    }

                    // Compilation runs only after every schema is in the set, so references
                    // between them can resolve before validation.
                    schema.Compile();

                    // UTF8 Encoding (UTF-8 with BOM -> starts with "EF BB BF" bytes)
                    var encoding = Encoding.UTF8;
                    // Encoding.UTF8 emits a byte order mark, so its preamble is the three bytes EF
                    // BB BF.
                    byte[] preamble = encoding.GetPreamble();
                    Encoding xmlFileEncoding = null;
                    
                    // Compares the first three bytes of the file with the preamble position by
                    // position; the lambda's second parameter is the index.
                    if (!preamble.Where((p, el) => p != xmlBytesArray[el]).Any()) {
                        xmlFileEncoding = encoding;
                    } else {
                        // Without a BOM the whole file is strictly decoded: throwOnInvalidBytes
                        // makes any invalid UTF-8 sequence throw, which marks the file as not
                        // UTF-8. Pure ASCII input decodes without error and passes.
                        try {
                            UTF8Encoding utf8 = new UTF8Encoding(true, throwOnInvalidBytes: true);
                            utf8.GetString(xmlBytesArray);
                            xmlFileEncoding = encoding;
                        } catch {
                            xmlFileEncoding = null;
                        }
                    }

                    // Null when there is no XML declaration or it has no encoding attribute.
                    string xmlDeclarationEncodingValue = doc.Declaration?.Encoding;
                    // Encoding.GetEncoding throws for a name it does not know, which sends control
                    // to the outer catch and skips the XSD check.
                    Encoding declarationEncoding = !String.IsNullOrEmpty(xmlDeclarationEncodingValue) ? Encoding.GetEncoding(xmlDeclarationEncodingValue) : null;

                    // An encoding error is added when the declaration has no encoding, names
                    // anything other than the Encoding.UTF8 instance, or the bytes are not valid
                    // UTF-8; validation continues afterwards, so the caller can get both kinds of
                    // error.
                    if (declarationEncoding == null || declarationEncoding != encoding || xmlFileEncoding == null) {
                        // Prefix prepended to the message only when the bytes themselves failed to
                        // decode.
                        string encodingTitle = xmlFileEncoding == null ? "Сталася помилка при декодуванні файлу. " : string.Empty;

                        if (declarationEncoding == null) {
                            errors.Add(new KeyValuePair<string, string>("Encoding: ", encodingTitle + "Завантажувальний файл не має стандарт кодування у декларації документа. Звіт CRS подається у стандарті кодування " + Encoding.UTF8.WebName + "."));
                        } else {
                            errors.Add(new KeyValuePair<string, string>("Encoding: ", $"{encodingTitle}Завантажувальний файл має стандарт кодування {declarationEncoding.WebName}. Звіт CRS подається у стандарті кодування {Encoding.UTF8.WebName}."));
                        }
                    }

                    // Captured and incremented by the callback, so XSD errors are numbered 1, 2, 3
                    // in the order the validator reports them.
                    int errorNumber = 0;

                    doc.Validate(schema, (sender, e) => {
                        // The key carries the offending node's XML text; the value is the
                        // validator's message.
                        errors.Add(new KeyValuePair<string, string>("XSD error " + (++errorNumber).ToString() + ": " + sender.ToString(), e.Message));
                    });

                    // Reached only when nothing threw; an empty list means the document passed.
                    return errors;
                } catch (Exception ex) {
                    errors.Add(new KeyValuePair<string, string>("XSD check fail: ", ex.Message));
                }

                return errors;
            }
        }

        /// <summary>
        /// Validates a bare ReportingGroup fragment rather than a whole report. Schema loading and
        /// compilation happen outside the try, so a missing or broken resource throws to the caller
        /// instead of becoming a list entry.
        /// </summary>
        public List<KeyValuePair<string, string>> ValidateXmlReportingGroupByXSD(byte[] reportingGroupXmlBytesArray) {
            using (Stream xsdStream = typeof(XmlService).Assembly.GetManifestResourceStream("CrsWeb.Data.XSD.CRS00101.xsd")) {
                using (MemoryStream xmlMemoryStream = new MemoryStream(reportingGroupXmlBytesArray)) {
                    XmlSchemaSet schema = new XmlSchemaSet();
                    XmlReader reader = XmlReader.Create(xsdStream);
                    schema.Add("", reader);
                    schema.Compile();

                    List<KeyValuePair<string, string>> errors = new List<KeyValuePair<string, string>>();

                    try {
                        XElement element = XElement.Load(xmlMemoryStream);
                        int errorNumber = 0;

                        // Takes the first schema in the compiled set; with only one schema added,
                        // this is the one just loaded.
                        XmlSchema s1 = schema.Schemas().OfType<XmlSchema>().First();
                        // Null when no nested declaration has that name; Validate then throws and
                        // the catch reports a check failure.
                        var x = GetChildXmlSchemaElement(s1, "ReportingGroup");

                        // Partial validation: the fragment's root is checked against the found
                        // declaration instead of against a global element.
                        element.Validate(x, schema, (sender, e) => {
                            errors.Add(new KeyValuePair<string, string>("XSD error " + (++errorNumber).ToString() + ": " + sender.ToString(), e.Message));
                        });

                        return errors;
                    } catch (Exception ex) {
                        errors.Add(new KeyValuePair<string, string>("XSD check fail: ", ex.Message));
                    }

                    return errors;
                }
            }
        }

        /// <summary>
        /// Same load, compile and validate pattern, with a main schema plus the shared common types
        /// schema; here schema read errors fall inside the try and become a check failure entry.
        /// </summary>
        public List<KeyValuePair<string, string>> ValidateStatementXmlByXSD(byte[] xmlBytesArray) {
            using (MemoryStream xmlMemoryStream = new MemoryStream(xmlBytesArray)) {
                List<KeyValuePair<string, string>> errors = new List<KeyValuePair<string, string>>();

                try {
                    XDocument doc = XDocument.Load(xmlMemoryStream);
                    XmlSchemaSet schema = new XmlSchemaSet();

                    using (Stream xsdStream = typeof(XmlService).Assembly.GetManifestResourceStream("CrsWeb.Data.XSD.J1308701.xsd")) {
                        XmlSchema xmlSchema = XmlSchema.Read(xsdStream, null);
                        schema.Add(xmlSchema);
                    }
                    using (Stream xsdStream = typeof(XmlService).Assembly.GetManifestResourceStream("CrsWeb.Data.XSD.common_types.xsd")) {
                        XmlSchema xmlSchema = XmlSchema.Read(xsdStream, null);
                        schema.Add(xmlSchema);
                    }

                    // Compiles only after both schemas are in the set, so references between them
                    // can resolve.
                    schema.Compile();

                    int errorNumber = 0;

                    doc.Validate(schema, (sender, e) => {
                        errors.Add(new KeyValuePair<string, string>("XSD error " + (++errorNumber).ToString() + ": " + sender.ToString(), e.Message));
                    });

                    return errors;
                } catch (Exception ex) {
                    errors.Add(new KeyValuePair<string, string>("XSD check fail: ", ex.Message));
                }

                return errors;
            }
        }

        /// <summary>
        /// Same pattern as ValidateStatementXmlByXSD with a different main schema.
        /// </summary>
        public List<KeyValuePair<string, string>> ValidateAttachmentXmlByXSD(byte[] xmlBytesArray) {
            using (MemoryStream xmlMemoryStream = new MemoryStream(xmlBytesArray)) {
                List<KeyValuePair<string, string>> errors = new List<KeyValuePair<string, string>>();

                try {
                    XDocument doc = XDocument.Load(xmlMemoryStream);
                    XmlSchemaSet schema = new XmlSchemaSet();

                    using (Stream xsdStream = typeof(XmlService).Assembly.GetManifestResourceStream("CrsWeb.Data.XSD.J1360102.xsd")) {
                        XmlSchema xmlSchema = XmlSchema.Read(xsdStream, null);
                        schema.Add(xmlSchema);
                    }
                    using (Stream xsdStream = typeof(XmlService).Assembly.GetManifestResourceStream("CrsWeb.Data.XSD.common_types.xsd")) {
                        XmlSchema xmlSchema = XmlSchema.Read(xsdStream, null);
                        schema.Add(xmlSchema);
                    }

                    schema.Compile();

                    int errorNumber = 0;

                    doc.Validate(schema, (sender, e) => {
                        errors.Add(new KeyValuePair<string, string>("XSD error " + (++errorNumber).ToString() + ": " + sender.ToString(), e.Message));
                    });

                    return errors;
                } catch (Exception ex) {
                    errors.Add(new KeyValuePair<string, string>("XSD check fail: ", ex.Message));
                }

                return errors;
            }
        }

        /// <summary>
        /// Same pattern as ValidateStatementXmlByXSD with a different main schema.
        /// </summary>
        public List<KeyValuePair<string, string>> ValidateDecisionXmlByXSD(byte[] xmlBytesArray) {
            using (MemoryStream xmlMemoryStream = new MemoryStream(xmlBytesArray)) {
                List<KeyValuePair<string, string>> errors = new List<KeyValuePair<string, string>>();

                try {
                    XDocument doc = XDocument.Load(xmlMemoryStream);
                    XmlSchemaSet schema = new XmlSchemaSet();

                    using (Stream xsdStream = typeof(XmlService).Assembly.GetManifestResourceStream("CrsWeb.Data.XSD.J1408701.xsd")) {
                        XmlSchema xmlSchema = XmlSchema.Read(xsdStream, null);
                        schema.Add(xmlSchema);
                    }
                    using (Stream xsdStream = typeof(XmlService).Assembly.GetManifestResourceStream("CrsWeb.Data.XSD.common_types.xsd")) {
                        XmlSchema xmlSchema = XmlSchema.Read(xsdStream, null);
                        schema.Add(xmlSchema);
                    }

                    schema.Compile();

                    int errorNumber = 0;

                    doc.Validate(schema, (sender, e) => {
                        errors.Add(new KeyValuePair<string, string>("XSD error " + (++errorNumber).ToString() + ": " + sender.ToString(), e.Message));
                    });

                    return errors;
                } catch (Exception ex) {
                    errors.Add(new KeyValuePair<string, string>("XSD check fail: ", ex.Message));
                }

                return errors;
            }
        }

        /// <summary>
        /// Collects the element declarations nested under every global element, depth first, and
        /// returns the first with the given name, or null. Global elements themselves are never
        /// candidates, only their descendants.
        /// </summary>
        private XmlSchemaElement GetChildXmlSchemaElement(XmlSchema schema, string childElementName) {
            XmlSchemaElement xmlSchemaChildElement = null;
            List<XmlSchemaElement> elements = new List<XmlSchemaElement>();

            foreach (XmlSchemaElement schemaElement in schema.Elements.Values) {
                elements.AddRange(GetChildXmlSchemaElements(schemaElement));
            }

            xmlSchemaChildElement = elements.Where(el => el.Name == childElementName).FirstOrDefault();

            return xmlSchemaChildElement;
        }

        private List<XmlSchemaElement> GetChildXmlSchemaElements(XmlSchemaElement element) {
            List<XmlSchemaElement> childElements = new List<XmlSchemaElement>();
            // ElementSchemaType is filled in only by compilation; on an uncompiled schema it is
            // null and the element yields no children.
            XmlSchemaComplexType complexType = element.ElementSchemaType as XmlSchemaComplexType;

            if (complexType == null) {
                return childElements;
            }

            // Only a sequence content model is walked; a choice or all model, or simple content,
            // yields no children.
            XmlSchemaSequence sequence = complexType.ContentTypeParticle as XmlSchemaSequence;

            if (sequence == null) {
                return childElements;
            }

            // Items that are not element declarations, such as a nested choice, sequence or any,
            // are skipped together with their contents. Each child is added before its own
            // descendants, so the list is in depth-first document order.
            foreach (XmlSchemaObject schemaObject in sequence.Items) {
                if (schemaObject is XmlSchemaElement) {
                    childElements.Add((XmlSchemaElement)schemaObject);

                    var nestedElements = GetChildXmlSchemaElements((XmlSchemaElement)schemaObject);
                    childElements.AddRange(nestedElements);
                }
            }

            return childElements;
        }
    }

    /// <summary>
    /// XmlTextReader that reports an empty namespace URI for every node, so elements read through
    /// it look unqualified.
    /// </summary>
    public class IgnoreNamespaceXmlTextReader : XmlTextReader {
        public IgnoreNamespaceXmlTextReader(System.IO.TextReader reader) : base(reader) { }
        public override string NamespaceURI => "";
    }
    #endregion Validate Methods End
}
