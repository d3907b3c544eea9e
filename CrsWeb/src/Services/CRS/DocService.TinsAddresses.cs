/*
 * Writes the child rows of a CRS account report (residence countries, TINs, names and addresses)
 * with Dapper, on a connection and transaction supplied by the caller. The insert helpers take
 * three nullable owner ids (reporting FI, account report and controlling person), and each id
 * fills its own column. The organisation methods here pass only the account-report id.
 * AddOrganisationRepDataAsync inserts every child not marked Deleted, while
 * UpdateOrganisationRepDataAsync reads each child's RecordAction to choose an insert, an update or
 * a delete. Every statement runs in the caller's transaction, so the caller decides whether it
 * commits or rolls back.
 */
using ComponentsCommon.Interfaces;
using Dapper;
using System.Data;
using CrsWeb.Models.Doc;

namespace CrsWeb.Services.CRS
{
	public partial class DocService : IDocService
	{
		#region account country, tin+address additional methods

		/// <summary>
		/// Inserts one residence-country row. The owner ids that are passed as null are stored as
		/// NULL, so the caller chooses which owner column links the row.
		/// </summary>
		private async Task AddCountryRepDataAsync(string country, long? repFiId, long? accRepId, long? ctrlPerson, IDbConnection connect, IDbTransaction trn)
		{
			string commandText = $@"INSERT INTO CRS_ACCOUNT_COUNTRIES
                (RES_COUNTRY_CODE, REPORTING_FI_ID, ACCOUNT_REPORTS_ID, CTRL_PERSON_ID)
                VALUES({_db.Param("Country")}, {_db.Param("RepFiId")}, {_db.Param("AccRepId")}, {_db.Param("CtrlPerson")})";
			// The property names of the anonymous object must match the names given to _db.Param,
			// because Dapper binds parameters by name.
			await connect.ExecuteAsync(commandText, new { Country = country, RepFiId = repFiId, AccRepId = accRepId, CtrlPerson = ctrlPerson }, trn);
		}

		/// <summary>
		/// Inserts one TIN row for the owner given by the non-null ids. The caller has already
		/// turned the issuing country into a string.
		/// </summary>
		private async Task AddTinRepDataAsync(string tin, string issuedBy, string inType, bool isVerified, long? repFiId, long? accRepId, long? ctrlPerson, IDbConnection connect, IDbTransaction trn)
		{
			string commandText = $@"INSERT INTO CRS_ACCOUNT_TINS
                (TIN, ISSUED_BY, IN_TYPE, IS_VERIFIED, REPORTING_FI_ID, ACCOUNT_REPORTS_ID, CTRL_PERSON_ID)
                VALUES({_db.Param("Tin")}, {_db.Param("IssuedBy")}, {_db.Param("InType")}, {_db.Param("IsVerified")}, 
				{_db.Param("RepFiId")}, {_db.Param("AccRepId")}, {_db.Param("CtrlPerson")})";
			// The column gets an integer flag rather than a bool: true becomes 1 and false becomes
			// 0.
			await connect.ExecuteAsync(commandText, new { Tin = tin, IssuedBy = issuedBy, InType = inType, IsVerified = isVerified ? 1 : 0, RepFiId = repFiId, AccRepId = accRepId, CtrlPerson = ctrlPerson }, trn);
		}

		/// <summary>
		/// Updates an existing TIN row found by its Id, including IN_TYPE. The template object
		/// supplies Value, INType and Id by property name. The explicit entries supply IssuedBy as
		/// the enum's name (or null) and IsVerified as 1 or 0.
		/// </summary>
		private async Task UpdateTinRepDataAsync(Models.Doc.InType tin, IDbConnection connect, IDbTransaction trn)
		{
			string commandText = $@"UPDATE CRS_ACCOUNT_TINS SET
                                    TIN = {_db.Param("Value")},
                                    ISSUED_BY = {_db.Param("IssuedBy")},
                                    IN_TYPE = {_db.Param("INType")},
                                    IS_VERIFIED = {_db.Param("IsVerified")}
                                WHERE ID = {_db.Param("Id")}";
			var parameters = new DynamicParameters(tin);
			parameters.Add("IssuedBy", tin.IssuedBy.HasValue ? tin.IssuedBy.Value.ToString() : null);
			parameters.Add("IsVerified", tin.IsVerified ? 1 : 0);
			await connect.ExecuteAsync(commandText, parameters, trn);
		}

