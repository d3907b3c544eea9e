/*
 * Reads account reports with their residence countries, TINs, names and addresses through one
 * joined query, and rebuilds each report as a single Organisation. Each method runs the same SQL
 * shape through a six-way Dapper multi-map, which turns every result row into a new Organisation
 * holding at most one item per child list. The rows are then grouped by report Id, and the child
 * lists are merged, de-duplicated by Id and sorted. One method fetches a single report by its Id.
 * The other fetches every report of one reporting FI whose ISJUR flag is 1. Both use the caller's
 * open connection.
 */
using ComponentsCommon.Interfaces;
using Dapper;
using System.Data;
using CrsWeb.Models.Doc;

namespace CrsWeb.Services.CRS;

public partial class DocService : IDocService
{
    #region Private methods

    /// <summary>
    /// Returns the merged Organisation for one account report, or null from FirstOrDefault when no
    /// CRS_ACCOUNT_REPORTS row has that Id.
    /// </summary>
    private async Task<Organisation> GetOrganisationRepDataAsync(long accRepId, IDbConnection connect)
    {
        // Column order drives the multi-map: ResCountryCode and each later Id column begin a new
        // mapped object. The constant 1 AS Id opens the AddressFix section, so the street-level
        // address columns fill their own object. The four LEFT JOINs multiply rows, so 2
        // countries, 3 TINs, 1 name and 1 address give 6 rows for one report.
        var sql = $@"SELECT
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
                WHERE car.ID = {_db.Param("AccRepId")}";

        // The generic types follow the SQL sections in order. The five splitOn names mark the five
        // boundaries between the six objects, and the last type is the return type of the map
        // function.
        var organisations = await connect.QueryAsync<Organisation, string, InType, OrganisationName, CrsRepAddress, AddressFix, Organisation>
            (sql,
            (org, countryCodeStr, inType, name, address, addressFix) =>
            {
                // A new list is set on every row so the grouping step below can test Count without
                // a null check. It stays empty when the row carries no country code.
                org.ResCountryCode = new List<CrsCountryCode>();
                if (countryCodeStr != null)
                {
                    // Enum.Parse needs the stored code to match a CrsCountryCode member name, and
                    // it throws otherwise, which fails the whole query.
                    org.ResCountryCode.Add(Enum.Parse<CrsCountryCode>(countryCodeStr));
                }
      
                if (inType != null)
                {
                    org.In = new List<InType> { inType };
                }
        
                if (name != null)
                {
                    org.Name = new List<OrganisationName> { name };
                }

                if (address != null)
                {
                    // The AddressFix object is nested inside the address it came from. On rows
                    // without an address it is not attached to anything.
                    address.AddressFix = addressFix;
                    org.Address = new List<CrsRepAddress> { address };
                }

                return org;
            },
            new { AccRepId = accRepId },
            splitOn: "ResCountryCode, Id, Id, Id, Id");

        // Rows from the join that share a report Id are folded back into one Organisation with
        // full child lists.
        return organisations.GroupBy(p => p.Id)
                              .Select(g =>
                              {
                                  // The first row's Organisation is reused as the result, so its
                                  // own columns are kept and only its lists are replaced.
                                  var groupedGl = g.First();
                                  // This takes one code per row, drops repeats and orders by enum
                                  // value. For rows carrying FR, DE, FR, DE the list becomes the
                                  // two codes sorted by their underlying values. With no codes on
                                  // any row the list is empty.
                                  groupedGl.ResCountryCode = g.Any(p => p.ResCountryCode.Count > 0) ? g.Select(p => p.ResCountryCode.FirstOrDefault())
                                                                                  .Select(p => p)
                                                                                  .GroupBy(p => p)
                                                                                  .Select(c => c.First())
                                                                                  .Order()
                                                                                  .ToList() : new List<CrsCountryCode>();
                                                                                  
                                  // TINs are de-duplicated by their row Id, because the join
                                  // repeats each TIN once per combination of the other child rows.
                                  // Rows with no TIN are skipped, and an empty group yields an
                                  // empty list.
                                  groupedGl.In = g.Select(p => p.In?.FirstOrDefault()).Where(x => x != null)
                                                  .GroupBy(p => p.Id)
                                                  .Select(e => e.First())
                                                  .OrderBy(p => p.Id)
                                                  .ToList();
                                                  
                                  // Names are merged the same way: unique by row Id, ordered by
                                  // Id.
                                  groupedGl.Name = g.Select(p => p.Name?.FirstOrDefault())
                                                    .Where(x => x != null)
                                                    .GroupBy(p => p.Id)
                                                    .Select(i => i.First())
                                                    .OrderBy(p => p.Id)
                                                    .ToList();
                                                    
                                  // Addresses are merged in the same way. Each kept address still
                                  // holds the AddressFix that was mapped on its first row.
                                  groupedGl.Address = g.Select(p => p.Address?.FirstOrDefault()).Where(x => x != null)
                                                       .GroupBy(p => p.Id)
                                                       .Select(l => l.First())
                                                       .OrderBy(p => p.Id)
                                                       .ToList();

                                  return groupedGl;
                              }
        )
        .FirstOrDefault();
    }

