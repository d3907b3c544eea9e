/*
 * Saves one account report and everything under it, all on the caller's connection and
 * transaction. It inserts the account row, reads back its generated ID and stores it on the model.
 * It then passes that ID as the parent key to the organisation or individual insert, to each
 * controlling person and to each payment. The account row must therefore be written first. Because
 * all statements share the transaction, the caller decides whether the whole tree is committed or
 * rolled back.
 */
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using Dapper;
using Microsoft.Extensions.Options;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Serilog;
using System.Data;
using System.Xml.Serialization;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
        /* Account Reports */

        protected async Task AddAccountRepDataAsync(CrsAccountReportDataModel accountRep, long repFiId,
                                                                                    IDbConnection connect, IDbTransaction trn)
        {
            // Every placeholder named here must get a value below, so each branch that follows
            // adds all the birth parameters, even if only as null.
            var sql = @$"INSERT INTO CRS_ACCOUNT_REPORTS
                (DOC_TYPE_INDIC, DOC_REF_ID, CORR_MESSAGE_REF_ID, CORR_DOC_REF_ID, 
                 ISJUR, ACCOUNT_HOLDER_TYPE, ACCOUNT_NUMBER, ACCOUNT_NUMBER_TYPE, 
                 UNDOCUMENTED_ACCOUNT, CLOSED_ACCOUNT, DORMANT_ACCOUNT,
                 ACCOUNT_BALANCE, ACCOUNT_BALANCE_CURR_CODE,
                 BIRTH_DATE, BIRTH_CITY, BIRTH_CITY_SUBENTITY, BIRTH_COUNTRY_CODE, BIRTH_FORMER_COUNTRY_NAME,
                 REPORTING_FI_ID)
                VALUES({_db.Param("DOC_TYPE_INDIC")}, {_db.Param("DOC_REF_ID")}, {_db.Param("CORR_MESSAGE_REF_ID")}, {_db.Param("CORR_DOC_REF_ID")}, 
                 {_db.Param("ISJUR")}, {_db.Param("ACCOUNT_HOLDER_TYPE")}, {_db.Param("ACCOUNT_NUMBER")}, {_db.Param("ACCOUNT_NUMBER_TYPE")}, 
                 {_db.Param("UNDOCUMENTED_ACCOUNT")}, {_db.Param("CLOSED_ACCOUNT")}, {_db.Param("DORMANT_ACCOUNT")},
                 {_db.Param("ACCOUNT_BALANCE")}, {_db.Param("ACCOUNT_BALANCE_CURR_CODE")}, {_db.Param("BIRTH_DATE")},
				 {_db.Param("BIRTH_CITY")}, {_db.Param("BIRTH_CITY_SUBENTITY")}, {_db.Param("BIRTH_COUNTRY_CODE")}, {_db.Param("BIRTH_FORMER_COUNTRY_NAME")},
                 {_db.Param("REPORTING_FI_ID")})
                {_db.Returning("ID")}";

            var parameters = new DynamicParameters();
            // This output parameter receives the new row's ID, which is read back after the insert
            // and becomes the parent key for the child records.
            parameters.Add("ID", null, direction: ParameterDirection.Output, dbType: DbType.Int64);

            // Missing enum values are stored as NULL rather than as text.
            parameters.Add("DOC_TYPE_INDIC", accountRep.DocSpec.DocTypeIndic?.ToString());
            parameters.Add("DOC_REF_ID", accountRep.DocSpec.DocRefId);
            parameters.Add("CORR_MESSAGE_REF_ID", accountRep.DocSpec.CorrMessageRefId);
            parameters.Add("CORR_DOC_REF_ID", accountRep.DocSpec.CorrDocRefId);
            // The boolean is stored as 1 or 0.
            parameters.Add("ISJUR", accountRep.IsJur == true ? 1 : 0);
            parameters.Add("ACCOUNT_HOLDER_TYPE", accountRep.AcctHolderType?.ToString());
            // AccountNumber, like AccountBalance below, is dereferenced without a null check, so a
            // report without one throws before anything is written.
            parameters.Add("ACCOUNT_NUMBER", accountRep.AccountNumber.Value);
            parameters.Add("ACCOUNT_NUMBER_TYPE", accountRep.AccountNumber.AcctNumberTypeValue != null ? accountRep.AccountNumber.AcctNumberTypeValue.ToString() : null);
            // These three flags can each take three states. If the Specified flag is false, NULL
            // is stored even when the value is true. Otherwise 1 or 0 is stored. For example,
            // ClosedAccountSpecified true with ClosedAccount false stores 0.
            if (accountRep.AccountNumber.UndocumentedAccountSpecified)
                parameters.Add("UNDOCUMENTED_ACCOUNT", accountRep.AccountNumber.UndocumentedAccount == true ? 1 : 0);
            else
                parameters.Add("UNDOCUMENTED_ACCOUNT", null);
            if (accountRep.AccountNumber.ClosedAccountSpecified)
                parameters.Add("CLOSED_ACCOUNT", accountRep.AccountNumber.ClosedAccount == true ? 1 : 0);
            else
                parameters.Add("CLOSED_ACCOUNT", null);
            if (accountRep.AccountNumber.DormantAccountSpecified)
                parameters.Add("DORMANT_ACCOUNT", accountRep.AccountNumber.DormantAccount == true ? 1 : 0);
            else
                parameters.Add("DORMANT_ACCOUNT", null);
            parameters.Add("ACCOUNT_BALANCE", accountRep.AccountBalance.Value);
            // CurrCodeValue is nullable; its underlying value is stored as text, or NULL if it is
            // absent.
            parameters.Add("ACCOUNT_BALANCE_CURR_CODE", accountRep.AccountBalance.CurrCodeValue != null ? accountRep.AccountBalance.CurrCodeValue.Value.ToString() : null);
            parameters.Add("REPORTING_FI_ID", repFiId);

            // Birth details are only read for individual holders that have BirthInfo.
            // Organisations, and individuals without it, get NULL in all five birth columns.
            if (accountRep.IsJur == false && accountRep.Individual.BirthInfo != null)
            {
                // The cast to object lets the conditional return either the date or null.
                parameters.Add("BIRTH_DATE", accountRep.Individual.BirthInfo.BirthDateSpecified ? (object)accountRep.Individual.BirthInfo.BirthDate : null);
                parameters.Add("BIRTH_CITY", accountRep.Individual.BirthInfo.City);
                parameters.Add("BIRTH_CITY_SUBENTITY", accountRep.Individual.BirthInfo.CitySubentity);
                if (accountRep.Individual.BirthInfo.CountryInfo != null)
                {
                    // A country code takes priority. Only one of code and former name is ever
                    // stored, and a former name is used only when it is non-empty.
                    if (accountRep.Individual.BirthInfo.CountryInfo.CountryCode != null)
                    {
                        parameters.Add("BIRTH_COUNTRY_CODE", accountRep.Individual.BirthInfo.CountryInfo.CountryCode.ToString());
                        parameters.Add("BIRTH_FORMER_COUNTRY_NAME", null);
                    }
                    else if (!string.IsNullOrEmpty(accountRep.Individual.BirthInfo.CountryInfo.FormerCountryName))
                    {
                        parameters.Add("BIRTH_COUNTRY_CODE", null);
                        parameters.Add("BIRTH_FORMER_COUNTRY_NAME", accountRep.Individual.BirthInfo.CountryInfo.FormerCountryName);
                    }
                    else
                    {
                        parameters.Add("BIRTH_COUNTRY_CODE", null);
                        parameters.Add("BIRTH_FORMER_COUNTRY_NAME", null);
                    }
                }
                else
                {
                    parameters.Add("BIRTH_COUNTRY_CODE", null);
                    parameters.Add("BIRTH_FORMER_COUNTRY_NAME", null);
                }
            }
            else
            {
                parameters.Add("BIRTH_DATE", null);
                parameters.Add("BIRTH_CITY", null);
                parameters.Add("BIRTH_CITY_SUBENTITY", null);
                parameters.Add("BIRTH_COUNTRY_CODE", null);
                parameters.Add("BIRTH_FORMER_COUNTRY_NAME", null);
            }

            // The insert joins the caller's transaction, so a failure in any later child insert
            // can still roll this row back.
            await connect.ExecuteAsync(sql, parameters, trn);
            var id = parameters.Get<long>("ID");
            // The generated key is written back onto the model so the caller can see it.
            accountRep.Id = id;

            // Exactly one holder record is written, chosen by IsJur. An individual holder gets
            // null for the extra argument.
            if (accountRep.IsJur)
                await AddOrganisationRepDataAsync(accountRep.Organisation, id, connect, trn);
            else
                await AddIndividualRepDataAsync(accountRep.Individual, id, null, connect, trn);

            if (accountRep.ControllingPerson != null && accountRep.ControllingPerson.Count > 0)
            {
                foreach (var person in accountRep.ControllingPerson)
                {
                    // The flag is set before the deleted check, so skipped persons are also marked
                    // on the model.
                    person.IsFrom701 = true;
                    //We can skip it if it's deleted because it's newly created
                    if (person.Action == RecordAction.Deleted)
                        continue;
                    await AddCtrlgPersonRepDataAsync(person, id, connect, trn);
                }
            }

            // A null or empty payment list simply adds nothing.
            if (accountRep.Payment != null && accountRep.Payment.Count > 0)
            {
                foreach (var payment in accountRep.Payment)
                {
                    //We can skip it if it's deleted because it's newly created
                    if (payment.Action == RecordAction.Deleted)
                        continue;
                    await AddPaymentRepDataAsync(payment, id, connect, trn);
                }
            }
        }
    }
}
