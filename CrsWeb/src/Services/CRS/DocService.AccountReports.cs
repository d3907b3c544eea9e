/*
 * Loads one CRS account report by id from CRS_ACCOUNT_REPORTS with Dapper multi-mapping, which
 * splits each flat row into the report, its DocSpec, AccountNumber and balance Amount, plus a
 * Payment in the variant that joins CRS_ACCOUNT_PAYMENTS. After the row is read, the holder side
 * is loaded on the same open connection: the organisation when IsJur is true, the individual
 * otherwise. The other side gets entries marked RecordAction.Added, and controlling persons are
 * then loaded. A third method lists a report's payments with readable type and currency text taken
 * from reference tables. Each method opens its own connection, which is disposed when the method
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Ardalis.Result;
using System.Xml.Serialization;
using CrsWeb.Data;
using Microsoft.AspNetCore.Html;
using CrsWeb.Models.RefBook;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
        /// <summary>
        /// Works like GetAccountReportRepDataAsync but without the payments join, so Payment is
        /// never set here; returns null when no report row has this id.
        /// </summary>
        public async Task<CrsAccountReportDataModel> GetAccountReportRepDataNoPaymentsAsync(long id)
        {
            // The connection stays open for the whole method and is passed to the helper loaders,
            // so they reuse it rather than opening their own.
            using var connect = await _db.ConnectAsync();

            var param = new { id };

            // Each column aliased Id starts a new mapped object. The constant 1 AS Id markers
            // begin DocSpec, AccountNumber and Amount in turn, and because a constant is never
            // null, these objects are built even when the columns after them are null. The name
            // inside _db.Param must match the property of the anonymous param object.
            string sql = $@"SELECT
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
                    car.ACCOUNT_BALANCE_CURR_CODE AS CurrCodeValue

				FROM CRS_ACCOUNT_REPORTS car
                WHERE car.ID = {_db.Param("id")}";

            // Four types in types need three split points in splitOn, and map receives the objects
            // in the same order as types.
            IEnumerable<CrsAccountReportDataModel> result = await connect.QueryAsync<
                   CrsAccountReportDataModel>( // Возвращаем CrsAccountReportDataModel

                   sql,
                   types: [typeof(CrsAccountReportDataModel), typeof(DocSpec), typeof(AccountNumber), typeof(Amount)],
                   map: obj =>
                   {
                       var mainObj = obj[0] as CrsAccountReportDataModel;
                       var docSpec = obj[1] as DocSpec;
                       var acctNumber = obj[2] as AccountNumber;
                       var acctBalance = obj[3] as Amount;

                       // Attaches the split-off parts to the report object, so the caller gets one
                       // nested model per row.
                       mainObj.DocSpec = docSpec;
                       mainObj.AccountNumber = acctNumber;
                       mainObj.AccountBalance = acctBalance;

                       return mainObj;
                   },
                   param: param,
                   transaction: null,
                   buffered: true,
                   splitOn: "Id, Id, Id"); // Колонки разделения для маппинга

            // Получаем первый объект из результата
            CrsAccountReportDataModel account = result.FirstOrDefault();
            // With no matching row the method returns null before any holder or controlling-person
            // lookup runs.
            if (account == null)
            {
                return null;
            }
            // For a legal entity the organisation comes from the database, and Individual gets a
            // shell with one Added Tin, one Added address with an empty AddressFix, and empty
            // birth and country info, so both Individual and Organisation are non-null on return.
            if(account.IsJur)
            {
                account.Organisation = await GetOrganisationRepDataAsync(account.Id, connect);
                account.Individual = new Person()
                {
                    Tin = [new() { Action = RecordAction.Added }],
                    Address = [new CrsRepAddress() { AddressFix = new(), Action = RecordAction.Added }],
                    BirthInfo = new() { CountryInfo = new() }
                };
            }
            else
            {
                account.Individual = await GetIndividualRepDataAsync(account.Id, connect);
                // A loaded individual may lack BirthInfo, so an empty one with an empty
                // CountryInfo is set in its place.
                if(account.Individual.BirthInfo == null)
                {
                    account.Individual.BirthInfo = new() { CountryInfo = new() };
                }
                // For a person the Organisation shell holds one Added name, one Added In entry and
                // one Added address.
                account.Organisation = new()
                {
                    Name = [new() { Action = RecordAction.Added }],
                    In = [new() { Action = RecordAction.Added }],
                    Address = [new CrsRepAddress() { AddressFix = new(), Action = RecordAction.Added }]
                };
            }

            // Controlling persons are loaded for both holder kinds, after the holder branch.
            account.ControllingPerson = await GetControllingPersonRepDataAsync(account.Id, connect);

            return account;

        }

        /// <summary>
        /// The LEFT JOIN yields one row per payment, or a single row with null payment columns when
        /// the report has none; returns null when no report row has this id.
        /// </summary>
        public async Task<CrsAccountReportDataModel> GetAccountReportRepDataAsync(long id)
        {
            using var connect = await _db.ConnectAsync();

            var param = new { id };

            // cap.ID AS Id starts the Payment object, and the 1 AS Id after PaymentType starts the
            // payment's Amount. When no payment matches, cap.ID is null, which is what makes the
            // mapped Payment null.
            string sql = $@"SELECT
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
                WHERE car.ID = {_db.Param("id")}";

            // Six types need five split points; the second Amount is the payment amount, not the
            // balance.
            IEnumerable<CrsAccountReportDataModel> result = await connect.QueryAsync<
                   CrsAccountReportDataModel>( // Возвращаем CrsAccountReportDataModel

                   sql,
                   types: [typeof(CrsAccountReportDataModel), typeof(DocSpec), typeof(AccountNumber), typeof(Amount), typeof(Payment), typeof(Amount)],
                   map: obj =>
                   {
                       var mainObj = obj[0] as CrsAccountReportDataModel;
                       var docSpec = obj[1] as DocSpec;
                       var acctNumber = obj[2] as AccountNumber;
                       var acctBalance = obj[3] as Amount;

                       var payment = obj[4] as Payment;
                       var payAmount = obj[5] as Amount;

                       mainObj.DocSpec = docSpec;
                       mainObj.AccountNumber = acctNumber;
                       mainObj.AccountBalance = acctBalance;
                       // Each row builds its own report object, so a row's payment goes into a
                       // single-element list on that row's object.
                       if (payment is not null)
                       {
                           payment.PaymentAmnt = payAmount;
                           mainObj.Payment = [payment];
                       }
                       return mainObj; ;
                   },
                   param: param,
                   transaction: null,
                   buffered: true,
                   splitOn: "Id, Id, Id, Id, Id"); // Колонки разделения для маппинга
            // Получаем первый объект из результата
            CrsAccountReportDataModel account = result.FirstOrDefault();
            if (account == null)
            {
                return null;
            }
            // Gathers the single payment from every row into the first row's object, replacing its
            // one-element list. Three payments give three rows and a list of three; no payments
            // give one row with Payment unset, filtered out, leaving an empty list.
            account.Payment = result.Select(p=> p.Payment).Select(p=>p?.FirstOrDefault()).Where(x=>x is not null).ToList();

            // Same holder handling as in the no-payments variant.
            if(account.IsJur)
            {
                account.Organisation = await GetOrganisationRepDataAsync(account.Id, connect);
                account.Individual = new Person()
                {
                    Tin = [new() { Action = RecordAction.Added }],
                    Address = [new CrsRepAddress() { AddressFix = new(), Action = RecordAction.Added }],
                    BirthInfo = new() { CountryInfo = new() }
                };
            }
            else
            {
                account.Individual = await GetIndividualRepDataAsync(account.Id, connect);
                if(account.Individual.BirthInfo == null)
                {
                    account.Individual.BirthInfo = new() { CountryInfo = new() };
                }
                account.Organisation = new()
                {
                    Name = [new() { Action = RecordAction.Added }],
                    In = [new() { Action = RecordAction.Added }],
                    Address = [new CrsRepAddress() { AddressFix = new(), Action = RecordAction.Added }]
                };
            }

            // Controlling persons are loaded after the holder branch, whatever the holder kind.
            account.ControllingPerson = await GetControllingPersonRepDataAsync(account.Id, connect);

            return account;

        }


        /// <summary>
        /// Returns the payments of one account report, newest first by ID; an unknown accountId
        /// gives an empty list.
        /// </summary>
        public async Task<List<PaymentViewModel>> GetPaymentsViewModelAsync(long accountId)
        {
            using var connect = await _db.ConnectAsync();

            var param = new { accountId };

            // LEFT JOINs keep payments whose type or currency code has no reference row. HBMIX is
            // limited by IDSPR to the payment-type reference book, whose enum value is cast to int
            // and placed directly into the SQL text.
            string sql = $@"SELECT 
                                p.ID AS Id,
                                p.PAYMENT_TYPE AS PaymentType,
                                CONCAT(CONCAT(h.CHARCODE, ' - '), h.NAME) AS PaymentTypeText,
                                p.CURRENCY_CODE AS CurrCode,
                                CONCAT(p.CURRENCY_CODE , CONCAT(' (' , CONCAT(c.NAME, ')'))) AS CurrCodeFull,
                                p.AMOUNT AS Value
                            FROM CRS_ACCOUNT_PAYMENTS p
                            LEFT JOIN HBMIX h ON p.PAYMENT_TYPE = h.CHARCODE AND h.IDSPR = {(int)RefBookType.HBMIXPAYMENTTYPES}
                            LEFT JOIN HBCURRENCY c ON p.CURRENCY_CODE = c.CODE
                            WHERE p.ACCOUNT_REPORTS_ID = {_db.Param("accountId")}
                            ORDER BY p.ID DESC";

            // Columns map to PaymentViewModel properties by their aliases, so renaming an alias
            // requires renaming the matching property.
            return (await connect.QueryAsync<PaymentViewModel>(
                sql,
                param)
            ).AsList();
        }
    }
}
