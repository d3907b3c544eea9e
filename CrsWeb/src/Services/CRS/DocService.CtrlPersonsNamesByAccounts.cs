/*
 * Loads the names of control persons attached to a set of account reports and returns them keyed
 * by control person id. One SQL query joins each name to its control person and report, and
 * left-joins its titles, middle names, generations and suffixes, so a name with several such
 * values comes back as several rows. Dapper splits each row into a Name and its parts. LINQ then
 * folds the rows of each name back into one Name with deduplicated lists.
 */
using CrsWeb.Models.Doc;
using Dapper;
using ComponentsCommon.Interfaces;
using CrsWeb.Models;
using System.Linq;
using Components;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
        #region private methods
        /// <summary>
        /// Returns a map from control person id to that person's names, ordered by name Id. The ids
        /// in accountIds are matched against CRS_ACCOUNT_REPORTS.ID, so only persons with at least
        /// one name under those reports appear as keys.
        /// </summary>
        private async Task<Dictionary<long, List<Name>>> GetCtrlPersonsNamesRepDataByAccountsAsync(IEnumerable<long> accountIds, System.Data.IDbConnection connect)
        {
            // The constant 1 AS Id columns give Dapper a split point for the prefix, first and
            // last name parts, which come from the name row itself. The left-joined parts carry
            // their own ID instead.
            var q = @"SELECT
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
                    cans.SUFFIX AS Value,

					ccp.ID as CtrlPersonId
				FROM CRS_ACCOUNT_NAMES can
				JOIN CRS_CTRL_PERSON ccp ON ccp.ID = can.CTRL_PERSON_ID
				JOIN CRS_ACCOUNT_REPORTS car ON car.ID = ccp.ACCOUNT_REPORTS_ID
				LEFT JOIN CRS_ACCOUNT_NAME_TITLES cant ON cant.ACCOUNT_NAMES_ID = can.ID
				LEFT JOIN CRS_ACCOUNT_NAME_MIDDLE canm ON canm.ACCOUNT_NAMES_ID = can.ID
				LEFT JOIN CRS_ACCOUNT_NAME_GEN cang ON cang.ACCOUNT_NAMES_ID = can.ID
				LEFT JOIN CRS_ACCOUNT_NAME_SUFFIX cans ON cans.ACCOUNT_NAMES_ID = can.ID
                WHERE car.ID IN (";
            DynamicParameters p = new();
            // Each account id gets its own numbered parameter (item0, item1 and so on), and its
            // placeholder from _db.Param is appended with a comma before every one but the first.
            // For two ids, the list holds the placeholders for item0 and item1.
            int i = 0;
            foreach (var ID in accountIds)
            {
                p.Add("item" + i, ID);
                q += (i != 0 ? "," : string.Empty) + _db.Param("item" + i);
                i++;
            }
            q += ")";

            // The type order must match the column groups in the SELECT and the splitOn list:
            // eight split points for nine types, with the final long read from CtrlPersonId.
            var result = await connect.QueryAsync<Tuple<long, Name>>(
                    q,
                    new[] { typeof(Name), typeof(Name_NamePrefix), typeof(Name_FirstName), typeof(Name_LastName), typeof(KeyValue), typeof(Name_MiddleName), typeof(KeyValue), typeof(KeyValue), typeof(long) },
                    obj =>
                    {
                        var name = obj[0] as Name;
                        var namePrefix = obj[1] as Name_NamePrefix;
                        var firstName = obj[2] as Name_FirstName;
                        var lastName = obj[3] as Name_LastName;
                        var title = obj[4] as KeyValue;
                        var middleName = obj[5] as Name_MiddleName;
                        var genId = obj[6] as KeyValue;
                        var suffix = obj[7] as KeyValue;
                        var ctrlPersonId = (long)obj[8];

                        // Prefix, first and last parts are built from every row because of the
                        // constant Id, so they are attached only when a value or type is present.
                        if (namePrefix != null)
                            if (!string.IsNullOrEmpty(namePrefix.Value) || !string.IsNullOrEmpty(namePrefix.xnlNameType))
                                name.NamePrefix = namePrefix;
                        if (firstName != null)
                            if (!string.IsNullOrEmpty(firstName.Value) || !string.IsNullOrEmpty(firstName.xnlNameType))
                                name.FirstName = firstName;
                        if (lastName != null)
                            if (!string.IsNullOrEmpty(lastName.Value) || !string.IsNullOrEmpty(lastName.xnlNameType))
                                name.LastName = lastName;
                        // Each row carries at most one title, middle name, generation and suffix.
                        // They are stored as single-item lists here and merged across rows after
                        // the query.
                        if (title != null)
                            name.TitleRaw = new List<KeyValue> { title };
                        if (middleName != null)
                            name.MiddleName = new List<Name_MiddleName> { middleName };
                        if (genId != null)
                            name.GenIdRaw = new List<KeyValue> { genId };
                        if (suffix != null)
                            name.SuffixRaw = new List<KeyValue> { suffix };

                        return new Tuple<long, Name>(ctrlPersonId, name);
                    }, p, splitOn: "Id, Id, Id, Id, Id, Id, Id, CtrlPersonId");
            // Rows are regrouped by control person and name Id because the left joins multiply
            // rows. For example, a name with two titles and three middle names yields six rows,
            // which collapse to one Name with two titles and three middle names.
            return result
                .GroupBy(x => new { x.Item1, x.Item2.Id })
                .Select(g =>
                {
                    // The first row's Name is reused, and its lists are overwritten with the
                    // merged values from all rows of the group.
                    var item = g.First();
                    Name name = item.Item2;
                    // Titles are deduplicated by their row Id, then sorted by value with Order(),
                    // so the final list is in value order rather than Id order. Generations and
                    // suffixes below follow the same rule.
                    name.Title = g
                        .Select(p => p.Item2.TitleRaw?.FirstOrDefault()).Where(x => x != null) //DB: CRS_ACCOUNT_NAME_TITLES
                        .OrderBy(p => p.Id)
                        .GroupBy(p => p.Id)
                        .Select(e => e.First().Value)
                        .Order()
                        .ToList();
                    // Middle names keep their whole objects and stay in Id order, unlike the other
                    // lists.
                    name.MiddleName = g
                        .Select(p => p.Item2.MiddleName?.FirstOrDefault()).Where(x => x != null)//DB: CRS_ACCOUNT_NAME_MIDDLE
                        .GroupBy(p => p.Id).Select(i => i.First())
                        .OrderBy(p => p.Id)
                        .ToList();
                    name.GenerationIdentifier = g
                        .Select(p => p.Item2.GenIdRaw?.FirstOrDefault()).Where(x => x != null) //DB: CRS_ACCOUNT_NAME_GEN
                        .OrderBy(p => p.Id)
                        .GroupBy(p => p.Id)
                        .Select(l => l.First().Value)
                        .Order()
                        .ToList();
                    name.Suffix = g
                        .Select(p => p.Item2.SuffixRaw?.FirstOrDefault()).Where(x => x != null)//DB: CRS_ACCOUNT_NAME_SUFFIX
                        .OrderBy(p => p.Id)
                        .GroupBy(p => p.Id)
                        .Select(o => o.First().Value)
                        .Order()
                        .ToList();
                    // Returns the tuple holding the merged Name. The outer grouping then collects
                    // each person's names into a list ordered by name Id.
                    return item;
                })
                .GroupBy(x => x.Item1)
                .ToDictionary(g => g.Key, g => g.Select(x => x.Item2).OrderBy(n => n.Id).AsList());
        }
        #endregion
    }
}
