/*
 * Saves edits to a CRS statement and manages the attachment rows linked to it, through a shared
 * database helper `_db` that supplies connections, placeholder syntax and a RETURNING clause.
 * UpdateStatementAsync loads the stored statement and copies the submitted form values onto it. It
 * derives two type codes, updates the main J13087_MAIN row, and rewrites the J13087_TAB1 and
 * J13087_TAB2 child rows only when they differ, all inside one transaction. Each attachment method
 * opens its own connection and runs a single statement against J13087_ATTACHMENTS, where
 * PARENT_CODE links an attachment to its statement. Exceptions raised inside the try blocks are
 * logged and returned as an Ardalis Result error rather than thrown.
 */
using System.Data;
using System.Linq;
using CrsWeb.Models.Statement;
using ComponentsCommon.Interfaces;
using Dapper;
using Ardalis.Result;

namespace CrsWeb.Services.CRS;

public partial class StatementService : IStatementService
{
	/// <summary>
	/// Loads the stored statement before writing, so the stored child rows can be compared with the
	/// submitted ones and Id is available for every statement below.
	/// </summary>
	public async Task<Result> UpdateStatementAsync(SaveStatementModel model)
	{
		var resOld = await GetStatementDataAsync(model.Id);
		// If the load fails, only the first error is passed on, and it is returned before any
		// connection or transaction is opened.
		if(!resOld.IsSuccess)
		{
			return Result.Error(resOld.Errors.First());
		}
		var oldModel = resOld.Value;

		// One transaction covers the main update and both child-table rewrites, so a failure in
		// any of them leaves none applied; the connection and transaction are disposed when the
		// block ends.
		using (var connect = await _db.ConnectAsync())
		using (var trn = connect.BeginTransaction())
		{
			try
			{
				// Submitted values are written onto the loaded model rather than onto a new one,
				// because its Id, Tab1 and Tab2 are still needed below.
				oldModel.H11 = model.TYPEZ_1;
				oldModel.H12 = model.TYPEZ_2;
				oldModel.H13 = model.TYPEZ_3;

				oldModel.H21 = model.TYPEF_1;
				oldModel.H22 = model.TYPEF_2;
				oldModel.H23 = model.TYPEF_3;
				oldModel.H24 = model.TYPEF_4;

				oldModel.M11 = model.N1;
				oldModel.M12 = model.N2;

				oldModel.R021G3S = model.EDRPOU;
				oldModel.R022G3S = model.NAME;
				oldModel.R023G3S = model.MAIL;

				oldModel.M241 = model.N3;
				oldModel.M242 = model.N4;
				oldModel.HZIP = model.ZIP;
				oldModel.HCOUNTRY = model.COUNTRY;
				oldModel.HREG = model.OBL;
				oldModel.HRAJ = model.RAYON;
				oldModel.HCITY = model.CITY;
				oldModel.HTSTREET = model.STREETCAT;
				oldModel.HSTREET = model.STREET;
				oldModel.HBUILD = model.DOM1;
				oldModel.HSHOT = model.DOM2;
				oldModel.HCORP = model.KORPUS;
				oldModel.HAPT = model.KVART;

				oldModel.R031G3S = model.LASTNAME;
				oldModel.R032G3S = model.FIRSTNAME;
				oldModel.R033G3S = model.SURNAME;
				oldModel.R034G3S = model.PHONENUM;
				oldModel.R035G3S = model.EMAIL;

				oldModel.R051G1S = model.PFUNUM;

				oldModel.M521 = model.N5;
				oldModel.M522 = model.N6;

				oldModel.R0521G1S = model.N7;

				oldModel.HBOS = model.RUK;
				oldModel.HKBOS = model.RUKINN;
				oldModel.HFILL = model.CRDATE;

				// The first set flag wins, checked in the order H11, H12, H13. For example, H11
				// false with H12 and H13 both true gives 20, and no flag set gives 0.
				if(oldModel.H11)
				{
					oldModel.TypeStmt = 10;
				}
				else if(oldModel.H12)
				{
					oldModel.TypeStmt = 20;
				}
				else if(oldModel.H13)
				{
					oldModel.TypeStmt = 30;
				}
				else
				{
					oldModel.TypeStmt = 0;
				}

				// Same rule over four flags. For example, H21 and H22 false with H23 true gives
				// 30, whatever H24 is, and none set gives 0.
				if(oldModel.H21)
				{
					oldModel.TypeFI = 10;
				}
				else if(oldModel.H22)
				{
					oldModel.TypeFI = 20;
				}
				else if(oldModel.H23)
				{
					oldModel.TypeFI = 30;
				}
				else if(oldModel.H24)
				{
					oldModel.TypeFI = 40;
				}
				else
				{
					oldModel.TypeFI = 0;
				}

				// Every placeholder except ID is filled from oldModel.GetParams(), so a column
				// added to this statement needs a matching key there. Placeholders come from
				// _db.Param, so the SQL carries no values.
				string sqlText = @$"UPDATE J13087_MAIN SET
							H11 = {_db.Param("H11")},
							H12 = {_db.Param("H12")},
							H13 = {_db.Param("H13")},
							H21 = {_db.Param("H21")},
							H22 = {_db.Param("H22")},
							H23 = {_db.Param("H23")},
							H24 = {_db.Param("H24")},
							M11 = {_db.Param("M11")},
							M12 = {_db.Param("M12")},
							R021G3S = {_db.Param("R021G3S")},
							R022G3S = {_db.Param("R022G3S")},
							R023G3S = {_db.Param("R023G3S")},
							M241 = {_db.Param("M241")},
							M242 = {_db.Param("M242")},
							HZIP = {_db.Param("HZIP")},
							HCOUNTRY = {_db.Param("HCOUNTRY")},
							HREG = {_db.Param("HREG")},
							HRAJ = {_db.Param("HRAJ")},
							HCITY = {_db.Param("HCITY")},
							HTSTREET = {_db.Param("HTSTREET")},
							HSTREET = {_db.Param("HSTREET")},
							HBUILD = {_db.Param("HBUILD")},
							HSHOT = {_db.Param("HSHOT")},
							HCORP = {_db.Param("HCORP")},
							HAPT = {_db.Param("HAPT")},
							R031G3S = {_db.Param("R031G3S")},
							R032G3S = {_db.Param("R032G3S")},
							R033G3S = {_db.Param("R033G3S")},
							R034G3S = {_db.Param("R034G3S")},
							R035G3S = {_db.Param("R035G3S")},
							R051G1S = {_db.Param("R051G1S")},
							M521 = {_db.Param("M521")},
							M522 = {_db.Param("M522")},
							R0521G1S = {_db.Param("R0521G1S")},
							HBOS = {_db.Param("HBOS")},
							HKBOS = {_db.Param("HKBOS")},
							HFILL = {_db.Param("HFILL")},
							DOC_TYPE = {_db.Param("DOC_TYPE")},
							TYPE_FI = {_db.Param("TYPE_FI")}
						WHERE ID = {_db.Param("ID")}";
				var param = oldModel.GetParams();
				// ID is added separately for the WHERE clause.
				param.Add("ID", oldModel.Id);
				await connect.ExecuteAsync(sqlText, param, trn);

				// A single row with both text fields empty and the checkbox false counts as no
				// rows. For example, one row with A2 "", A3 null and A4 false becomes an empty
				// list. If the stored Tab1 is also empty, the table is not rewritten and no blank
				// row is inserted.
				if(model.TAB1.Count == 1 && string.IsNullOrEmpty(model.TAB1[0].TAB1_A2) && string.IsNullOrEmpty(model.TAB1[0].TAB1_A3) && model.TAB1[0].TAB1_A4 == false)
				{
					model.TAB1.Clear();
				}
				// Same rule for table 2, which has only one text field to test.
				if(model.TAB2.Count == 1 && string.IsNullOrEmpty(model.TAB2[0].TAB2_A2))
				{
					model.TAB2.Clear();
				}

				//Таблиця 1
				bool tab1Equals = true;
				// The comparison is by position: counts must match and each row must equal the
				// stored row at the same index. Reordering the same rows therefore counts as a
				// change and triggers a full rewrite.
				if(model.TAB1.Count != oldModel.Tab1.Count)
				{
					tab1Equals = false;
				}
				else
				{
					for(int i = 0; i < model.TAB1.Count; i++)
					{
						var newItem = model.TAB1[i];
						var oldItem = oldModel.Tab1[i];
						// A stored null checkbox is compared as false. The text fields use plain
						// string equality, so a stored null against a submitted empty string
						// counts as a difference.
						if(newItem.TAB1_A2 != oldItem.T4RXXXXG2S || newItem.TAB1_A3 != oldItem.T4RXXXXG3S || newItem.TAB1_A4 != (oldItem.T4RXXXXG4 ?? false))
						{
							tab1Equals = false;
							break;
						}
					}
				}
				if(tab1Equals == false)
				{
					// The in-memory list is rebuilt from the submission first, and then the table
					// is made to match it: all stored rows for this statement are deleted and
					// reinserted.
					oldModel.Tab1.Clear();
					foreach(var item in model.TAB1)
					{
						oldModel.Tab1.Add(new DocStatementsTab1Model
						{
							T4RXXXXG2S = item.TAB1_A2,
							T4RXXXXG3S = item.TAB1_A3,
							T4RXXXXG4 = item.TAB1_A4,
							ParentCode = oldModel.Id,
						});
					}
					string sqlTab1Delete = @"DELETE FROM J13087_TAB1 WHERE PARENT_CODE = " + _db.Param("ParentId");
					// Delete-then-insert replaces the rows wholesale, so the existing J13087_TAB1
					// rows for this statement do not survive the rewrite.
					await connect.ExecuteAsync(sqlTab1Delete, new { ParentId = oldModel.Id }, trn);
					// One INSERT per row, all in the same transaction. An empty list leaves the
					// statement with no table 1 rows.
					foreach(var item in oldModel.Tab1)
					{
						var parameters = item.GetParams(oldModel.Id);
						string tab1Insert = @$"INSERT INTO J13087_TAB1(T4RXXXXG2S, T4RXXXXG3S, T4RXXXXG4, PARENT_CODE)
												VALUES({_db.Param("T4RXXXXG2S")}, {_db.Param("T4RXXXXG3S")}, {_db.Param("T4RXXXXG4")}, {_db.Param("PARENT_CODE")})";
						// PARENT_CODE comes from the Id passed to GetParams, not from the
						// ParentCode set on the object.
						await connect.ExecuteAsync(tab1Insert, parameters, trn);
					}
				}

				//Таблиця 2
				bool tab2Equals = true;
				// Table 2 is compared the same way, by position, on its single text column.
				if(model.TAB2.Count != oldModel.Tab2.Count)
				{
					tab2Equals = false;
				}
				else
				{
					for(int i = 0; i < model.TAB2.Count; i++)
					{
						var newItem = model.TAB2[i];
						var oldItem = oldModel.Tab2[i];
						if(newItem.TAB2_A2 != oldItem.T5RXXXXG2S)
						{
							tab2Equals = false;
							break;
						}
					}
				}
				if(tab2Equals == false)
				{
					oldModel.Tab2.Clear();
					foreach(var item in model.TAB2)
					{
						// ParentCode is not set on these objects; the insert takes PARENT_CODE
						// from GetParams(oldModel.Id).
						oldModel.Tab2.Add(new DocStatementsTab2Model
						{
							T5RXXXXG2S = item.TAB2_A2,
						});
					}
					string sqlTab2Delete = @"DELETE FROM J13087_TAB2 WHERE PARENT_CODE = " + _db.Param("ParentId");
					await connect.ExecuteAsync(sqlTab2Delete, new { ParentId = oldModel.Id }, trn);
					foreach(var item in oldModel.Tab2)
					{
						var parameters = item.GetParams(oldModel.Id);
						string tab2Insert = @$"INSERT INTO J13087_TAB2(T5RXXXXG2S, PARENT_CODE)
												VALUES({_db.Param("T5RXXXXG2S")}, {_db.Param("PARENT_CODE")})";
						await connect.ExecuteAsync(tab2Insert, parameters, trn);
					}
				}

				// Commit runs only after every statement succeeded. When neither table changed,
				// the main UPDATE is the only write.
				trn.Commit();
			}
			catch(Exception ex)
			{
				// Rollback discards the main update and any child deletes or inserts already run.
				// The exception goes to the log, while the caller receives only a generic message.
				trn.Rollback();
				_logger.LogError(ex, "Помилка збереження заяви CRS");
				return Result.Error("Помилка збереження заяви CRS");
			}
		}

		return Result.Success();
	}

