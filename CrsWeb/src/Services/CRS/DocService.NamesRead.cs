/*
 * Reads account name records, filtered by account report and/or controlling person, and turns them
 * into Name models with prefix, first and last name plus lists of titles, middle names, generation
 * identifiers and suffixes. One joined query returns a row for every combination of a name's child
 * rows. Dapper multi-mapping splits each row into eight objects. The rows are then grouped by name
 * id so the join's cross product collapses into one Name per id with de-duplicated lists.
 */
using ComponentsCommon.Interfaces;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace CrsWeb.Services.CRS {
    public partial class DocService : IDocService {

        /// <summary>
        /// When both filters are null, no condition is appended and every name row is returned.
        /// </summary>
        private async Task<List<Models.Doc.Name>> GetNamesRepDataAsync(long? accRepId, long? ctrlPerson, IDbConnection connect) {
            // Each Id column starts a new mapped object. Prefix, first and last name live on the
            // main table, so they get a constant Id of 1 only to mark the split. WHERE 1=1 lets
            // each filter below be appended with AND.
            var sql = new StringBuilder(@"SELECT
                    can.ID AS Id,
                    can.GENERAL_SUFFIX AS GeneralSuffix,
                    can.NAME_TYPE AS NameType, 
                    can.PRECEDING_TITLE AS PrecedingTitle,
                    
                    1 AS Id,
                    can.NAME_PREFIX AS Value, 
                    can.NAME_PREFIX_TYPE AS xnlNameType,

                    1 AS Id,
                    can.FIRST_NAME AS Value, 
                    can.FIRST_NAME_TYPE AS xnlNameType, 

                    1 AS Id,
                    can.LAST_NAME AS Value, 
                    can.LAST_NAME_TYPE AS xnlNameType, 
                    
                    cant.ID AS Id,
                    cant.TITLE AS Value,
                    
                    canm.ID AS Id,
                    canm.MIDDLE_NAME AS Value,
                    canm.MIDDLE_NAME_TYPE AS xnlNameType,
                    
                    cang.ID AS Id,
                    cang.GENERATION AS Value,
                    
                    cans.ID AS Id,
                    cans.SUFFIX AS Value
				FROM CRS_ACCOUNT_NAMES can
				LEFT JOIN CRS_ACCOUNT_NAME_TITLES cant ON cant.ACCOUNT_NAMES_ID = can.ID
				LEFT JOIN CRS_ACCOUNT_NAME_MIDDLE canm ON canm.ACCOUNT_NAMES_ID = can.ID
				LEFT JOIN CRS_ACCOUNT_NAME_GEN cang ON cang.ACCOUNT_NAMES_ID = can.ID
				LEFT JOIN CRS_ACCOUNT_NAME_SUFFIX cans ON cans.ACCOUNT_NAMES_ID = can.ID
                WHERE 1=1");

            var parameters = new DynamicParameters();
            if (accRepId.HasValue) {
                // The placeholder built by _db.Param and the key added to parameters use the same
                // name so the value binds to it.
                sql.Append($" AND can.ACCOUNT_REPORTS_ID = {_db.Param("AccRepId")}");
                parameters.Add("AccRepId", accRepId.Value);
            }
            if (ctrlPerson.HasValue) {
                sql.Append($" AND can.CTRL_PERSON_ID = {_db.Param("CtrlPerson")}");
                parameters.Add("CtrlPerson", ctrlPerson.Value);
            }
            // The order here must match the column groups in the SELECT. Eight types need the
            // seven Id entries in splitOn.
            var types = new[] {
                typeof(Models.Doc.Name), typeof(Models.Doc.Name_NamePrefix), typeof(Models.Doc.Name_FirstName), typeof(Models.Doc.Name_LastName),
                typeof(Models.Doc.KeyValue), typeof(Models.Doc.Name_MiddleName), typeof(Models.Doc.KeyValue), typeof(Models.Doc.KeyValue)
            };
            var res = await connect.QueryAsync<Models.Doc.Name>(sql.ToString(), types,
                obj => {
                    var n = obj[0] as Models.Doc.Name;
                    var cap = obj[1] as Models.Doc.Name_NamePrefix;
                    var caf = obj[2] as Models.Doc.Name_FirstName;
                    var cal = obj[3] as Models.Doc.Name_LastName;
                    var catit = obj[4] as Models.Doc.KeyValue;
                    var cami = obj[5] as Models.Doc.Name_MiddleName;
                    var cag = obj[6] as Models.Doc.KeyValue;
                    var cans = obj[7] as Models.Doc.KeyValue;
                    // Because the split Id is the constant 1, these objects can exist even when
                    // their columns are empty. They are attached only if a value or a type is
                    // present.
                    if (cap != null) {
                        if (!string.IsNullOrEmpty(cap.Value) || !string.IsNullOrEmpty(cap.xnlNameType ?? "")) {
                            n.NamePrefix = cap;
                        }
                    }
                    if (caf != null) {
                        if (!string.IsNullOrEmpty(caf.Value) || !string.IsNullOrEmpty(caf.xnlNameType ?? "")) {
                            n.FirstName = caf;
                        }
                    }
                    if (cal != null) {
                        if (!string.IsNullOrEmpty(cal.Value) || !string.IsNullOrEmpty(cal.xnlNameType ?? "")) {
                            n.LastName = cal;
                        }
                    }
                    // Each row holds at most one of each child, wrapped in a one-element list. The
                    // lists are merged per name after the query.
                    if (catit != null) {
                        n.TitleRaw = [catit];
                    }
                    if (cami != null) {
                        n.MiddleName = [cami];
                    }
                    if (cag != null) {
                        n.GenIdRaw = [cag];
                    }
                    if (cans != null) {
                        n.SuffixRaw = [cans];
                    }

                    return n;
                },
                parameters, splitOn: "Id, Id, Id, Id, Id, Id, Id");

            // A name with 2 titles and 3 middle names comes back as 6 rows, with each title
            // repeated 3 times. Grouping by name Id and then by child Id removes those repeats.
            // Names are returned ordered by Id.
            return [.. res.GroupBy(p => p.Id)
                .Select(g => {
                    // Prefix, first and last name are taken from the group's first row. The same
                    // values repeat on every row of that name.
                    var groupedPerson = g.First();
                    groupedPerson.Title = [.. g.Select(p => (p.TitleRaw ?? []).FirstOrDefault()).Where(x => x != null).GroupBy(p => p.Id).OrderBy(p => p.Key).Select(d => d.First().Value).Order()];
                    // The new list is built from all rows, including this one's one-element
                    // MiddleName, before it is assigned back. Middle names stay in child Id order.
                    // Titles, generations and suffixes are sorted by value.
                    groupedPerson.MiddleName = [.. g.Select(p => (p.MiddleName ?? []).FirstOrDefault()).Where(x => x != null).GroupBy(p => p.Id).OrderBy(p => p.Key).Select(f => f.First())];
                    groupedPerson.GenerationIdentifier = [.. g.Select(p => (p.GenIdRaw ?? []).FirstOrDefault()).Where(x => x != null).GroupBy(p => p.Id).OrderBy(p => p.Key).Select(j => j.First().Value).Order()];
                    groupedPerson.Suffix = [.. g.Select(p => (p.SuffixRaw ?? []).FirstOrDefault()).Where(x => x != null).GroupBy(p => p.Id).OrderBy(p => p.Key).Select(n => n.First().Value).Order()];
                    return groupedPerson;
                })
                .OrderBy(p => p.Id)];
        }
    }
}
