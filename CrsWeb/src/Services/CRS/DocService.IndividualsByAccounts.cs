/*
 * Loads CRS reporting data for individual account holders by account ids and turns it into Person
 * objects. One SQL query left-joins account reports with their residence countries, TINs and
 * addresses. Dapper splits each row into seven objects, and a mapping callback builds a Person for
 * every row holding at most one country, TIN and address. Rows are then grouped by report id so
 * that each Person gathers its distinct countries, TINs and addresses. Names are filled in
 * afterwards from a second lookup on the same connection.
 */
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using Dapper;
using System.Data.Common;
using System.Xml.Serialization;
namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {

        /// <summary>
        /// Runs both queries on the connection the caller passes in and returns one Person per
        /// matching report id.
        /// </summary>
        private async Task<List<CrsWeb.Models.Doc.Person>> GetIndividualsRepDataByAccountIdsAsync(
            IEnumerable<long> accountIds,
            System.Data.IDbConnection connect // 1. Принимаем существующее соединение или транзакцию
        )
        {
            // 2. Формируем запрос
            var sql = @"SELECT
                    car.ID AS Id,
                    1 AS Id,
                    car.BIRTH_DATE AS BirthDateValue,
                    car.BIRTH_CITY AS City,
                    car.BIRTH_CITY_SUBENTITY AS CitySubentity,
                    1 AS Id,
                    car.BIRTH_COUNTRY_CODE AS CrsCountryCode,
                    car.BIRTH_FORMER_COUNTRY_NAME AS FormerCountryName,
                    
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
                    caa.COUNTRY_SUBENTITY AS CountrySubentity
				FROM CRS_ACCOUNT_REPORTS car
				LEFT JOIN CRS_ACCOUNT_COUNTRIES cac ON cac.ACCOUNT_REPORTS_ID = car.ID
				LEFT JOIN CRS_ACCOUNT_TINS cat ON cat.ACCOUNT_REPORTS_ID  = car.ID
                LEFT JOIN CRS_ACCOUNT_ADDRESSES caa ON caa.ACCOUNT_REPORTS_ID = car.ID
                WHERE car.ID IN (";
            // Each id becomes its own parameter item0, item1 and so on, and the placeholder from
            // _db.Param is appended to the IN list. For example, ids {5, 9} add item0=5 and
            // item1=9 and put two placeholders inside IN (...).
            var p = new DynamicParameters();
            int i = 0;
            foreach (var item in accountIds)
            {
                p.Add("item" + i.ToString(), item);
                // The comma is left out only before the first placeholder, where i is still 0.
                sql += (i != 0 ? "," : string.Empty) + _db.Param("item" + i.ToString());
                i += 1;
            }
            // Columns are cut into objects at each splitOn name in order. The report Id opens
            // Person, and the constant 1 AS Id columns open BirthInfo, CountryInfoDb and
            // AddressFix. ResCountryCode is read as a plain string, and cat.ID and caa.ID open Tin
            // and CrsRepAddress. The constant columns give those three objects a non-null split
            // column, while Tin and address depend on whether the left join found a row.
            sql += ")";

            // 3. Выполняем ОДИН запрос
            var res = await connect.QueryAsync<Person, CrsWeb.Models.Doc.BirthInfo, CrsWeb.Models.Doc.CountryInfoDb, string, CrsWeb.Models.Doc.Tin, CrsWeb.Models.Doc.CrsRepAddress, CrsWeb.Models.Doc.AddressFix, Person>(sql,
                (person, birthInfo, countryInfo, resCountryCode, tin, address, fix) =>
                {
                    if (birthInfo != null)
                    {
                        // 1. Формируем CountryInfo
                        if (countryInfo != null)
                        {
                            // A country code takes precedence, and the former country name is used
                            // only when the code is null and the name is non-empty.
                            if (countryInfo.CrsCountryCode != null)
                            {
                                birthInfo.CountryInfo = new CrsWeb.Models.Doc.CountryInfo()
                                {
                                    CountryCode = countryInfo.CrsCountryCode.Value
                                };
                            }
                            else if (!string.IsNullOrEmpty(countryInfo.FormerCountryName))
                            {
                                birthInfo.CountryInfo = new CrsWeb.Models.Doc.CountryInfo()
                                {
                                    FormerCountryName = countryInfo.FormerCountryName
                                };
                            }
                        }

                        // 2. Проверяем: любое реальное значение в BirthInfo?
                        if (birthInfo.BirthDateValue.HasValue
                            || !string.IsNullOrEmpty(birthInfo.City)
                            || !string.IsNullOrEmpty(birthInfo.CitySubentity)
                            || birthInfo.CountryInfo != null)
                        {
                            // BirthInfo is attached only when at least one birth value is present,
                            // so a report with no birth data leaves person.BirthInfo null rather
                            // than holding an empty object.
                            person.BirthInfo = birthInfo;
                        }
                        // иначе — person.BirthInfo остаётся null
                    }

                    // The list is created on every row, even one without a country, because the
                    // grouping step reads ResCountryCode.Count on each row.
                    person.ResCountryCode = new List<CrsCountryCode>();
                    // Enum.Parse throws if the stored code is not the name of a CrsCountryCode
                    // member.
                    if (resCountryCode != null)
                    {
                        // Парсинг строки "RU" → CrsCountryCode.RU
                        person.ResCountryCode.Add(Enum.Parse<CrsCountryCode>(resCountryCode));
                    }

                    if (tin != null)
                        person.Tin = new List<Tin>() { tin };

                    if (address != null)
                    {
                        // The address-detail columns from the same row are attached to the address
                        // before it is wrapped in a single-element list.
                        address.AddressFix = fix;
                        person.Address = new List<CrsRepAddress>() { address };
                    }

                    return person;
                },
                p
                , splitOn: "Id, Id, ResCountryCode, Id, Id, Id");

            // 4. Агрегируем структуры (объединяем все поля)
            var individuals = res
                            .GroupBy(x => x.Id)
                            .Select(g =>
                            {
                                // A report with 2 residence countries, 3 TINs and 1 address comes
                                // back as 2×3×1 = 6 rows that share one Id. The first row's Person
                                // is reused, and its birth data stands for the whole group because
                                // those columns come from the report row itself. Countries from
                                // all rows are reduced to distinct values sorted in enum order.
                                var cp = g.First();

                                // Объединяем ResCountryCode из всех строк этой группы
                                cp.ResCountryCode = g.Any(p => p.ResCountryCode.Count > 0)
                                    ? g.Select(p => p.ResCountryCode.FirstOrDefault())
                                      .GroupBy(p => p)
                                      .Select(p => p.First())
                                      .OrderBy(p => p)
                                      .ToList()
                                    : new List<CrsCountryCode>();

                                // TINs from rows whose join found one are deduplicated by TIN Id
                                // and sorted by it, so the 6 rows in the example give back 3 TINs.
                                cp.Tin = g.Select(p => p.Tin?.FirstOrDefault())
                                                    .Where(x => x != null)
                                                    .GroupBy(p => p.Id)
                                                    .Select(e => e.First())
                                                    .OrderBy(x => x.Id)
                                                    .ToList();

                                // Addresses are merged the same way, keyed and ordered by address
                                // Id.
                                cp.Address = g.Select(p => p.Address?.FirstOrDefault())
                                                         .Where(x => x != null)
                                                         .GroupBy(p => p.Id)
                                                         .Select(i => i.First())
                                                         .OrderBy(x => x.Id)
                                                         .ToList();

                                return cp;
                            }
                        ).AsList();

            // 5. Загружаем имена (отдельный запрос, так как это другая сущность/таблица)
            if (individuals.Any())
            {
                // Names are fetched only when some report matched, using the same id list and
                // connection.
                var listNames = await GetIndividualNamesRepDataByAccountsAsync(accountIds, connect);
                foreach (var individ in individuals)
                {
                    // Names are matched on the report Id, and an individual with no entry gets an
                    // empty list rather than null.
                    individ.Name = listNames
                        .Where(t => t.Key == individ.Id)
                        .Select(t => t.Value).FirstOrDefault() ?? new List<Name>();
                }
            }

            return individuals;
        }

    }
}