	/// <summary>
	/// Inserts one attachment row without a transaction and writes the generated key back to
	/// model.Id, so the caller's object carries it on success.
	/// </summary>
	public async Task<Result> InsertAttachmentAsync(DocAttachmentStmtModel model)
	{
		using (var connect = await _db.ConnectAsync())
		{
			// The R01G1B column and its placeholder are added only when the byte array is non-null
			// and non-empty, so a null or empty file leaves that column out of the insert. Both
			// conditions must stay identical, or the column and value counts stop matching.
			string sqlText = @$"INSERT INTO J13087_ATTACHMENTS
				            (TIN, C_DOC, C_DOC_SUB, C_DOC_VER, C_DOC_TYPE, C_DOC_CNT, C_REG, C_RAJ, PERIOD_MONTH, PERIOD_YEAR, PERIOD_TYPE, C_STI_ORIG, C_DOC_STAN, D_FILL, SOFTWARE,
				            HFILL, HNUM, HSTI, HNAME, HTIN, NAMEDOC, NUMDOC, FILLDOC, R01G1S, HBOS, PARENT_CODE, FILE_NAME, STATUS, EDITOR, EDITOR_IPN, TIME_STAMP{(model.R01G1B is not null && model.R01G1B.Length > 0 ? ", R01G1B" : string.Empty)})
				            VALUES({_db.Param("TIN")}, {_db.Param("C_DOC")}, {_db.Param("C_DOC_SUB")}, {_db.Param("C_DOC_VER")}, {_db.Param("C_DOC_TYPE")}, {_db.Param("C_DOC_CNT")}, {_db.Param("C_REG")}, {_db.Param("C_RAJ")},
							{_db.Param("PERIOD_MONTH")}, {_db.Param("PERIOD_YEAR")}, {_db.Param("PERIOD_TYPE")}, {_db.Param("C_STI_ORIG")}, {_db.Param("C_DOC_STAN")}, {_db.Param("D_FILL")}, {_db.Param("SOFTWARE")},
				            {_db.Param("HFILL")}, {_db.Param("HNUM")}, {_db.Param("HSTI")}, {_db.Param("HNAME")}, {_db.Param("HTIN")}, {_db.Param("NAMEDOC")},
							{_db.Param("NUMDOC")}, {_db.Param("FILLDOC")}, {_db.Param("R01G1S")}, {_db.Param("HBOS")}, {_db.Param("PARENT_CODE")}, {_db.Param("FILE_NAME")}, {_db.Param("STATUS")}, {_db.Param("EDITOR")}, {_db.Param("EDITOR_IPN")}, {_db.Param("TIME_STAMP")}{(model.R01G1B is not null && model.R01G1B.Length > 0 ? ", " + _db.Param("R01G1B") : string.Empty)})
							{_db.Returning("ID")}";

				// Parameters are built outside the try, so an exception here propagates instead of
				// becoming a Result error. ID is declared as an Int64 output parameter to receive
				// the value from the _db.Returning("ID") clause.
				var param = model.GetParams(model.ParentCode);
				param.Add("ID", direction: ParameterDirection.Output, dbType: DbType.Int64);
			try
			{
				await connect.ExecuteAsync(sqlText, param);
				// The output value can be read only after ExecuteAsync has completed.
				model.Id = param.Get<long>("ID");
				return Result.Success();
			}
			catch(Exception ex)
			{
				_logger.LogError(ex, "Помилка додавання документу довільного формату");
				return Result.Error("Помилка додавання документу довільного формату");
			}
		}
	}

