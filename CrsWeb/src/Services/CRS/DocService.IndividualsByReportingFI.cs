/*
 * Loads CRS reporting data for the individual account holders of one reporting financial
 * institution and returns one Person per account report. One joined SQL query returns a row for
 * each combination of residence country, TIN and address. Dapper splits each row into seven
 * objects, and the map callback builds a Person holding at most one of each. The rows are then
 * grouped by report Id to merge those values into lists, and names from a second query are
 * attached by the same Id.
 */
using System.Data;
using System.Xml.Serialization;
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using Dapper;

namespace CrsWeb.Services.CRS;

public partial class DocService : IDocService
{
    private async Task<List<Person>> GetIndividualsRepDataByRepFIAsync(long repFiId, IDbConnection connect)
    {
        // Each "Id" alias, including the literal 1 columns for segments with no key of their own,
        // marks where splitOn starts the next mapped object, so the column order must match the
        // type list in QueryAsync. isJur is bound to 0 below, so only rows with ISJUR = 0 are
        // read.
        var query = $@"SELECT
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
                WHERE car.REPORTING_FI_ID = {_db.Param(nameof(repFiId))}
				AND car.ISJUR = {_db.Param("isJur")}";

        // Because of the three LEFT JOINs, a report with 2 residence countries and 3 TINs yields 6
        // rows, so the callback sees the same person several times.
        var individuals = await connect.QueryAsync<Person, BirthInfo, CountryInfoDb, string, Tin, CrsRepAddress, AddressFix, Person>(
             query, (x, birthInfo, countryCodes, resCountryCode, tin, address, countrySubdivision) =>
             {
                 if (birthInfo != null)
                 {
                     if (countryCodes != null)
                     {
                         // A numeric country code takes precedence over a former country name;
                         // with neither, CountryInfo stays unset.
                         if (countryCodes.CrsCountryCode.HasValue)
                         {
                             birthInfo.CountryInfo = new CountryInfo
                             {
                                 CountryCode = countryCodes.CrsCountryCode.Value
                             };
                         }
                         else
                         {
                             if (!string.IsNullOrEmpty(countryCodes.FormerCountryName))
                             {
                                 birthInfo.CountryInfo = new CountryInfo
                                 {
                                     FormerCountryName = countryCodes.FormerCountryName
                                 };
                             }
                         }
                     }

                     // BirthInfo is attached only when the date, city, subentity or country is
                     // present, so an all-empty birth segment leaves x.BirthInfo unset.
                     if ((birthInfo.BirthDateValue != null)
                         || (!string.IsNullOrEmpty(birthInfo.City)
                            || !string.IsNullOrEmpty(birthInfo.CitySubentity)
                            || birthInfo.CountryInfo != null))
                     {
                         x.BirthInfo = birthInfo;
                     }
                 }

                 x.ResCountryCode = new List<CrsCountryCode>();
                 if (resCountryCode != null)
                 {
                     // Enum.Parse throws ArgumentException if the stored code is not a
                     // CrsCountryCode member name.
                     x.ResCountryCode.Add(Enum.Parse<CrsCountryCode>(resCountryCode));
                 }

                 if (tin != null)
                     x.Tin = [tin];

                 if (address != null)
                 {
                     // The street-level parts are nested inside the address object rather than
                     // kept on the person.
                     address.AddressFix = countrySubdivision;
                     x.Address = [address];
                 }

                 return x;
             },
             new { repFiId, isJur = 0 },
             splitOn: "Id, Id, ResCountryCode, Id, Id, Id");

        // The first row's Person is kept, and its list fields are rebuilt from all rows in its
        // group. In the 6-row example, the countries collapse to 2 distinct values in enum order
        // and the TINs to 3 distinct Ids.
        var groupedIndividuals = individuals
            .GroupBy(x => x.Id)
            .Select(g =>
            {
                var cp = g.First();
                cp.ResCountryCode = g.Any(p => p.ResCountryCode.Count > 0) ? g.Select(p => p.ResCountryCode.FirstOrDefault()).GroupBy(p => p, p => p).Select(c => c.First()).Order().ToList() : [];
                // TINs and addresses are deduplicated by their own Id and sorted by it, which
                // drops the repeats produced by the join.
                cp.Tin = (from g2 in g.Select(p => p.Tin?.FirstOrDefault()).Where(x => x != null)
                          where g2 != null
                          group g2 by g2.Id into e
                          select e.First()).OrderBy(x => x.Id).ToList();
                cp.Address = (from g2 in g.Select(p => p.Address?.FirstOrDefault()).Where(x => x != null)
                              where g2 != null
                              group g2 by g2.Id into i
                              select i.First()).OrderBy(x => x.Id).ToList();
                return cp;
            });

        var individualsList = groupedIndividuals.AsList();
        // The names query runs only when at least one individual was found.
        if (individualsList.Any())
        {
            var individualNames = await GetIndividualNamesRepDataAsync(repFiId, connect);

            foreach (var individ in individualsList)
            {
                // Names are matched by report Id; a person with no name entry gets an empty list
                // instead of null.
                individ.Name = individualNames
                .Where(t => t.Key == individ.Id)
                .Select(t => t.Value)
                .FirstOrDefault() ?? [];
            }
        }

        return individualsList;
    }
}
