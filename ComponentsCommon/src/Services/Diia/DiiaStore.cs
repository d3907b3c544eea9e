/*
 * Keeps Diia document requests and the documents received for them in two database tables, using
 * Dapper over a connection opened from IDb for each call. GetRequestId inserts a request row and
 * then purges rows older than the configured retention. GetRequestInfo loads that row back by its
 * string request id; its numeric Id is the key SaveDocs writes into each document row. GetDocs
 * returns the documents only when the request id matches together with the owning user or session.
 * Every method catches exceptions, logs them and returns a fallback value (null, 0, an empty
 * sequence or an error Result) instead of throwing.
 */
using Ardalis.Result;
using ComponentsCommon.Interfaces;
using ComponentsCommon.Services.Diia.Models;
using Dapper;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ComponentsCommon.Services.Diia
{
    public class DiiaStore : IDiiaStore
    {
        private readonly ILogger<DiiaStore> _logger;
        private readonly DiiaConfiguration _config;
        private readonly IDb _db;

        public DiiaStore(ILogger<DiiaStore> logger, IOptions<DiiaConfiguration> config, IDb db)
        {
            _logger = logger;
            _config = config.Value;
            _db = db;
        }

        /// <summary>
        /// Deletes request rows whose CreateDate is older than the retention window and returns the
        /// number of rows removed, or 0 if the delete fails.
        /// </summary>
        private async Task<int> ClearOldRequests()
        {
            try
            {
                using var con = await _db.ConnectAsync();
                // The window is counted back from local time: with RetainedDayCountLimit = 30, a
                // call at noon on the 31st of a month deletes rows created before noon on the 1st.
                var createDate = DateTime.Now.AddDays(_config.RetainedDayCountLimit * -1);
                // The placeholder is built from the same name as the anonymous object's property,
                // so Dapper binds by that name. Renaming one without the other breaks the binding.
                var sql = $"DELETE FROM DiiaDocRequest WHERE CreateDate < {_db.Param(nameof(createDate))}";
                return await con.ExecuteAsync(sql, new { createDate });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка при видаленні застарілих запитів");
            }
            return await Task.FromResult(0);
        }

        public async Task<string> GetRequestId(long? userId = null, string? sessionId = null, string? requestId = null)
        {
            try
            {
                // A caller-supplied id is kept as is; only null or empty gets a fresh GUID string.
                if (string.IsNullOrEmpty(requestId))
                    requestId = Guid.NewGuid().ToString();
                using var con = await _db.ConnectAsync();
                await con.ExecuteAsync(
                    $"""
                     INSERT INTO DiiaDocRequest (RequestId, UserId, SessionId)
                                            VALUES (
                                            {_db.Param(nameof(requestId))}, 
                                            {_db.Param(nameof(userId))},
                                            {_db.Param(nameof(sessionId))})
                     """,
                    new { requestId, userId, sessionId });
                ClearOldRequests();
                return requestId;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка при збереженні");
            }
            // Reached only after a logged failure, so the caller gets null instead of an id.
            return null;
        }

        public async Task<DiiaDocRequest> GetRequestInfo(string requestId)
        {
            // An empty id returns null without opening a connection, the same result as an unknown
            // id or a failed query.
            if (!string.IsNullOrEmpty(requestId))
            {
                try
                {
                    using var con = await _db.ConnectAsync();
                    return await con.QueryFirstOrDefaultAsync<DiiaDocRequest>(
                        $"select * from DiiaDocRequest where RequestId = {_db.Param(nameof(requestId))}",
                        new { requestId });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Помилка при збереженні документів");
                }
            }
            return null;
        }

        /// <summary>
        /// request must be a row loaded from the table, because its Id becomes each document's
        /// DocRequestId.
        /// </summary>
        public async Task<Result> SaveDocs(DiiaDocRequest request, List<DiiaDocument> docs)
        {
            try
            {
                using var con = await _db.ConnectAsync();
                // Each document is a separate insert. If one fails, the loop stops and an error
                // Result is returned, but the rows already inserted stay.
                foreach (var doc in docs)
                {
                    // The document's properties seed the parameters, and "Id" is added because
                    // nameof(request.Id) yields that placeholder name.
                    var param = new DynamicParameters(doc);
                    param.Add("Id", request.Id);
                    await con.ExecuteAsync(
                           $"""
                           INSERT INTO DiiaDoc (DocRequestId, Type, FileName, FileData, Metadata)
                                                  VALUES (
                                                  {_db.Param(nameof(request.Id))}, 
                                                  {_db.Param(nameof(doc.Type))},
                                                  {_db.Param(nameof(doc.FileName))},
                                                  {_db.Param(nameof(doc.FileData))},
                                                  {_db.Param(nameof(doc.Metadata))})
                           """, param);
                }
                return Result.Success();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка при збереженні документів");
            }
            return Result.Error("Помилка при збереженні документів");
        }
        public async Task<IEnumerable<DiiaDocument>> GetDocs(string requestId, long userId)
        {
            try
            {
                using var con = await _db.ConnectAsync();
                // Both conditions sit in the join, so a request id owned by another user yields no
                // rows, just as an unknown id does.
                string sql = $"SELECT d.* FROM DIIADOC d\r\n                          INNER JOIN DIIADOCREQUEST r ON r.REQUESTID = {_db.Param(nameof(requestId))} and r.ID = d.DOCREQUESTID " +
                    $"and r.USERID = {_db.Param(nameof(userId))}";
                return await con.QueryAsync<DiiaDocument>(sql, new { requestId, userId });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка отриманні документів");
            }
            // An empty sequence also means "nothing found", so callers cannot tell a failure from
            // a missing request.
            return Enumerable.Empty<DiiaDocument>();
        }
        public async Task<IEnumerable<DiiaDocument>> GetDocs(string requestId, string sessionId)
        {
            try
            {
                using var con = await _db.ConnectAsync();
                string sql = $"SELECT d.* FROM DIIADOC d\r\n                          INNER JOIN DIIADOCREQUEST r ON r.REQUESTID = {_db.Param(nameof(requestId))} and r.ID = d.DOCREQUESTID " +
                    $"and r.SESSIONID = {_db.Param(nameof(sessionId))}";
                return await con.QueryAsync<DiiaDocument>(sql, new { requestId, sessionId });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка отриманні документів");
            }
            return Enumerable.Empty<DiiaDocument>();
        }

        public async Task<Result> RemoveRequestAndDocs(string requestId)
        {
            try
            {
                using (var conn = await _db.ConnectAsync())
                {
                    // Success is returned whether or not a row matched, because the affected-row
                    // count is not checked.
                    await conn.ExecuteAsync($"DELETE FROM DIIADOCREQUEST WHERE REQUESTID = {_db.Param(nameof(requestId))}",
                    new { requestId });
                }
                return Result.Success();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка видалення документів {RequestId}", requestId);
            }
            return Result.Error("Помилка видалення документів");
        }
    }
}
