/*
 * Persists the individual-level parts of a CRS report (residence countries, TINs, names and
 * addresses) and controlling persons, using a connection and transaction supplied by the caller.
 * AddIndividualRepDataAsync inserts the child collections of a new individual, while
 * UpdateIndividualRepDataAsync sends each child item to an add, update or delete helper according
 * to its RecordAction. Child rows belong either to an account report (accRepId) or to a
 * controlling person (ctrlPerson). UpdateCtrlgPersonRepDataAsync rewrites the CRS_CTRL_PERSON row
 * and then updates the individual with the person's Id as owner. Every statement runs on trn, so
 * the caller decides whether the whole set commits or rolls back.
 */
using Ardalis.Result;
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using CrsWeb.Services.CRS;
using Dapper;
using Microsoft.AspNetCore.Identity;
using Microsoft.VisualBasic.FileIO;
using Newtonsoft.Json;
using StackExchange.Redis;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Xml.Serialization;
using static CrsWeb.Models.Doc.Person;
using static System.Runtime.InteropServices.JavaScript.JSType;
using Person = CrsWeb.Models.Doc.Person;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
        #region Db stuff for the report types
       
        /// <summary>
        /// Inserts the child rows of a newly added individual, passing the owner ids through
        /// unchanged to each helper. Null or empty collections are skipped. Residence countries are
        /// inserted as they are. TINs, names and addresses marked Deleted are left out, so an item
        /// removed before its first save is never written.
        /// </summary>
        private async Task AddIndividualRepDataAsync(CrsWeb.Models.Doc.Person individual, long? accRepId, long? ctrlPerson,
                                            System.Data.IDbConnection connect, System.Data.IDbTransaction trn)
        {
            //add ResCountryCode
            if (individual.ResCountryCode != null && individual.ResCountryCode.Count > 0)
                foreach (CrsCountryCode item in individual.ResCountryCode)
                {
                    // The country code enum is passed as its name text via ToString.
                    await AddCountryRepDataAsync(item.ToString(), null, accRepId, ctrlPerson, connect, trn);
                }

            //add Tin 
            if (individual.Tin != null && individual.Tin.Count > 0)
                foreach (var item in individual.Tin)
                {
                    // IssuedBy is optional; the ?. operator turns a missing issuer into a null
                    // argument instead of throwing.
                    if (item.Action != RecordAction.Deleted)
                        await AddTinRepDataAsync(item.Value, item.IssuedBy?.ToString(), null, item.IsVerified, null, accRepId, ctrlPerson, connect, trn);
                }
            //add Name
            if (individual.Name != null && individual.Name.Count > 0)
                foreach (var item in individual.Name)
                {
                    if (item.Action != RecordAction.Deleted)
                        await AddNamesRepDataAsync(item, null, accRepId, ctrlPerson, connect, trn);
                }
            //add Address
            if (individual.Address != null && individual.Address.Count > 0)
                foreach (var item in individual.Address)
                {
                    if (item.Action != RecordAction.Deleted)
                        await AddAddressRepDataAsync(item, null, accRepId, ctrlPerson, connect, trn);
                }
        }
        /// <summary>
        /// Applies edits to an individual that is already stored. Residence countries have no
        /// per-item action, so when ResCountryCodeChanged is true the whole set is deleted and
        /// reinserted. TINs, names and addresses are handled item by item according to their
        /// RecordAction. Any other action value falls to the default case and produces no SQL.
        /// </summary>
        private async Task UpdateIndividualRepDataAsync(CrsWeb.Models.Doc.Person individual, long? accRepId, long? ctrlPerson,
                                              System.Data.IDbConnection connect, System.Data.IDbTransaction trn)
        {
            ////update ResCountryCode
            if (individual.ResCountryCodeChanged.HasValue && individual.ResCountryCodeChanged.Value)
            {
                // accRepId takes precedence: when both ids are given, only the countries of the
                // account report are cleared. When neither is set, nothing is deleted before the
                // inserts below.
                if (accRepId.HasValue)
                {
                    await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_COUNTRIES WHERE ACCOUNT_REPORTS_ID = {_db.Param("accRepId")}", new { accRepId = accRepId }, trn);
                }
                else if (ctrlPerson.HasValue)
                {
                    await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_COUNTRIES WHERE CTRL_PERSON_ID= {_db.Param("ctrlPerson")}", new { ctrlPerson = ctrlPerson }, trn);
                }

                // This runs whenever the flag is true. A flagged null or empty list therefore
                // leaves no stored countries for this owner once the delete above has run.
                if (individual.ResCountryCode != null)
                    foreach (var item in individual.ResCountryCode)
                    {
                        await AddCountryRepDataAsync(item.ToString(), null, accRepId, ctrlPerson, connect, trn);
                    }
            }

            //update Tin 
            if (individual.Tin != null)
                foreach (var item in individual.Tin)
                {
                    switch (item.Action)
                    {
                        case RecordAction.Added:
                            // A new TIN is inserted under the same owner ids and with the same
                            // arguments as in AddIndividualRepDataAsync.
                            await AddTinRepDataAsync(item.Value, item.IssuedBy?.ToString(), null, item.IsVerified, null, accRepId, ctrlPerson, connect, trn);
                            break;
                        case RecordAction.Edited:
                            // The row is matched by the item's own Id, so no owner ids are passed.
                            await UpdateTinRepDataAsync(item, connect, trn);
                            break;
                        case RecordAction.Deleted:
                            // An Id of 0 is treated as not stored and skipped, so an item that is
                            // added and removed in the same edit issues no DELETE.
                            if (item.Id != 0)
                                await DeleteTinRepDataAsync(item.Id, connect, trn);
                            break;
                        default:
                            break;
                    }
                }
            if (individual.Name != null)
                foreach (var item in individual.Name)
                {
                    switch (item.Action)
                    {
                        case RecordAction.Added:
                            await AddNamesRepDataAsync(item, null, accRepId, ctrlPerson, connect, trn);
                            break;
                        case RecordAction.Edited:
                            // Unlike TINs and addresses, edited names get the owner ids, which are
                            // written back into ACCOUNT_REPORTS_ID and CTRL_PERSON_ID. The null
                            // passed here sets REPORTING_FI_ID to NULL.
                            await UpdateNamesRepDataAsync(item, null, accRepId, ctrlPerson, connect, trn);
                            break;
                        case RecordAction.Deleted:
                            if (item.Id != 0)
                                await DeleteNamesRepDataAsync(item.Id, connect, trn);
                            break;
                        default:
                            break;
                    }
                }
            //Address
            if (individual.Address != null)
                foreach (var item in individual.Address)
                {
                    switch (item.Action)
                    {
                        case RecordAction.Added:
                            await AddAddressRepDataAsync(item, null, accRepId, ctrlPerson, connect, trn);
                            break;
                        case RecordAction.Edited:
                            // As with TINs, the address row is located by the item's Id alone.
                            await UpdateAddressRepDataAsync(item, connect, trn);
                            break;
                        case RecordAction.Deleted:
                            // The same Id 0 rule as for TINs: items that were never saved issue no
                            // DELETE.
                            if (item.Id != 0)
                                await DeleteAddressRepDataAsync(item.Id, connect, trn);
                            break;
                        default:
                            break;
                    }
                }
        }
        //Names
        private async Task UpdateNamesRepDataAsync(CrsWeb.Models.Doc.Name name, long? repFiId, long? accRepId, long? ctrlPerson,
                                          System.Data.IDbConnection connect, System.Data.IDbTransaction trn)
        {
            // Updates one stored name by its Id, then replaces its title, middle-name, generation
            // and suffix rows. The command variable is reused for each of those inserts.
            string command = "";
            DynamicParameters param = new();

            command = $@"UPDATE CRS_ACCOUNT_NAMES SET
                                        NAME_TYPE = {_db.Param("NAME_TYPE")},
                                        PRECEDING_TITLE = {_db.Param("PRECEDING_TITLE")},
                                        NAME_PREFIX = {_db.Param("NAME_PREFIX")},
                                        NAME_PREFIX_TYPE = {_db.Param("NAME_PREFIX_TYPE")},
                                        FIRST_NAME = {_db.Param("FIRST_NAME")},
                                        FIRST_NAME_TYPE = {_db.Param("FIRST_NAME_TYPE")},
                                        LAST_NAME = {_db.Param("LAST_NAME")},
                                        LAST_NAME_TYPE = {_db.Param("LAST_NAME_TYPE")},
                                        GENERAL_SUFFIX = {_db.Param("GENERAL_SUFFIX")},
                                        REPORTING_FI_ID = {_db.Param("REPORTING_FI_ID")},
                                        ACCOUNT_REPORTS_ID = {_db.Param("ACCOUNT_REPORTS_ID")},
                                        CTRL_PERSON_ID = {_db.Param("CTRL_PERSON_ID")}
                                    WHERE ID = {_db.Param("ID")}";
            // Each placeholder in the SET list gets a matching named parameter below. Each name
            // part supplies its value and its xnlNameType as a pair.
            param.Add("ID", name.Id, DbType.Int64);
            param.Add("NAME_TYPE", name.NameType.HasValue ? name.NameType.ToString() : null, DbType.String);
            param.Add("PRECEDING_TITLE", name.PrecedingTitle, DbType.String);
            // A missing prefix object sets both the value column and the type column to NULL, so a
            // type is never stored without its value. First and last names follow the same rule.
            if (name.NamePrefix != null)
            {
                param.Add("NAME_PREFIX", name.NamePrefix.Value, DbType.String);
                param.Add("NAME_PREFIX_TYPE", name.NamePrefix.xnlNameType, DbType.String);
            }
            else
            {
                param.Add("NAME_PREFIX", null, DbType.String);
                param.Add("NAME_PREFIX_TYPE", null, DbType.String);
            }
            if (name.FirstName != null)
            {
                param.Add("FIRST_NAME", name.FirstName.Value, DbType.String);
                param.Add("FIRST_NAME_TYPE", name.FirstName.xnlNameType, DbType.String);
            }
            else
            {
                param.Add("FIRST_NAME", null, DbType.String);
                param.Add("FIRST_NAME_TYPE", null, DbType.String);
            }
            if (name.LastName != null)
            {
                param.Add("LAST_NAME", name.LastName.Value, DbType.String);
                param.Add("LAST_NAME_TYPE", name.LastName.xnlNameType, DbType.String);
            }
            else
            {
                param.Add("LAST_NAME", null, DbType.String);
                param.Add("LAST_NAME_TYPE", null, DbType.String);
            }
            param.Add("GENERAL_SUFFIX", name.GeneralSuffix, DbType.String);
            // The owner ids are added without a DbType; a null id writes NULL into its column.
            param.Add("REPORTING_FI_ID", repFiId);
            param.Add("ACCOUNT_REPORTS_ID", accRepId);
            param.Add("CTRL_PERSON_ID", ctrlPerson);
            await connect.ExecuteAsync(command, param, trn);

            // Each dependent table is cleared by ACCOUNT_NAMES_ID before it is refilled, so the
            // stored rows end up matching the model list. For example, a name whose model holds
            // two titles while three are stored ends with exactly those two, and a null or empty
            // list leaves none.
            await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_NAME_TITLES WHERE ACCOUNT_NAMES_ID = {_db.Param("Id")}", new { Id = name.Id }, trn);
            if (name.Title != null && name.Title.Count > 0)
            {
                // One command text serves every title, with one INSERT per item; only the
                // anonymous parameter object changes between calls.
                command = $"""
                          INSERT INTO CRS_ACCOUNT_NAME_TITLES 
                                          (TITLE, ACCOUNT_NAMES_ID) 
                                         VALUES({_db.Param("Title")}, {_db.Param("NameId")})
                          """;
                foreach (var item in name.Title)
                    await connect.ExecuteAsync(command, new { Title = item, NameId = name.Id }, trn);
            }

            await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_NAME_MIDDLE WHERE ACCOUNT_NAMES_ID = {_db.Param("Id")}", new { Id = name.Id }, trn);
            if (name.MiddleName != null && name.MiddleName.Count > 0)
            {
                // Each middle name row keeps its own type, taken from item.xnlNameType.
                command = $"""
                          INSERT INTO CRS_ACCOUNT_NAME_MIDDLE 
                                          (MIDDLE_NAME, MIDDLE_NAME_TYPE, ACCOUNT_NAMES_ID) 
                                         VALUES({_db.Param("Name")}, {_db.Param("Type")}, {_db.Param("NameId")})
                          """;
                foreach (var item in name.MiddleName)
                    await connect.ExecuteAsync(command, new { Name = item.Value, Type = item.xnlNameType, NameId = name.Id }, trn);
            }

            await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_NAME_GEN WHERE ACCOUNT_NAMES_ID = {_db.Param("Id")}", new { Id = name.Id }, trn);
            if (name.GenerationIdentifier != null && name.GenerationIdentifier.Count > 0)
            {
                // Generation identifiers follow the same delete-then-insert pattern as titles.
                command = $"""
                          INSERT INTO CRS_ACCOUNT_NAME_GEN 
                                          (GENERATION, ACCOUNT_NAMES_ID) 
                                         VALUES({_db.Param("Generation")}, {_db.Param("NameId")})
                          """;
                foreach (var item in name.GenerationIdentifier)
                    await connect.ExecuteAsync(command, new { Generation = item, NameId = name.Id }, trn);
            }

            await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_NAME_SUFFIX WHERE ACCOUNT_NAMES_ID = {_db.Param("Id")}", new { Id = name.Id }, trn);
            if (name.Suffix != null && name.Suffix.Count > 0)
            {
                // Suffix values are handled the same way; this list is separate from the single
                // GENERAL_SUFFIX column set above.
                command = $"""
                          INSERT INTO CRS_ACCOUNT_NAME_SUFFIX 
                                          (SUFFIX, ACCOUNT_NAMES_ID) 
                                         VALUES({_db.Param("Suffix")}, {_db.Param("NameId")})
                          """;
                foreach (var item in name.Suffix)
                    await connect.ExecuteAsync(command, new { Suffix = item, NameId = name.Id }, trn);
            }
        }
        /// <summary>
        /// Removes only the CRS_ACCOUNT_NAMES row by id; its title, middle, generation and suffix
        /// rows are not touched here.
        /// </summary>
        private async Task DeleteNamesRepDataAsync(long id, System.Data.IDbConnection connect, System.Data.IDbTransaction trn)
        {
            await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_NAMES WHERE ID = {_db.Param("id")}", new { id = id }, trn);
        }

        //controlling persons
        private async Task UpdateCtrlgPersonRepDataAsync(CrsWeb.Models.Doc.ControllingPerson person, long? accRepId,
                                               System.Data.IDbConnection connect, System.Data.IDbTransaction trn)
        {
            //update controlling person
            string command = $@"UPDATE CRS_CTRL_PERSON SET
                                    CTRL_PERSON_TYPE = {_db.Param("CTRL_PERSON_TYPE")},
                                    BIRTH_DATE = {_db.Param("BIRTH_DATE")},
                                    BIRTH_CITY = {_db.Param("BIRTH_CITY")},
                                    BIRTH_CITY_SUBENTITY = {_db.Param("BIRTH_CITY_SUBENTITY")},
                                    BIRTH_COUNTRY_CODE = {_db.Param("BIRTH_COUNTRY_CODE")},
                                    BIRTH_FORMER_COUNTRY_NAME = {_db.Param("BIRTH_FORMER_COUNTRY_NAME")},
                                    ACCOUNT_REPORTS_ID = {_db.Param("ACCOUNT_REPORTS_ID")}
                                WHERE ID = {_db.Param("ID")}";
            // Rewrites the controlling person row by person.Id and then updates its individual's
            // child rows. Every column in the SET list is bound on every path below, with NULL
            // where the model has no data.
            DynamicParameters param = new DynamicParameters();
            param.Add("ID", person.Id, DbType.Int64);
            // A null person type is stored as NULL.
            param.Add("CTRL_PERSON_TYPE", person.CtrlgPersonTypeValue?.ToString(), DbType.String);
            param.Add("ACCOUNT_REPORTS_ID", accRepId, DbType.Int64);
            if (person.Individual != null && person.Individual.BirthInfo != null)
            {
                // The birth date is stored only when BirthDateSpecified is true; otherwise NULL is
                // stored, whatever BirthDate holds.
                param.Add("BIRTH_DATE", person.Individual.BirthInfo.BirthDateSpecified ? person.Individual.BirthInfo.BirthDate : null);
                param.Add("BIRTH_CITY", person.Individual.BirthInfo.City, DbType.String);
                param.Add("BIRTH_CITY_SUBENTITY", person.Individual.BirthInfo.CitySubentity, DbType.String);

                if (person.Individual.BirthInfo.CountryInfo != null)
                {
                    // The birth country is stored as either a code or a former country name, never
                    // both. A code wins: if a code and a former name are both present, only the
                    // code is stored and the name column is set to NULL.
                    if (person.Individual.BirthInfo.CountryInfo.CountryCode.HasValue)
                    {
                        param.Add("BIRTH_COUNTRY_CODE", person.Individual.BirthInfo.CountryInfo.CountryCode.ToString(), DbType.String);
                        param.Add("BIRTH_FORMER_COUNTRY_NAME", null, DbType.String);
                    }
                    else if (!string.IsNullOrEmpty(person.Individual.BirthInfo.CountryInfo.FormerCountryName))
                    {
                        param.Add("BIRTH_COUNTRY_CODE", null, DbType.String);
                        param.Add("BIRTH_FORMER_COUNTRY_NAME", person.Individual.BirthInfo.CountryInfo.FormerCountryName, DbType.String);
                    }
                    else
                    {
                        param.Add("BIRTH_COUNTRY_CODE", null, DbType.String);
                        param.Add("BIRTH_FORMER_COUNTRY_NAME", null, DbType.String);
                    }
                }
                else
                {
                    param.Add("BIRTH_COUNTRY_CODE", null, DbType.String);
                    param.Add("BIRTH_FORMER_COUNTRY_NAME", null, DbType.String);
                }
            }
            else
            {
                // Without an individual or birth info, every birth column is set to NULL, so data
                // removed from the model is cleared from the row.
                param.Add("BIRTH_DATE", null);
                param.Add("BIRTH_CITY", null, DbType.String);
                param.Add("BIRTH_CITY_SUBENTITY", null, DbType.String);
                param.Add("BIRTH_COUNTRY_CODE", null, DbType.String);
                param.Add("BIRTH_FORMER_COUNTRY_NAME", null, DbType.String);
            }
            // The person row is written first. The individual update below then passes null for
            // accRepId and person.Id as ctrlPerson, so its child rows are keyed by CTRL_PERSON_ID.
            await connect.ExecuteAsync(command, param, trn);

            //IndividualRepDataAsync
            if (person.Individual != null)
                await this.UpdateIndividualRepDataAsync(person.Individual, null, person.Id, connect, trn);
        }
        /// <summary>
        /// Deletes a controlling person by id. When DbKind is PostgreSql, the country, TIN, name
        /// and address rows keyed by CTRL_PERSON_ID are deleted first. For any other DbKind, only
        /// the person row delete runs.
        /// </summary>
        private async Task DeleteCtrlgPersonRepDataAsync(long id, System.Data.IDbConnection connect, System.Data.IDbTransaction trn)
        {

            // One parameter set, named id, is shared by all of the statements below.
            DynamicParameters param = new DynamicParameters();
            param.Add("id", id, DbType.Int64);

            // The child deletes come before the parent delete, so none of them runs after the
            // person row is gone.
            if(_db.DbKind == RDBMS.PostgreSql)
            {
                await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_COUNTRIES WHERE CTRL_PERSON_ID = {_db.Param("id")}", param, trn);

                await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_TINS WHERE CTRL_PERSON_ID = {_db.Param("id")}", param, trn);

                await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_NAMES WHERE CTRL_PERSON_ID = {_db.Param("id")}", param, trn);

                await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_ADDRESSES  WHERE CTRL_PERSON_ID = {_db.Param("id")}", param, trn);
            }

            // This runs for every DbKind and always comes last.
            await connect.ExecuteAsync($"DELETE FROM CRS_CTRL_PERSON WHERE ID = {_db.Param("id")}", param, trn);
        }

        #endregion db stuff for the exports
    }
}
