/*
 * Reads and writes the rows behind statements, their attachments, the document action journal,
 * decisions and receipts, using Dapper. Each method opens its own connection from _db, and every
 * value goes in through a placeholder built by _db.Param. Most methods catch any exception, log it
 * with the id, and return a failed Result with a user-facing message. The two receipt readers have
 * no catch, and GetStatementSignDateAndFileName returns a pair of nulls instead.
 * CopyStatementAsync combines the other calls: it reads a statement and its attachments, renumbers
 * them for a new period, and inserts copies. The DECISION_ID that InsertDecisionAsync writes back
 * to the model is the key that InsertDecisionToReceipts and GetSignedDesicion use for RECEIPTS.
 */
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Statement;
using CrsWeb.Services.CRS.SOAP;
using Dapper;
using Ardalis.Result;
using System.Data;

namespace CrsWeb.Services.CRS
{
	public partial class StatementService : IStatementService
	{
		/// <summary>
		/// Returns every journal entry for one attachment, newest first; an attachment with no
		/// entries gives a successful empty list. The connection is opened before the try, so a
		/// failure to connect reaches the caller as an exception rather than an error Result.
		/// </summary>
		public async Task<Result<List<DocumentActionModel>>> GetAttachmentDocumentActions(long attachmentId)
		{
			using IDbConnection connect = await _db.ConnectAsync();
			try
			{
				string sql = @$"SELECT
                        REPORT_ID AS ReportId,
                        STATEMENT_ID AS StatementId,
                        ATTACHMENT_ID AS AttachmentId,
                        TIME_STAMP AS TimeStamp,
                        ACTION,
                        USER_ID AS UserId,
                        USER_NAME AS UserName 
                    FROM DOCUMENT_ACTIONS
                    WHERE ATTACHMENT_ID = {_db.Param("attachmentId")}
                    ORDER BY TIME_STAMP DESC";
				// Dapper maps each column to a DocumentActionModel property by its alias, and
				// ACTION reaches Action because Dapper matches names case-insensitively.
				var docs = await connect.QueryAsync<DocumentActionModel>(sql, new { attachmentId });

				return Result.Success(docs.AsList());
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка отримання записів з журналу операцій документа довільного формату id={id}", attachmentId);
				return Result.Error("Помилка отримання записів з журналу операцій документа довільного формату");
			}
		}

