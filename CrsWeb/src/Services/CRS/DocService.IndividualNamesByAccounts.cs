/*
 * Loads individual name records for a set of account report ids, with their titles, middle names,
 * generation identifiers and suffixes, and returns them keyed by report id. One SQL query joins
 * each name to its report and left-joins the four child tables. A name with several children
 * therefore comes back as one row per combination of children. Dapper multi-mapping turns each row
 * into a report id and a partly filled Name, and a LINQ pass then merges the rows of each name,
 * dropping repeated children by their ids. The caller supplies the open connection, and the query
 * runs once per call.
 */
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using Dapper;
using Npgsql;
using Quartz;
using Quartz.Impl.Matchers;
using Serilog;
using System.Data;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Xml.Serialization;
using static Dapper.SqlMapper;
using static System.Net.Mime.MediaTypeNames;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
        /// <summary>
        /// Each report id that has at least one name maps to that report's names, ordered by name
        /// Id; report ids with no names get no entry.
        /// </summary>
        private async Task<Dictionary<long, List<Name>>> GetIndividualNamesRepDataByAccountsAsync(
            IEnumerable<long> accountIds, IDbConnection connect)
        {
            // The constant 1 AS Id columns give the prefix, first and last name parts a non-null
            // split column, so Dapper always builds those objects. The title, middle, generation
            // and suffix parts come back null when their left join finds no row.
            var sql = @"SELECT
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
                WHERE can.ACCOUNT_REPORTS_ID IN (";

            // Each id gets its own parameter (item0, item1 and so on), with the placeholder text
            // from _db.Param, so no id value is written into the SQL text; a comma goes before
            // every placeholder but the first.
            var p = new DynamicParameters();
            int i = 0;
            foreach (var id in accountIds)
            {
                p.Add($"item{i}", id);
                sql += (i != 0 ? "," : string.Empty) + $"{_db.Param($"item{i}")}";
                i++;
            }
            sql += ")";

            // The nine types follow the column groups of the SELECT in order, and each of the
            // eight split columns in splitOn marks where the next object starts.
            var queryResult = await connect.QueryAsync<Tuple<long, Name>>(sql,
                       new Type[]
                       {
                           typeof(Name),
                           typeof(Name_NamePrefix),
                           typeof(Name_FirstName),
                           typeof(Name_LastName),
                           typeof(KeyValue),
                           typeof(Name_MiddleName),
                           typeof(KeyValue),
                           typeof(KeyValue),
                           typeof(long)
                       },
                       obj =>
                       {
                           var entity = obj[0] as Name;
                           var prefix = obj[1] as Name_NamePrefix;
                           var first = obj[2] as Name_FirstName;
                           var last = obj[3] as Name_LastName;
                           var title = obj[4] as KeyValue;
                           var middle = obj[5] as Name_MiddleName;
                           var gen = obj[6] as KeyValue;
                           var suffix = obj[7] as KeyValue;
                           var accRepId = Convert.ToInt64(obj[8]);

                           // The prefix, first and last objects always exist here, so each is
                           // attached only when its value or its type holds text; otherwise this
                           // code leaves that Name property unset.
                           if (prefix != null)
                           {
                               if (!string.IsNullOrEmpty(prefix.Value) || !string.IsNullOrEmpty(prefix.xnlNameType))
                               {
                                   entity.NamePrefix = prefix;
                               }
                           }
                           if (first != null)
                           {
                               if (!string.IsNullOrEmpty(first.Value) || !string.IsNullOrEmpty(first.xnlNameType))
                               {
                                   entity.FirstName = first;
                               }
                           }
                           if (last != null)
                           {
                               if (!string.IsNullOrEmpty(last.Value) || !string.IsNullOrEmpty(last.xnlNameType))
                               {
                                   entity.LastName = last;
                               }
                           }
                           // Each row carries at most one child of each kind, and it is parked in
                           // a one-item list for the merge below.
                           if (title != null)
                           {
                               entity.TitleRaw = new List<KeyValue>() { title };
                           }
                           if (middle != null)
                           {
                               entity.MiddleName = new List<Name_MiddleName>() { middle };
                           }
                           if (gen != null)
                           {
                               entity.GenIdRaw = new List<KeyValue>() { gen };
                           }
                           if (suffix != null)
                           {
                               entity.SuffixRaw = new List<KeyValue>() { suffix };
                           }

                           return Tuple.Create(accRepId, entity);
                       },
                       splitOn: "Id, Id, Id, Id, Id, Id, Id, AccRepId",
                       param: p
                   );
            // Rows are grouped by report id and name id. For example, a name with titles A (id 10)
            // and B (id 11) and middle names M (id 20) and N (id 21) comes back as four rows.
            // After the merge its Title is [A, B] and its MiddleName is [M, N], with each child
            // taken once by its id.
            var l = queryResult
                .GroupBy(x => new { entity = x.Item1, accRepId = x.Item2.Id })
                .Select(g =>
                {
                    var first = g.First();
                    // The first row's Name stands for the whole group and receives the merged
                    // lists. Titles, generation identifiers and suffixes end up ordered by their
                    // text, and middle names are ordered by id.
                    Name nameCabinet = first.Item2;
                    nameCabinet.Title = g.Select(p => p.Item2.TitleRaw?.FirstOrDefault()).Where(x => x != null)
                        .OrderBy(p => p.Id).GroupBy(p => p.Id).Select(e => e.First().Value).OrderBy(n => n).ToList();
                    nameCabinet.MiddleName = g.Select(p => p.Item2.MiddleName?.FirstOrDefault()).Where(x => x != null)
                        .GroupBy(p => p.Id).Select(i => i.First()).OrderBy(p => p.Id).ToList();
                    nameCabinet.GenerationIdentifier = g.Select(p => p.Item2.GenIdRaw?.FirstOrDefault()).Where(x => x != null)
                        .OrderBy(p => p.Id).GroupBy(p => p.Id).Select(l => l.First().Value).OrderBy(n => n).ToList();
                    nameCabinet.Suffix = g.Select(p => p.Item2.SuffixRaw?.FirstOrDefault()).Where(x => x != null)
                        .OrderBy(p => p.Id).GroupBy(p => p.Id).Select(o => o.First().Value).OrderBy(n => n).ToList();
                    return first;
                })
                .GroupBy(x => x.Item1)
                .ToDictionary(
                    g => g.Key,
                    g => g.Select(x => x.Item2).OrderBy(n => n.Id).ToList()
                );

            return l;
        }

    }
}