	/// <summary>
	/// Returns all attachments of one statement in ascending ID order, and a success with an empty
	/// list when there are none. R01G1B is selected only when includeB64 is true; otherwise that
	/// property keeps its default, so listing does not load file contents.
	/// </summary>
	public async Task<Result<List<DocAttachmentStmtModel>>> GetAttachmentsAsync(long docStmtId, bool includeB64 = false)
	{
		using (var connect = await _db.ConnectAsync())
		{
			// Aliases map columns onto DocAttachmentStmtModel properties for Dapper, and unaliased
			// columns such as HFILL rely on the property having the same name. The R01G1B fragment
			// ends with its own comma, so leaving it out keeps the select list valid.
			var sqlText = $@"SELECT 
                        t.ID AS Id,
	                    t.TIN AS Tin, 
                        t.C_DOC AS CDoc, 
                        t.C_DOC_SUB AS CDocSub, 
                        t.C_DOC_VER AS CDocVer, 
                        t.C_DOC_TYPE AS CDocType, 
                        t.C_DOC_CNT AS CDocCnt, 
                        t.C_REG AS CReg, 
                        t.C_RAJ AS CRaj, 
                        t.PERIOD_MONTH AS PeriodMonth, 
                        t.PERIOD_YEAR AS PeriodYear, 
                        t.PERIOD_TYPE AS PeriodType, 
                        t.C_STI_ORIG AS CStiOrig, 
                        t.C_DOC_STAN AS CDocStan, 
                        t.D_FILL AS DFill, 
                        t.SOFTWARE AS Software,
                        t.HFILL,
                        t.HNUM,
                        t.HSTI,
                        t.HNAME,
                        t.HTIN,
                        t.NAMEDOC,
                        t.NUMDOC,
                        t.FILLDOC,
                        t.R01G1S,
                        t.HBOS,
                        t.PARENT_CODE AS ParentCode,
						{(includeB64 ? "t.R01G1B," : string.Empty)}
						t.FILE_NAME AS FileName,
                        t.STATUS AS Status,
                        t.RECEIPT_FIRST_DATE AS ReceiptFirstDate, 
                        t.RECEIPT_SECOND_DATE AS ReceiptSecondDate,
                        t.RECEIPT_FIRST_ACCEPTED AS ReceiptFirstAccepted,
                        t.RECEIPT_SECOND_ACCEPTED AS ReceiptSecondAccepted,
                        t.SIGN_DATE AS SignDate,
                        t.EDITOR AS Editor,
                        t.EDITOR_IPN AS EditorIpn,
                        t.TIME_STAMP AS Timestamp,
                        t.SEND_DATE AS SendDate,
                        t.NOTIFICATION_DATE AS NotificationDate,
						t.SIGN_INFO AS SignInfo
                    FROM J13087_ATTACHMENTS t
	                WHERE t.PARENT_CODE = {_db.Param("DocStmtId")}
				    ORDER BY t.ID";

			try
			{
				var res = await connect.QueryAsync<DocAttachmentStmtModel>(sqlText, new { DocStmtId = docStmtId });
				return Result.Success(res.ToList());
			}
			catch(Exception ex)
			{
				// Message templates log the id as a structured property rather than formatting it
				// into the text.
				_logger.LogError(ex, "Помилка отримання документів довільного формату DocStmtId={DocStmtId}", docStmtId);
				return Result.Error("Помилка отримання документів довільного формату");
			}
		}
	}