		/// <summary>
		/// Appends one journal entry keyed by statement. REPORT_ID and ATTACHMENT_ID are not in the
		/// column list, so this entry is not tied to an attachment.
		/// </summary>
		public async Task<Result> CreateDocumentActionAsync(DocumentActionModel model)
		{
			try
			{
				using IDbConnection connect = await _db.ConnectAsync();
				// Each placeholder name comes from nameof, so it matches the property Dapper reads
				// from model.
				await connect.ExecuteAsync($@"INSERT INTO DOCUMENT_ACTIONS (STATEMENT_ID, TIME_STAMP, ACTION, USER_ID, USER_NAME) 
                            VALUES({_db.Param(nameof(model.StatementId))}, 
                            {_db.Param(nameof(model.TimeStamp))}, 
                            {_db.Param(nameof(model.Action))}, 
                            {_db.Param(nameof(model.UserId))}, 
                            {_db.Param(nameof(model.UserName))})", model);

				return Result.Success();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка створення запису в журналі операцій StatementId={StatementId}", model.StatementId);
				return Result.Error("Помилка створення запису в журналі операцій");
			}
		}

		public async Task<Result<DocumentActionModel>> GetLastStatementDocumentAction(long? statementId)
		{
			try
			{
				using IDbConnection connect = await _db.ConnectAsync();
				string sql = @$"SELECT
                        ID,
                        STATEMENT_ID AS StatementId,
                        TIME_STAMP AS TimeStamp,
                        ACTION,
                        USER_ID AS UserId,
                        USER_NAME AS UserName 
                    FROM DOCUMENT_ACTIONS
                    WHERE STATEMENT_ID = {_db.Param("statementId")}
                    ORDER BY TIME_STAMP DESC";
				// Only the first row of the descending order is taken, which is the latest
				// TIME_STAMP. No rows, or a null statementId (= NULL is never true in SQL), gives
				// a success wrapping null.
				var doc = await connect.QueryFirstOrDefaultAsync<DocumentActionModel>(sql, new { statementId });

				return Result.Success(doc);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка отримання останнього запису з журналу операцій statementId={statementId}", statementId);
				return Result.Error("Помилка отримання останнього записіу з журналу операцій");
			}
		}

		/// <summary>
		/// Calling this without signDate writes NULL, which clears the sign date. An unknown id
		/// updates no rows and still reports success.
		/// </summary>
		public async Task<Result> SetAttachmentSignDateAsync(long attachmentId, DateTime? signDate = null)
		{
			try
			{
				using IDbConnection connect = await _db.ConnectAsync();
				await connect.ExecuteAsync($"UPDATE J13087_ATTACHMENTS SET SIGN_DATE = {_db.Param("signDate")} WHERE ID = {_db.Param("attachmentId")}", new { signDate, attachmentId });

				return Result.Success();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка встановлення дати підписання документа довільного формату id={attachmentId}", attachmentId);
				return Result.Error("Помилка встановлення дати підписання документа довільного формату");
			}
		}

		public async Task<Result> UpdateStatementEditorTimestamp(long statementId, string editor, string? editorIpn)
		{
			try
			{
				using IDbConnection connect = await _db.ConnectAsync();
				// Local server time, the same clock CopyStatementAsync uses for the copy's
				// Timestamp. A null editorIpn is written as NULL.
				var now = DateTime.Now;
				await connect.ExecuteAsync($"UPDATE J13087_MAIN SET EDITOR = {_db.Param(nameof(editor))}, EDITOR_IPN = {_db.Param(nameof(editorIpn))}, TIME_STAMP = {_db.Param("now")} WHERE ID = {_db.Param(nameof(statementId))}", new { editor, editorIpn, statementId, now });

				return Result.Success();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка оновлення дати останньої модифікації і редактора заяви id={statementId}", statementId);
				return Result.Error("Помилка оновлення дати останньої модифікації і редактора заяви");
			}
		}

		public async Task<Result> UpdateAttachmentEditorTimestamp(long attachmentId, string editor, string? editorIpn)
		{
			try
			{
				using IDbConnection connect = await _db.ConnectAsync();
				var now = DateTime.Now;
				// Same update as for statements, applied to the attachment row; an unknown id
				// changes nothing and still succeeds.
				await connect.ExecuteAsync($"UPDATE J13087_ATTACHMENTS SET EDITOR = {_db.Param(nameof(editor))}, EDITOR_IPN = {_db.Param(nameof(editorIpn))}, TIME_STAMP = {_db.Param("now")} WHERE ID = {_db.Param(nameof(attachmentId))}", new { editor, editorIpn, attachmentId, now });

				return Result.Success();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка оновлення дати останньої модифікації і редактора документа довільного формату id={attachmentId}", attachmentId);
				return Result.Error("Помилка оновлення дати останньої модифікації і редактора документа довільного формату");
			}
		}

		public async Task<Result<long>> GetStatementIdByAttachmentId(long attachmentId)
		{
			try
			{
				using IDbConnection connect = await _db.ConnectAsync();
				// QueryFirstAsync throws when no row matches, so an unknown attachment id ends in
				// the catch and an error Result rather than a zero id.
				long statementId = await connect.QueryFirstAsync<long>($"SELECT PARENT_CODE FROM J13087_ATTACHMENTS WHERE ID = {_db.Param("attachmentId")}", new { attachmentId });

				return Result.Success(statementId);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка при отриманні ід заяви по документа довільного формату id={attachmentId}", attachmentId);
				return Result.Error("Помилка при отриманні ід заяви по документа довільного формату");
			}
		}

		public async Task<Result> UpdateNote(string note, long statementId)
		{
			try
			{
				using IDbConnection connect = await _db.ConnectAsync();
				// Replaces the whole note; a null note clears it.
				await connect.ExecuteAsync($"UPDATE J13087_MAIN SET NOTE = {_db.Param("note")} WHERE ID = {_db.Param("statementId")}", new { note, statementId });

				return Result.Success();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка оновлення примітки заяви id={statementId}", statementId);
				return Result.Error("Помилка оновлення примітки заяви");
			}
		}

		/// <summary>
		/// Each step that fails returns the first error of that step's Result. Nothing here removes
		/// the statement or the attachments already inserted when a later step fails.
		/// </summary>
		public async Task<Result<long>> CopyStatementAsync(long id, string editor, string editorIpn, int month, int year)
		{
			try
			{
				// The loaded statement object itself becomes the copy: its fields are edited in
				// place and inserted as a new row.
				var statementResult = await GetStatementDataAsync(id);
				if (!statementResult.IsSuccess)
				{
					return Result.Error(statementResult.Errors.First());
				}
				var statement = statementResult.Value;

				// отримуємо вкладення
				var attachmentsResult = await GetAttachmentsAsync(id, true);
				if (!attachmentsResult.IsSuccess)
				{
					return Result.Error(attachmentsResult.Errors.First());
				}
				statement.Attachments = attachmentsResult.Value;

				// Period is set before the counter and file name, because both are derived from
				// the target month and year, not the source's.
				statement.PeriodMonth = month;
				statement.PeriodYear = year;

				// The counter is looked up for the new period and the sender's EDRPOU. The file
				// name is built only after CDocCnt is set, since GetStatementXMLFileName is given
				// the updated statement.
				var maxCDocCntResult = await GetNextStatementsCDocCnt(statement.PeriodMonth, statement.PeriodYear, statement.EdrpouSender);
				if (!maxCDocCntResult.IsSuccess)
				{
					return Result.Error(maxCDocCntResult.Errors.First());
				}

				statement.CDocCnt = maxCDocCntResult.Value;
				statement.FileName = GetStatementXMLFileName(statement);
				// The copy does not inherit the source's status; it starts at 0 under the new
				// editor and current time.
				statement.Status = 0;
				statement.Editor = editor;
				statement.EditorIpn = editorIpn;
				statement.Timestamp = DateTime.Now;

				// statement.Id is read after this call as ParentCode for every attachment and as
				// the return value. So it relies on InsertStatementAsync writing the new row's id
				// into the model.
				var stmtInsertResult = await InsertStatementAsync(statement);
				if (!stmtInsertResult.IsSuccess)
				{
					return Result.Error(stmtInsertResult.Errors.First());
				}

				// Each attachment gets its own counter request, made inside the loop between
				// inserts, for the same target period and sender as the statement.
				foreach (var attachment in statement.Attachments)
				{
					attachment.PeriodMonth = month;
					attachment.PeriodYear = year;

					//визначаємо "лічильник" початкового документа
					var maxCDocCntAttachmentResult = await GetNextAttachmentCDocCnt(attachment.PeriodMonth, attachment.PeriodYear, statement.EdrpouSender);
					if (!maxCDocCntAttachmentResult.IsSuccess)
					{
						return Result.Error(maxCDocCntAttachmentResult.Errors.First());
					}

					attachment.Status = 0;
					attachment.CDocCnt = maxCDocCntAttachmentResult.Value;
					attachment.FileName = GetAttachmentXMLFileName(attachment);
					// Points the copied attachment at the new statement, not the source.
					attachment.ParentCode = statement.Id;
					var attachmentInsertResult = await InsertAttachmentAsync(attachment);
					if (!attachmentInsertResult.IsSuccess)
					{
						return Result.Error(attachmentInsertResult.Errors.First());
					}
				}

				return Result.Success(statement.Id);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка копіювання заяви id={id}", id);
				return Result.Error("Помилка копіювання заяви");
			}
		}

		public async Task<Result<ReportStatus>> GetStatementStatusAsync(long statementId)
		{
			try
			{
				using IDbConnection connect = await _db.ConnectAsync();
				var sql = @$"SELECT STATUS FROM J13087_MAIN WHERE ID = {_db.Param(nameof(statementId))}";
				// QueryFirstAsync throws on a missing id, giving an error Result. Any stored int
				// casts to ReportStatus even if the enum defines no member for it.
				var status = await connect.QueryFirstAsync<int>(sql, new { statementId });
				return Result.Success((ReportStatus)status);
			}
			catch (Exception ex)
			{

				_logger.LogError(ex, "Помилка при отриманні статусу заяви (statementId = {statementId}).", statementId);
				return Result<ReportStatus>.Error("Сталася помилка при отриманні статусу заяви.");
			}
		}

		public async Task<Result<ReportStatus>> GetAttachmentStatusAsync(long attachmentId)
		{
			try
			{
				using IDbConnection connect = await _db.ConnectAsync();
				var sql = @$"SELECT STATUS FROM J13087_ATTACHMENTS WHERE ID = {_db.Param(nameof(attachmentId))}";
				// Same lookup as for statements, against J13087_ATTACHMENTS.
				var status = await connect.QueryFirstAsync<int>(sql, new { attachmentId });
				return Result.Success((ReportStatus)status);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка при отриманні статусу документа довільного формату (attachmentId = {attachmentId}).", attachmentId);
				return Result<ReportStatus>.Error("Сталася помилка при отриманні статусу документа довільного формату.");
			}
		}

		public async Task<Result> InsertDecisionAsync(DocDecisionDataModel model)
		{
			try
			{
				using (var connect = await _db.ConnectAsync())
				{
					// GetParams supplies the named values whose names the placeholders below use,
					// such as DOC_STMT_ID and FILE_NAME.
					DynamicParameters param = model.GetParams();
					// Output parameter that the clause from _db.Returning fills with the generated
					// key during the insert.
					param.Add("DECISION_ID", dbType: DbType.Int64, direction: ParameterDirection.Output);
					await connect.ExecuteAsync(@$"INSERT INTO J13087_DECISION(DOC_STMT_ID, CREATE_DATE, NAME_PFU, NUM_PFU, PERIOD_MONTH, PERIOD_YEAR, FORM_ID, FILE_NAME, ORG_MAIN_CODE, EDITOR, STATUS)
											VALUES({_db.Param("DOC_STMT_ID")}, {_db.Param("CREATE_DATE")}, {_db.Param("NAME_PFU")}, {_db.Param("NUM_PFU")}, {_db.Param("PERIOD_MONTH")}, {_db.Param("PERIOD_YEAR")}, 
											{_db.Param("FORM_ID")}, {_db.Param("FILE_NAME")}, {_db.Param("ORG_MAIN_CODE")}, {_db.Param("EDITOR")}, {_db.Param("STATUS")})
											{_db.Returning("DECISION_ID")}", param);
					// The key is copied back into the caller's model, so after success
					// model.DecisionId identifies the new J13087_DECISION row.
					model.DecisionId = param.Get<long>("DECISION_ID");
				}
				return Result.Success();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка додавання інформації по рішенню");
				return Result.Error("Сталася помилка при збереженні xml рішення.");
			}
		}

		public async Task<Result<long>> InsertDecisionToReceipts(long decisionId, byte[] data)
		{
			try
			{
				using (var connect = await _db.ConnectAsync())
				{
					// decisionId and data become named parameters; the byte array is stored as the
					// DATA column.
					DynamicParameters param = new DynamicParameters(new
					{
						decisionId,
						data
					});
					param.Add("ID", dbType: DbType.Int64, direction: ParameterDirection.Output);
					await connect.ExecuteAsync($"INSERT INTO RECEIPTS(DECISION_ID, DATA) VALUES({_db.Param(nameof(decisionId))}, {_db.Param("data")}) {_db.Returning("ID")}", param);
					// Returns the generated RECEIPTS ID, not the decision id.
					return Result.Success(param.Get<long>("ID"));
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка збереження xml рішення");
				return Result<long>.Error("Сталася помилка при збереженні xml рішення.");
			}
		}

		public async Task<Result<byte[]>> GetSignedDesicion(long id)
		{
			try
			{
				using (var connect = await _db.ConnectAsync())
				{
					// Takes DATA from the first RECEIPTS row with this DECISION_ID. If there is
					// none, QueryFirstAsync throws and an error Result is returned.
					var data = await connect.QueryFirstAsync<byte[]>($"SELECT DATA FROM RECEIPTS WHERE DECISION_ID = {_db.Param(nameof(id))}", new { id });
					return Result.Success(data);
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка отримання підписаного xml рішення id={id}", id);
				return Result<byte[]>.Error("Помилка отримання підписаного xml рішення");
			}
		}

		public async Task<Result<DocDecisionDataModel>> GetDecisionData(long id)
		{
			try
			{
				using (var connect = await _db.ConnectAsync())
				{
					// Aliases come from nameof, so they follow any rename of the model's
					// properties. EDITOR, DELETED and STATUS rely on Dapper's case-insensitive
					// name matching.
					var data = await connect.QueryFirstAsync<DocDecisionDataModel>(@$"SELECT
						DOC_STMT_ID AS {nameof(DocDecisionDataModel.DocStmtId)},
						DECISION_ID AS {nameof(DocDecisionDataModel.DecisionId)},
						CREATE_DATE AS {nameof(DocDecisionDataModel.CreateDate)},
						NAME_PFU AS {nameof(DocDecisionDataModel.NamePfu)},
						NUM_PFU AS {nameof(DocDecisionDataModel.NumPfu)},
						PERIOD_MONTH AS {nameof(DocDecisionDataModel.PeriodMonth)},
						PERIOD_YEAR AS {nameof(DocDecisionDataModel.PeriodYear)},
						FORM_ID AS {nameof(DocDecisionDataModel.FormId)},
						FILE_NAME AS {nameof(DocDecisionDataModel.FileName)},
						ORG_MAIN_CODE AS {nameof(DocDecisionDataModel.OrgMainCode)},
						EDITOR,
						DELETED,
						STATUS
					FROM J13087_DECISION WHERE DECISION_ID = {_db.Param(nameof(id))}", new { id });
					return Result.Success(data);
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка отримання даних рішення id={id}", id);
				return Result<DocDecisionDataModel>.Error("Помилка отримання даних рішення");
			}
		}

		public async Task<byte[]> GetStatementReceiptAsync(long statementId, ReceiptType receiptType)
		{
			using IDbConnection connect = await _db.ConnectAsync();
			var sql = @$"SELECT 
                	DATA
                FROM RECEIPTS
                WHERE STATEMENT_ID = {_db.Param(nameof(statementId))} AND TYPE = {_db.Param(nameof(receiptType))}";

			// No catch here: a missing receipt makes QueryFirstAsync throw
			// InvalidOperationException to the caller. receiptType is sent as the enum's
			// underlying integer to compare with TYPE.
			var data = await connect.QueryFirstAsync<byte[]>(sql, new { statementId, receiptType });

			return data;
		}

		public async Task<byte[]> GetAttachmentReceiptAsync(long attachmentId, ReceiptType receiptType)
		{
			using IDbConnection connect = await _db.ConnectAsync();
			var sql = @$"SELECT 
                	DATA
                FROM RECEIPTS
                WHERE ATTACHMENT_ID = {_db.Param(nameof(attachmentId))} AND TYPE = {_db.Param(nameof(receiptType))}";

			// Same lookup as for statements, keyed by ATTACHMENT_ID; a missing row throws to the
			// caller.
			var data = await connect.QueryFirstAsync<byte[]>(sql, new { attachmentId, receiptType });

			return data;
		}

		public async Task<(DateTime? signDate, string FileName)> GetStatementSignDateAndFileName(long statementId)
		{
			try
			{
				using IDbConnection connect = await _db.ConnectAsync();
				var sql = $"SELECT SIGN_DATE, FILE_NAME FROM J13087_MAIN WHERE ID = {_db.Param(nameof(statementId))}";
				// Dapper fills the value tuple by column position, so SIGN_DATE must stay first
				// and FILE_NAME second. A missing row yields (null, null), which the catch also
				// returns, so callers cannot tell the two apart.
				var result = await connect.QueryFirstOrDefaultAsync<(DateTime? SignDate, string FileName)>(sql, new { statementId });

				return result;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка отримання дати підписання заяви та імені файлу id={statementId}", statementId);
				return (null, null);
			}
		}
	}
}
