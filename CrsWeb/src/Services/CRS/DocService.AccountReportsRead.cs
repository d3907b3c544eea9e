/*
 * Loads CRS account report rows with their payments for one reporting institution and attaches
 * holder and controlling-person data to each account. The public method limits the rows to a given
 * list of account ids, while the private one takes all of the institution's accounts. Both run the
 * same joined query, have Dapper split each row into six objects, and regroup the
 * one-row-per-payment result so each account appears once. Organisations, individuals and
 * controlling persons are then fetched in bulk over the same connection and matched to accounts by
 * id in a parallel loop. The private method also appends elapsed times to the shared _timerLog.
 */
using Ardalis.Result;
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using Dapper;
using System.Diagnostics;
using System.Xml.Serialization;

namespace CrsWeb.Services.CRS;

public partial class DocService : IDocService
{
    /// <summary>
    /// Failures inside do not propagate: any exception is logged and turned into an Error result,
    /// so callers must check the Result status rather than catch.
    /// </summary>
    public async Task<Result<List<CrsWeb.Models.Doc.CrsAccountReportDataModel>>> GetSelectedAccountReportsDataAsync(List<long> accountIds, long repFiId)
    {
        try
        {
            // The connection is disposed when the method returns and is passed to the three lookup
            // calls below, so they must finish before then.
            using var connect = await _db.ConnectAsync();
            List<CrsWeb.Models.Doc.CrsAccountReportDataModel> listData = new List<CrsWeb.Models.Doc.CrsAccountReportDataModel>();
            
            // The constant "1 AS Id" columns act only as split markers: splitOn starts a new
            // object at each Id column, giving report, DocSpec, AccountNumber, balance Amount,
            // Payment (split at cap.ID) and payment Amount. The LEFT JOIN yields one row per
            // payment, or one row with null payment columns for an account without payments.
            var query = @"SELECT
                    car.ID AS Id,
                    car.ISJUR AS IsJur,
                    car.ACCOUNT_HOLDER_TYPE AS AcctHolderType,
                    car.REPORTING_FI_ID AS ReportingFiId,
                    
                    1 AS Id,
                    car.DOC_TYPE_INDIC AS DocTypeIndic,
                    car.DOC_REF_ID AS DocRefId,
                    car.CORR_MESSAGE_REF_ID AS CorrMessageRefId,
                    car.CORR_DOC_REF_ID AS CorrDocRefId,
                    
                    1 AS Id,
                    car.ACCOUNT_NUMBER AS Value,
                    car.ACCOUNT_NUMBER_TYPE AS AcctNumberTypeValue,
                    car.UNDOCUMENTED_ACCOUNT AS UndocumentedAccountValue,
                    car.CLOSED_ACCOUNT AS ClosedAccountValue,
                    car.DORMANT_ACCOUNT AS DormantAccountValue,
                    
                    1 AS Id,
                    car.ACCOUNT_BALANCE AS Value,
                    car.ACCOUNT_BALANCE_CURR_CODE AS CurrCodeValue,

                    cap.ID AS Id,
                    cap.PAYMENT_TYPE AS PaymentType,
					1 AS Id,
                    cap.CURRENCY_CODE AS CurrCodeValue,
                    cap.AMOUNT AS Value
				FROM CRS_ACCOUNT_REPORTS car
				LEFT JOIN CRS_ACCOUNT_PAYMENTS cap ON cap.ACCOUNT_REPORTS_ID  = car.ID
                WHERE car.REPORTING_FI_ID = " + _db.Param("repFiId") + " AND car.ID IN (";
            // Each id gets its own named parameter, so values are never concatenated into the SQL;
            // for ids [5, 9] the list becomes item0 and item1 with a comma before every name but
            // the first.
            var param = new DynamicParameters();
            param.Add("repFiId", repFiId);
            var index = 0;

            foreach (var accountId in accountIds)
            {
                param.Add($"item{index}", accountId);
                query += (index == 0 ? String.Empty : ",") + _db.Param($"item{index}");
                index++;
            }

            query += ")";

            // Each row creates a fresh report object holding at most one payment. When no payment
            // is joined, cap.ID is null and Dapper returns a null Payment, which is why the mapper
            // checks it before attaching the amount.
            var result = await connect.QueryAsync<CrsWeb.Models.Doc.CrsAccountReportDataModel, DocSpec, AccountNumber, Amount, Payment, Amount, CrsWeb.Models.Doc.CrsAccountReportDataModel>(
                query,
                (accountRep, docSpec, accNum, accBalance, accPayment, accPaymentAmnt) =>
                {
                    accountRep.DocSpec = docSpec;
                    accountRep.AccountNumber = accNum;
                    accountRep.AccountBalance = accBalance;
                    if (accPayment != null)
                    {
                        accPayment.PaymentAmnt = accPaymentAmnt;
                        accountRep.Payment = new List<Payment> { accPayment };
                    }

                    return accountRep;
                },
                param,
                splitOn: "Id, Id, Id, Id, Id");

            // Rows are merged per account id: the first row's object is kept and the payments of
            // all rows are gathered into it. For example, account 7 with two payments arrives as
            // two rows and leaves as one model with two payments, while an account without
            // payments gets an empty list because nulls are filtered out.
            listData = result
                .GroupBy(p => p.Id)
                .Select(g =>
                {
                    var groupedAcc = g.First();
                    groupedAcc.Payment = g.Select(p => p.Payment?.FirstOrDefault()).Where(x => x != null).ToList();
                    return groupedAcc;
                }).AsList();

            // The lookups are skipped when no accounts matched, so an empty result costs no
            // further queries.
            if (listData.Any())
            {
                // The three lookups run one after another on the shared connection, each keyed by
                // the same account id list.
                var organisations = await GetOrganisationsRepDataByAccountIdsAsync(accountIds, connect);
                var individuals = await GetIndividualsRepDataByAccountIdsAsync(accountIds, connect);
                var ctrlPersons = await GetControllingPersonsRepDataByAccountIdsAsync(accountIds, connect);
                // Each iteration writes only to its own account object and only reads the shared
                // lookup results, so the loop needs no locking.
                var options = new ParallelOptions() { MaxDegreeOfParallelism = 15 };
                Parallel.ForEach(listData, options, (acc, token) =>
                {
                    // IsJur decides which holder is filled: an organisation for true, an
                    // individual for false. The other field is left untouched, and it stays null
                    // when no holder has a matching id.
                    if (acc.IsJur)
                        acc.Organisation = organisations
                            .Where(o => o.Id == acc.Id)
                            .FirstOrDefault();
                    else
                        acc.Individual = individuals
                            .Where(i => i.Id == acc.Id)
                            .FirstOrDefault();

                    // Controlling persons are paired by account id with their list; an account
                    // without an entry gets an empty list rather than null.
                    acc.ControllingPerson = ctrlPersons
                        .Where(cp => cp.Key == acc.Id)
                        .Select(cp => cp.Value)
                        .FirstOrDefault() ?? new List<ControllingPerson>();
                });
            }

            return Result<List<CrsWeb.Models.Doc.CrsAccountReportDataModel>>.Success(listData);
        }
        catch (Exception ex)
        {
            // The log records repFiId for tracing, while the caller only receives a generic
            // message.
            _logger.LogError(ex, "Помилка при виборі даних про рахунки ПФУ (repFiId = {repFiId})", repFiId);
            return Result<List<CrsWeb.Models.Doc.CrsAccountReportDataModel>>.Error("Помилка при виборі даних про рахунки.");
        }
    }
	
	 /// <summary>
	 /// The caller owns the open connection and its disposal, and any exception propagates, since
	 /// there is no catch here. The parameter name RepFiId must match the anonymous object passed
	 /// to the query.
	 /// </summary>
	 private async Task<List<CrsWeb.Models.Doc.CrsAccountReportDataModel>> GetAccountReportsRepDataAsync(long repFiId, System.Data.IDbConnection connect)
	        {
	            List<CrsWeb.Models.Doc.CrsAccountReportDataModel> listData = new List<CrsWeb.Models.Doc.CrsAccountReportDataModel>();
	            var query = @"SELECT
	                    car.ID AS Id,
	                    car.ISJUR AS IsJur,
	                    car.ACCOUNT_HOLDER_TYPE AS AcctHolderType,
	                    car.REPORTING_FI_ID AS ReportingFiId,
	                    
	                    1 AS Id,
	                    car.DOC_TYPE_INDIC AS DocTypeIndic,
	                    car.DOC_REF_ID AS DocRefId,
	                    car.CORR_MESSAGE_REF_ID AS CorrMessageRefId,
	                    car.CORR_DOC_REF_ID AS CorrDocRefId,
	                    
	                    1 AS Id,
	                    car.ACCOUNT_NUMBER AS Value,
	                    car.ACCOUNT_NUMBER_TYPE AS AcctNumberTypeValue,
	                    car.UNDOCUMENTED_ACCOUNT AS UndocumentedAccountValue,
	                    car.CLOSED_ACCOUNT AS ClosedAccountValue,
	                    car.DORMANT_ACCOUNT AS DormantAccountValue,
	                    
	                    1 AS Id,
	                    car.ACCOUNT_BALANCE AS Value,
	                    car.ACCOUNT_BALANCE_CURR_CODE AS CurrCodeValue,
	
	                    cap.ID AS Id,
	                    cap.PAYMENT_TYPE AS PaymentType,
						1 AS Id,
	                    cap.CURRENCY_CODE AS CurrCodeValue,
	                    cap.AMOUNT AS Value
					FROM CRS_ACCOUNT_REPORTS car
					LEFT JOIN CRS_ACCOUNT_PAYMENTS cap ON cap.ACCOUNT_REPORTS_ID  = car.ID
	                WHERE car.REPORTING_FI_ID = " + _db.Param("RepFiId");

	            // The timings are only appended to _timerLog as text in m:ss.fff form, for example
	            // 1:02.345.
	            var timer = new Stopwatch();
                timer.Start();
	            var result = await connect.QueryAsync<CrsWeb.Models.Doc.CrsAccountReportDataModel, DocSpec, AccountNumber, Amount, Payment, Amount, CrsWeb.Models.Doc.CrsAccountReportDataModel>(
	                query,
	                (accountRep, docSpec, accNum, accBalance, accPayment, accPaymentAmnt) =>
	                {
	                    accountRep.DocSpec = docSpec;
	                    accountRep.AccountNumber = accNum;
	                    accountRep.AccountBalance = accBalance;
	                    if (accPayment != null)
	                    {
	                        accPayment.PaymentAmnt = accPaymentAmnt;
	                        accountRep.Payment = new List<Payment> { accPayment };
	                    }
	
	                    return accountRep;
	                },
	                new { RepFiId = repFiId },
	                splitOn: "Id, Id, Id, Id, Id");
	
	            listData = result
	                .GroupBy(p => p.Id)
	                .Select(g =>
	                {
	                    var groupedAcc = g.First();
	                    groupedAcc.Payment = g.Select(p => p.Payment?.FirstOrDefault()).Where(x => x != null).ToList();
	                    return groupedAcc;
	                }).ToList();

                timer.Stop();
                _timerLog += $"Запит таблиці CRS_ACCOUNT_REPORTS і групування даних - {timer.Elapsed:m\\:ss\\.fff}\n";

                // Start is called without Reset, so the stopwatch resumes and the second logged
                // time includes the query and grouping time logged above.
                timer.Start();
                if (listData.Any())
                {
                    // Unlike the public method, the lookups are filtered by reporting institution
                    // rather than by account ids, so they cover all of its accounts.
                    var organisations = await GetOrganisationsRepDataByRepFIAsync(repFiId, connect);
                    var individuals = await GetIndividualsRepDataByRepFIAsync(repFiId, connect);
                    var ctrlPersons = await GetControllingPersonsRepDataByRepFIAsync(repFiId, connect);
                    var options = new ParallelOptions() { MaxDegreeOfParallelism = 15 };
                    // Matching follows the same rules as in the public method: IsJur picks the
                    // organisation or the individual, and controlling persons default to an empty
                    // list.
                    Parallel.ForEach(listData, options, (acc, token) =>
                    {
                        if (acc.IsJur)
                            acc.Organisation = organisations
                                .Where(o => o.Id == acc.Id)
                                .FirstOrDefault();
                        else
                            acc.Individual = individuals
                                .Where(i => i.Id == acc.Id)
                                .FirstOrDefault();

                        acc.ControllingPerson = ctrlPersons
                            .Where(cp => cp.Key == acc.Id)
                            .Select(cp => cp.Value)
                            .FirstOrDefault() ?? new List<ControllingPerson>();
                    });
                }
	            timer.Stop();
	            _timerLog += $"Запит даних по рахунку в циклі, отримання даних юр або фіз особи і контролюючих осіб - {timer.Elapsed:m\\:ss\\.fff}\n";
	            // Returns an empty list when the institution has no account reports.
	            return listData;
        	}
}