		/// <summary>
		/// Works like the InType overload but writes only TIN, ISSUED_BY and IS_VERIFIED, so the
		/// row's IN_TYPE keeps its stored value.
		/// </summary>
		private async Task UpdateTinRepDataAsync(Models.Doc.Tin tin, IDbConnection connect, IDbTransaction trn)
		{
			string commandText = $@"UPDATE CRS_ACCOUNT_TINS SET
                                    TIN = {_db.Param("Value")},
                                    ISSUED_BY = {_db.Param("IssuedBy")},
                                    IS_VERIFIED = {_db.Param("IsVerified")}
                                WHERE ID = {_db.Param("Id")}";
			var parameters = new DynamicParameters(tin);
			parameters.Add("IssuedBy", tin.IssuedBy.HasValue ? tin.IssuedBy.Value.ToString() : null);
			parameters.Add("IsVerified", tin.IsVerified ? 1 : 0);
			await connect.ExecuteAsync(commandText, parameters, trn);
		}

		/// <summary>
		/// Deletes one TIN row by primary key. If the id matches no row, nothing is removed.
		/// </summary>
		private async Task DeleteTinRepDataAsync(long id, IDbConnection connect, IDbTransaction trn)
		{
			string commandText = $@"DELETE FROM CRS_ACCOUNT_TINS WHERE ID = {_db.Param("id")}";
			await connect.ExecuteAsync(commandText, new { id }, trn);
		}

		/// <summary>
		/// Inserts one address row. Its parameter names match the column names. The nullable enums
		/// for address type and country code are stored as their names, or NULL when they have no
		/// value.
		/// </summary>
		private async Task AddAddressRepDataAsync(CrsRepAddress address, long? repFiId, long? accRepId, long? ctrlPerson, IDbConnection connect, IDbTransaction trn)
		{
			string commandText = $@"INSERT INTO CRS_ACCOUNT_ADDRESSES
                (ADDRESS_TYPE, COUNTRY_CODE, ADDRESS_FREE, 
                 STREET, BUILDING_NUM, SUITE_NUM, FLOOR_NUM, DISTRICT_NAME, POB, POST_CODE, CITY, COUNTRY_SUBENTITY, 
                 REPORTING_FI_ID, ACCOUNT_REPORTS_ID, CTRL_PERSON_ID)
                VALUES({_db.Param("ADDRESS_TYPE")}, {_db.Param("COUNTRY_CODE")}, {_db.Param("ADDRESS_FREE")}, {_db.Param("STREET")}, {_db.Param("BUILDING_NUM")}, 
				 {_db.Param("SUITE_NUM")}, {_db.Param("FLOOR_NUM")}, {_db.Param("DISTRICT_NAME")}, {_db.Param("POB")}, {_db.Param("POST_CODE")},
				 {_db.Param("CITY")}, {_db.Param("COUNTRY_SUBENTITY")}, {_db.Param("REPORTING_FI_ID")}, {_db.Param("ACCOUNT_REPORTS_ID")}, {_db.Param("CTRL_PERSON_ID")})";
			var parameters = new DynamicParameters();
			parameters.Add("ADDRESS_TYPE", (address.LegalAddressTypeValue.HasValue ? address.LegalAddressTypeValue.Value.ToString() : null));
			parameters.Add("COUNTRY_CODE", (address.CountryCode.HasValue ? address.CountryCode.Value.ToString() : null));
			parameters.Add("ADDRESS_FREE", address.AddressFree);
			parameters.Add("REPORTING_FI_ID", repFiId);
			parameters.Add("ACCOUNT_REPORTS_ID", accRepId);
			parameters.Add("CTRL_PERSON_ID", ctrlPerson);
			// The SQL names every structured-address placeholder. Each one must therefore be added
			// in both branches, and a null AddressFix stores NULL in all nine structured columns.
			if (address.AddressFix != null)
			{
				parameters.Add("STREET", address.AddressFix.Street);
				parameters.Add("BUILDING_NUM", address.AddressFix.BuildingIdentifier);
				parameters.Add("SUITE_NUM", address.AddressFix.SuiteIdentifier);
				parameters.Add("FLOOR_NUM", address.AddressFix.FloorIdentifier);
				parameters.Add("DISTRICT_NAME", address.AddressFix.DistrictName);
				parameters.Add("POB", address.AddressFix.POB);
				parameters.Add("POST_CODE", address.AddressFix.PostCode);
				parameters.Add("CITY", address.AddressFix.City);
				parameters.Add("COUNTRY_SUBENTITY", address.AddressFix.CountrySubentity);
			}
			else
			{
				parameters.Add("STREET", null);
				parameters.Add("BUILDING_NUM", null);
				parameters.Add("SUITE_NUM", null);
				parameters.Add("FLOOR_NUM", null);
				parameters.Add("DISTRICT_NAME", null);
				parameters.Add("POB", null);
				parameters.Add("POST_CODE", null);
				parameters.Add("CITY", null);
				parameters.Add("COUNTRY_SUBENTITY", null);
			}
			await connect.ExecuteAsync(commandText, parameters, trn);
		}