    /// <summary>
    /// Returns one merged Organisation for each matching report. The list is empty when the FI has
    /// no such reports.
    /// </summary>
    private async Task<List<Organisation>> GetOrganisationsRepDataByRepFIAsync(long repFiId, IDbConnection connect)
    {
        var sql = $@"SELECT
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
                WHERE car.REPORTING_FI_ID = {_db.Param("repFiId")}
				AND car.ISJUR = {_db.Param("isJur")}";

        // Uses the same map function as the single-report query, so any change to the SQL columns
        // or splitOn must be made in both methods.
        var organisations = await connect.QueryAsync<Organisation, string, InType, OrganisationName, CrsRepAddress, AddressFix, Organisation>
            (sql,
            (org, countryCodeStr, inType, name, address, addressFix) =>
            {
                org.ResCountryCode = new List<CrsCountryCode>();
                if (countryCodeStr != null)
                {
                    org.ResCountryCode.Add(Enum.Parse<CrsCountryCode>(countryCodeStr));
                }
      
                if (inType != null)
                {
                    org.In = new List<InType> { inType };
                }
        
                if (name != null)
                {
                    org.Name = new List<OrganisationName> { name };
                }

                if (address != null)
                {
                    address.AddressFix = addressFix;
                    org.Address = new List<CrsRepAddress> { address };
                }

                return org;
            },
            new { repFiId = repFiId, isJur = 1 },
            splitOn: "ResCountryCode, Id, Id, Id, Id");

        // Grouping by report Id separates the FI's reports, and each group is merged exactly as in
        // the single-report method.
        var organizationPersons = organisations.GroupBy(p => p.Id)
                              .Select(g =>
                              {
                                  var groupedGl = g.First();
                                  // Produces the distinct, value-ordered country codes of this
                                  // report.
                                  groupedGl.ResCountryCode = g.Any(p => p.ResCountryCode.Count > 0) ? g.Select(p => p.ResCountryCode.FirstOrDefault())
                                                                                  .Select(p => p)
                                                                                  .GroupBy(p => p)
                                                                                  .Select(c => c.First())
                                                                                  .Order()
                                                                                  .ToList() : new List<CrsCountryCode>();
                                                                                  
                                  // TINs of this report, unique and ordered by row Id.
                                  groupedGl.In = g.Select(p => p.In?.FirstOrDefault()).Where(x => x != null)
                                                  .GroupBy(p => p.Id)
                                                  .Select(e => e.First())
                                                  .OrderBy(p => p.Id)
                                                  .ToList();
                                                  
                                  // Names of this report, unique and ordered by row Id.
                                  groupedGl.Name = g.Select(p => p.Name?.FirstOrDefault())
                                                    .Where(x => x != null)
                                                    .GroupBy(p => p.Id)
                                                    .Select(i => i.First())
                                                    .OrderBy(p => p.Id)
                                                    .ToList();
                                                    
                                  // Addresses of this report, unique and ordered by row Id.
                                  groupedGl.Address = g.Select(p => p.Address?.FirstOrDefault()).Where(x => x != null)
                                                       .GroupBy(p => p.Id)
                                                       .Select(l => l.First())
                                                       .OrderBy(p => p.Id)
                                                       .ToList();

                                  return groupedGl;
                              }
        )
        .AsList();

        return organizationPersons;
    }

    #endregion
}
