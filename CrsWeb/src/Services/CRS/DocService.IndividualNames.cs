/*
 * Loads the names stored for one reporting FI from the CRS name tables, limited to account reports
 * whose ISJUR is 0, and returns them keyed by account report id. One flat SQL query joins each
 * name row with its titles, middle names, generation values and suffixes. Dapper multi-mapping
 * splits each result row into nine objects, and the map callback builds one Name per row. Rows are
 * then regrouped by report id and name id, so the rows repeated by the joins collapse into one
 * Name with de-duplicated lists.
 */
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using Dapper;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
        private async Task<Dictionary<long, List<CrsWeb.Models.Doc.Name>>> GetIndividualNamesRepDataAsync(long repFiId, System.Data.IDbConnection connect)
        {
            // Column order must match the type list and splitOn, because each Id column starts a
            // new object. The constant 1 AS Id gives the prefix, first and last name sections a
            // non-null split column, so Dapper builds those objects even when their values are
            // null. The LEFT JOIN sections get a null id when there is no match.
            string sql = $@"SELECT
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

					car.ID as AccRepId
				FROM CRS_ACCOUNT_NAMES can
				JOIN CRS_ACCOUNT_REPORTS car ON car.ID = can.ACCOUNT_REPORTS_ID
				LEFT JOIN CRS_ACCOUNT_NAME_TITLES cant ON cant.ACCOUNT_NAMES_ID = can.ID
				LEFT JOIN CRS_ACCOUNT_NAME_MIDDLE canm ON canm.ACCOUNT_NAMES_ID = can.ID
				LEFT JOIN CRS_ACCOUNT_NAME_GEN cang ON cang.ACCOUNT_NAMES_ID = can.ID
				LEFT JOIN CRS_ACCOUNT_NAME_SUFFIX cans ON cans.ACCOUNT_NAMES_ID = can.ID
                WHERE car.REPORTING_FI_ID = {_db.Param("repFiId")}
				AND car.ISJUR = {_db.Param("isJur")}";

            // The nine types follow the split sections in order, and the final long receives
            // AccRepId.
            var result = (await connect.QueryAsync<Tuple<long, Name>>(sql, [
                typeof(CrsWeb.Models.Doc.Name),
                typeof(CrsWeb.Models.Doc.Name_NamePrefix),
                typeof(CrsWeb.Models.Doc.Name_FirstName),
                typeof(CrsWeb.Models.Doc.Name_LastName),
                typeof(CrsWeb.Models.Doc.KeyValue),
                typeof(CrsWeb.Models.Doc.Name_MiddleName),
                typeof(CrsWeb.Models.Doc.KeyValue),
                typeof(CrsWeb.Models.Doc.KeyValue),
                typeof(long),
                ], obj =>
                {
                    var accountName = obj[0] as CrsWeb.Models.Doc.Name;
                    var namePrefix = obj[1] as CrsWeb.Models.Doc.Name_NamePrefix;
                    var firstName = obj[2] as CrsWeb.Models.Doc.Name_FirstName;
                    var lastName = obj[3] as CrsWeb.Models.Doc.Name_LastName;
                    var title = obj[4] as CrsWeb.Models.Doc.KeyValue;
                    var middleName = obj[5] as CrsWeb.Models.Doc.Name_MiddleName;
                    var genId = obj[6] as CrsWeb.Models.Doc.KeyValue;
                    var suffix = obj[7] as CrsWeb.Models.Doc.KeyValue;
                    // The last split section arrives as a boxed object, so it is converted rather
                    // than cast.
                    var accRepId = Convert.ToInt64(obj[8]);

                    // These three parts always arrive as objects because of the constant Id, so a
                    // part is attached only when its value or its type is non-empty.
                    if (namePrefix != null)
                    {
                        if (!string.IsNullOrEmpty(namePrefix.Value) || !string.IsNullOrEmpty(namePrefix.xnlNameType))
                        {
                            accountName.NamePrefix = namePrefix;
                        }
                    }

                    if (firstName != null)
                    {
                        if (!string.IsNullOrEmpty(firstName.Value) || !string.IsNullOrEmpty(firstName.xnlNameType))
                        {
                            accountName.FirstName = firstName;
                        }
                    }

                    if (lastName != null)
                    {
                        if (!string.IsNullOrEmpty(lastName.Value) || !string.IsNullOrEmpty(lastName.xnlNameType))
                        {
                            accountName.LastName = lastName;
                        }
                    }
                    // Each row holds at most one child of each kind, kept in one-element Raw lists
                    // until regrouping. The joins form a cross product, so a name with 2 titles
                    // and 3 middle names yields 6 rows.
                    if (title != null)
                    {
                        accountName.TitleRaw = [title];
                    }
                    if (middleName != null)
                    {
                        accountName.MiddleName = [middleName];
                    }
                    if (genId != null)
                    {
                        accountName.GenIdRaw = [genId];
                    }
                    if (suffix != null)
                    {
                        accountName.SuffixRaw = [suffix];
                    }
                    return Tuple.Create(accRepId, accountName);
                }, new { repFiId, isJur = 0 }, splitOn: "Id, Id, Id, Id, Id, Id, Id, AccRepId"));
            var t = result.Select(s => new
            {
                Rep = s,
                Body = s.Item2,
                RepId = s.Item1
            });

            // Key on both report id and name id so the same name id under different reports stays
            // separate.
            var grouped = t.GroupBy(s => new
            {
                s.RepId,
                s.Body.Id
            })
            .Select(g =>
            {
                // The first row's Name object is reused as the merged result, and the other rows'
                // objects are discarded.
                var res = g.First();
                var body = res.Rep.Item2;
                // The cross product repeats each title, so grouping by child id keeps one copy,
                // and the values are then sorted by text rather than id. For example, titles 5
                // "Dr" and 7 "Prof" with 3 middle names come as 6 rows and reduce to "Dr", "Prof".
                body.Title = g.Select(p => p.Rep.Item2.TitleRaw?.FirstOrDefault())
                    .Where(x => x != null)
                    .OrderBy(p => p.Id)
                    .GroupBy(p => p.Id)
                    .Select(e => e.First().Value)
                    .Order()
                    .ToList();
                // Middle names keep their whole objects and are ordered by child id, not by value.
                body.MiddleName = g.Select(p => p.Rep.Item2.MiddleName?.FirstOrDefault())
                    .Where(x => x != null)
                    .GroupBy(p => p.Id)
                    .Select(i => i.First())
                    .OrderBy(p => p.Id)
                    .ToList();
                // Generation values and suffixes get the same treatment as titles: one per child
                // id, then sorted by value.
                body.GenerationIdentifier = g.Select(p => p.Rep.Item2.GenIdRaw?.FirstOrDefault())
                    .Where(x => x != null)
                    .OrderBy(p => p.Id)
                    .GroupBy(p => p.Id)
                    .Select(l => l.First().Value)
                    .Order()
                    .ToList();
                body.Suffix = g.Select(p => p.Rep.Item2.SuffixRaw?.FirstOrDefault())
                    .Where(x => x != null)
                    .OrderBy(p => p.Id)
                    .GroupBy(p => p.Id)
                    .Select(o => o.First().Value)
                    .Order()
                    .ToList();
                return res;
            });
            // Names under each report are ordered by name id. Reports with no matching name rows
            // do not appear as keys.
            var names = grouped.GroupBy(x => x.RepId).ToDictionary(g => g.Key, g => g.Select(x => x.Body).OrderBy(n => n.Id).AsList());
            return names;
        }
    }
}
