/*
 * Loads the names of the control persons on one reporting financial institution's account reports
 * and returns them keyed by control person ID. A single SQL query joins each name row with its
 * titles, middle names, generation identifiers and suffixes, so one name can come back as several
 * rows. Dapper multi-mapping splits each row into a Name, its parts and the owning control person
 * ID. The rows are then grouped per control person and name, their child values are merged and
 * deduplicated, and the names are collected into one list per control person.
 */
using System.Data;
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using Dapper;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
        /// <summary>
        /// Uses the caller's open connection; rows that share a control person ID and a name ID end
        /// up as a single Name.
        /// </summary>
        async Task<Dictionary<long, List<Name>>> GetCtrlPersonsNamesRepDataAsync(long repFiId, IDbConnection connect)
        {

            // The interpolation inserts only the placeholder from _db.Param, and repFiId itself is
            // bound through param below. The SELECT column order must match the type list and
            // splitOn: each Id column starts the next mapped object, and CtrlPersonId starts the
            // final long. The constant 1 AS Id columns mark where prefix, first and last name
            // begin, because those come from the main row rather than from a joined table.
            var sql = $@"SELECT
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
                WHERE car.REPORTING_FI_ID = {_db.Param("repFiId")}";


            // Nine types and eight split columns; changing one list without the other shifts every
            // later part.
            var queryResult = await connect.QueryAsync<Tuple<long, Name>>(sql,
                [
                    typeof(Name),
                    typeof(Name_NamePrefix),
                    typeof(Name_FirstName),
                    typeof(Name_LastName),
                    typeof(KeyValue),
                    typeof(Name_MiddleName),
                    typeof(KeyValue),
                    typeof(KeyValue),
                    typeof(long)
                ],
                (Object[] obj) =>
                {
                    var name = obj[0] as Name;
                    var namePrefix = obj[1] as Name_NamePrefix;
                    var firstName = obj[2] as Name_FirstName;
                    var lastName = obj[3] as Name_LastName;
                    var title = obj[4] as KeyValue;
                    var middleName = obj[5] as Name_MiddleName;
                    var generationIndentifier = obj[6] as KeyValue;
                    var suffix = obj[7] as KeyValue;
                    var parentId = Convert.ToInt64(obj[8]);

                    // Prefix, first and last name are attached only when the value or its type is
                    // non-empty, so an empty part stays unset on the Name.
                    if (namePrefix != null)
                        if (!String.IsNullOrEmpty(namePrefix.Value) || !String.IsNullOrEmpty(namePrefix.xnlNameType))
                            name!.NamePrefix = namePrefix;

                    if (firstName != null)
                        if (!String.IsNullOrEmpty(firstName.Value) || !String.IsNullOrEmpty(firstName.xnlNameType))
                            name!.FirstName = firstName;

                    if (lastName != null)
                        if (!String.IsNullOrEmpty(lastName.Value) || !String.IsNullOrEmpty(lastName.xnlNameType))
                            name!.LastName = lastName;

                    // Each row carries at most one joined child of each kind, wrapped as a
                    // one-element list so the grouping step below can gather them across rows.
                    if (title != null) name!.TitleRaw = [title];
                    if (middleName != null) name!.MiddleName = [middleName];
                    if (generationIndentifier != null) name!.GenIdRaw = [generationIndentifier];
                    if (suffix != null) name!.SuffixRaw = [suffix];

                    return Tuple.Create(parentId, name!);
                }, param: new { repFiId },
                splitOn: "Id, Id, Id, Id, Id, Id, Id, CtrlPersonId");

            // The LEFT JOINs multiply rows: a name with 2 titles and 3 middle names yields 6 rows,
            // each repeating title and middle name IDs. Grouping by control person and name ID
            // collapses these rows, and the first row's Name receives the merged lists.
            var result = queryResult.GroupBy(x => new { x.Item1, x.Item2.Id }).Select(g =>
            {
                var fi = g.First();
                var name = fi.Item2;

                // Titles are deduplicated by their row ID, then only the values are kept and
                // sorted by text. For example, titles 5 "Prof" and 3 "Dr" seen across 6 rows give
                // Dr, Prof.
                name!.Title = g
                    .Select(e => e.Item2.TitleRaw)
                    .Where(x => x != null)
                    .Select(p => p!.FirstOrDefault())
                    .Where(x => x != null)
                    .OrderBy(p => p!.Id)
                    .GroupBy(p => p!.Id)
                    .Select(e => e.First()!.Value)
                    .Order()
                    .ToList();

                // Unlike the other lists, middle names keep their whole objects and are ordered by
                // ID, not by text.
                name!.MiddleName = g
                    .Select(p => p.Item2.MiddleName)
                    .Where(x => x != null)
                    .Select(p => p!.FirstOrDefault())
                    .Where(x => x != null)
                    .GroupBy(p => p!.Id)
                    .Select(i => i.First()!)
                    .OrderBy(p => p.Id)
                    .ToList();

                // Generation identifiers follow the same rule as titles: dedupe by ID, keep the
                // values, sort by text.
                name!.GenerationIdentifier = g
                    .Select(e => e.Item2.GenIdRaw)
                    .Where(x => x != null)
                    .Select(p => p!.FirstOrDefault())
                    .Where(x => x != null)
                    .OrderBy(p => p!.Id)
                    .GroupBy(p => p!.Id)
                    .Select(l => l.First()!.Value)
                    .Order()
                    .ToList();

                // Suffixes are merged the same way as titles and generation identifiers.
                name!.Suffix = g
                    .Select(e => e.Item2.SuffixRaw)
                    .Where(x => x != null)
                    .Select(p => p!.FirstOrDefault())
                    .Where(x => x != null)
                    .OrderBy(p => p!.Id)
                    .GroupBy(p => p!.Id)
                    .Select(o => o.First()!.Value)
                    .Order()
                    .ToList();

                // The outer grouping collects the merged names per control person, ordered by name
                // ID; a control person with no name rows gets no key.
                return fi;
            }).GroupBy(x => x.Item1).ToDictionary(g => g.Key, g => g.Select(x => x.Item2).OrderBy(n => n.Id).AsList());

            // Empty when the reporting institution has no matching name rows.
            return result;
        }
    }
}
