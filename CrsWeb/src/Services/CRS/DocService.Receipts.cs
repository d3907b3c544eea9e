/*
 * Retrieves stored receipt bytes by report and receipt type, turns receipt XML into view models,
 * finds the sending company's IN for an account, and checks identification numbers against
 * per-country regular expressions. Database reads go through _db, which supplies the connection
 * and the parameter placeholder syntax. Parse failures go to _logger instead of propagating. The
 * format checks read the _tinInPatterns map, which has the same shape as the result of
 * GenerateTinInPatterns.
 */
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using Dapper;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
        public async Task<byte[]> GetReceiptAsync(long reportId, SOAP.ReceiptType receiptType)
        {
            // The enum is cast to int because the TYPE column is compared against its numeric
            // value.
            int type = (int)receiptType;

            using (var connect = await _db.ConnectAsync())
            {
                string sql = $@"SELECT 
                	DATA
                FROM RECEIPTS
                WHERE REPORT_ID = {_db.Param("reportId")} AND TYPE = {_db.Param("type")}";

                // Dapper's QueryFirstAsync throws when no row matches, so a missing receipt
                // surfaces as an exception rather than null.
                byte[] receipt = await connect.QueryFirstAsync<byte[]>(sql, new { reportId, type });
                return receipt;
            }
        }
        private ReceiptFirstViewModel? ParseKvt1(byte[] receipt)
        {
            ReceiptFirstViewModel? receiptModel = null;
            // Null, empty or malformed input yields null, and deserialization errors are logged
            // and swallowed.
            try
            {
                if (receipt != null && receipt.Length > 0)
                {
                    using (var memoryStream = new MemoryStream(receipt))
                    {
                        // The receipt bytes are decoded as code page 1251 text before the XML
                        // serializer reads them.
                        using (var reader = new StreamReader(memoryStream, System.Text.Encoding.GetEncoding(1251)))
                        {
                            var serializer = new XmlSerializer(typeof(ReceiptFirstViewModel));
                            receiptModel = (ReceiptFirstViewModel?)serializer.Deserialize(reader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Помилка розбору першої квитанції.");
            }
            return receiptModel;
        }
        private ReceiptSecondViewModel? ParseKvt2(byte[] receipt)
        {
            ReceiptSecondViewModel? receiptModel = null;
            try
            {
                // Only null is screened here. An empty array reaches Deserialize, which throws,
                // and the catch turns that into a logged error and a null result.
                if (receipt != null)
                {
                    using (var memoryStream = new MemoryStream(receipt))
                    {
                        using (var reader = new StreamReader(memoryStream, System.Text.Encoding.GetEncoding(1251)))
                        {
                            var serializer = new XmlSerializer(typeof(ReceiptSecondViewModel));
                            receiptModel = (ReceiptSecondViewModel?)serializer.Deserialize(reader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Помилка розбору другої квитанції.");
            }
            return receiptModel;
        }

        private async Task<string?> GetSendingCompanyInByAccountIdAsync(long accountId)
        {
            using (var connect = await _db.ConnectAsync())
            {
                // Follows the account report to its reporting FI and then to its report, and
                // returns that report's SENDING_COMPANY_IN.
                string sql = $@"SELECT r.SENDING_COMPANY_IN
                                FROM CRS_ACCOUNT_REPORTS a
                                INNER JOIN CRS_REPORTING_FI rfi ON a.REPORTING_FI_ID = rfi.ID
                                INNER JOIN CRS_REPORTS r ON rfi.REPORT_ID = r.ID
                                WHERE a.ID = {_db.Param("accountId")}";

                // QueryFirstAsync throws if no account, FI and report rows join for this id.
                string reportInfo = await connect.QueryFirstAsync<string>(sql, new { accountId });
                return reportInfo;
            }
        }

        private bool IsTinFormatValid(Tin tin)
        {
            // Returns true, meaning the value is not checked, when the country is unset, has no
            // entry, or has no TIN patterns. Empty values are rejected only when patterns exist.
            if (tin.IssuedBy.HasValue && _tinInPatterns.TryGetValue(tin.IssuedBy.Value, out var patterns) && patterns.TinPatterns.Count > 0)
            {
                if (String.IsNullOrEmpty(tin.Value))
                {
                    return false;
                }
                // One matching pattern is enough. Because of IgnoreCase, "АБ123456" and "аб123456"
                // both pass the UA series pattern, and "1234567890" passes the 10-digit one.
                bool matches = patterns.TinPatterns.Any(p => Regex.IsMatch(tin.Value, p, RegexOptions.IgnoreCase));
                return matches;
            }
            return true;

        }
        private bool IsInFormatValid(InType inType)
        {
            // Follows the same rules as IsTinFormatValid, but checks against the IN list, which is
            // the second tuple element.
            if (inType.IssuedBy.HasValue && _tinInPatterns.TryGetValue(inType.IssuedBy.Value, out var patterns) && patterns.InPatterns.Count > 0)
            {
                if (String.IsNullOrEmpty(inType.Value))
                {
                    return false;
                }

                bool matches = patterns.InPatterns.Any(p => Regex.IsMatch(inType.Value, p, RegexOptions.IgnoreCase));
                return matches;
            }
            return true;
        }

        /// <summary>
        /// Structure patterns of identification numbers by issuing country: TINs of individuals and
        /// INs of organisations. Countries without an entry are not checked.
        /// </summary>
        private static Dictionary<CrsCountryCode, (List<string> TinPatterns, List<string> InPatterns)> GenerateTinInPatterns()
        {
            // Each pattern is anchored with ^ and $, so the whole value must fit. For example,
            // "12345678" is a valid UA IN, while "123456789" matches neither IN pattern.
            return new Dictionary<CrsCountryCode, (List<string> TinPatterns, List<string> InPatterns)>
            {
                // TIN: RNOKPP (10 digits), passport series and number, or ID-card number (9 digits).
                // IN: EDRPOU code (8 digits) or the RNOKPP of a sole proprietor.
                [CrsCountryCode.UA] = (
                    [@"^[0-9]{10}$", @"^[АБВГДЕЄЖЗИІКЛМНОПРСТУФХЦЧШЩЮЯ]{2}[0-9]{6}$", @"^[0-9]{9}$"],
                    [@"^[0-9]{8}$", @"^[0-9]{10}$"])
            };
        }
    }
}