		/// <summary>
		/// Overwrites every column of an existing address row found by Id. The template object
		/// supplies AddressFree and Id, while the structured fields are flattened out of the nested
		/// AddressFix.
		/// </summary>
		private async Task UpdateAddressRepDataAsync(CrsRepAddress address, IDbConnection connect, IDbTransaction trn)
		{
			string commandText = $@"UPDATE CRS_ACCOUNT_ADDRESSES SET
                                    ADDRESS_TYPE = {_db.Param("LegalAddressTypeValue")},
                                    COUNTRY_CODE = {_db.Param("CountryCode")},
                                    ADDRESS_FREE = {_db.Param("AddressFree")},
                                    STREET = {_db.Param("Street")},
                                    BUILDING_NUM = {_db.Param("BuildingIdentifier")},
                                    SUITE_NUM = {_db.Param("SuiteIdentifier")},
                                    FLOOR_NUM = {_db.Param("FloorIdentifier")},
                                    DISTRICT_NAME = {_db.Param("DistrictName")},
                                    POB = {_db.Param("POB")},
                                    POST_CODE = {_db.Param("PostCode")},
                                    CITY = {_db.Param("City")},
                                    COUNTRY_SUBENTITY = {_db.Param("CountrySubentity")}
                                WHERE ID = {_db.Param("Id")}";
			var parameters = new DynamicParameters(address);
			// Country code and address type are given as enum names, in the same form that
			// AddAddressRepDataAsync stores.
			parameters.Add("CountryCode", address.CountryCode.HasValue ? address.CountryCode.Value.ToString() : null);
			parameters.Add("LegalAddressTypeValue", address.LegalAddressTypeValue.HasValue ? address.LegalAddressTypeValue.Value.ToString() : null);
			// The null-conditional reads mean a null AddressFix sets every structured column to
			// NULL rather than leaving the old values.
			parameters.Add("Street", address.AddressFix?.Street);
			parameters.Add("BuildingIdentifier", address.AddressFix?.BuildingIdentifier);
			parameters.Add("SuiteIdentifier", address.AddressFix?.SuiteIdentifier);
			parameters.Add("FloorIdentifier", address.AddressFix?.FloorIdentifier);
			parameters.Add("DistrictName", address.AddressFix?.DistrictName);
			parameters.Add("POB", address.AddressFix?.POB);
			parameters.Add("PostCode", address.AddressFix?.PostCode);
			parameters.Add("City", address.AddressFix?.City);
			parameters.Add("CountrySubentity", address.AddressFix?.CountrySubentity);
			await connect.ExecuteAsync(commandText, parameters, trn);
		}

