/*
 * Loads the controlling persons of one account report with a single flat join query, rebuilds each
 * person's nested individual data from the row segments, then folds duplicate rows into one object
 * per person. The LEFT JOINs on countries, TINs and addresses return one row per combination, so a
 * person with two TINs and two addresses comes back as four rows. Grouping by person Id and
 * removing repeated TINs and addresses by their own Id undoes this. Names are loaded afterwards
 * through GetNamesRepDataAsync, one call per person on the same connection.
 */
using Ardalis.Result;
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using Dapper;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
        private async Task<List<ControllingPerson>> GetControllingPersonRepDataAsync(long accRepId, IDbConnection connect)
        {
            List<ControllingPerson> ListResult = new List<ControllingPerson>();

            // The constant 1 AS Id columns give Dapper a non-null split column, so BirthInfo, the
            // birth country object and AddressFix are created even when all their data columns are
            // NULL. The TIN and address segments split on real ids and come back null when their
            // join finds no row.
            string masterSql = $"""
               SELECT
                   ccp.ID AS Id,
                   ccp.CTRL_PERSON_TYPE AS CtrlgPersonTypeValue,
               	ccp.ISFROM701,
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
                   caa.COUNTRY_SUBENTITY AS CountrySubentity
               	FROM CRS_CTRL_PERSON ccp
               	LEFT JOIN CRS_ACCOUNT_COUNTRIES cac ON cac.CTRL_PERSON_ID = ccp.ID
               	LEFT JOIN CRS_ACCOUNT_TINS cat ON cat.CTRL_PERSON_ID = ccp.ID
                   LEFT JOIN CRS_ACCOUNT_ADDRESSES caa ON caa.CTRL_PERSON_ID = ccp.ID
                   WHERE ccp.ACCOUNT_REPORTS_ID = {_db.Param("AccRepId")}
               """;

                // The six split names map in order onto the boundaries between the seven input
                // types: birth info, birth country, residence code string, TIN, address and
                // address detail.
                var masterData = await connect.QueryAsync<ControllingPerson, BirthInfo, CountryInfoDb, string, Tin, CrsRepAddress, AddressFix, ControllingPerson>(
            masterSql,
            (controllingPerson, birthInfo, resCountry, resCountryCode, tin, address, fix) =>
            {
                // A fresh Person is built for every row; only the first row's object survives the
                // grouping below.
                controllingPerson.Individual = new Person();
                if (birthInfo != null)
                {
                    // --- CountryInfo ---

                    if (resCountry != null)
                    {
                        // The code takes precedence over the former name, so a row with both set
                        // keeps only the code.
                        if (resCountry.CrsCountryCode.HasValue)
                        {
                            birthInfo.CountryInfo = new CountryInfo
                            {
                                CountryCode = resCountry.CrsCountryCode.Value
                            };
                        }
                        else if (!string.IsNullOrEmpty(resCountry.FormerCountryName))
                        {
                            birthInfo.CountryInfo = new CountryInfo
                            {
                                FormerCountryName = resCountry.FormerCountryName
                            };
                        }
                        else
                        {
                            birthInfo.CountryInfo = new CountryInfo(); // пустой вариант
                        }
                    }
                    controllingPerson.Individual.BirthInfo = birthInfo;
                }

                // This is set on every row, even without a country, so the grouping step can read
                // Count without a null check on the list.
                controllingPerson.Individual.ResCountryCode = [];
                if (resCountryCode != null)
                {
                    // Enum.Parse throws on text that names no CrsCountryCode member, which fails
                    // the whole query.
                    controllingPerson.Individual.ResCountryCode.Add(Enum.Parse<CrsCountryCode>(resCountryCode));
                }

                if (tin != null)
                {
                    controllingPerson.Individual.Tin = [tin];
                }

                if (address != null)
                {
                    address.AddressFix = fix;
                    controllingPerson.Individual.Address = [address];
                }

                return controllingPerson;
            },
            new { AccRepId = accRepId },
            splitOn: "Id, Id, ResCountryCode, Id, Id, Id"
            );
            // Each group returns its first row object, reused and given the merged lists.
            var groupedIndividuals = masterData
                .GroupBy(p => p.Id)
                .Select(g =>
                {
                    var first = g.First();

                    // Because the joins multiply rows, either every row of a person carries a
                    // residence code or none does. The codes are made distinct and sorted by enum
                    // value, so rows with codes B, A, B give [A, B].
                    first.Individual.ResCountryCode = g.Any(p => p.Individual.ResCountryCode != null && p.Individual.ResCountryCode.Count > 0)
                    ? g.Select(p => p.Individual.ResCountryCode.FirstOrDefault()).GroupBy(c => c).Select(c => c.First()).Order().ToList()
                    : new List<CrsCountryCode>();

                    // A TIN repeated across address or country rows appears once, ordered by its
                    // Id; addresses are merged the same way on the next line.
                    first.Individual.Tin = g.Select(p => p.Individual?.Tin?.FirstOrDefault()).Where(x => x != null).GroupBy(p => p.Id).Select(e => e.First()).OrderBy(x => x.Id).ToList();

                    first.Individual.Address = g.Select(p => p.Individual?.Address?.FirstOrDefault()).Where(x => x != null).GroupBy(p => p.Id).Select(i => i.First()).OrderBy(x => x.Id).ToList();

                    return first;
                });

            ListResult = groupedIndividuals.ToList();

            if (ListResult.Any())
            {
                foreach (ControllingPerson accMsg in ListResult)
                {
                    Person controllingPersonIndividual = accMsg.Individual;

                    // A null accRepId together with the person Id selects names by controlling
                    // person. The calls are awaited one at a time because they share connect.
                    var controllingPersonIndividualNames = await GetNamesRepDataAsync(accRepId: null, ctrlPerson: accMsg.Id, connect: connect);
                    controllingPersonIndividual.Name = controllingPersonIndividualNames;
                }
            }

            // The list is empty when the report has no controlling persons.
            return ListResult;
        }
    }
}
