/*
 * Saves a statement with its two child tables in one transaction, and reads it back as a single
 * model. InsertStatementAsync writes the main row and reads back its generated ID through an
 * output parameter. It then writes every Tab1 and Tab2 row with that ID as PARENT_CODE, and
 * commits only after the last insert. GetStatementDataAsync runs one joined query and lets Dapper
 * split each result row into main, Tab1 and Tab2 parts, then folds them into one model. Both
 * methods catch any exception, log it and return an error Result rather than throwing.
 */
using CrsWeb.Models.Statement;
using Dapper;
using Ardalis.Result;
using ComponentsCommon.Interfaces;
using CryptoServices;
using System.Data;

namespace CrsWeb.Services.CRS
{
    public partial class StatementService : IStatementService
    {
        /// <summary>
        /// Opens connections and also builds the placeholder text for parameters and the RETURNING
        /// clause, so the SQL text of every command depends on it.
        /// </summary>
        private readonly IDb _db;
        private readonly ILogger<StatementService> _logger;
        private readonly ICrypto _crypto;

        public StatementService(IDb db, ILogger<StatementService> logger, ICrypto crypto)
        {
            _db = db;
            _logger = logger;
            _crypto = crypto;
        }

        /// <summary>
        /// Returns Success only after the commit; any failure rolls back every insert, so a main
        /// row is never kept without its child rows.
        /// </summary>
        public async Task<Result> InsertStatementAsync(DocStatementModel docStmtData)
        {
            using IDbConnection connect = await _db.ConnectAsync();
            // All three commands run on this transaction; any command run on the connection
            // without trn would fall outside the rollback.
            using var trn = connect.BeginTransaction();

            // The column list and the VALUES list must keep the same order and count. TYPE_FI
            // always gets the literal 0 rather than a value from the model. Returning("ID")
            // appends the clause that fills the output parameter named ID.
            var command = $@"INSERT INTO J13087_MAIN
                (TIN, C_DOC, C_DOC_SUB, C_DOC_VER, C_DOC_TYPE, C_DOC_CNT, C_REG, C_RAJ, PERIOD_MONTH, PERIOD_YEAR, PERIOD_TYPE, C_STI_ORIG, C_DOC_STAN, D_FILL, SOFTWARE,
                 H11, H12, H13, H21, H22, H23, H24, M11, M12, R021G3S, R022G3S, R023G3S, M241, M242, HZIP, HCOUNTRY, HREG, HRAJ, HCITY, HTSTREET, HSTREET, HBUILD, HSHOT, 
                 HCORP, HAPT, R031G3S, R032G3S, R033G3S, R034G3S, R035G3S, R051G1S, M521, M522, R0521G1S, HBOS, HKBOS, HFILL, STATUS, REG_NUM, DOC_TYPE, NAME_STI, FILE_NAME, ORG_MAIN_CODE, FORM_ID, EDITOR, EDITOR_IPN, TIME_STAMP, TYPE_FI, EDRPOU_SENDER)
                VALUES({_db.Param("TIN")}, {_db.Param("C_DOC")}, {_db.Param("C_DOC_SUB")}, {_db.Param("C_DOC_VER")}, {_db.Param("C_DOC_TYPE")}, {_db.Param("C_DOC_CNT")}, {_db.Param("C_REG")}, {_db.Param("C_RAJ")},
				{_db.Param("PERIOD_MONTH")}, {_db.Param("PERIOD_YEAR")}, {_db.Param("PERIOD_TYPE")}, {_db.Param("C_STI_ORIG")}, {_db.Param("C_DOC_STAN")}, {_db.Param("D_FILL")}, {_db.Param("SOFTWARE")},
                {_db.Param("H11")}, {_db.Param("H12")}, {_db.Param("H13")}, {_db.Param("H21")}, {_db.Param("H22")}, {_db.Param("H23")}, {_db.Param("H24")}, {_db.Param("M11")}, {_db.Param("M12")},
				{_db.Param("R021G3S")}, {_db.Param("R022G3S")}, {_db.Param("R023G3S")}, {_db.Param("M241")}, {_db.Param("M242")}, {_db.Param("HZIP")}, {_db.Param("HCOUNTRY")}, {_db.Param("HREG")}, {_db.Param("HRAJ")},
				{_db.Param("HCITY")}, {_db.Param("HTSTREET")}, {_db.Param("HSTREET")}, {_db.Param("HBUILD")}, {_db.Param("HSHOT")},
                {_db.Param("HCORP")}, {_db.Param("HAPT")}, {_db.Param("R031G3S")}, {_db.Param("R032G3S")}, {_db.Param("R033G3S")}, {_db.Param("R034G3S")}, {_db.Param("R035G3S")}, {_db.Param("R051G1S")},
				{_db.Param("M521")}, {_db.Param("M522")}, {_db.Param("R0521G1S")}, {_db.Param("HBOS")}, {_db.Param("HKBOS")}, {_db.Param("HFILL")}, {_db.Param("STATUS")}, {_db.Param("REG_NUM")},
				{_db.Param("DOC_TYPE")}, {_db.Param("NAME_STI")}, {_db.Param("FILE_NAME")}, {_db.Param("ORG_MAIN_CODE")}, {_db.Param("FORM_ID")}, {_db.Param("EDITOR")}, {_db.Param("EDITOR_IPN")}, {_db.Param("TIME_STAMP")}, 0, {_db.Param("EDRPOU_SENDER")})
                {_db.Returning("ID")}";

            // Built once and run again for each Tab1 row, with only the parameter values changing.
            var commandStmtTab1 = $"INSERT INTO J13087_TAB1 (T4RXXXXG2S, T4RXXXXG3S, T4RXXXXG4, PARENT_CODE) VALUES({_db.Param("T4RXXXXG2S")}, {_db.Param("T4RXXXXG3S")}, {_db.Param("T4RXXXXG4")}, {_db.Param("PARENT_CODE")})";

            var commandStmtTab2 = $"INSERT INTO J13087_TAB2 (T5RXXXXG2S, PARENT_CODE) VALUES({_db.Param("T5RXXXXG2S")}, {_db.Param("PARENT_CODE")})";

            try
            {
                //дані заяви
                var param = docStmtData.GetParams();
                // Must be added after GetParams and before the insert runs, and its name must
                // match the one passed to Returning, or the generated key cannot be read back.
                param.Add("ID", dbType: DbType.Int64, direction: ParameterDirection.Output);

                await connect.ExecuteAsync(command, param, trn);

                // Set before the child inserts run, so if one of them fails, docStmtData.Id still
                // holds the key of the main row that was rolled back.
                docStmtData.Id = param.Get<long>("ID");
                long parentCode = param.Get<long>("ID"); //ДокументID заяви записаний в БД

                // A null or empty list skips the Tab1 inserts, and the statement is still
                // committed.
                if (docStmtData.Tab1 != null && docStmtData.Tab1.Count > 0)
                {
                    foreach (var itemTab1 in docStmtData.Tab1)
                    {
                        // Each row gets fresh parameters carrying the parent key; param is reused
                        // only as a variable.
                        param = itemTab1.GetParams(parentCode);

                        //зберігаємо дані таблиці Tab1
                        await connect.ExecuteAsync(commandStmtTab1, param, trn);
                    }
                }

                if (docStmtData.Tab2 != null && docStmtData.Tab2.Count > 0)
                {
                    foreach (var itemTab2 in docStmtData.Tab2)
                    {
                        param = itemTab2.GetParams(parentCode);

                        //зберігаємо дані таблиці Tab2
                        await connect.ExecuteAsync(commandStmtTab2, param, trn);
                    }
                }        

                // Reached only after the main insert and every child insert have succeeded.
                trn.Commit();

                return Result.Success();
            }
            catch (Exception e)
            {
                // The exception details go only to the log; the caller gets a fixed message.
                trn.Rollback();
                _logger.LogError(e, "Помилка створення Заяви ПФУ CRS");
                return Result.Error("Помилка створення Заяви ПФУ CRS");
            }
        }

