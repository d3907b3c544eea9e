/*
 * Pages, filters and sorts the account reports of one reporting institution for a data grid, and
 * reads a stored signed receipt for a report. The account method picks paging syntax by database
 * kind (PostgreSQL, SQL Server, Oracle). It also builds filter clauses and an ORDER BY from the
 * grid's searches and order. It then runs a count query and a page query that share one WHERE text
 * and one parameter set. The receipt methods load the SOAP message, pass it to the crypto service
 * to get the XML, and parse it, returning null if any step throws.
 */
using ComponentsCommon.Interfaces;
using Dapper;
using Ardalis.Result;
using CrsWeb.Models.Doc;
using CrsWeb.Services.CRS.SOAP;
using CryptoServices;
using Components;
using System.Text;
using System.Xml.Serialization;

namespace CrsWeb.Services.CRS
{
	public partial class DocService : IDocService
	{
		/// <summary>
		/// Returns the total of matching rows, ignoring paging, together with the rows of the
		/// requested page. start is the row offset and length the page size; a length of 0 adds no
		/// paging clause, so every matching row comes back. Any exception is logged and returned as
		/// an error result.
		/// </summary>
		public async Task<Result<Tuple<int, List<AccountViewModel>>>> GetAccountsViewModelAsync(long reportingFiId, int start, int length, List<Tuple<string, Components.HtmlHelpers.DataTablesSearch>> searches, List<Components.HtmlHelpers.DataTablesOrder> order)
		{
			try
			{
				using var conn = await _db.ConnectAsync();

				string limitStart = string.Empty;
				string limitEnd = string.Empty;
				string outerApply = string.Empty;
				string limit = string.Empty;
				string outerApplyOn = string.Empty;
				// For example, start 20 and length 10 give "LIMIT 10 OFFSET 20" on PostgreSQL and
				// "OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY" on SQL Server and Oracle. If none of
				// the three kinds matches, limit stays empty and the query is unpaged.
				if (_db.DbKind == RDBMS.Postgre)
				{
					outerApply = "LEFT JOIN LATERAL";
					limitEnd = "LIMIT 1";
					limitStart = "";
					limit = length == 0 ? string.Empty : $"LIMIT {length} OFFSET {start}";
					outerApplyOn = "ON TRUE";
				}
				if (_db.DbKind == RDBMS.SqlServer)
				{
					outerApply = "OUTER APPLY";
					limitStart = "TOP 1";
					limit = length == 0 ? string.Empty : $"OFFSET {start} ROWS FETCH NEXT {length} ROWS ONLY";
				}
				if (_db.IsDbOracle)
				{
					outerApply = "LEFT JOIN LATERAL";
					limitEnd = "FETCH FIRST 1 ROWS ONLY";
					limit = length == 0 ? string.Empty : $"OFFSET {start} ROWS FETCH NEXT {length} ROWS ONLY";
					outerApplyOn = "ON 1=1";
				}

				// One parameter object serves both queries, so every search parameter added below
				// filters the count and the page alike.
				DynamicParameters prms = new();
				prms.Add("reportingFiId", reportingFiId);

				StringBuilder whereAdded = new();
				// Searches are matched by view model property name; unknown names and empty values
				// add nothing. Each value is bound as a parameter, wrapped in % on both sides and
				// compared lower-cased, so it is a case-insensitive substring match.
				foreach (var s in searches)
				{
					if (s.Item1 == nameof(AccountViewModel.Number))
					{
						if (!string.IsNullOrEmpty(s.Item2.value))
						{
							prms.Add("accountNumberSearch", s.Item2.value);
							string number = $"CONCAT(CONCAT('%',{_db.Param("accountNumberSearch")}),'%')";
							whereAdded.Append($" AND LOWER(ACCOUNT_NUMBER) LIKE LOWER({number})");
						}
					}
					else if (s.Item1 == nameof(AccountViewModel.HolderName))
					{
						if (!string.IsNullOrEmpty(s.Item2.value))
						{
							prms.Add("holderNameSearch", s.Item2.value);
							string holderName = $"CONCAT(CONCAT('%',{_db.Param("holderNameSearch")}),'%')";
							// Uses the same holder expression the page selects: the name for rows
							// with ISJUR 1, otherwise first and last name joined by a space, taken
							// from the first name row of the account.
							whereAdded.Append($" AND CASE WHEN a.ISJUR=1 THEN LOWER(limitAcName.canName) ELSE LOWER(CONCAT(CONCAT(limitAcName.canFirstName , ' ') , limitAcName.canLastName)) END LIKE LOWER ({holderName})");
						}
					}
					else if (s.Item1 == nameof(AccountViewModel.Balance))
					{
						if (!string.IsNullOrEmpty(s.Item2.value))
						{
							// Commas become dots, so a typed 12,5 is searched as 12.5 against the
							// balance cast to text.
							prms.Add("balanceSearch", s.Item2.value.Replace(",", "."));
							string balance = $"CONCAT(CONCAT('%',{_db.Param("balanceSearch")}),'%')";
							// Only Oracle gets an explicit varchar length here.
							whereAdded.Append($" AND LOWER(CAST(a.ACCOUNT_BALANCE AS varchar{(_db.IsDbOracle ? "(20)" : string.Empty)})) LIKE LOWER ({balance})");
						}
					}
					else if (s.Item1 == nameof(AccountViewModel.BalanceCurrCode))
					{
						if (!string.IsNullOrEmpty(s.Item2.value))
						{
							prms.Add("currCodeSearch", s.Item2.value);
							string currCode = $"CONCAT(CONCAT('%',{_db.Param("currCodeSearch")}),'%')";
							// Matches the displayed label "CODE (name)", so either the currency
							// code or its name can be typed.
							whereAdded.Append($" AND LOWER(CONCAT(CONCAT(CONCAT(a.ACCOUNT_BALANCE_CURR_CODE , ' (') , c.NAME) , ')')) LIKE LOWER ({currCode})");
						}
					}
				}

				string sort = string.Empty;
				if (order == null || order.Count == 0)
				{
					// Without an order from the grid, the newest IDs come first.
					sort = "ORDER BY a.ID DESC";
				}
				else
				{
					sort = "ORDER BY ";
					// Column indexes map to grid columns 1 to 4; other indexes add nothing. The
					// separator is written only after a column has been added, and if no entry
					// maps to a known column the default order is used.
					for (byte orderCol = 0; orderCol < order.Count; orderCol++)
					{
						// For example, entries {column 3, desc} and {column 1, asc} give "ORDER BY
						// a.ACCOUNT_BALANCE DESC , a.ACCOUNT_NUMBER ".
						Components.HtmlHelpers.DataTablesOrder currOrder = order[orderCol];
						if (currOrder.column == 1)
						{
							if (sort != "ORDER BY ")
								sort += ", ";
							sort += "a.ACCOUNT_NUMBER ";
							if (currOrder.dir == Components.HtmlHelpers.DataTablesOrdering.desc)
								sort += "DESC ";
						}
						else if (currOrder.column == 2)
						{
							if (sort != "ORDER BY ")
								sort += ", ";
							sort += @"CASE
											WHEN a.ISJUR=1 THEN limitAcName.canName
											ELSE CONCAT(CONCAT(limitAcName.canFirstName , ' ') , limitAcName.canLastName)
											END ";
							if (currOrder.dir == Components.HtmlHelpers.DataTablesOrdering.desc)
								sort += "DESC ";
						}
						else if (currOrder.column == 3)
						{
							if (sort != "ORDER BY ")
								sort += ", ";
							sort += "a.ACCOUNT_BALANCE ";
							if (currOrder.dir == Components.HtmlHelpers.DataTablesOrdering.desc)
								sort += "DESC ";
						}
						else if (currOrder.column == 4)
						{
							if (sort != "ORDER BY ")
								sort += ", ";
							sort += @"CASE
											WHEN a.ACCOUNT_BALANCE_CURR_CODE IS NULL THEN NULL
											ELSE CONCAT(CONCAT(CONCAT(a.ACCOUNT_BALANCE_CURR_CODE , ' (') , c.NAME) , ')')
										END ";
							if (currOrder.dir == Components.HtmlHelpers.DataTablesOrdering.desc)
								sort += "DESC ";
						}
					}
					if (sort == "ORDER BY ")
						sort = "ORDER BY a.ID DESC";
				}

				// The CTE keeps one name row per account report, the one with the lowest ID, so
				// the name join adds no extra rows and filters see the name the page shows. The
				// count has no payments join and no paging.
				string sqlCount = $@"
with crs_first_names AS(
SELECT *
FROM (
    SELECT 
    an.ACCOUNT_REPORTS_ID,
    an.Name as canName,
	an.First_name as canFirstName,
	an.Last_name as canLastName,
    ROW_NUMBER() OVER (PARTITION BY an.ACCOUNT_REPORTS_ID ORDER BY an.ID) AS rn
    FROM CRS_ACCOUNT_NAMES an
) sub
WHERE rn = 1)

SELECT COUNT(*) FROM (
	SELECT a.ID
	FROM CRS_ACCOUNT_REPORTS a
	LEFT JOIN HBCURRENCY c ON a.ACCOUNT_BALANCE_CURR_CODE = c.CODE
	LEFT JOIN crs_first_names limitAcName on limitAcName.ACCOUNT_REPORTS_ID = a.ID
	WHERE a.REPORTING_FI_ID = {_db.Param("reportingFiId")} {whereAdded.ToString()}
) aids";

				// The payments left join, grouped per account, makes Payments the number of that
				// account's payment rows, 0 when there are none. The CASE expressions are repeated
				// in GROUP BY because they are selected. The aliases match the view model
				// properties that Dapper fills.
				string sql = $@"
with crs_first_names AS(
SELECT *
FROM (
    SELECT 
    an.ACCOUNT_REPORTS_ID,
    an.Name as canName,
	an.First_name as canFirstName,
	an.Last_name as canLastName,
    ROW_NUMBER() OVER (PARTITION BY an.ACCOUNT_REPORTS_ID ORDER BY an.ID) AS rn
    FROM CRS_ACCOUNT_NAMES an
) sub
WHERE rn = 1)

SELECT
	a.ID AS Id,
	COUNT(p.ID) as Payments,
	a.ACCOUNT_NUMBER AS ""Number"",
	a.ISJUR AS IsJur, 
	CASE
		WHEN a.ISJUR=1 THEN limitAcName.canName
		ELSE CONCAT(CONCAT(limitAcName.canFirstName , ' ') , limitAcName.canLastName)
	END as HolderName,
	a.ACCOUNT_BALANCE AS Balance,
	CASE
		WHEN a.ACCOUNT_BALANCE_CURR_CODE IS NULL THEN NULL
		ELSE CONCAT(CONCAT(CONCAT(a.ACCOUNT_BALANCE_CURR_CODE , ' (') , c.NAME) , ')')
	END AS BalanceCurrCode
FROM CRS_ACCOUNT_REPORTS a
LEFT JOIN CRS_ACCOUNT_PAYMENTS p ON a.ID = p.ACCOUNT_REPORTS_ID
LEFT JOIN HBCURRENCY c ON a.ACCOUNT_BALANCE_CURR_CODE = c.CODE
LEFT JOIN crs_first_names limitAcName on limitAcName.ACCOUNT_REPORTS_ID = a.ID
WHERE a.REPORTING_FI_ID = {_db.Param("reportingFiId")} {whereAdded.ToString()}
GROUP BY a.ID, a.ACCOUNT_NUMBER, a.ISJUR, 
	CASE
		WHEN a.ISJUR=1 THEN limitAcName.canName
		ELSE CONCAT(CONCAT(limitAcName.canFirstName , ' ') , limitAcName.canLastName)
	END, 
	a.ACCOUNT_BALANCE, 
	CASE
		WHEN a.ACCOUNT_BALANCE_CURR_CODE IS NULL THEN NULL
		ELSE CONCAT(CONCAT(CONCAT(a.ACCOUNT_BALANCE_CURR_CODE , ' (') , c.NAME) , ')')
	END
{sort} {limit}";

				// The count runs first, then the page, on the same connection with the same
				// parameters.
				var totalRec = await conn.ExecuteScalarAsync<int>(sqlCount, prms);

				IEnumerable<AccountViewModel> resRaw = await conn.QueryAsync<AccountViewModel>(sql, prms);
				List<AccountViewModel> res = resRaw.AsList();

				// Item1 is the total of matching rows and Item2 the rows of the page.
				return Result<Tuple<int, List<AccountViewModel>>>.Success(new Tuple<int, List<AccountViewModel>>(totalRec, res));
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Помилка при завантаженні інформації про рахунки (reportingFiId {reportingFiId}).", reportingFiId);
				return Result<Tuple<int, List<AccountViewModel>>>.Error("Помилка при завантаженні інформації про рахунки.");
			}
		}

