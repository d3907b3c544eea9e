/*
 * Loads controlling-person data for a set of account-report ids and updates a report's reporting
 * financial-institution row, both on a connection the caller supplies. The read puts the ids into
 * an IN list of parameters and uses Dapper multi-mapping to turn each joined row into a pair of
 * account-report id and person. It then merges the rows that the left joins multiply into one
 * person per account report, with distinct residence codes, TINs and addresses, and attaches names
 * from a second query. The update writes the DocSpec fields and a name into CRS_REPORTING_FI
 * inside the given transaction. It then reads that row's id and passes it on for the detail
 * update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CrsWeb.Models.Doc;
using ComponentsCommon.Interfaces;
using Dapper;
using System.Data;
using static ComponentsCommon.Interfaces.DbExtension;

namespace CrsWeb.Services.CRS;

/// <summary>
/// Сервис для работы с документами CRS
/// </summary>
public partial class DocService : IDocService
{
	/// <summary>
	/// Получает данные о контролирующих лицах для множества счетов
	/// </summary>
	/// <param name="accountIds">Идентификаторы счетов</param>
	/// <param name="connect">Соединение с базой данных</param>
	/// <returns>
	/// Словарь, где ключ - идентификатор счета, 
	/// значение - список информации о контролирующих лицах
	/// </returns>
	private async Task<Dictionary<long, List<ControllingPerson>>> 
		GetControllingPersonsRepDataByAccountIdsAsync(
			IEnumerable<long> accountIds, IDbConnection connect)
	{
		// SQL-запрос для получения данных о контролирующих лицах
		var sqlQueryPersons = @"SELECT
                    ccp.ID AS Id,
                    ccp.CTRL_PERSON_TYPE AS CtrlgPersonTypeValue,
                    1 AS Id,
                    ccp.BIRTH_DATE AS BirthDateValue,
                    ccp.BIRTH_CITY AS City,
                    ccp.BIRTH_CITY_SUBENTITY AS CitySubentity,
                    1 AS Id,
                    ccp.BIRTH_COUNTRY_CODE AS CrsCountryCode,
                    ccp.BIRTH_FORMER_COUNTRY_NAME AS FormerCountryName,
                    
                    cac.RES_COUNTRY_CODE AS ResCountryCode,
                    
                    cat.ID AS Id,
                    cat.ISSUED_BY AS IssuedBy,
                    cat.TIN AS Value,
                    
                    caa.ID AS Id,
                    caa.ADDRESS_TYPE AS LegalAddressTypeValue,
                    caa.COUNTRY_CODE AS CountryCode,
                    caa.ADDRESS_FREE AS AddressFree,
                    
                    1 AS Id,
                    caa.STREET AS Street,
                    caa.BUILDING_NUM AS BuildingIdentifier,
                    caa.SUITE_NUM AS SuiteIdentifier,
                    caa.FLOOR_NUM AS FloorIdentifier,
                    caa.DISTRICT_NAME AS DistrictName,
                    caa.POB AS POB,
                    caa.POST_CODE AS PostCode,
                    caa.CITY AS City,
                    caa.COUNTRY_SUBENTITY AS CountrySubentity,

					car.ID as AccRepId
				FROM CRS_CTRL_PERSON ccp
				JOIN CRS_ACCOUNT_REPORTS car ON car.ID = ccp.ACCOUNT_REPORTS_ID
				LEFT JOIN CRS_ACCOUNT_COUNTRIES cac ON cac.CTRL_PERSON_ID = ccp.ID
				LEFT JOIN CRS_ACCOUNT_TINS cat ON cat.CTRL_PERSON_ID = ccp.ID
                LEFT JOIN CRS_ACCOUNT_ADDRESSES caa ON caa.CTRL_PERSON_ID = ccp.ID
                WHERE car.ID IN (";

		// Параметры для SQL-запроса
		var repParam = new DynamicParameters();
		// Each id gets its own parameter named item0, item1 and so on, and these are appended to
		// the IN list with commas between them. For example, two ids give a list of two _db.Param
		// placeholders. The ids are compared with CRS_ACCOUNT_REPORTS.ID.
		int i = 0;
		foreach (long accountId in accountIds)
		{
			repParam.Add("item" + i, accountId);
			sqlQueryPersons += (i > 0 ? "," : String.Empty) + _db.Param("item" + i);
			i++;
		}
		sqlQueryPersons += ")";

		// Dapper calls this once per row with eight objects, in the order of jonTypes. The
		// sections are cut at the splitOn column names.
		Func<object[], Tuple<long, ControllingPerson>> personMap =
			(obj) =>
			{
				ControllingPerson person = obj[0] as ControllingPerson;

				// Данные о дате и месте рождения контролирующего лица
				BirthInfo? birthInfo = obj[1] as BirthInfo;
				CountryInfoDb? countryInfoDb = obj[2] as CountryInfoDb;

				// Individual is always replaced with a fresh Person, so the nested data is built
				// only from the split sections.
				person.Individual = new Person();
				if (birthInfo != null)
				{
					// The country is chosen in this order: the code if present, otherwise a
					// non-empty former name, otherwise an empty CountryInfo. If the country
					// section is null, the BirthInfo's own CountryInfo is left unchanged.
					if (countryInfoDb != null)
					{
						if (countryInfoDb.CrsCountryCode != null)
						{
							birthInfo.CountryInfo = new CountryInfo
							{
								CountryCode = countryInfoDb.CrsCountryCode.Value
							};
						}
						else if (!String.IsNullOrEmpty(countryInfoDb.FormerCountryName))
						{
							birthInfo.CountryInfo = new CountryInfo
							{
								FormerCountryName = countryInfoDb.FormerCountryName
							};
						}
						else
							birthInfo.CountryInfo = new CountryInfo();
					}
					person.Individual.BirthInfo = birthInfo;
				}

				// Налоговый резидент контролирующего лица
				person.Individual.ResCountryCode = new List<CrsCountryCode> { };
				// The residence code arrives as text. Enum.Parse throws if it does not match a
				// CrsCountryCode member name.
				string? resCountryCode = obj[3] as string;
				if (resCountryCode != null)
				{
					person.Individual.ResCountryCode.Add(
						Enum.Parse<CrsCountryCode>(resCountryCode));
				}

				// Информация о налоговом резиденте контролирующего лица
				Tin? tin = obj[4] as Tin;
				if (tin != null)
				{
					person.Individual.Tin = new List<Tin>() { tin };
				}

				// Адрес контролирующего лица
				CrsRepAddress? address = obj[5] as CrsRepAddress;
				AddressFix? addressFix = obj[6] as AddressFix;
				if (address != null)
				{
					address.AddressFix = addressFix;
					person.Individual.Address = new List<CrsRepAddress>() { address };
				}

				// The account-report id from the last section is unboxed to long. It becomes the
				// key used for grouping below.
				long accountRepId = (long)obj[7];
				return Tuple.Create(accountRepId, person);
			};

		var jonTypes = new Type[] { typeof(ControllingPerson), typeof(BirthInfo),
            typeof(CountryInfoDb), typeof(string), typeof(Tin), 
			typeof(CrsRepAddress), typeof(AddressFix), typeof(long) }; 

		// The seven split columns produce eight sections. The constant "1 AS Id" columns give the
		// birth, birth-country and fixed-address sections a column to split on.
		var persons = await connect.QueryAsync<Tuple<long, ControllingPerson>>(
			sqlQueryPersons, jonTypes,
			personMap,
			repParam, splitOn: "Id, Id, ResCountryCode, Id, Id, Id, AccRepId");

		// Each SQL row is one combination of country, TIN and address for a person, because of the
		// three left joins. Rows are therefore grouped by the pair (account-report id, person id).
		List<Tuple<long, ControllingPerson>> accountCtrlPersons =
			persons.ToList() ?? new List<Tuple<long, ControllingPerson>> { };
		Dictionary<long, List<ControllingPerson>> accountCtrlPersonsDict =
			accountCtrlPersons
				.GroupBy(x => new
				{
					AccId = x.Item1,
					PersonId = x.Item2.Id
				})
				.Select(g =>
				{
					// The first row's person object is kept and its lists are overwritten with
					// values merged from all rows of the group. For example, 2 countries and 3
					// TINs give 6 rows, which merge into 2 codes and 3 TINs.
					var t = g.First();
					var person = t.Item2;

					// Each row's single code is taken and duplicates are removed. The codes are
					// then sorted by enum value.
					person.Individual.ResCountryCode = g.Any(p => p.Item2.Individual.ResCountryCode.Count > 0) ? g
						.Select(p => p.Item2.Individual.ResCountryCode.FirstOrDefault())
						.GroupBy(p => p).Select(d => d.First())
						.Order().ToList()
						: new List<CrsCountryCode> { };

					// Rows without a TIN are dropped. The remaining TINs are deduplicated by Id
					// and ordered by Id.
					person.Individual.Tin = g
						.Select(p => p.Item2.Individual.Tin?.FirstOrDefault())
						.Where(x => x != null)
						.GroupBy(p => p.Id)
						.Select(f => f.First())
						.OrderBy(x => x.Id)
						.ToList();

					// Addresses are merged the same way as TINs: nulls dropped, distinct by Id,
					// ordered by Id.
					person.Individual.Address = g
						.Select(p => p.Item2.Individual.Address?.FirstOrDefault())
						.Where(x => x != null)
						.GroupBy(p => p.Id)
						.Select(j => j.First())
						.OrderBy(x => x.Id)
						.ToList();

					return t;
				})
				.GroupBy(x => x.Item1)
				.Select(g => new
				{ 
					Key = g.Key, 
					Value = g.Select(x => x.Item2).ToList() 
				})
				.ToDictionary(x => x.Key, x => x.Value);

		// Загружаем имена контролирующих лиц
		if (accountCtrlPersonsDict.Any())
		{
			// Загружаем все имена контролирующих лиц
			var ctlPerNameDict = 
				await GetCtrlPersonsNamesRepDataByAccountsAsync(accountIds, connect);

			// Присваиваем имена каждому контролирующему лицу
			foreach(var accountCtrlPerson in accountCtrlPersonsDict)
			{
				// Names come from GetCtrlPersonsNamesRepDataByAccountsAsync and are matched on
				// person id. A person with no entry gets an empty list, not null.
				foreach (ControllingPerson person in accountCtrlPerson.Value)
				{
					person.Individual.Name = ctlPerNameDict
						.Where(t => t.Key == person.Id)
						.Select(t => t.Value)
						.FirstOrDefault() ?? new List<Name> { };
				}
			}
		}

		// Account reports that have no controlling persons have no key in the dictionary.
		return accountCtrlPersonsDict;
	}

	/// <summary>
	/// Обновляет данные о финансовой организации-отчетчике
	/// </summary>
	/// <param name="repInfo">Информация о финансовом отчете</param>
	/// <param name="repId">Идентификатор отчета</param>
	/// <param name="connect">Соединение с базой данных</param>
	/// <param name="trn">Транзакция базы данных</param>
	private async Task UpdateReportingFIDataAsync(CrsReportInfoDataModel repInfo,
		long repId, IDbConnection connect, IDbTransaction trn)
	{
		// SQL-запрос для обновления данных о финансовой организации-отчетчике
		var sqlQuery = @$"UPDATE CRS_REPORTING_FI SET
									DOC_TYPE_INDIC = {_db.Param("DOC_TYPE_INDIC")},
									DOC_REF_ID = {_db.Param("DOC_REF_ID")},
									CORR_DOC_REF_ID = {_db.Param("CORR_DOC_REF_ID")},
									NAME = {_db.Param("NAME")}
								WHERE REPORT_ID = {_db.Param("REPORT_ID")}";

		// Параметры для SQL-запроса
		var repParam = new DynamicParameters();
		// The update targets the CRS_REPORTING_FI row whose REPORT_ID equals repId.
		repParam.Add("REPORT_ID", repId);

		// Takes the first name whose Action is not Deleted. A missing list, no such name, or an
		// empty value all write NULL.
		string? name = repInfo.ReportingFI.Name?.Where(
				n => n.Action != RecordAction.Deleted).FirstOrDefault()?.Value;
		repParam.Add("NAME", String.IsNullOrEmpty(name) ? null : name); 

		// All three doc parameters are always added because the SQL references every one of them.
		// Without a DocSpec, the three columns are set to NULL.
		if (repInfo.ReportingFI.DocSpec != null)
		{
			// DocTypeIndic is stored as the text returned by ToString, or NULL when it is absent.
			repParam.Add("DOC_TYPE_INDIC", repInfo.ReportingFI.DocSpec.DocTypeIndic?.ToString());
			repParam.Add("DOC_REF_ID", repInfo.ReportingFI.DocSpec.DocRefId);
			repParam.Add("CORR_DOC_REF_ID", repInfo.ReportingFI.DocSpec.CorrDocRefId);
		}
		else
		{
			repParam.Add("DOC_TYPE_INDIC", null);
			repParam.Add("DOC_REF_ID", null);
			repParam.Add("CORR_DOC_REF_ID", null);
		}

		// Обновляем данные о финансовой организации-отчетчике
		await connect.ExecuteAsync(sqlQuery, repParam, trn);
		// The id is read in the same transaction, after the update. When no row has this
		// REPORT_ID, the update changes nothing, this returns null, and the detail update is
		// skipped.
		long? repFiId = await connect.QueryFirstOrDefaultAsync<long?>(
			"SELECT ID FROM CRS_REPORTING_FI " +
				$"WHERE REPORT_ID = {_db.Param("REPORT_ID")}", 
					new { REPORT_ID = repId }, trn);

		// Обновляем данные об отчетчике
		if (repFiId != null)
		{
			// Only the row id found above is passed on, together with the same ReportingFI,
			// connection and transaction.
			await UpdateReportingFIInfoDataAsync(repInfo.ReportingFI, repFiId, connect, trn);
		}
	}
}
