/*
 * Loads CRS account-report data for organisations, by a list of report ids, and for a single
 * individual, using Dapper multi-mapping over LEFT JOINs from CRS_ACCOUNT_REPORTS to its country,
 * TIN, name and address tables. The joins produce one row per combination of child rows, so each
 * mapped row carries at most one child of each kind in one-element lists. The rows are then
 * grouped by report Id and merged into one object per report, with duplicate children removed by
 * Id and the lists sorted. Individual names are not joined here but fetched afterwards by a
 * separate call.
 */
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using Dapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace CrsWeb.Services.CRS
{
	public partial class DocService : IDocService
	{
		/// <summary>
		/// Returns one Organisation per matching report id; ids with no report row produce no
		/// entry.
		/// </summary>
		private async Task<List<Organisation>> GetOrganisationsRepDataByAccountIdsAsync(
			IEnumerable<long> accountIds, IDbConnection connect)
		{
			// Column order must match the type array and splitOn below: each section starts at its
			// split column (ResCountryCode, then each Id), and the constant 1 gives the AddressFix
			// section a non-null leading column.
			var sql = @"SELECT
                    car.ID AS Id,
                                        
                    cac.RES_COUNTRY_CODE AS ResCountryCode,
                    
                    cat.ID AS Id,
                    cat.ISSUED_BY AS IssuedBy,
                    cat.IN_TYPE AS INType,
                    cat.TIN AS Value,
                    
                    can.ID AS Id,
                    can.NAME_TYPE AS NameType,
                    can.NAME AS Value,
                    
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
				LEFT JOIN CRS_ACCOUNT_COUNTRIES cac ON cac.ACCOUNT_REPORTS_ID  = car.ID
				LEFT JOIN CRS_ACCOUNT_TINS cat ON cat.ACCOUNT_REPORTS_ID  = car.ID
				LEFT JOIN CRS_ACCOUNT_NAMES can ON can.ACCOUNT_REPORTS_ID = car.ID
                LEFT JOIN CRS_ACCOUNT_ADDRESSES caa ON caa.ACCOUNT_REPORTS_ID  = car.ID
                WHERE car.ID IN (";

			var parameters = new DynamicParameters();

			int i = 0;
			// Each id gets its own named parameter item0, item1 and so on, and the text from
			// _db.Param for that name is appended to the IN list, comma-separated after the first.
			foreach (var id in accountIds)
			{
				parameters.Add($"item{i}", id);

				sql += (i == 0 ? string.Empty : ",") + _db.Param($"item{i}");
				i++;
			}
			sql += ")";

			var res = await SqlMapper.QueryAsync<Organisation>(
				  connect, sql,
				  new[]
				  {
						typeof(Organisation),
						typeof(string),
						typeof(InType),
						typeof(OrganisationName),
						typeof(CrsRepAddress),
						typeof(AddressFix)
				  },
				  obj =>
				  {
					  // obj holds one object per type in the array above, in the same order, for
					  // the current joined row.
					  var organisation = obj[0] as Organisation;

					  var resCountryCodeTable = obj[1] as string;

					  var inTable = obj[2] as InType;

					  var nameTable = obj[3] as OrganisationName;

					  var addressTable = obj[4] as CrsRepAddress;
					  var addressFix = obj[5] as AddressFix;

					  // Always set, so the merge step can read ResCountryCode.Count without a null
					  // check.
					  organisation.ResCountryCode = new List<CrsCountryCode>();

					  if (resCountryCodeTable != null)
						  organisation.ResCountryCode.Add(Enum.Parse<CrsCountryCode>(resCountryCodeTable));

					  if (inTable != null) organisation.In = new List<InType> { inTable };
					  if (nameTable != null) organisation.Name = new List<OrganisationName> { nameTable };
					  if (addressTable != null)
					  {
						  // The address-fix columns come from the same address row, so they are
						  // attached only when that address exists.
						  addressTable.AddressFix = addressFix;
						  organisation.Address = new List<CrsRepAddress> { addressTable };
					  }


					  return organisation;
				  }, parameters, splitOn: "ResCountryCode, Id, Id, Id, Id");

			// With 2 residence countries, 2 TINs, 1 name and 1 address, a report yields 2×2×1×1 =
			// 4 rows; grouping by Id merges them back into one organisation.
			var groupResult = res.GroupBy(x => x.Id);

			var result = groupResult.Select(g =>
			{
				// The first row's object is kept and its lists are replaced by the merged ones
				// from all rows in the group.
				var organisation = g.First();

				// Distinct country codes in enum order; an empty list when no row of the group
				// carried a code.
				organisation.ResCountryCode = g.Any(p => p.ResCountryCode.Count > 0) ?
					g.Select(p => p.ResCountryCode.FirstOrDefault())
						.Select(p => p)
						.GroupBy(p => p)
						.Select(c => c.First())
						.Order()
						.ToList() : [];

				// Each child kind is deduplicated by its own Id, since the cross join repeats it
				// once per combination of the other tables, then ordered by Id.
				organisation.In = g.Select(p => p.In?.FirstOrDefault())
					.Where(x => x != null)
					.Select(p => p)
					.GroupBy(p => p.Id)
					.Select(e => e.First())
					.OrderBy(p => p.Id)
					.ToList();

				organisation.Name = g.Select(p => p.Name?.FirstOrDefault())
					.Where(x => x != null)
					.Select(p => p)
					.GroupBy(p => p.Id)
					.Select(i => i.First())
					.OrderBy(p => p.Id)
					.ToList();

				organisation.Address = g.Select(p => p.Address?.FirstOrDefault())
					.Where(x => x != null)
					.Select(p => p)
					.GroupBy(p => p.Id)
					.Select(l => l.First())
					.OrderBy(p => p.Id)
					.ToList();

				return organisation;
			});


			return result.AsList();
		}


		/// <summary>
		/// Returns null when no report row has this id.
		/// </summary>
		private async Task<Person?> GetIndividualRepDataAsync(long accRepId, IDbConnection connect)
		{
			// BirthInfo and its country section are split on constant 1 columns, since their data
			// lives on the report row itself and has no key of its own.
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
                WHERE car.ID = " + _db.Param("AccRepId");

			var res = await SqlMapper.QueryAsync<Person>(
				connect, sql,
				new[]
				{
					typeof(Person),
					typeof(BirthInfo),
					typeof(CountryInfoDb),
					typeof(string),
					typeof(Tin),
					typeof(CrsRepAddress),
					typeof(AddressFix)
				},
				obj =>
				{
					var individual = obj[0] as Person;
					var birthInfo = obj[1] as BirthInfo;
					var countryInfo = obj[2] as CountryInfoDb;
					var resCountryCodeTable = obj[3] as string;
					var tinTable = obj[4] as Tin;
					var addressTable = obj[5] as CrsRepAddress;
					var addressFix = obj[6] as AddressFix;

					if (birthInfo != null)
					{
						if (countryInfo != null)
						{
							// A current country code takes precedence over a former country name;
							// with neither, no CountryInfo is set.
							if (countryInfo.CrsCountryCode.HasValue)
							{
								birthInfo.CountryInfo = new CountryInfo()
								{
									CountryCode = countryInfo.CrsCountryCode.Value
								};
							}
							else if (!string.IsNullOrEmpty(countryInfo.FormerCountryName))
							{
								birthInfo.CountryInfo = new CountryInfo()
								{
									FormerCountryName = countryInfo.FormerCountryName
								};
							}
						}

						// BirthInfo is attached only when at least one birth field or the country
						// info is present, so an empty birth record stays null on the person.
						if (birthInfo.BirthDateValue != null ||
							!string.IsNullOrEmpty(birthInfo.City) || !string.IsNullOrEmpty(birthInfo.CitySubentity) ||
							birthInfo.CountryInfo != null)
						{
							individual.BirthInfo = birthInfo;
						}
					}

					individual.ResCountryCode = new List<CrsCountryCode>();

					if (resCountryCodeTable != null)
						individual.ResCountryCode.Add(Enum.Parse<CrsCountryCode>(resCountryCodeTable));

					// Names are absent from this query, so only TINs and addresses are merged
					// here; name rows would multiply the join further.
					if (tinTable != null) individual.Tin = new List<Tin> { tinTable };
					if (addressTable != null)
					{
						addressTable.AddressFix = addressFix;
						individual.Address = new List<CrsRepAddress> { addressTable };
					}
					return individual;
				}
				, new { AccRepId = accRepId }, splitOn: "Id, Id, ResCountryCode, Id, Id, Id");

			var groupResult = res.GroupBy(p => p.Id);

			var individual = groupResult.Select(g =>
			{
				var individual = g.First();

				// Same merge as for organisations: distinct, ordered residence country codes,
				// empty if none were found.
				individual.ResCountryCode = g.Any(p => p.ResCountryCode.Count > 0) ?
					g.Select(p => p.ResCountryCode.FirstOrDefault())
						.Select(p => p)
						.GroupBy(p => p)
						.Select(c => c.First())
						.Order()
						.ToList() : [];

				// TINs and addresses are deduplicated by Id because each repeats once per
				// residence country and per row of the other joined table.
				individual.Tin = g.Select(p => p.Tin?.FirstOrDefault())
					.Where(x => x != null)
					.Select(p => p)
					.GroupBy(p => p.Id)
					.Select(e => e.First())
					.OrderBy(x => x.Id)
					.ToList();

				individual.Address = g.Select(p => p.Address?.FirstOrDefault())
					.Where(x => x != null)
					.Select(p => p)
					.GroupBy(p => p.Id)
					.Select(i => i.First())
					.OrderBy(x => x.Id)
					.ToList();

				return individual;
			}).FirstOrDefault();

			if (individual != null)
			{
				// Names are loaded in a separate query, keyed by the report Id, with null passed
				// as the second argument.
				individual.Name = await GetNamesRepDataAsync(individual.Id, null, connect);
			}

			return individual;
		}

	}
}
