using CrsWeb.Models.Statement;
using ComponentsCommon.Interfaces;
using Dapper;
using Ardalis.Result;
using System.Data;

namespace CrsWeb.Services.CRS;

/// <summary>
/// Сервіс для роботи із заявами та документами довільного формату.
/// </summary>
public partial class StatementService: IStatementService
{
    /// <summary>
    /// Отримання даних файлу документа довільного формату з бази даних
    /// </summary>
    /// <param name="attachmentId">Id документа довільного формату</param>
    /// <returns>(OriginalFileName, FileBytes)</returns>
    public async Task<Ardalis.Result.Result<(string, byte[])>> GetAttachmentFileAsync(long attachmentId)
    {
        // Each method opens its own connection and disposes it on exit, so no connection is shared
        // between calls.
        using (IDbConnection connect = await _db.ConnectAsync())
        {
            try
            {
                // Columns map to the tuple by position: R01G1S becomes OriginalFileName, R01G1B
                // becomes FileBytes.
                string sql = @$"SELECT R01G1S, R01G1B FROM J13087_ATTACHMENTS WHERE ID = {_db.Param(nameof(attachmentId))}";
                // QueryFirstAsync throws when no row matches, so an unknown attachmentId goes to
                // the catch and comes back as an error result rather than a default tuple.
                var result = await connect.QueryFirstAsync<(string OriginalFileName, byte[] FileBytes)>(
                                           sql, new { attachmentId }
                                           );
                return Ardalis.Result.Result.Success(result);
            }
            catch (Exception ex)
            {
                 _logger.LogError(ex, "Помилка отримання файлу довільного формату attachmentId={attachmentId}", attachmentId);
                return Ardalis.Result.Result.Error("Помилка отримання файлу довільного формату");
            }
        }
    }

    /// <summary>
    /// Збереження документа довільного формату в базі даних
    /// </summary>
    public async Task<Ardalis.Result.Result> UpdateAttachmentAsync(AttachmentSaveModel model)
    {
        // The stored record is loaded first so fields the form does not edit keep their saved
        // values inside GetParams.
        var modelRes = await GetAttachmentAsync(model.Id);
        // Only the first error of the failed load is passed on.
        if (!modelRes.IsSuccess) return Ardalis.Result.Result.Error(modelRes.Errors.First());
        var oldModel = modelRes.Value;

        using (IDbConnection connect = await _db.ConnectAsync())
        {
			try
			{
				#region Заповнення OldModel 

				// These ten assignments must stay in step with the SET list below, since each
				// parameter name comes from the same property via nameof.
				oldModel.HFILL = model.REP_DATE;
				oldModel.HNUM = model.N1;
				oldModel.HSTI = model.REP_DPANM;
				oldModel.HNAME = model.FIRM_NAME;
				oldModel.HTIN = model.FIRM_EDRPOU;
				oldModel.NAMEDOC = model.N2;
				oldModel.NUMDOC = model.N3;
				oldModel.FILLDOC = model.N4;
				oldModel.R01G1S = model.N8;
				oldModel.HBOS = model.FIRM_RUK;	

                #endregion

				string strSQL = $@"UPDATE J13087_ATTACHMENTS SET
									HFILL = {_db.Param(nameof(oldModel.HFILL))},
									HNUM = {_db.Param(nameof(oldModel.HNUM))},
									HSTI = {_db.Param(nameof(oldModel.HSTI))},
									HNAME = {_db.Param(nameof(oldModel.HNAME))},
									HTIN = {_db.Param(nameof(oldModel.HTIN))},
									NAMEDOC = {_db.Param(nameof(oldModel.NAMEDOC))},
									NUMDOC = {_db.Param(nameof(oldModel.NUMDOC))},
									FILLDOC = {_db.Param(nameof(oldModel.FILLDOC))},
									R01G1S = {_db.Param(nameof(oldModel.R01G1S))},
									HBOS = {_db.Param(nameof(oldModel.HBOS))}
								WHERE ID = {_db.Param("ID")}";

                // Parameters come from the whole model, so every name in the SET list must exist
                // among them; ID is added separately because the WHERE clause uses that literal
                // name.
                var dynamicParams = oldModel.GetParams(oldModel.ParentCode);
				dynamicParams.Add("ID", oldModel.Id);
				// The affected row count is not checked, so an update that matches no row still
				// returns success.
				await connect.ExecuteAsync(strSQL, dynamicParams);
				return Ardalis.Result.Result.Success();
			}
			catch (Exception ex)
			{
				 _logger.LogError(ex, "Помилка збереження документа довільного формату id={id}", oldModel.Id);
				return Ardalis.Result.Result.Error("Помилка збереження документа довільного формату");
			}
        }
    }

    /// <summary>
    /// Отримання номера документа (C_DOC_CNT) з таблиці J13087_MAIN
    /// </summary>
    public async Task<Result<int>> GetNextStatementsCDocCnt(int periodMonth, int periodYear, string edrpou)
    {
        using (IDbConnection connect = await _db.ConnectAsync())
        {
            try
            {
                // MAX over no rows yields NULL, read here as a null int.
                var maxCntRes = await connect.ExecuteScalarAsync<int?>(
                                    @$"SELECT MAX(C_DOC_CNT) FROM J13087_MAIN WHERE PERIOD_MONTH = {_db.Param(nameof(periodMonth))} AND PERIOD_YEAR = {_db.Param(nameof(periodYear))} AND EDRPOU_SENDER = {_db.Param(nameof(edrpou))}",
                                    new { periodMonth, periodYear, edrpou });
                // The first document for a period and sender gets number 1; otherwise max plus
                // one, e.g. stored max 4 gives 5. Two calls running at once can read the same max
                // and return the same number.
                int result = maxCntRes.HasValue ? maxCntRes.Value + 1 : 1;
                return Result.Success(result);
            }
            catch (Exception ex)
            {
                 _logger.LogError(ex, "Помилка отримання наступного C_DOC_CNT для заяв");
                return Ardalis.Result.Result.Error("Помилка отримання наступного C_DOC_CNT для заяв");
            }
        }
    }