		/// <summary>
		/// Deletes one address row by primary key.
		/// </summary>
		private async Task DeleteAddressRepDataAsync(long id, IDbConnection connect, IDbTransaction trn)
		{
			string commandText = $"DELETE FROM CRS_ACCOUNT_ADDRESSES WHERE ID = {_db.Param("id")}";
			await connect.ExecuteAsync(commandText, new { id }, trn);
		}

		#endregion

		#region account and org

		/// <summary>
		/// Inserts all children of a new organisation under the account report accRepId. Null or
		/// empty collections are skipped. Items marked Deleted are not written, but residence
		/// countries carry no action and are each inserted.
		/// </summary>
		private async Task AddOrganisationRepDataAsync(Organisation org, long? accRepId, IDbConnection connect, IDbTransaction trn)
		{
			if ((org.ResCountryCode != null) && (org.ResCountryCode.Count > 0))
			{
				foreach (var c in org.ResCountryCode)
				{
					await AddCountryRepDataAsync(c.ToString(), null, accRepId, null, connect, trn);
				}
			}
			if ((org.In != null) && (org.In.Count > 0))
			{
				foreach (var tin in org.In)
				{
					if (tin.Action != RecordAction.Deleted)
					{
						// The nullable issuing-country enum is turned into its name, or null when
						// it has no value, before it reaches AddTinRepDataAsync.
						await AddTinRepDataAsync(tin.Value ?? null, tin.IssuedBy.HasValue ? tin.IssuedBy.Value.ToString() : null, tin.INType ?? null, tin.IsVerified, null, accRepId, null, connect, trn);
					}
				}
			}
			if ((org.Name != null) && (org.Name.Count > 0))
			{
				// The command text is built once, before the loop, and reused for every name.
				string commandText = $@"INSERT INTO CRS_ACCOUNT_NAMES
                (NAME, NAME_TYPE, REPORTING_FI_ID, ACCOUNT_REPORTS_ID)
                VALUES({_db.Param("Name")}, {_db.Param("NameType")}, {_db.Param("RepFiId")}, {_db.Param("AccRepId")})";
				foreach (var n in org.Name)
				{
					if (n.Action != RecordAction.Deleted)
					{
						// RepFiId is typed as long? because an anonymous-type property cannot be
						// set from a bare null literal.
						await connect.ExecuteAsync(commandText, new { Name = n.Value ?? null, NameType = n.NameType.HasValue ? n.NameType.Value.ToString() : null, RepFiId = (long?)null, AccRepId = accRepId }, trn);
					}
				}
			}
			if ((org.Address != null) && (org.Address.Count > 0))
			{
				foreach (var addr in org.Address)
				{
					if (addr.Action != RecordAction.Deleted)
					{
						await AddAddressRepDataAsync(addr, null, accRepId, null, connect, trn);
					}
				}
			}
		}

