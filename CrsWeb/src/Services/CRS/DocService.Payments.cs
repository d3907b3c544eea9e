/*
 * Writes account payment rows (insert, update, delete) inside the connection and transaction the
 * caller supplies, and loads the reporting financial institution data for one report. The loader
 * runs a single left-join query, and Dapper splits each flat row into seven objects that are
 * stitched onto one OrganisationExtension. It then groups those rows by institution Id into one
 * object each, with child lists that hold no duplicates. Both phases are timed, and their elapsed
 * times are appended to _timerLog.
 */
using System.Data;
using System.Diagnostics;
using ComponentsCommon.Interfaces;
using Dapper;
using Ardalis.Result;
using System.Linq;
using CrsWeb.Models.Doc;

namespace CrsWeb.Services.CRS
{
    #region DocSpec 

    public partial class DocService : IDocService
    {
        #region POST REP DATA

        // AccountPayment
        private async Task AddPaymentRepDataAsync(Payment payment, long? accRepId, IDbConnection connect, IDbTransaction trn)
        {
            // Every placeholder gets a parameter below, even when there is no amount, so the
            // statement always has all its values bound.
            var sqlAdd = $@"INSERT INTO CRS_ACCOUNT_PAYMENTS
                (PAYMENT_TYPE, CURRENCY_CODE, AMOUNT, ACCOUNT_REPORTS_ID)
                VALUES({_db.Param("PAYMENT_TYPE")}, {_db.Param("CURRENCY_CODE")}, {_db.Param("AMOUNT")}, {_db.Param("ACCOUNT_REPORTS_ID")})";
            var paramAdd = new DynamicParameters();
            paramAdd.Add("PAYMENT_TYPE", payment.PaymentType.ToString());
            paramAdd.Add("ACCOUNT_REPORTS_ID", accRepId);
            // A payment without an amount stores NULL for both currency and amount; a missing
            // currency code alone stores NULL only for currency.
            if (payment.PaymentAmnt != null)
            {
                paramAdd.Add("CURRENCY_CODE", payment.PaymentAmnt.CurrCodeValue != null ? payment.PaymentAmnt.CurrCodeValue.ToString() : null);
                paramAdd.Add("AMOUNT", payment.PaymentAmnt.Value);
            }
            else
            {
                paramAdd.Add("CURRENCY_CODE", null);
                paramAdd.Add("AMOUNT", null);
            }

            await connect.ExecuteAsync(sqlAdd, paramAdd, trn);
        }
        private async Task UpdatePaymentRepDataAsync(Payment payment, long? accRepId, IDbConnection connect, IDbTransaction trn)
        {
            // Overwrites every column of the row matching payment.Id, including the link to the
            // account report, so the caller must pass the current accRepId each time.
            var sqlUpdt = $@"UPDATE CRS_ACCOUNT_PAYMENTS SET
                                    PAYMENT_TYPE = {_db.Param("PAYMENT_TYPE")},
                                    CURRENCY_CODE = {_db.Param("CURRENCY_CODE")},
                                    AMOUNT = {_db.Param("AMOUNT")},
                                    ACCOUNT_REPORTS_ID = {_db.Param("ACCOUNT_REPORTS_ID")}
                                WHERE ID = {_db.Param("ID")}";
            var paramUpdt = new DynamicParameters();
            paramUpdt.Add("ID", payment.Id);
            paramUpdt.Add("PAYMENT_TYPE", payment.PaymentType.ToString());
            paramUpdt.Add("ACCOUNT_REPORTS_ID", accRepId);
            if (payment.PaymentAmnt != null)
            {
                paramUpdt.Add("CURRENCY_CODE", payment.PaymentAmnt.CurrCodeValue != null ? payment.PaymentAmnt.CurrCodeValue.ToString() : null);
                paramUpdt.Add("AMOUNT", payment.PaymentAmnt.Value);
            }
            else
            {
                paramUpdt.Add("CURRENCY_CODE", null);
                paramUpdt.Add("AMOUNT", null);
            }

            await connect.ExecuteAsync(sqlUpdt, paramUpdt, trn);
        }
        private async Task DeletePaymentRepDataAsync(long id, IDbConnection connect, IDbTransaction trn)
        {
            // The anonymous object's property name id matches the placeholder name.
            await connect.ExecuteAsync($@"DELETE FROM CRS_ACCOUNT_PAYMENTS WHERE ID = {_db.Param("id")}", new { id }, trn);
        }