    /// <summary>
    /// Отримання імені XML файлу для заяви у визначеному форматі
    /// </summary>
    public string GetStatementXMLFileName(DocStatementModel model)
    {
        //дод. 4 (формат імені файлу): RRAATINNNNDSVRSTNNNNNKM.XML
        //RR — код області
        //AA — код район/міста
        //TIN – ІНН або РНОКПП організації або фізособи, яка представляє файл,
        //N — період
        //D — тип документа
        //S — підтип документа
        //QQ — версія документа
        //T — стан документа
        //NNNNNNN — номер документа
        //K — рік
        //М — код місяця
        return $"{model.CReg.ToString().PadLeft(2, '0')}{model.CRaj.ToString().PadLeft(2, '0')}{model.Tin.ToString().PadLeft(10, '0')}{model.CDoc}{model.CDocSub}{model.CDocVer.PadLeft(2, '0')}{model.CDocStan}00{model.CDocCnt.ToString().PadLeft(7, '0')}1{model.PeriodMonth.ToString().PadLeft(2, '0')}{model.PeriodYear}{model.CStiOrig}.XML";
    }

    /// <summary>
    /// Отримання номера документа (C_DOC_CNT) з таблиці J13087_ATTACHMENTS
    /// </summary>
    public async Task<Result<int>> GetNextAttachmentCDocCnt(int periodMonth, int periodYear, string edrpou)
    {
        using (IDbConnection connect = await _db.ConnectAsync())
        {
            try
            {
                // Unlike the statement counter, attachments are filtered by the TIN column, while
                // the parameter is still the edrpou value.
                var maxCntRes = await connect.ExecuteScalarAsync<int?>(
                                    @$"SELECT 
									MAX(C_DOC_CNT)
									FROM J13087_ATTACHMENTS
									WHERE PERIOD_MONTH = {_db.Param(nameof(periodMonth))} AND PERIOD_YEAR = {_db.Param(nameof(periodYear))} AND TIN = {_db.Param(nameof(edrpou))}",
                                    new { periodMonth, periodYear, edrpou });
                // Same rule as for statements: no rows gives 1, max 12 gives 13.
                int result = maxCntRes.HasValue ? maxCntRes.Value + 1 : 1;
                return Result.Success(result);
            }
            catch (Exception ex)
            {
                 _logger.LogError(ex, "Помилка отримання наступного C_DOC_CNT для документа довільного формату");
                return Ardalis.Result.Result.Error("Помилка отримання наступного C_DOC_CNT для документа довільного формату");
            }
        }
    }

    /// <summary>
    /// Отримання імені XML файлу для документа довільного формату у визначеному форматі
    /// </summary>
    public string GetAttachmentXMLFileName(DocAttachmentStmtModel model)
    {
        //дод. 4 (формат імені файлу): RRAATINNNNDSVRSTNNNNNKM.XML
        //RR — код області
        //AA — код район/міста
        //TIN – ІНН або РНОКПП організації або фізособи, яка представляє файл,
        //N — період
        //D — тип документа
        //S — підтип документа
        //QQ — версія документа
        //T — стан документа
        //NNNNNNN — номер документа
        //K — рік
        //М — код місяця
        return $"{model.CReg.ToString().PadLeft(2, '0')}{model.CRaj.ToString().PadLeft(2, '0')}{model.Tin.ToString().PadLeft(10, '0')}{model.CDoc}{model.CDocSub}{model.CDocVer.PadLeft(2, '0')}{model.CDocStan}00{model.CDocCnt.ToString().PadLeft(7, '0')}1{model.PeriodMonth.ToString().PadLeft(2, '0')}{model.PeriodYear}{model.CStiOrig}.XML";
    }
    
    // разом з інформацією про декларацію отримати інформацію про документ довільного формату
    public async Task<(long statementId, long orgCode, string edrpou)> GetAttachmentsStatementInfo(long attachmentId)
    {
        // The lookup joins the attachment to its parent statement through PARENT_CODE and returns
        // the parent's fields.
        using (IDbConnection connect = await _db.ConnectAsync())
        {
            string strSQL = @$"SELECT 
                        t.ID AS Id,
	                    t.ORG_MAIN_CODE AS OrgMainCode,
						t.EDRPOU_SENDER AS EdrpouSender
                    FROM J13087_ATTACHMENTS a
                    JOIN J13087_MAIN t ON t.ID = a.PARENT_CODE
	                WHERE a.ID = {_db.Param(nameof(attachmentId))}";
            try
            {
                // Tuple members map by column order, not by alias: ID, ORG_MAIN_CODE, then
                // EDRPOU_SENDER.
                var result = await connect.QueryFirstOrDefaultAsync<(long Id, long orgMainCode, string edrpouSender)>(strSQL, new { attachmentId });
                // No matching row returns the default tuple, with Id 0 and a null sender, just as
                // a failure does below.
                return result;
            }
            catch (Exception ex)
            {
                 _logger.LogError(ex, "Помилка отримання інформації документів довільного формату attachmentId={attachmentId}", attachmentId);
                // Callers cannot tell a database error from a missing attachment; both give Id 0.
                return (default, default, default);
            }
        }
    }

}