		/// <summary>
		/// Applies per-item changes to an organisation that already has rows. Unlike the insert
		/// path, this method reads In, Name and Address with no null check, so all three must be
		/// non-null here. Items whose action is not Added, Edited or Deleted match no case and
		/// produce no statement.
		/// </summary>
		private async Task UpdateOrganisationRepDataAsync(Organisation org, long? accRepId, IDbConnection connect, IDbTransaction trn)
		{
			// Residence countries are replaced as a whole set only when ResCountryCodeChanged is
			// true. When it is null or false, the stored countries stay as they are.
			if (org.ResCountryCodeChanged.HasValue)
			{
				if (org.ResCountryCodeChanged.Value)
				{
					// Every country row of this account report is removed first, so the loop that
					// follows leaves exactly the current list. If ResCountryCode is null, the
					// report ends with no countries.
					await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_COUNTRIES WHERE ACCOUNT_REPORTS_ID = {_db.Param("accRepId")}", new { accRepId }, trn);
					if (org.ResCountryCode != null)
					{
						foreach (var c in org.ResCountryCode)
						{
							await AddCountryRepDataAsync(c.ToString(), null, accRepId, null, connect, trn);
						}
					}
				}
			}
			foreach (var tin in org.In)
			{
				switch (tin.Action)
				{
					case RecordAction.Added:
						await AddTinRepDataAsync(tin.Value ?? null, tin.IssuedBy.HasValue ? tin.IssuedBy.Value.ToString() : null, tin.INType ?? null, tin.IsVerified, null, accRepId, null, connect, trn);
						break;
					case RecordAction.Edited:
						// This calls the InType overload, so IN_TYPE is rewritten along with the
						// value, issuer and flag.
						await UpdateTinRepDataAsync(tin, connect, trn);
						break;
					case RecordAction.Deleted:
						// A deleted TIN whose Id is 0 issues no statement; only an item with a
						// non-zero Id is deleted.
						if (tin.Id != 0)
						{
							await DeleteTinRepDataAsync(tin.Id, connect, trn);
						}
						break;
				}
			}
			// Names have no helper methods, so their insert, update and delete SQL is built here
			// for each item.
			foreach (var n in org.Name)
			{
				string commandText;
				switch (n.Action)
				{
					case RecordAction.Added:
						commandText = $@"INSERT INTO CRS_ACCOUNT_NAMES
                            (NAME, NAME_TYPE, REPORTING_FI_ID, ACCOUNT_REPORTS_ID)
                            VALUES({_db.Param("Name")}, {_db.Param("NameType")}, {_db.Param("RepFiId")}, {_db.Param("AccRepId")})";
						await connect.ExecuteAsync(commandText, new { Name = n.Value ?? null, NameType = n.NameType.HasValue ? n.NameType.Value.ToString() : null, RepFiId = (long?)null, AccRepId = accRepId }, trn);
						break;
					case RecordAction.Edited:
						commandText = $@"UPDATE CRS_ACCOUNT_NAMES SET
                                            NAME = {_db.Param("Name")},
                                            NAME_TYPE = {_db.Param("NameType")}
                                        WHERE ID = {_db.Param("Id")}";
						// The update keeps the same conversions as the insert: the Value text, and
						// the NameType enum name or null.
						await connect.ExecuteAsync(commandText, new { Name = n.Value ?? null, NameType = n.NameType.HasValue ? n.NameType.Value.ToString() : null, Id = n.Id }, trn);
						break;
					case RecordAction.Deleted:
						// As with TINs, a deleted name whose Id is 0 sends no DELETE.
						if (n.Id != 0)
						{
							commandText = $@"DELETE FROM CRS_ACCOUNT_NAMES
                                        WHERE ID = {_db.Param("Id")}";
							await connect.ExecuteAsync(commandText, new { Id = n.Id }, trn);
						}
						break;
				}
			}
			// Addresses follow the same dispatch, through the address helpers, and a deleted
			// address whose Id is 0 sends no DELETE.
			foreach (var addr in org.Address)
			{
				switch (addr.Action)
				{
					case RecordAction.Added:
						await AddAddressRepDataAsync(addr, null, accRepId, null, connect, trn);
						break;
					case RecordAction.Edited:
						await UpdateAddressRepDataAsync(addr, connect, trn);
						break;
					case RecordAction.Deleted:
						if (addr.Id != 0)
						{
							await DeleteAddressRepDataAsync(addr.Id, connect, trn);
						}
						break;
				}
			}
		}

		#endregion
	}
}
