/*
 * Saves edits to CRS account reports through Dapper SQL. UpdateAccountAsync rewrites one account
 * row and then, inside a single transaction, deletes the stored child rows of the holder type not
 * in use and passes the other holder type to its update helper. It then applies each controlling
 * person's and payment's add, edit or delete action. The two group-editing methods build one
 * UPDATE whose SET list holds only the values supplied, limited to accounts whose reporting
 * institution belongs to the given report and, in one of them, to chosen ids. CopyAccountAsync
 * loads an account, gives it a fresh document reference and saves it as new, while
 * AddReportingFIInfoDataAsync writes child rows linked to a reporting institution rather than to
 * an account.
 */
using Ardalis.Result;
using ComponentsCommon.Interfaces;
using ComponentsCommon.Models;
using CrsWeb.Models.Doc;
using Dapper;
using Microsoft.Extensions.Caching.Memory;
using System.Data;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
        /// <summary>
        /// Оновлює дані про рахунок
        /// </summary>
        /// <param name="accountRep"></param>
        /// <returns></returns>
        public async Task<Result> UpdateAccountAsync(CrsAccountReportDataModel accountRep)
        {
            using IDbConnection connect = await _db.ConnectAsync();
            // Every statement below, including those run by the delete, add and update helpers,
            // gets this transaction, so the row update and all child-row changes commit or roll
            // back together.
            using var trn = connect.BeginTransaction();
            try
            {
                // Each column is bound to the Dapper parameter of the same name added to param
                // below, so every name used here must be added, including the birth fields that
                // are set to null for legal entities.
                string commandName = @$"UPDATE CRS_ACCOUNT_REPORTS SET
                                    DOC_TYPE_INDIC = {_db.Param("DOC_TYPE_INDIC")},
                                    DOC_REF_ID = {_db.Param("DOC_REF_ID")},
                                    CORR_MESSAGE_REF_ID = {_db.Param("CORR_MESSAGE_REF_ID")},
                                    CORR_DOC_REF_ID = {_db.Param("CORR_DOC_REF_ID")},
                                    ISJUR = {_db.Param("ISJUR")},
                                    ACCOUNT_HOLDER_TYPE = {_db.Param("ACCOUNT_HOLDER_TYPE")},
                                    ACCOUNT_NUMBER = {_db.Param("ACCOUNT_NUMBER")},
                                    ACCOUNT_NUMBER_TYPE = {_db.Param("ACCOUNT_NUMBER_TYPE")},
                                    UNDOCUMENTED_ACCOUNT = {_db.Param("UNDOCUMENTED_ACCOUNT")},
                                    CLOSED_ACCOUNT = {_db.Param("CLOSED_ACCOUNT")},
                                    DORMANT_ACCOUNT = {_db.Param("DORMANT_ACCOUNT")},
                                    ACCOUNT_BALANCE = {_db.Param("ACCOUNT_BALANCE")},
                                    ACCOUNT_BALANCE_CURR_CODE = {_db.Param("ACCOUNT_BALANCE_CURR_CODE")},
                                    BIRTH_DATE = {_db.Param("BIRTH_DATE")},
                                    BIRTH_CITY = {_db.Param("BIRTH_CITY")},
                                    BIRTH_CITY_SUBENTITY = {_db.Param("BIRTH_CITY_SUBENTITY")},
                                    BIRTH_COUNTRY_CODE = {_db.Param("BIRTH_COUNTRY_CODE")},
                                    BIRTH_FORMER_COUNTRY_NAME = {_db.Param("BIRTH_FORMER_COUNTRY_NAME")},
                                    REPORTING_FI_ID = {_db.Param("REPORTING_FI_ID")}
                                WHERE ID = {_db.Param("ID")}";
                DynamicParameters param = new();
                // ID selects the row, and every other listed column is overwritten, so a property
                // left null in the model clears its column.
                param.Add("ID", accountRep.Id);
                // Nullable enums are stored by their ToString name, and a null value stays null.
                param.Add("DOC_TYPE_INDIC", accountRep.DocSpec.DocTypeIndic?.ToString());
                param.Add("DOC_REF_ID", accountRep.DocSpec.DocRefId);
                param.Add("CORR_MESSAGE_REF_ID", accountRep.DocSpec.CorrMessageRefId);
                param.Add("CORR_DOC_REF_ID", accountRep.DocSpec.CorrDocRefId);
                // The legal-entity flag is stored as 1 or 0.
                param.Add("ISJUR", accountRep.IsJur ? 1 : 0);
                param.Add("ACCOUNT_HOLDER_TYPE", accountRep.AcctHolderType?.ToString());
                param.Add("ACCOUNT_NUMBER", accountRep.AccountNumber.Value);
                param.Add("ACCOUNT_NUMBER_TYPE", accountRep.AccountNumber.AcctNumberTypeValue.HasValue ? accountRep.AccountNumber.AcctNumberTypeValue.ToString() : null);
                // The Specified flags follow the XmlSerializer convention: when a flag is not
                // specified the column is stored as null rather than 0, so "unset" and "false"
                // stay distinct.
                if(accountRep.AccountNumber.UndocumentedAccountSpecified)
                    param.Add("UNDOCUMENTED_ACCOUNT", accountRep.AccountNumber.UndocumentedAccount ? 1 : 0);
                else
                    param.Add("UNDOCUMENTED_ACCOUNT", null);
                if (accountRep.AccountNumber.ClosedAccountSpecified)
                    param.Add("CLOSED_ACCOUNT", accountRep.AccountNumber.ClosedAccount ? 1 : 0);
                else
                    param.Add("CLOSED_ACCOUNT", null);
                if (accountRep.AccountNumber.DormantAccountSpecified)
                    param.Add("DORMANT_ACCOUNT", accountRep.AccountNumber.DormantAccount ? 1 : 0);
                else
                    param.Add("DORMANT_ACCOUNT", null);
                param.Add("ACCOUNT_BALANCE", accountRep.AccountBalance.Value);
                // The currency code is stored as the enum name, or null when absent.
                param.Add("ACCOUNT_BALANCE_CURR_CODE", accountRep.AccountBalance.CurrCodeValue.HasValue ? accountRep.AccountBalance.CurrCodeValue.Value.ToString() : null);
                param.Add("REPORTING_FI_ID", accountRep.ReportingFiId);
                //inducidual
                if (!accountRep.IsJur && accountRep.Individual.BirthInfo != null)
                {
                    // Birth data is written only for an individual holder with BirthInfo present.
                    // Otherwise the else branch nulls all five birth columns.
                    param.Add("BIRTH_DATE", accountRep.Individual.BirthInfo.BirthDateSpecified ? accountRep.Individual.BirthInfo.BirthDate : null);
                    param.Add("BIRTH_CITY", accountRep.Individual.BirthInfo.City);
                    param.Add("BIRTH_CITY_SUBENTITY", accountRep.Individual.BirthInfo.CitySubentity);
                    if(accountRep.Individual.BirthInfo.CountryInfo != null)
                    {
                        // A country code takes precedence. When it is present the former country
                        // name is cleared, and the name is kept only when no code is set. For
                        // example, a code together with a name "X" stores the code and null for
                        // the name.
                        if (accountRep.Individual.BirthInfo.CountryInfo.CountryCode.HasValue)
                        {
                            param.Add("BIRTH_COUNTRY_CODE", accountRep.Individual.BirthInfo.CountryInfo.CountryCode.ToString());
                            param.Add("BIRTH_FORMER_COUNTRY_NAME", null);
                        }
                        else if(!string.IsNullOrEmpty(accountRep.Individual.BirthInfo.CountryInfo.FormerCountryName))
                        {
                            param.Add("BIRTH_COUNTRY_CODE", null);
                            param.Add("BIRTH_FORMER_COUNTRY_NAME", accountRep.Individual.BirthInfo.CountryInfo.FormerCountryName);
                        }
                        else
                        {
                            param.Add("BIRTH_COUNTRY_CODE", null);
                            param.Add("BIRTH_FORMER_COUNTRY_NAME", null);
                        }
                    }
                    else
                    {
                        // With no country info, both country columns are cleared.
                        param.Add("BIRTH_COUNTRY_CODE", null);
                        param.Add("BIRTH_FORMER_COUNTRY_NAME", null);
                    }                         
                }
                else
                {
                    param.Add("BIRTH_DATE", null);
                    param.Add("BIRTH_CITY", null);
                    param.Add("BIRTH_CITY_SUBENTITY", null);
                    param.Add("BIRTH_COUNTRY_CODE", null);
                    param.Add("BIRTH_FORMER_COUNTRY_NAME", null);
                }
                               
                // The account row is updated before any child rows are touched, all within trn.
                await connect.ExecuteAsync(commandName, param, trn);

                // For a legal entity, the individual-holder child rows that already exist (Id not
                // 0) are deleted and the organisation data is then updated. The else branch does
                // the mirror image for an individual holder.
                if (accountRep.IsJur)
                {
                    if (accountRep.Individual.Name != null)
                    {
                        foreach (var item in accountRep.Individual.Name)
                        {
                            // An Id of 0 marks an item with no stored row, so there is nothing to
                            // delete.
                            if (item.Id != 0)
                            {
                                await DeleteNamesRepDataAsync(item.Id, connect, trn);
                            }
                        }
                    }

                    // && binds tighter than ||, so the country rows are removed when the list is
                    // non-empty or when the changed flag is true. The DELETE removes every country
                    // row of the account.
                    if (accountRep.Individual.ResCountryCode != null && accountRep.Individual.ResCountryCode.Count > 0 || 
                        accountRep.Individual.ResCountryCodeChanged.HasValue && accountRep.Individual.ResCountryCodeChanged.Value)
                    {
                        await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_COUNTRIES WHERE ACCOUNT_REPORTS_ID = {_db.Param("Id")}", new
                        {
                            Id = accountRep.Id
                        }, trn);
                    }

                    foreach (var item in accountRep.Individual.Tin)
                    {
                        if (item.Id != 0)
                        {
                            await DeleteTinRepDataAsync(item.Id, connect, trn);
                        }
                    }
                    // Addresses are deleted the same way, only for items that have a stored row.
                    foreach (var rep in accountRep.Individual.Address)
                    {
                        if (rep.Id != 0)
                        {
                            await DeleteAddressRepDataAsync(rep.Id, connect, trn);
                        }
                    }
                    // Organisation data is written after the individual rows are gone, in the same
                    // transaction.
                    await UpdateOrganisationRepDataAsync(accountRep.Organisation, accountRep.Id, connect, trn);
                }
                else
                {
                    foreach (var item in accountRep.Organisation.Name)
                    {
                        if (item.Id != 0)
                        {
                            await DeleteNamesRepDataAsync(item.Id, connect, trn);
                        }
                    }

                    if (accountRep.Organisation.ResCountryCode != null && accountRep.Organisation.ResCountryCode.Count > 0 ||
                        accountRep.Organisation.ResCountryCodeChanged.HasValue && accountRep.Organisation.ResCountryCodeChanged.Value)
                    {
                        await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_COUNTRIES WHERE ACCOUNT_REPORTS_ID = {_db.Param("Id")}", new
                        {
                            Id = accountRep.Id
                        }, trn);
                    }

                    // For an individual holder, the organisation's stored identification numbers
                    // go through the same TIN delete helper.
                    foreach (var item in accountRep.Organisation.In)
                    {
                        if (item.Id != 0)
                        {
                            await DeleteTinRepDataAsync(item.Id, connect, trn);
                        }
                    }
                    foreach (var rep in accountRep.Organisation.Address)
                    {
                        if (rep.Id != 0)
                        {
                            await DeleteAddressRepDataAsync(rep.Id, connect, trn);
                        }
                    }
                    // The individual data is written last, after the organisation rows are
                    // removed, with the same account id and transaction.
                    await UpdateIndividualRepDataAsync(accountRep.Individual, accountRep.Id, null, connect, trn);
                }

                // Each controlling person carries its own action. An item whose action matches
                // none of the three cases is left unchanged.
                if (accountRep.ControllingPerson != null)
                {
                    foreach (var item in accountRep.ControllingPerson)
                    {
                        switch (item.Action)
                        {
                            case RecordAction.Added:
                                await AddCtrlgPersonRepDataAsync(item, accountRep.Id, connect, trn);
                                break;
                            case RecordAction.Edited:
                                await UpdateCtrlgPersonRepDataAsync(item, accountRep.Id, connect, trn);
                                break;
                            case RecordAction.Deleted:
                                // A deleted item with Id 0 was never stored, so it is skipped
                                // rather than sent to the delete helper.
                                if (item.Id != 0)
                                {
                                    await DeleteCtrlgPersonRepDataAsync(item.Id, connect, trn);
                                }
                                break;
                        }
                    }
                }

                // Payments follow the same per-item action rules as controlling persons.
                if (accountRep.Payment != null)
                {
                    foreach (var item in accountRep.Payment)
                    {
                        switch (item.Action)
                        {
                            case RecordAction.Added:
                                await AddPaymentRepDataAsync(item, accountRep.Id, connect, trn);
                                break;
                            case RecordAction.Edited:
                                await UpdatePaymentRepDataAsync(item, accountRep.Id, connect, trn);
                                break;
                            case RecordAction.Deleted:
                                if (item.Id != 0)
                                {
                                    await DeletePaymentRepDataAsync(item.Id, connect, trn);
                                }
                                break;
                        }
                    }
                }
                // Commit is reached only if every statement succeeded. Any exception jumps to the
                // catch, which rolls the whole edit back.
                trn.Commit();
                return Result.Success();
            }
            catch (Exception ex)
            {
                // The exception is not rethrown: it is logged with the account id and the caller
                // receives an error Result instead.
                trn.Rollback();
                _logger.LogError(ex, "Помилка оновлення в БД даних рахунок CRS id = {id}", accountRep.Id);
                return Result.Error("Сталася помилка при оновленні даних про рахунок CRS у БД.");
            }
        }

        /// <summary>
        /// Оновлення даних в декількох виділених звітах одночасно
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="reportId"></param>
        /// <param name="groupAccountDocTypeIndic"></param>
        /// <param name="groupAccountNumberType"></param>
        /// <returns></returns>
        public async Task<Result> SelectedGroupEditingAccounts(IEnumerable<long> ids, long reportId, string groupAccountDocTypeIndic, string groupAccountNumberType)
        {
            // Returns success without opening a connection when there is nothing to set or no ids
            // are selected. The trailing-comma removal below needs at least one SET clause.
            if ((string.IsNullOrWhiteSpace(groupAccountDocTypeIndic) && string.IsNullOrWhiteSpace(groupAccountNumberType))
                || !ids.Any())
            {
                return Result.Success();
            }
            using IDbConnection connect = await _db.ConnectAsync();
            try
            {
                StringBuilder commandName = new();
                commandName.AppendLine("UPDATE CRS_ACCOUNT_REPORTS SET");
                DynamicParameters param = new();
                param.Add("reportId", reportId);
                // ids is added as the whole collection and used by the id filter at the end of the
                // statement.
                param.Add("ids", ids);
                // Each supplied value appends one SET clause ending in a comma. A whitespace-only
                // value counts as not supplied and leaves its column unchanged.
                if (!string.IsNullOrWhiteSpace(groupAccountDocTypeIndic))
                {
                    commandName.AppendLine($"DOC_TYPE_INDIC = {_db.Param("groupAccountDocTypeIndic")},");
                    param.Add("groupAccountDocTypeIndic", groupAccountDocTypeIndic);
                }
                if (!string.IsNullOrWhiteSpace(groupAccountNumberType))
                {
                    commandName.AppendLine($"ACCOUNT_NUMBER_TYPE = {_db.Param("groupAccountNumberType")},");
                    param.Add("groupAccountNumberType", groupAccountNumberType);
                }
                // Removes the comma after the last SET clause. For example, with both values given
                // the text ends "DOC_TYPE_INDIC = …,\nACCOUNT_NUMBER_TYPE = …,\n" and only the
                // second comma is removed. The early return guarantees a comma exists, because
                // LastIndexOf would otherwise return -1 and Remove would throw.
                commandName.Remove(commandName.ToString().LastIndexOf(','), 1);
                // Only accounts whose reporting institution row belongs to reportId are changed,
                // and of those only the selected ids. Ids belonging to another report are left
                // untouched.
                commandName.AppendLine($@"
WHERE EXISTS (
	SELECT * FROM CRS_REPORTING_FI
	WHERE CRS_REPORTING_FI.ID = CRS_ACCOUNT_REPORTS.REPORTING_FI_ID
	AND CRS_REPORTING_FI.REPORT_ID = {_db.Param("reportId")})
AND CRS_ACCOUNT_REPORTS.ID {_db.InParam("ids")}
");
                var command = commandName.ToString();
                // A single statement is run, with no explicit transaction.
                await connect.ExecuteAsync(command, param);
                return Result.Success();

            }
            catch (Exception ex)
            {
                // Failures are logged and returned as an error Result without rethrowing.
                _logger.LogError(ex, "Помилка оновлення в БД даних рахунок CRS");
                return Result.Error("Помилка оновлення в БД даних про рахунок CRS");
            }
        }

        /// <summary>
        /// Оновлення даних у всіх звітах певного типу
        /// </summary>
        /// <param name="reportId"></param>
        /// <param name="groupAccountDocTypeIndic"></param>
        /// <param name="groupAccountNumberType"></param>
        /// <returns></returns>
        public async Task<Result> GroupEditingAccounts(long reportId, string groupAccountDocTypeIndic, string groupAccountNumberType)
        {
            // Unlike the selected-accounts version there is no id filter, so every account of the
            // report is updated. Returns early when no value is supplied.
            if (string.IsNullOrWhiteSpace(groupAccountDocTypeIndic) && string.IsNullOrWhiteSpace(groupAccountNumberType))
            {
                return Result.Success();
            }
            using IDbConnection connect = await _db.ConnectAsync();
            try
            {
                StringBuilder commandName = new();
                commandName.AppendLine("UPDATE CRS_ACCOUNT_REPORTS SET");
                DynamicParameters param = new();
                param.Add("reportId", reportId);
                if (!string.IsNullOrWhiteSpace(groupAccountDocTypeIndic))
                {
                    commandName.AppendLine($"DOC_TYPE_INDIC = {_db.Param("groupAccountDocTypeIndic")},");
                    param.Add("groupAccountDocTypeIndic", groupAccountDocTypeIndic);
                }
                if (!string.IsNullOrWhiteSpace(groupAccountNumberType))
                {
                    commandName.AppendLine($"ACCOUNT_NUMBER_TYPE = {_db.Param("groupAccountNumberType")},");
                    param.Add("groupAccountNumberType", groupAccountNumberType);
                }
                // This is the same trailing-comma removal as in SelectedGroupEditingAccounts, and
                // the guard above ensures a comma exists.
                commandName.Remove(commandName.ToString().LastIndexOf(','), 1);
                // The EXISTS test limits the update to accounts whose reporting institution
                // belongs to reportId.
                commandName.AppendLine($@"
WHERE EXISTS (
	SELECT * FROM CRS_REPORTING_FI
	WHERE CRS_REPORTING_FI.ID = CRS_ACCOUNT_REPORTS.REPORTING_FI_ID
	AND CRS_REPORTING_FI.REPORT_ID = {_db.Param("reportId")})
");
                var command = commandName.ToString();
                await connect.ExecuteAsync(command, param);
                return Result.Success();

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка оновлення в БД даних рахунок CRS");
                return Result.Error("Помилка оновлення в БД даних про рахунок CRS");
            }
        }

        /// <summary>
        /// Копіює рахунок
        /// </summary>
        /// <param name="accountId"></param>
        /// <returns></returns>
        public async Task<Result> CopyAccountAsync(long accountId)
        {
            // The sending company identifier is read first because it is embedded in the new
            // document reference.
            string sendingCompanyIN = await GetSendingCompanyInByAccountIdAsync(accountId);

            // The copy starts from the stored data of the source account, including its reporting
            // institution id.
            var data = await GetAccountReportRepDataAsync(accountId);
            // A new DocRefId keeps the copy from reusing the source reference. For example,
            // identifier 123 gives "UA-123-" followed by an upper-case GUID such as
            // "3F2504E0-4F89-11D3-9A0C-0305E82C3301".
            data.DocSpec.DocRefId = "UA-" + sendingCompanyIN + "-" + Guid.NewGuid().ToString().ToUpper();

            // The copy is saved through the normal add path as a one-element collection under the
            // same reporting institution, and its Result is returned unchanged.
            Result result = await AddAccountsAsync([data], data.ReportingFiId);
            return result;
        }

        #region Розрахові данні

        #region Reporting FI calc data insert
        /// <summary>
        /// Додавання даних про фінансову організацію
        /// </summary>
        /// <param name="org"></param>
        /// <param name="repFiId"></param>
        /// <param name="connect"></param>
        /// <param name="trn"></param>
        /// <returns></returns>
        private async Task AddReportingFIInfoDataAsync(OrganisationExtension org, long? repFiId, IDbConnection connect, IDbTransaction trn)
        {
            // Each collection is skipped when null or empty. Every row written here is linked to
            // repFiId with ACCOUNT_REPORTS_ID left null, so it belongs to the institution rather
            // than to an account.
            if (org.ResCountryCode != null && org.ResCountryCode.Count > 0)
            {
                foreach (var rescode in org.ResCountryCode)
                {
                    // repFiId is passed by name in its own position, followed by the remaining
                    // null arguments.
                    await AddCountryRepDataAsync(rescode.ToString(), repFiId: repFiId, null, null, connect, trn);
                }
            }
            if (org.In != null && org.In.Count > 0)
            {
                foreach (var inType in org.In)
                {
                    // IssuedBy is stored as its enum name, or null when absent.
                    await AddTinRepDataAsync(inType.Value, inType.IssuedBy.HasValue ? inType.IssuedBy.Value.ToString() : null, inType.INType, inType.IsVerified, 
                        repFiId, null, null, connect, trn);
                }
            }
            if (org.Name != null && org.Name.Count > 0)
            {
                // The insert text is built once and reused for every name.
                string commandName = @$"INSERT INTO CRS_ACCOUNT_NAMES
                (NAME, NAME_TYPE, REPORTING_FI_ID, ACCOUNT_REPORTS_ID)
                VALUES({_db.Param("Name")}, {_db.Param("NameType")}, {_db.Param("RepFiId")}, {_db.Param("AccRepId")})";
                foreach (var name in org.Name)
                {
                    // AccRepId is cast to long? because an anonymous type property cannot be
                    // initialised with an untyped null. The stored ACCOUNT_REPORTS_ID is null.
                    await connect.ExecuteAsync(commandName, new
                    {
                        Name = name.Value,
                        NameType = name.NameType.HasValue ? name.NameType.Value.ToString() : null,
                        RepFiId = repFiId,
                        AccRepId = (long?)null
                    }, trn);
                }
            }
            // Addresses are added last, one call per address, in the same transaction as the other
            // rows.
            if (org.Address != null && org.Address.Count > 0)
            {
                foreach (var address in org.Address)
                {
                    await AddAddressRepDataAsync(address, repFiId, null, null, connect, trn);
                }
            }
        }
        #endregion
        #endregion

    }
}