        // ReportingFi
        private async Task<List<OrganisationExtension>> GetReportingFiRepDataAsync(long repId, IDbConnection connect)
        {            
            // The constant 1 AS Id is the split column for DocSpec, which gives it a non-null
            // first column so a DocSpec object is built for each row. The second caa.ID starts the
            // AddressFix split, so when no address joins, both the address and its fix come back
            // null.
            var sqlGet = $@"SELECT
                    crf.ID AS Id,
					1 AS Id,
                    crf.DOC_TYPE_INDIC AS DocTypeIndic,
                    crf.DOC_REF_ID AS DocRefId,
                    crf.CORR_DOC_REF_ID AS CorrDocRefId,
                                        
                    cac.RES_COUNTRY_CODE AS ResCountryCode,
                    
                    cat.ID AS Id,
                    cat.ISSUED_BY AS IssuedBy,
                    cat.IN_TYPE AS INType,
                    cat.TIN AS Value,
                    
                    can.ID AS Id,
                    can.NAME_TYPE AS NameType,
                    can.NAME AS Value,

                    caa.ID AS Id,
                    caa.ADDRESS_TYPE AS LegalAddressTypeValue,
                    caa.COUNTRY_CODE AS CountryCode,
                    caa.ADDRESS_FREE AS AddressFree,
                    
					caa.ID AS Id,
                    caa.STREET AS Street,
                    caa.BUILDING_NUM AS BuildingIdentifier,
                    caa.SUITE_NUM AS SuiteIdentifier,
                    caa.FLOOR_NUM AS FloorIdentifier,
                    caa.DISTRICT_NAME AS DistrictName,
                    caa.POB AS POB,
                    caa.POST_CODE AS PostCode,
                    caa.CITY AS City,
                    caa.COUNTRY_SUBENTITY AS CountrySubentity
				FROM CRS_REPORTING_FI crf
				LEFT JOIN CRS_ACCOUNT_COUNTRIES cac ON cac.REPORTING_FI_ID  = crf.ID
				LEFT JOIN CRS_ACCOUNT_TINS cat ON cat.REPORTING_FI_ID  = crf.ID
				LEFT JOIN CRS_ACCOUNT_NAMES can ON can.REPORTING_FI_ID = crf.ID
                LEFT JOIN CRS_ACCOUNT_ADDRESSES caa ON caa.REPORTING_FI_ID = crf.ID
                WHERE crf.REPORT_ID = {_db.Param("RepId")}";
            var timer = new Stopwatch();

            timer.Start();
            // Dapper maps each split to one type, in order: the institution, DocSpec, the country
            // code string, the TIN, the name, the address, and the address fix. The split columns
            // match the splitOn list passed at the end.
            var docRepFls = await connect.QueryAsync<OrganisationExtension, DocSpec, string, InType, OrganisationName, CrsRepAddress, AddressFix, OrganisationExtension>(
                sqlGet,
                (reportFl, docSpec, resСountryCode, inType, name, repAddress, fix) =>
                {
                    reportFl.DocSpec = docSpec;

                    // The list is always created, even when empty, because the grouping step below
                    // reads ResCountryCode.Count on every row.
                    reportFl.ResCountryCode = new List<CrsCountryCode?>();
                    if (!string.IsNullOrEmpty(resСountryCode))
                    {
                        // Enum.Parse throws if a stored code is not a CrsCountryCode member name.
                        reportFl.ResCountryCode.Add(Enum.Parse<CrsCountryCode>(resСountryCode));
                    }

                    if (inType != null)
                    {
                        reportFl.In = new List<InType> { inType };
                    }

                    if (name != null)
                    {
                        reportFl.Name = new List<OrganisationName> { name };
                    }

                    if (repAddress != null)
                    {
                        repAddress.AddressFix = fix;
                        reportFl.Address = new List<CrsRepAddress> { repAddress };
                    }
                    return reportFl;
                },
                new { RepId = repId },
                null, true, "Id, ResCountryCode, Id, Id, Id, Id");
            timer.Stop();
            _timerLog += $"Запит на отримання даних підзвітної фінансової установи - {timer.Elapsed:m\\:ss\\.fff}" + "\n";

            timer.Restart();
            // The joins multiply rows. An institution with 2 countries, 3 TINs, 1 name and 2
            // addresses comes back as 12 rows, and grouping folds them into one object.
            var reportFiList = docRepFls.GroupBy(p => p.Id).Select(g =>
            {
                var group = g.First();
                // Each distinct country is kept once. If no row has a country, the list holds a
                // single null instead of being empty.
                group.ResCountryCode = g.Any(p => p.ResCountryCode.Count > 0) ? 
                    g.Select(p => p.ResCountryCode.FirstOrDefault()).GroupBy(p => p).Select(c => c.First()).ToList() : 
                    new List<CrsCountryCode?> { null };
                // TINs, names and addresses are deduplicated by their row Id and sorted by it. In
                // the example above this leaves 3 TINs, 1 name and 2 addresses.
                group.In = g.Select(p => p.In?.FirstOrDefault()).Where(x => x != null).GroupBy(p => p.Id).Select(f => f.First()).OrderBy(x => x.Id).ToList();
                group.Name = g.Select(p => p.Name?.FirstOrDefault()).Where(x => x != null).GroupBy(p => p.Id).Select(j => j.First()).OrderBy(x => x.Id).ToList();
                group.Address = g.Select(p => p.Address?.FirstOrDefault()).Where(x => x != null).GroupBy(p => p.Id).Select(n => n.First()).OrderBy(x => x.Id).ToList();
                return group;
            }).ToList();
            timer.Stop();
            // Restart reset the stopwatch, so this entry logs only the grouping time, formatted as
            // minutes, seconds and milliseconds.
            _timerLog += $"Групування даних підзвітної фінансової установи - {timer.Elapsed:m\\:ss\\.fff}" + "\n";

            return reportFiList;            
        }

        #endregion POST REP DATA
    }
    #endregion DocSpec
}
