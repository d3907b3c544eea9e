/*
 * Contract for XSD checks of uploaded XML byte arrays, each returning label and message error
 * pairs; the general report check also reports through isInternational which schema family it
 * used.
 */
using System.Collections.Generic;

namespace CrsWeb.Services.CRS {
    public interface IXmlService {
        List<KeyValuePair<string, string>> ValidateAttachmentXmlByXSD(byte[] xmlBytesArray);
        List<KeyValuePair<string, string>> ValidateDecisionXmlByXSD(byte[] xmlBytesArray);
        List<KeyValuePair<string, string>> ValidateStatementXmlByXSD(byte[] xmlBytesArray);
        List<KeyValuePair<string, string>> ValidateXmlByXSD(byte[] xmlBytesArray, out bool isInternational);
        List<KeyValuePair<string, string>> ValidateXmlReportingGroupByXSD(byte[] reportingGroupXmlBytesArray);
    }
}