		/// <summary>
		/// Loads the first receipt's SOAP bytes and passes them to DfsCheckSign, keeping only the
		/// XML out value, then parses it with ParseKvt1. A failure in loading, the sign check or
		/// parsing is logged and gives null.
		/// </summary>
		public async Task<ReceiptFirstViewModel?> ViewProtocolKvt1Async(long reportId)
		{
			ReceiptFirstViewModel? kvt1 = null;

			try
			{
				byte[] soapMessage = await GetReceiptAsync(reportId, SOAP.ReceiptType.Receipt1);
				_crypto.DfsCheckSign(soapMessage, out _, out _, out _, out _, out var xml);
				kvt1 = ParseKvt1(xml);
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Помилка при отриманні першої квитанції");
			}
			return kvt1;
		}

		/// <summary>
		/// Same flow as the first receipt, using the second receipt type and ParseKvt2; null again
		/// means that some step threw.
		/// </summary>
		public async Task<ReceiptSecondViewModel?> ViewProtocolKvt2Async(long reportId)
		{
			ReceiptSecondViewModel? kvt2 = null;

			try
			{
				byte[] soapMessage = await GetReceiptAsync(reportId, SOAP.ReceiptType.Receipt2);
				_crypto.DfsCheckSign(soapMessage, out _, out _, out _, out _, out var xml);
				kvt2 = ParseKvt2(xml);
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Помилка при отриманні першої квитанції");
			}
			return kvt2;
		}
	}
}