	/// <summary>
	/// Deletes by ID and does not check the affected-row count, so an unknown id also returns
	/// success.
	/// </summary>
	public async Task<Result> DeleteAttachmentAsync(long id)
	{
		using (var connect = await _db.ConnectAsync())
		{
			try
			{
				await connect.ExecuteAsync(@"DELETE FROM J13087_ATTACHMENTS WHERE ID = " + _db.Param("id"), new { id });
				return Result.Success();
			}
			catch(Exception ex)
			{
				_logger.LogError(ex, "Помилка видалення документа довільного формату id={id}", id);
				return Result.Error("Помилка видалення документа довільного формату");
			}
		}
	}

	/// <summary>
	/// Unlike the list query, this query always includes R01G1B. When no row matches,
	/// QueryFirstOrDefaultAsync yields null and the method still returns success with a null value,
	/// so callers must test the value.
	/// </summary>
	public async Task<Result<DocAttachmentStmtModel>> GetAttachmentAsync(long attachmentId)
	{
		using (var connect = await _db.ConnectAsync())
		{
			var sqlText = @"SELECT 
                        t.ID AS Id,
	                    t.TIN AS Tin, 
                        t.C_DOC AS CDoc, 
                        t.C_DOC_SUB AS CDocSub, 
                        t.C_DOC_VER AS CDocVer, 
                        t.C_DOC_TYPE AS CDocType, 
                        t.C_DOC_CNT AS CDocCnt, 
                        t.C_REG AS CReg, 
                        t.C_RAJ AS CRaj, 
                        t.PERIOD_MONTH AS PeriodMonth, 
                        t.PERIOD_YEAR AS PeriodYear, 
                        t.PERIOD_TYPE AS PeriodType, 
                        t.C_STI_ORIG AS CStiOrig, 
                        t.C_DOC_STAN AS CDocStan, 
                        t.D_FILL AS DFill, 
                        t.SOFTWARE AS Software,
                        t.HFILL,
                        t.HNUM,
                        t.HSTI,
                        t.HNAME,
                        t.HTIN,
                        t.NAMEDOC,
                        t.NUMDOC,
                        t.FILLDOC,
                        t.R01G1S,
                        t.HBOS,
                        t.PARENT_CODE AS ParentCode,
						t.R01G1B,
						t.FILE_NAME AS FileName,
                        t.STATUS AS Status,
                        t.RECEIPT_FIRST_DATE AS ReceiptFirstDate, 
                        t.RECEIPT_SECOND_DATE AS ReceiptSecondDate,
                        t.RECEIPT_FIRST_ACCEPTED AS ReceiptFirstAccepted,
                        t.RECEIPT_SECOND_ACCEPTED AS ReceiptSecondAccepted,
                        t.SIGN_DATE AS SignDate,
                        t.EDITOR AS Editor,
                        t.EDITOR_IPN AS EditorIpn,
                        t.TIME_STAMP AS Timestamp,
                        t.SEND_DATE AS SendDate,
                        t.NOTIFICATION_DATE AS NotificationDate,
						t.SIGN_INFO AS SignInfo
                    FROM J13087_ATTACHMENTS t
	                WHERE t.ID = " + _db.Param("attachmentId");

			try
			{
				var res = await connect.QueryFirstOrDefaultAsync<DocAttachmentStmtModel>(sqlText, new { attachmentId });
				return Result.Success(res);
			}
			catch(Exception ex)
			{
				_logger.LogError(ex, "Помилка отримання документа довільного формату id={attachmentId}", attachmentId);
				return Result.Error("Помилка отримання документа довільного формату");
			}
		}
	}

	/// <summary>
	/// Replaces the file bytes and the R01G1S value together and leaves every other column
	/// untouched. An unknown id changes no row and still returns success.
	/// </summary>
	public async Task<Result> UpdateAttachmentFileAsync(long attachmentId, byte[] data, string name)
	{
		using (var connect = await _db.ConnectAsync())
		{
			try
			{
				await connect.ExecuteAsync($"UPDATE J13087_ATTACHMENTS SET R01G1B = {_db.Param("data")}, R01G1S = {_db.Param("name")} WHERE ID = {_db.Param("attachmentId")}", new { data, attachmentId, name });
				return Result.Success();
			}
			catch(Exception ex)
			{
				_logger.LogError(ex, "Помилка оновлення файлу довільного формату attachmentId={attachmentId}", attachmentId);
				return Result.Error("Помилка оновлення файлу довільного формату");
			}
		}
	}
}
