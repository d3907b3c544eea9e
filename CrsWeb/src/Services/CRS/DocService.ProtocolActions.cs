/*
 * Stores and reads per-report data for the CRS workflow using Dapper on connections opened from
 * _db. This covers the check protocol kept as JSON, the sign, send, notification and receipt dates
 * with the XML file name, report notes, the document action journal, and regeneration of account
 * DocRefIds. Every database method opens and disposes its own connection, and builds placeholders
 * with _db.Param so the SQL text fits the current database kind. Failures are logged and turned
 * into an Ardalis Result error or an all-null tuple. The Task-only setters just log, so their
 * callers never see a failure. Two private checks test strings for entries of _prohibitedSymbols
 * and for Cyrillic letters.
 */
using System.Text.RegularExpressions;
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using Dapper;
using Ardalis.Result;
using Newtonsoft.Json;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
        /// <summary>
        /// Upserts the protocol for one report: the whole error list is stored as a single JSON
        /// text in one row keyed by REPORT_ID. The row is looked up first, and then either INSERT
        /// or UPDATE runs.
        /// </summary>
        public async Task<Result> SaveCheckProtocolErrorsAsync(long reportId, IEnumerable<ProtocolError> protocolErrors)
        {
            try
            {
                // A null list serializes to the JSON text "null", which
                // GetCheckProtocolErrorsAsync reads back as a null collection.
                string json = JsonConvert.SerializeObject(protocolErrors);
                // One named parameter bag serves both statements: INSERT uses both names and
                // UPDATE uses the same two names in a different order, and Dapper binds by name.
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("reportId", reportId);
                parameters.Add("protocol", json);
                using (var connect = await _db.ConnectAsync())
                {
                    string selectSql = $"SELECT REPORT_ID FROM CRS_CHECK_PROTOCOL_ERRORS WHERE REPORT_ID = {_db.Param("reportId")}";
                    // When no row exists, QueryFirstOrDefaultAsync<long> yields 0. For reportId 42
                    // with no row, 0 != 42 and the INSERT branch is taken. If the row exists, 42
                    // comes back and UPDATE is chosen.
                    long checkId = await connect.QueryFirstOrDefaultAsync<long>(selectSql, new { reportId });
                    string sql;
                    if (checkId != reportId)
                    {
                        sql = $"INSERT INTO CRS_CHECK_PROTOCOL_ERRORS(REPORT_ID, PROTOCOL) VALUES({_db.Param("reportId")}, {_db.Param("protocol")})";
                    }
                    else
                    {
                        // запис і так є -> обновить
                        sql = $"UPDATE CRS_CHECK_PROTOCOL_ERRORS SET PROTOCOL = {_db.Param("protocol")} WHERE REPORT_ID = {_db.Param("reportId")}";
                    }

                    await connect.ExecuteAsync(sql, parameters);
                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка збереження в БД протоколу перевірки звіту з ідентифікатором {id}.", reportId);
                return Result.Error("Помилка оновлення в БД даних про протокол перевірки.");
            }
        }

        /// <summary>
        /// When the report has no saved protocol, the result is Success with a null value rather
        /// than an error. This lets callers tell "never checked" apart from a database failure.
        /// </summary>
        public async Task<Result<IEnumerable<ProtocolError>?>> GetCheckProtocolErrorsAsync(long reportId)
        {
            try
            {
                using (var connect = await _db.ConnectAsync())
                {
                    string sql = $"SELECT PROTOCOL FROM CRS_CHECK_PROTOCOL_ERRORS WHERE REPORT_ID = {_db.Param("reportId")}";
                    string? json = await connect.QueryFirstOrDefaultAsync<string>(sql, new { reportId });
                    var errors = json is null ? null : JsonConvert.DeserializeObject<IEnumerable<ProtocolError>>(json);
                    return Result<IEnumerable<ProtocolError>?>.Success(errors);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка при отриманні протоколу перевірки звіту з ідентифікатором {id}.", reportId);
                return Result<IEnumerable<ProtocolError>?>.Error("Помилка при отриманні протоколу перевірки звіту.");
            }
        }

        /// <summary>
        /// Gives every account report under one reporting FI a fresh DocRefId inside one
        /// transaction, so either all accounts change or none do. The connection and
        /// BeginTransaction sit outside the try, so failures there reach the caller instead of
        /// becoming a Result.
        /// </summary>
        public async Task<Result> UpdateAccountsDocRefId(long reportingFiId, string sendingCompanyIN)
        {
            using (var connect = await _db.ConnectAsync())
            {
                using (var trn = connect.BeginTransaction())
                {
                    try
                    {
                        // Dapper buffers query results by default, so the id list is fully read
                        // before the UPDATEs reuse the same connection and transaction.
                        var ids = await connect.QueryAsync<long>("SELECT ID FROM CRS_ACCOUNT_REPORTS WHERE REPORTING_FI_ID = " + _db.Param("reportingFiId"),
                            new { reportingFiId }, trn);
                        foreach (var id in ids)
                        {
                            // Produces "UA-" + uppercased company IN + "-" + uppercased GUID, e.g.
                            // "ab12" gives "UA-AB12-" followed by a 36-character GUID. Each
                            // account gets a different GUID. A null sendingCompanyIN throws here
                            // when at least one account exists, which rolls everything back.
                            string newDocRefId = "UA-" + sendingCompanyIN.ToUpper() + "-" + Guid.NewGuid().ToString().ToUpper();
                            await connect.ExecuteAsync("UPDATE CRS_ACCOUNT_REPORTS SET DOC_REF_ID = " + _db.Param("newDocRefId") + " WHERE ID = " + _db.Param("id"),
                                new { newDocRefId, id }, trn);
                        }

                        trn.Commit();
                        return Result.Success();
                    }
                    catch (Exception ex)
                    {
                        trn.Rollback();
                        _logger.LogError(ex, "Помилка оновлення docRefId для рахунків reportingFiId={reportingFiId}", reportingFiId);
                        return Result.Error($"Помилка оновлення docRefId для рахунків reportingFiId={reportingFiId}");
                    }
                }
            }
        }

        /// <summary>
        /// Deletes one CRS_REPORTS row in a transaction. On SQLite, the accounts of the report's
        /// reporting FI and their linked rows are removed first. On other database kinds only the
        /// report row is deleted here.
        /// </summary>
        public async Task<Result> DeleteReportPermanently(long id)
        {
            using (var connect = await _db.ConnectAsync())
            {
                using (var trn = connect.BeginTransaction())
                {
                    try
                    {
                        // тільки для sqlite
                        if (_db.DbKind == RDBMS.sqlite)
                        {
                            // предварительно удалить счета с связанными ссылками
                            var repFiId = await connect.QueryFirstAsync<long>("SELECT ID FROM CRS_REPORTING_FI WHERE REPORT_ID = " + _db.Param("id"), new { id }, trn);
                            var accountIds = await connect.QueryAsync<long>("SELECT ID FROM CRS_ACCOUNT_REPORTS WHERE REPORTING_FI_ID = " + _db.Param("repFiId"), new
                            {
                                repFiId
                            }, trn);
                            // Runs on the same connection and transaction, so the account
                            // deletions are undone too if the report delete fails.
                            await DeleteAccountsWithLinksAsync(accountIds.AsList(), connect, trn);
                        }

                        await connect.ExecuteAsync("DELETE FROM CRS_REPORTS WHERE ID = " + _db.Param("id"), new { id }, trn);
                        trn.Commit();
                        return Result.Success();
                    }
                    catch (Exception ex)
                    {
                        trn.Rollback();
                        _logger.LogError(ex, "Помилка при остаточному видаленні звіту id={id}", id);
                        return Result.Error($"Помилка при остаточному видаленні звіту id={id}");
                    }
                }
            }
        }

        /// <summary>
        /// Passing no date writes NULL, which clears SIGN_DATE. Errors are only logged.
        /// </summary>
        public async Task SetSignDateAsync(long reportId, DateTime? signDate = null)
        {
            try
            {
                using (var connect = await _db.ConnectAsync())
                {
                    await connect.ExecuteAsync("UPDATE CRS_REPORTS SET SIGN_DATE = " + _db.Param("signDate") +
                                               " WHERE ID = " + _db.Param("reportId"), new { signDate, reportId });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка встановлення дати підписання звіту id={reportId}", reportId);
            }
        }

        public async Task SetSendDateAsync(long reportId)
        {
            // Local server time is taken before the connection opens and becomes SEND_DATE.
            var signDate = DateTime.Now;
            try
            {
                using (var connect = await _db.ConnectAsync())
                {
                    await connect.ExecuteAsync("UPDATE CRS_REPORTS SET SEND_DATE = " + _db.Param("now") +
                                               " WHERE ID = " + _db.Param("reportId"), new { now = signDate, reportId });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка встановлення дати відправки звіту id={reportId}", reportId);
            }
        }

        /// <summary>
        /// Dapper maps the two selected columns by position onto the tuple elements. A missing
        /// report and a failed query both yield (null, null), so callers cannot tell them apart.
        /// </summary>
        public async Task<(DateTime? signDate, string? FileName)> GetSignDateAndFileName(long reportId)
        {
            try
            {
                using (var connect = await _db.ConnectAsync())
                {
                    return await connect.QueryFirstOrDefaultAsync<(DateTime?, string?)>("SELECT SIGN_DATE, XML_NAME FROM CRS_REPORTS WHERE ID = " + _db.Param("reportId"), new { reportId });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка отримання дати підписання звіту та імені файлу id={reportId}", reportId);
                return (null, null);
            }
        }

        /// <summary>
        /// Same as GetSignDateAndFileName, but reads SEND_DATE.
        /// </summary>
        public async Task<(DateTime? sendDate, string? FileName)> GetSendDateAndFileName(long reportId)
        {
            try
            {
                using (var connect = await _db.ConnectAsync())
                {
                    return await connect.QueryFirstOrDefaultAsync<(DateTime?, string?)>("SELECT SEND_DATE, XML_NAME FROM CRS_REPORTS WHERE ID = " + _db.Param("reportId"), new { reportId });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка отримання дати відправки звіту та імені файлу id={reportId}", reportId);
                return (null, null);
            }
        }

        /// <summary>
        /// Returns the notification date, XML file name and sender EDRPOU, read positionally. A
        /// missing row or an error gives (null, null, null).
        /// </summary>
        public async Task<(DateTime? receiptDate, string? FileName, string? CompanyCode)> GetNotificationDateFileNameEdrpou(long reportId)
        {
            try
            {
                using (var connect = await _db.ConnectAsync())
                {
                    return await connect.QueryFirstOrDefaultAsync<(DateTime?, string?, string?)>("SELECT NOTIFICATION_DATE, XML_NAME, EDRPOU_SENDER FROM CRS_REPORTS WHERE ID = " + _db.Param("reportId"), new { reportId });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка отримання дати отримання повідомлення, імені файлу та ЄДРПОУ id={reportId}", reportId);
                return (null, null, null);
            }
        }

        /// <summary>
        /// Picks the date column from the receipt type and also returns the file name and sender
        /// EDRPOU.
        /// </summary>
        public async Task<(DateTime? receiptDate, string? FileName, string? CompanyCode)> GetReceiptDateFileNameEdrpou(long reportId, SOAP.ReceiptType receiptType)
        {
            try
            {
                using (var connect = await _db.ConnectAsync())
                {
                    string fld = string.Empty;
                    // Only the two literal column names can reach the concatenated SELECT. Any
                    // other receipt type throws, and the catch below turns that into (null, null,
                    // null).
                    switch (receiptType)
                    {
                        case SOAP.ReceiptType.Receipt1:
                            fld = "RECEIPT_FIRST_DATE";
                            break;
                        case SOAP.ReceiptType.Receipt2:
                            fld = "RECEIPT_SECOND_DATE";
                            break;
                        default:
                            throw new Exception("Може бути вказана тільки перша або друга квитанції");
                    }

                    return await connect.QueryFirstOrDefaultAsync<(DateTime?, string?, string?)>("SELECT " + fld + ", XML_NAME, EDRPOU_SENDER FROM CRS_REPORTS WHERE ID = " + _db.Param("reportId"), new { reportId });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка отримання дати отримання квитанції, імені файлу та ЄДРПОУ id={reportId}", reportId);
                return (null, null, null);
            }
        }

        /// <summary>
        /// Overwrites the note. Errors are only logged.
        /// </summary>
        public async Task UpdateNote(string note, long reportId)
        {
            try
            {
                using (var connect = await _db.ConnectAsync())
                {
                    await connect.ExecuteAsync("UPDATE CRS_REPORTS SET NOTE = " + _db.Param("note") +
                                               " WHERE ID = " + _db.Param("reportId"), new { note, reportId });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка оновлення примітки id={reportId}", reportId);
            }
        }

        /// <summary>
        /// The model itself is the parameter object, so the placeholder names must match its
        /// ReportId, TimeStamp, Action, UserId and UserName properties.
        /// </summary>
        public async Task CreateDocumentAction(DocumentActionModel model)
        {
            try
            {
                using (var connect = await _db.ConnectAsync())
                {
                    await connect.ExecuteAsync($@"INSERT INTO DOCUMENT_ACTIONS (REPORT_ID, TIME_STAMP, ACTION, USER_ID, USER_NAME) 
                            VALUES({_db.Param("ReportId")}, {_db.Param("TimeStamp")}, {_db.Param("Action")}, {_db.Param("UserId")}, {_db.Param("UserName")})", model);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка створення запису в журналі операцій reportId={reportId}", model.ReportId);
            }
        }

        public async Task<Result<List<DocumentActionModel>>> GetDocumentActions(long? reportId)
        {
            try
            {
                using (var connect = await _db.ConnectAsync())
                {
                    // Aliases map the columns to model properties. ACTION needs no alias because
                    // Dapper matches names case-insensitively. Entries come newest first. A null
                    // reportId binds as NULL, the equality matches no row, and the list is empty.
                    var models = await connect.QueryAsync<DocumentActionModel>(@"SELECT
                        REPORT_ID AS ReportId,
                        TIME_STAMP AS TimeStamp,
                        ACTION,
                        USER_ID AS UserId,
                        USER_NAME AS UserName 
                    FROM DOCUMENT_ACTIONS
                    WHERE REPORT_ID = " + _db.Param("reportId") +
                    " ORDER BY TIME_STAMP DESC", new { reportId });
                    return Result.Success(models.AsList());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка отримання записів з журналу операцій reportId={reportId}", reportId);
                return Result.Error("Помилка отримання записів з журналу операцій");
            }
        }

        public async Task<Result<DocumentActionModel>> GetLastDocumentAction(long? reportId)
        {
            try
            {
                using (var connect = await _db.ConnectAsync())
                {
                    // Takes the first row of the newest-first order, which is the latest entry. ID
                    // is selected so the caller can pass it to UpdateDocumentActionDate. With no
                    // entries, Success wraps a null model.
                    var models = await connect.QueryFirstOrDefaultAsync<DocumentActionModel>(@"SELECT
                        ID,
                        REPORT_ID AS ReportId,
                        TIME_STAMP AS TimeStamp,
                        ACTION,
                        USER_ID AS UserId,
                        USER_NAME AS UserName 
                    FROM DOCUMENT_ACTIONS
                    WHERE REPORT_ID = " + _db.Param("reportId") +
                    " ORDER BY TIME_STAMP DESC", new { reportId });
                    return Result.Success(models);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка отримання останнього запису з журналу операцій reportId={reportId}", reportId);
                return Result.Error("Помилка отримання останнього записіу з журналу операцій");
            }
        }

        /// <summary>
        /// Stamps one journal entry with the current local time, which makes it the newest and
        /// therefore the one GetLastDocumentAction returns.
        /// </summary>
        public async Task UpdateDocumentActionDate(long id)
        {
            var time = DateTime.Now;
            try
            {
                using (var connect = await _db.ConnectAsync())
                {
                    await connect.ExecuteAsync(@"UPDATE DOCUMENT_ACTIONS SET TIME_STAMP = " + _db.Param("now") + @"
                            WHERE ID = " + _db.Param("id"), new { id, now = time });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка оновлення дати запису в журналі операцій id={id}", id);
            }
        }

        public async Task<Result<DateTime>> GetTimeStamp(long reportId)
        {
            try
            {
                using (var connect = await _db.ConnectAsync())
                {
                    // QueryFirstAsync throws when the report does not exist, and that becomes an
                    // error Result rather than a default date.
                    var timeStamp = await connect.QueryFirstAsync<DateTime>(@"SELECT TIME_STAMP FROM CRS_REPORTS
                            WHERE ID = " + _db.Param("reportId"), new { reportId });
                    return Result.Success(timeStamp);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка отримання timestamp звіту id={reportId}", reportId);
                return Result.Error($"Помилка отримання timestamp звіту id={reportId}");
            }
        }

        /// <summary>
        /// A null or empty value counts as valid. Otherwise the value passes only if no entry of
        /// _prohibitedSymbols occurs anywhere inside it.
        /// </summary>
        private bool ValidateForProhibitedSymbols(string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            bool prohibitedSymbolExists = _prohibitedSymbols.Any(s => value.Contains(s));
            return !prohibitedSymbolExists;
        }

        /// <summary>
        /// A null or empty value counts as valid. \p{IsCyrillic} is the .NET named block
        /// U+0400–U+04FF, so "Київ" fails and "Kyiv" passes. A single Cyrillic letter anywhere in
        /// the value is enough to fail it.
        /// </summary>
        private bool ValidateForLatin(string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            var foundCyrillic = Regex.IsMatch(value, @"\p{IsCyrillic}");
            return !foundCyrillic;
        }
    }
}