        /// <summary>
        /// If no row matches id, the callback never runs, and the result is Success with a null
        /// value rather than an error.
        /// </summary>
        public async Task<Result<DocStatementModel>> GetStatementDataAsync(long id)
        {
            try
            {
                // Filled from inside the mapping callback below, which captures this variable.
                DocStatementModel? model = null;

                using IDbConnection connect = await _db.ConnectAsync();
                // The LEFT JOINs give one row for each combination of child rows. For example, one
                // decision row, 2 Tab1 rows and 3 Tab2 rows return 6 rows, each repeating the main
                // columns. The t1.ID and t2.ID aliases must stay "Id", because the split below
                // relies on them.
                var query = @"SELECT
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
                    
                    t.H11, 
                    t.H12, 
                    t.H13, 
                    t.H21, 
                    t.H22, 
                    t.H23, 
                    t.H24, 
                    t.M11, 
                    t.M12, 
                    t.R021G3S, 
                    t.R022G3S, 
                    t.R023G3S, 
                    t.M241, 
                    t.M242, 
                    t.HZIP, 
                    t.HCOUNTRY, 
                    t.HREG, 
                    t.HRAJ, 
                    t.HCITY, 
                    t.HTSTREET, 
                    t.HSTREET, 
                    t.HBUILD, 
                    t.HSHOT,               
                    t.HCORP, 
                    t.HAPT, 
                    t.R031G3S, 
                    t.R032G3S, 
                    t.R033G3S, 
                    t.R034G3S, 
                    t.R035G3S, 
                    t.R051G1S, 
                    t.M521, 
                    t.M522, 
                    t.R0521G1S, 
                    t.HBOS, 
                    t.HKBOS, 
                    t.HFILL, 
                    t.STATUS AS Status, 
                    jd.DECISION_ID AS DecisionDocumentCode,
                    t.REG_NUM AS RegNumber, 
                    t.RECEIPT_FIRST_DATE AS ReceiptFirstDate, 
                    t.RECEIPT_SECOND_DATE AS ReceiptSecondDate, 
                    t.DOC_TYPE AS TypeStmt, 
                    t.NAME_STI AS NameSti, 
                    t.FILE_NAME AS FileName,
                    t.ORG_MAIN_CODE AS OrgMainCode,
                    t.FORM_ID AS FormId,
                    t.EDITOR AS Editor,
                    t.EDITOR_IPN AS EditorIpn,
                    t.TIME_STAMP AS Timestamp,
                    t.DELETED AS Deleted,
                    t.TYPE_FI AS TypeFI,
					t.EDRPOU_SENDER AS EdrpouSender,
                    t.RECEIPT_FIRST_ACCEPTED AS ReceiptFirstAccepted,
                    t.RECEIPT_SECOND_ACCEPTED AS ReceiptSecondAccepted,
                    t.NOTE AS Note,
                    t.SIGN_DATE AS SignDate,
                    t.SEND_DATE AS SendDate,
                    t.NOTIFICATION_DATE AS NotificationDate,
					t.SIGN_INFO AS SignInfo,

                    t1.ID AS Id,
                    t1.T4RXXXXG2S,
                    t1.T4RXXXXG3S,
                    t1.T4RXXXXG4,
                    t1.PARENT_CODE AS ParentCode,

                    t2.ID AS Id,
                    t2.T5RXXXXG2S,
                    t2.PARENT_CODE AS ParentCode
                    
                    FROM J13087_MAIN t
                    LEFT JOIN J13087_DECISION jd ON jd.DOC_STMT_ID = t.ID
                    LEFT JOIN J13087_TAB1 t1 ON t1.PARENT_CODE = t.ID 
			        LEFT JOIN J13087_TAB2 t2 ON t2.PARENT_CODE = t.ID
			        WHERE t.ID = " + _db.Param("id") + @"
					ORDER BY t1.ID, t2.ID";
                // splitOn "Id, Id" cuts each row at the t1.ID and t2.ID columns. Dapper yields a
                // null part when that part's leading Id is NULL, which is why tab1 and tab2 are
                // checked for null below.
                await connect.QueryAsync<DocStatementModel, DocStatementsTab1Model, DocStatementsTab2Model?, DocStatementModel>
                    (query, (data, tab1, tab2) =>
                {
                    if (model == null)
                    {
                        // Only the first row supplies the main fields, including
                        // DecisionDocumentCode. Other rows are used only for their child parts.
                        model = data;
                        // Replaces whatever lists the mapped row held, so the children come only
                        // from the joined columns.
                        model.Tab1 = [];
                        model.Tab2 = [];
                    }

                    // The joined rows repeat each child, so rows are added only when their Id is
                    // new. In the 2×3 example, each Tab1 row arrives 3 times and is kept once.
                    // Because Exists scans the whole list, the work grows with the square of the
                    // child count.
                    if (tab1 != null && !model.Tab1.Exists(t => t.Id == tab1.Id)) model.Tab1.Add(tab1);
                    if (tab2 != null && !model.Tab2.Exists(t => t.Id == tab2.Id)) model.Tab2.Add(tab2);

                    // Dapper's returned sequence is ignored; the result comes only from the
                    // captured model.
                    return data;
                }, new { id }, splitOn: "Id, Id");

                // model is null here when the query returned no rows.
                return Result.Success(model);
            }
            catch (Exception e)
            {
                // The structured placeholder stores id as a separate property in the log entry,
                // while the returned message embeds the same value directly in its text.
                _logger.LogError(e, "Помилка отримання інформації по заяві id={id}", id);
                return Result.Error($"Помилка отримання інформації по заяві id={id}");
            }
        }
    }
}
