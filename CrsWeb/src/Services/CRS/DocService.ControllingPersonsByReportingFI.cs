/*
 * Loads the controlling persons of the account reports belonging to one reporting financial
 * institution and returns them keyed by account report ID. Dapper splits each row of one flat SQL
 * join into part objects. A mapping lambda then builds each row into a ControllingPerson with at
 * most one residence country, TIN and address. LINQ grouping merges the duplicate rows that the
 * left joins produce. Names come from a second query on the same connection and are attached by
 * person ID.
 */
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using Dapper;
using System;
using System.Data;
using System.Linq;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
        private async System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<CrsWeb.Models.Doc.ControllingPerson>>> GetControllingPersonsRepDataByRepFIAsync(long repFiId, System.Data.IDbConnection connect)
        {
            // The constant "1 AS Id" columns give Dapper a split point for parts that have no key
            // column of their own. Because that column is never null, the part is not all-null, so
            // BirthInfo, CountryInfoDb and AddressFix objects are still created. The three left
            // joins multiply rows: a person with 2 residence countries, 2 TINs and 1 address comes
            // back as 2×2×1 = 4 rows.
            string select = @"SELECT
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
                WHERE car.REPORTING_FI_ID = " + _db.Param("repFiId");
            // splitOn names the first column of each part after ControllingPerson, in the same
            // order as the types array. Adding or moving a column in the SELECT must keep both in
            // step.
            var accountCtrlPersons = (await SqlMapper.QueryAsync<Tuple<long, ControllingPerson>>(
                connect,
                select,
                new[] { typeof(ControllingPerson), typeof(BirthInfo), typeof(CountryInfoDb), typeof(string), typeof(Tin), typeof(CrsRepAddress), typeof(AddressFix), typeof(long) },
                (obj) =>
                {
                    var ctrlPerson = obj[0] as ControllingPerson;
                    var birthInfo = obj[1] as BirthInfo;
                    var country1 = obj[2] as CountryInfoDb;
                    var country2 = obj[3] as string;
                    var tin = obj[4] as Tin;
                    var address = obj[5] as CrsRepAddress;
                    var addressFix = obj[6] as AddressFix;
                    var accRepId = Convert.ToInt64(obj[7]);
                    ctrlPerson!.Individual = new Person();
                    if (birthInfo is not null)
                    {
                        if (country1 is not null)
                        {
                            // A country code takes precedence over a former country name. With
                            // neither, an empty CountryInfo is set.
                            if (country1.CrsCountryCode.HasValue)
                            {
                                birthInfo.CountryInfo = new CountryInfo
                                {
                                    CountryCode = country1.CrsCountryCode,
                                };
                            }
                            else if (! string.IsNullOrEmpty(country1.FormerCountryName))
                            {
                                birthInfo.CountryInfo = new CountryInfo
                                {
                                    FormerCountryName = country1.FormerCountryName,
                                };
                            }
                            else
                            {
                                birthInfo.CountryInfo = new CountryInfo();
                            }
                        }
                        ctrlPerson.Individual.BirthInfo = birthInfo;
                    }
                    // The list is created on every row, so the merge below never sees null. An
                    // empty list means this row had no residence country.
                    ctrlPerson.Individual.ResCountryCode = new System.Collections.Generic.List<CrsCountryCode>();
                    if (country2 is not null)
                    {
                        // Text that is not a CrsCountryCode member name makes Enum.Parse throw,
                        // which fails the whole load.
                        ctrlPerson.Individual.ResCountryCode.Add(System.Enum.Parse<CrsCountryCode>(country2));
                    }
                    if (tin is not null)
                    {
                        ctrlPerson.Individual.Tin = new System.Collections.Generic.List<Tin> { tin };
                    }
                    if (address is not null)
                    {
                        // Each row carries one address, so its structured parts are attached
                        // before it is wrapped in a one-element list.
                        address.AddressFix = addressFix;
                        ctrlPerson.Individual.Address = new System.Collections.Generic.List<CrsRepAddress> { address };
                    }
                    return Tuple.Create(accRepId, ctrlPerson);
                },
                new { repFiId }, null, true, splitOn: "Id, Id, ResCountryCode, Id, Id, Id, AccRepId"))
                .GroupBy(x => x.Item1)
                .ToDictionary(
                    g => g.Key,
                    g => g.Select(x => x.Item2)
                          .GroupBy(p2 => p2.Id)
                          .Select(g2 =>
                          {
                              // The first instance of the person is kept, and its lists are
                              // rebuilt from all of the person's rows. In the 4-row example, it
                              // ends with 2 residence codes, 2 TINs and 1 address.
                              var person = g2.First();
                              // Residence codes are de-duplicated by value and sorted in enum
                              // order. If no row holds a code, the result is an empty list.
                              person.Individual.ResCountryCode = g2.Any(p => p.Individual.ResCountryCode is not null && p.Individual.ResCountryCode.Count > 0)
                                  ? g2.Select(p => p.Individual.ResCountryCode!.FirstOrDefault()).GroupBy(p => p).Select(d => d.First()).Order().ToList()
                                  : [];
                              // Each TIN repeats once per combination of the other joins, so TINs
                              // are de-duplicated by their database ID and ordered by ID. The next
                              // line does the same for addresses.
                              person.Individual.Tin = g2.Select(p => p.Individual.Tin?.FirstOrDefault()).Where(x => x is not null).GroupBy(p => p!.Id).Select(f => f.First()).OrderBy(x => x!.Id).ToList();
                              person.Individual.Address = g2.Select(p => p.Individual.Address?.FirstOrDefault()).Where(x => x is not null).GroupBy(p => p!.Id).Select(j => j.First()).OrderBy(x => x!.Id).ToList();
                              return person;
                          })
                          .AsList()
                );
            // When there are no rows, the name query is skipped and an empty dictionary is
            // returned.
            if (accountCtrlPersons.Any())
            {
                var customersOrgsNames = await GetCtrlPersonsNamesRepDataAsync(repFiId, connect);
                foreach (var item in accountCtrlPersons)
                {
                    foreach (var person in item.Value)
                    {
                        // Names are matched by controlling-person ID with a scan of the name
                        // results for each person. A person with no name entry gets an empty list
                        // rather than null.
                        person.Individual.Name = customersOrgsNames
                            .Where(t => t.Key == person.Id)
                            .Select(t => t.Value)
                            .FirstOrDefault() ?? [];
                    }
                }
            }
            // Keys are account report IDs, and each list holds one merged entry per controlling
            // person.
            return accountCtrlPersons;
        }
    }
}
