/*
 * Reads and writes CRS report data through Dapper. Most public methods open their own connection
 * from _db and run one or two statements, with placeholders built by _db.Param. Some return the
 * raw value. Others wrap the outcome in an Ardalis Result: zero affected rows becomes NotFound,
 * and an exception is logged and becomes Error. UpdateReportingFIInfoDataAsync instead works on
 * the caller's connection and transaction, applying per-record Added/Edited/Deleted actions to the
 * reporting institution's TINs, names and addresses. CanStatusBeChangedByCheckAsync builds on
 * GetStatusAsync to decide whether a check operation may change a report's status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ComponentsCommon.Interfaces;
using Ardalis.Result;
using Microsoft.Extensions.Logging;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Docs;
using Dapper;

namespace CrsWeb.Services.CRS;

public partial class DocService : IDocService
{
    /// <summary>
    /// Applies the pending changes of a reporting institution inside the caller's transaction, so
    /// nothing is committed here and a thrown exception leaves the rollback to the caller. Each
    /// child record carries its own Action, and only records marked Added, Edited or Deleted
    /// produce SQL. Records with any other action are skipped because the switches have no default
    /// branch.
    /// </summary>
    private async Task UpdateReportingFIInfoDataAsync(OrganisationExtension org, long? repFiId, IDbConnection connect, IDbTransaction trn)
    {
        // Only the first residence country is stored. An empty list gets a null entry added to the
        // caller's object, so that index 0 can be read below.
        if (org.ResCountryCode.Count == 0) org.ResCountryCode.Add(null);
        // Updates every CRS_ACCOUNT_COUNTRIES row of this reporting institution, not a single row.
        await connect.ExecuteAsync($"UPDATE CRS_ACCOUNT_COUNTRIES SET RES_COUNTRY_CODE = {_db.Param("CountryCode")} WHERE REPORTING_FI_ID = {_db.Param("repFiId")}", new { CountryCode = org.ResCountryCode[0].ToString(), repFiId }, trn);

        // A null In list means there are no TIN changes. Name and Address are iterated below
        // without this check.
        if (org.In != null)
            foreach (var id in org.In)
            {
                switch (id.Action)
                {
                    case RecordAction.Added:
                        // A new TIN is linked only to the reporting institution, so the
                        // account-report and controlling-person owners are passed as null.
                        await AddTinRepDataAsync(id.Value, id.IssuedBy?.ToString(), id.INType, id.IsVerified, repFiId: repFiId, accRepId: null, ctrlPerson: null, connect: connect, trn: trn);
                        break;

                    case RecordAction.Edited:
                        await UpdateTinRepDataAsync(id, connect, trn);
                        break;

                    case RecordAction.Deleted:
                        // An Id of 0 marks a record that was never saved, so there is no row to
                        // delete.
                        if (id.Id != 0) await DeleteTinRepDataAsync(id.Id, connect, trn);
                        break;
                }
            }

        foreach (var n in org.Name)
        {
            string sql;
            switch (n.Action)
            {
                case RecordAction.Added:
                    sql = $@"INSERT INTO CRS_ACCOUNT_NAMES
                            (NAME, NAME_TYPE, REPORTING_FI_ID, ACCOUNT_REPORTS_ID)
                            VALUES({_db.Param("Name")}, {_db.Param("NameType")}, {_db.Param("RepFiId")}, {_db.Param("AccRepId")})";
                    // The name type is stored as the enum's string form. AccRepId is null because
                    // this name belongs to the institution, not to an account report.
                    await connect.ExecuteAsync(sql, new { Name = n.Value, NameType = n.NameType?.ToString(), repFiId, AccRepId = (long?)null }, trn);
                    break;

                case RecordAction.Edited:
                    sql = $@"UPDATE CRS_ACCOUNT_NAMES SET
                                            NAME = {_db.Param("Name")},
                                            NAME_TYPE = {_db.Param("NameType")}
                                        WHERE ID = {_db.Param("Id")}";
                    // Edited rows are matched by Id alone. Unlike delete, an Id of 0 is not
                    // filtered out and simply matches no row.
                    await connect.ExecuteAsync(sql, new { Name = n.Value, NameType = n.NameType?.ToString(), n.Id }, trn);
                    break;

                case RecordAction.Deleted:
                    if (n.Id != 0)
                    {
                        sql = $@"DELETE FROM CRS_ACCOUNT_NAMES
                                        WHERE ID = {_db.Param("Id")}";
                        await connect.ExecuteAsync(sql, new { n.Id }, trn);
                    }
                    break;
            }
        }

        foreach (var crsRepAddress in org.Address)
        {
            switch (crsRepAddress.Action)
            {
                case RecordAction.Added:
                    // The address is owned by the reporting institution only, and the other two
                    // owner arguments stay null.
                    await AddAddressRepDataAsync(crsRepAddress, repFiId, null, null, connect, trn);
                    break;

                case RecordAction.Edited:
                    await UpdateAddressRepDataAsync(crsRepAddress, connect, trn);
                    break;

                case RecordAction.Deleted:
                    // Same rule as for TINs and names: an unsaved address (Id 0) has nothing to
                    // delete.
                    if (crsRepAddress.Id != 0)
                        await DeleteAddressRepDataAsync(crsRepAddress.Id, connect, trn);
                    break;
            }
        }
    }

    public async Task<int> GetFormIdByCharCodeAsync(string charCode)
    {
        using var connect = await _db.ConnectAsync();
        // QueryFirstAsync throws InvalidOperationException when no form has this char code, and
        // nothing here catches it.
        var check = await connect.QueryFirstAsync<int>($"SELECT CODE FROM HBFORM WHERE CHARCODE = {_db.Param("charCode")}", new { charCode });
        return check;
    }

    public async Task<long> GetReportIdByAccountIdAsync(long accountId)
    {
        using var connect = await _db.ConnectAsync();
        var sql = @$"SELECT 
                                    rfi.REPORT_ID 
                                FROM CRS_ACCOUNT_REPORTS a
                                INNER JOIN CRS_REPORTING_FI rfi ON a.REPORTING_FI_ID = rfi.ID
                                WHERE a.ID = {_db.Param("accountId")}";
        // The id is read as int and widened to the long return type. A missing account throws
        // rather than returning 0.
        var check = await connect.QueryFirstAsync<int>(sql, new { accountId });
        return check;
    }

    /// <summary>
    /// Оновлення Timestamp і Username звіту.
    /// </summary>
    /// <param name="reportId">Ідентифікатор даних.</param>
    /// <param name="editorName">Ім'я виконавця.</param>
    /// <param name="editorIpn">ЕДРПОУ виконавця.</param>
    /// <param name="timestamp">Дата останньої модифікації звіту.</param>
    /// <returns>Результат операції.</returns>
    public async Task<Result> UpdateTimestampEditorAsync(long reportId, string editorName, string editorIpn, DateTime? timestamp = null)
    {
        using var connect = await _db.ConnectAsync();

        try
        {
            // Falls back to local server time when the caller gives no timestamp.
            timestamp ??= DateTime.Now;

            string sqlText = $@"UPDATE CRS_REPORTS SET 
                                        TIME_STAMP = {_db.Param("timestamp")},
                                        EDITOR = {_db.Param("editorName")}, 
                                        EDITOR_IPN = {_db.Param("editorIpn")}
                                        WHERE ID = {_db.Param("reportId")}";

            // Runs without a transaction. A result of 0 means no report has this id, which is
            // reported as NotFound rather than Error.
            var result = await connect.ExecuteAsync(sqlText, new { reportId, editorName, editorIpn, timestamp});
            if (result == 0)
            {
                return Result.NotFound($"Помилка оновлення даних про звіт (id = {reportId})." +
                    $" Не вдалося знайти документ");
            }
            return Result.Success();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка оновлення Timestamp в БД (id = {id})", reportId);
            return Result.Error("Помилка оновлення  даних про звіт в БД");
        }
    }

    public async Task<Result> DeleteReportAsync(long id)
    {
        try
        {
            using var connect = await _db.ConnectAsync();
            // Soft delete: the row stays and only the flag is set, and RestoreReportAsync clears
            // it again. The connection is opened inside the try, so connection failures also
            // become Error.
            var result = await connect.ExecuteAsync("UPDATE CRS_REPORTS SET deleted=1 WHERE ID = " + _db.Param("id"), new { id });
            if (result == 0)
            {
                return Result.NotFound($"Помилка оновлення даних про звіт (id = {id}). Не вдалося знайти документ");
            }
            return Result.Success();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка оновлення даних про звіт в БД (id = {id})", id);
            return Result.Error("Помилка оновлення даних про звіт в БД");
        }
    }

    public async Task<Result> RestoreReportAsync(long reportId)
    {
        // Opened outside the try here, so a connection failure propagates to the caller instead of
        // becoming a Result.Error.
        using var connect = await _db.ConnectAsync(); 
        try
        {
            var result = await connect.ExecuteAsync($"UPDATE CRS_REPORTS SET DELETED = 0 WHERE ID = {_db.Param("reportId")}", new { reportId });
            if (result == 0)
            {
                return Result.NotFound($"Помилка оновлення даних про звіт (id = {reportId}). Не вдалося знайти документ");
            }
            return Result.Success();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка оновлення даних про звіт в БД (id = {id})", reportId);
            return Result.Error("Помилка оновлення даних про звіт в БД");
        }
    }

    public async Task<Result> DeleteAccountsAsync(List<long> ids)
    {
        using var connect = await _db.ConnectAsync();
        // One transaction covers all ids. If any deletion fails, the rollback undoes the ones
        // already done, so the call is all or nothing.
        using var trn = connect.BeginTransaction();

        try
        {
            await DeleteAccountsWithLinksAsync(ids, connect, trn);
            trn.Commit();
            return Result.Success();
        }
        catch (Exception e)
        {
            trn.Rollback();
            // Ids are joined with commas, so the log lists them as, for example, 5,8,13.
            _logger.LogError(e, "Помилка видалення рахунків з БД (id = {id})", String.Join(',', ids));
            return Result.Error("Помилка видалення рахунків з БД");
        }
    }

    public async Task<long> GetReportingFiIdByReportIdAsync(long reportId)
    {
        using var connect = await _db.ConnectAsync();
        // QueryFirst throws when the report has no reporting-institution row.
        var id = connect.QueryFirst<long>("SELECT id FROM crs_reporting_fi WHERE report_id=" + _db.Param("reportId"), new { reportId }); 
        return id;
    }

    public async Task<long> GetReportIdByReportingFiId(long reportingFiId)
    {
        using var connect = await _db.ConnectAsync();
        var id = connect.QueryFirst<long>($"SELECT REPORT_ID FROM crs_reporting_fi WHERE id={_db.Param("reportingFiId")}", new { reportingFiId }); 
        return id;
    }

    public async Task SaveSignedAsync(byte[] data, long reportId)
    {
        using var connect = await _db.ConnectAsync();

        // Each call inserts a new row and does not replace an earlier signature. RemoveSignedAsync
        // deletes all rows for the report, and GetSignedReportAsync returns the first one found.
        await connect.ExecuteAsync($"INSERT INTO SIGNED_REPORTS (REPORT_ID, DATA) VALUES ({_db.Param("reportId")}, {_db.Param("data")})",
                new { reportId, data });
    }

    public async Task RemoveSignedAsync(long reportId)
    {
        using var connect = await _db.ConnectAsync();
        await connect.ExecuteAsync("DELETE FROM SIGNED_REPORTS WHERE REPORT_ID = " + _db.Param("reportId"), new { reportId });
    }

    public async Task<Result> UpdateReportStatusAsync(long reportId, ReportStatus reportStatus)
    {
        try
        {
            // The status is stored as the enum's integer value, and GetStatusAsync casts it back.
            var status = (int)reportStatus;
            using var connect = await _db.ConnectAsync();
            var result = await connect.ExecuteAsync($"UPDATE CRS_REPORTS SET STATUS = {_db.Param("status")} WHERE ID = {_db.Param("reportId")}",
                new { status, reportId });
            if (result == 0)
            {
                // Zero updated rows is logged only as a warning because it is an expected
                // not-found case, not a failure.
                _logger.LogWarning("Не вдалося оновити статус документа. Документ з ідентифікатором {reportId} відсутній в базі", reportId);
                return Result.NotFound($"Документ з ідентифікатором {reportId} відсутній в базі");
            }
            return Result.Success();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка при оновленні статусу звіту.");
            return Result.Error("Сталася помилка при оновленні статусу звіту.");
        }
    }

    /// <summary>
    /// Отримання статус звіту з бази.
    /// </summary>
    /// <param name="reportId">Ідентифікатор звіту.</param>
    /// <returns>Статус звіту з бази.</returns>
    public async Task<Result<ReportStatus>> GetStatusAsync(long reportId)
    {
        try
        {
            using var connect = await _db.ConnectAsync();
            // When no report has this id, QueryFirstAsync throws InvalidOperationException, which
            // the first catch turns into an Error naming the id.
            var status = await connect.QueryFirstAsync<int>($"SELECT STATUS FROM CRS_REPORTS WHERE ID = {_db.Param("reportId")}", new { reportId });
            // The cast does not check that the stored integer is a defined ReportStatus member.
            var reportStatus = (ReportStatus) status;
            return Result.Success(reportStatus);
        }
        catch (InvalidOperationException ioe)
        {
            _logger.LogError(ioe, "Помилка при отриманні статусу звіту (reportId = {reportId}).", reportId);
            return Result<ReportStatus>.Error($"Сталася помилка при отриманні статусу звіту, перевірте наявність звіту з Id = {reportId}.");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка при отриманні статусу звіту (reportId = {reportId}).", reportId);
            return Result<ReportStatus>.Error("Сталася помилка при отриманні статусу звіту.");
        }
    }

    public async Task<List<GateViewModel>> GetGatesAsync()
    {
        using var connect = await _db.ConnectAsync();
        // A NULL DISABLED value counts as enabled, so only rows with another non-zero value are
        // hidden.
        var res = await connect.QueryAsync<GateViewModel>("SELECT ID, NAME FROM GATES WHERE DISABLED = 0 OR DISABLED IS NULL");
        return res.AsList();
    }

    public async Task<byte[]> GetSignedReportAsync(long reportId)
    {
        using var connect = await _db.ConnectAsync();
        var data = await connect.QueryFirstAsync<byte[]>("SELECT DATA FROM SIGNED_REPORTS WHERE REPORT_ID = " + _db.Param("reportId"), new { reportId });
        return data;

    }

    public async Task UpdateXmlFileNameAsync(long reportId, string fileName)
    {
        using var connect = await _db.ConnectAsync();
        await connect.ExecuteAsync("UPDATE CRS_REPORTS SET XML_NAME = " + _db.Param("fileName") + " WHERE ID = " + _db.Param("reportId"), new { reportId, fileName });
    }

    public async Task SaveSignedEmailAsync(string edrpou, string email, byte[] signedEmail)
    {
        using var connect = await _db.ConnectAsync();
        // Upsert keyed on EDRPOU plus email: a count of 0 inserts, and anything else overwrites
        // the signed email. The two statements run without a transaction.
        var check = await connect.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM SIGNED_EMAILS WHERE EDRPOU = " + _db.Param("edrpou") + " AND EMAIL = " + _db.Param("email"), new { edrpou, email });
        if (check == 0)
            await connect.ExecuteAsync($"INSERT INTO SIGNED_EMAILS(EDRPOU, EMAIL, SIGNED_EMAIL) VALUES ({_db.Param("edrpou")}, {_db.Param("email")}, {_db.Param("signedEmail")})", new { edrpou, email, signedEmail });
        else
            await connect.ExecuteAsync($"UPDATE SIGNED_EMAILS SET SIGNED_EMAIL = {_db.Param("signedEmail")} WHERE EDRPOU = {_db.Param("edrpou")} AND EMAIL = {_db.Param("email")}", new { edrpou, email, signedEmail });

    }

    public async Task SetGateIdAsync(int gateId, long reportId)
    {
        using var connect = await _db.ConnectAsync();
        // The affected-row count is not checked, so an unknown report id passes silently.
        await connect.ExecuteAsync($"UPDATE CRS_REPORTS SET GATE_ID = {_db.Param("gateId")} WHERE ID = {_db.Param("reportId")}", new { reportId, gateId });
    }

    /// <summary>
    /// Перевірка чи можна змінювати статус при діях коли йде перевірка(Перевірка/Отримання відмосуток/Топчек).
    /// </summary>
    /// <param name="reportId">Ідентифікатор документа.</param>
    /// <returns>Результат з значенням чи можуть бути змінені статуси при поточній операції.</returns>
    public async Task<Result<bool>> CanStatusBeChangedByCheckAsync(long reportId)
    {
        // Any failure of GetStatusAsync, including a missing report, is passed on as a failure
        // rather than as false.
        var resultGetStatus = await GetStatusAsync(reportId);
        if (!resultGetStatus.IsSuccess)
        {
            // Map carries the failed status and its errors over to a Result<bool>, and the lambda
            // is not used for a failed result.
            return resultGetStatus.Map(_ => true);
        }
        var reportStatus = resultGetStatus.Value;
        var allowedStatuses = new List<ReportStatus>
        {
            ReportStatus.New,
            ReportStatus.Imported,
            ReportStatus.True,
            ReportStatus.Erroneous
        };

        // Returns Success in both cases. For example, a report in Imported yields true, and any
        // status outside the four listed yields Success(false).
        return Result.Success(allowedStatuses.Contains(reportStatus));
    }
}
