/*
 * Saves a reporting financial institution and its account names into the CRS tables, using a
 * connection and transaction supplied by the caller. AddReportingFIDataAsync inserts the
 * CRS_REPORTING_FI row and reads back its generated ID. It then passes that ID to
 * AddReportingFIInfoDataAsync and, for each account report, to AddAccountRepDataAsync.
 * AddNamesRepDataAsync inserts one CRS_ACCOUNT_NAMES row linked to whichever owner IDs it is
 * given, then uses that row's generated ID as the key for its title, middle name, generation and
 * suffix rows. Every statement shares the passed transaction, and none of these methods commits
 * it.
 */
using System.ServiceModel;
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using Dapper;
using Ardalis.Result;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
        #region Doc - Common Functions
        /// <summary>
        /// Writes one Name and its list parts. The three owner IDs are stored exactly as passed, so
        /// any that are null leave their foreign key column null.
        /// </summary>
        private async Task AddNamesRepDataAsync(Name name, long? repFiId, long? accRepId, long? ctrlPerson, System.Data.IDbConnection connect, System.Data.IDbTransaction trn)
        {
            // Values are bound as parameters, and _db supplies only the placeholder syntax and the
            // clause that returns the generated ID.
            string query1 = $@"INSERT INTO CRS_ACCOUNT_NAMES
                (NAME_TYPE, PRECEDING_TITLE, NAME_PREFIX, NAME_PREFIX_TYPE, FIRST_NAME, FIRST_NAME_TYPE, LAST_NAME, LAST_NAME_TYPE, GENERAL_SUFFIX,
                 REPORTING_FI_ID, ACCOUNT_REPORTS_ID, CTRL_PERSON_ID)
                VALUES({_db.Param("NAME_TYPE")}, {_db.Param("PRECEDING_TITLE")}, {_db.Param("NAME_PREFIX")}, {_db.Param("NAME_PREFIX_TYPE")}, {_db.Param("FIRST_NAME")}, 
				 {_db.Param("FIRST_NAME_TYPE")}, {_db.Param("LAST_NAME")}, {_db.Param("LAST_NAME_TYPE")}, {_db.Param("GENERAL_SUFFIX")}, 
                 {_db.Param("REPORTING_FI_ID")}, {_db.Param("ACCOUNT_REPORTS_ID")}, {_db.Param("CTRL_PERSON_ID")}) 
                {_db.Returning("ID")}";

            DynamicParameters para = new DynamicParameters();
            // The ID output parameter must be registered before the insert runs, or para.Get
            // cannot read the new key afterwards.
            para.Add("ID", dbType: System.Data.DbType.Int64, direction: System.Data.ParameterDirection.Output);

            // A null NameType stays null, and any other value is stored as its ToString() text.
            para.Add("NAME_TYPE", (name.NameType == null ? null : name.NameType.ToString()));
            para.Add("PRECEDING_TITLE", name.PrecedingTitle);

            // Each name part supplies both a value and a type column, and a missing part sets both
            // to null so every placeholder in query1 still gets a parameter.
            if (name.NamePrefix != null)
            {
                para.Add("NAME_PREFIX", name.NamePrefix.Value);
                para.Add("NAME_PREFIX_TYPE", name.NamePrefix.xnlNameType);
            }
            else
            {
                para.Add("NAME_PREFIX", null);
                para.Add("NAME_PREFIX_TYPE", null);
            }

            if (name.FirstName != null)
            {
                para.Add("FIRST_NAME", name.FirstName.Value);
                para.Add("FIRST_NAME_TYPE", name.FirstName.xnlNameType);
            }
            else
            {
                para.Add("FIRST_NAME", null);
                para.Add("FIRST_NAME_TYPE", null);
            }

            if (name.LastName != null)
            {
                para.Add("LAST_NAME", name.LastName.Value);
                para.Add("LAST_NAME_TYPE", name.LastName.xnlNameType);
            }
            else
            {
                para.Add("LAST_NAME", null);
                para.Add("LAST_NAME_TYPE", null);
            }

            para.Add("GENERAL_SUFFIX", name.GeneralSuffix);
            para.Add("REPORTING_FI_ID", repFiId);
            para.Add("ACCOUNT_REPORTS_ID", accRepId);
            para.Add("CTRL_PERSON_ID", ctrlPerson);

            await connect.ExecuteAsync(query1, para, trn);

            // This key becomes ACCOUNT_NAMES_ID for every child row below, so the children can
            // only be written after the parent insert.
            long NameId = para.Get<long>("ID");


            // A null or empty list writes nothing. Otherwise each item gets its own row, so two
            // titles give two rows that share NameId.
            if (name.Title != null && name.Title.Count > 0)
            {
                string query2 = $@"INSERT INTO CRS_ACCOUNT_NAME_TITLES 
                                (TITLE, ACCOUNT_NAMES_ID) 
                               VALUES({_db.Param("Title")}, {_db.Param("NameId")})";

                foreach (var item in name.Title)
                {
                    await connect.ExecuteAsync(query2, new { Title = item, NameId = NameId }, trn);
                }
            }

            // Middle names keep both the value and the type of each entry, unlike titles,
            // generations and suffixes, which store only the item itself.
            if (name.MiddleName != null && name.MiddleName.Count > 0)
            {
                string query2 = $@"INSERT INTO CRS_ACCOUNT_NAME_MIDDLE 
                                (MIDDLE_NAME, MIDDLE_NAME_TYPE, ACCOUNT_NAMES_ID) 
                               VALUES({_db.Param("Name")}, {_db.Param("Type")}, {_db.Param("NameId")})";

                foreach (var item in name.MiddleName)
                {
                    await connect.ExecuteAsync(query2, new { Name = item.Value, Type = item.xnlNameType, NameId = NameId }, trn);
                }
            }

            if (name.GenerationIdentifier != null && name.GenerationIdentifier.Count > 0)
            {
                string query2 = $@"INSERT INTO CRS_ACCOUNT_NAME_GEN 
                                (GENERATION, ACCOUNT_NAMES_ID) 
                               VALUES({_db.Param("Generation")}, {_db.Param("NameId")})";

                foreach (var item in name.GenerationIdentifier)
                {
                    await connect.ExecuteAsync(query2, new { Generation = item, NameId = NameId }, trn);
                }
            }

            if (name.Suffix != null && name.Suffix.Count > 0)
            {
                string query2 = $@"INSERT INTO CRS_ACCOUNT_NAME_SUFFIX 
                                (SUFFIX, ACCOUNT_NAMES_ID) 
                               VALUES({_db.Param("Suffix")}, {_db.Param("NameId")})";

                foreach (var item in name.Suffix)
                {
                    await connect.ExecuteAsync(query2, new { Suffix = item, NameId = NameId }, trn);
                }
            }
        }

        /// <summary>
        /// Inserts the reporting FI row under report repId, then writes its details and its account
        /// reports under the new FI ID.
        /// </summary>
        private async Task AddReportingFIDataAsync(long repId, CrsReportInfoDataModel repInfo, System.Data.IDbConnection connect, System.Data.IDbTransaction trn)
        {
            string query1 = $@"INSERT INTO CRS_REPORTING_FI
                (DOC_TYPE_INDIC, DOC_REF_ID, CORR_DOC_REF_ID, REPORT_ID, NAME)
                VALUES({_db.Param("DOC_TYPE_INDIC")}, {_db.Param("DOC_REF_ID")}, {_db.Param("CORR_DOC_REF_ID")}, {_db.Param("REPORT_ID")}, {_db.Param("NAME")})
                {_db.Returning("ID")}";

            DynamicParameters para = new DynamicParameters();
            para.Add("ID", dbType: System.Data.DbType.Int64, direction: System.Data.ParameterDirection.Output);
            para.Add("REPORT_ID", repId);

			// Only the Value of the first Name entry is stored. For example, names "A" and "B"
			// store "A", while a null list, an empty list or an empty string stores NULL.
			var orgName = repInfo.ReportingFI.Name?.FirstOrDefault()?.Value;
			para.Add("NAME", string.IsNullOrEmpty(orgName) ? null : orgName);

            // When DocSpec is absent, all three document columns are set to null.
            if (repInfo.ReportingFI.DocSpec != null)
            {
                para.Add("DOC_TYPE_INDIC", (repInfo.ReportingFI.DocSpec.DocTypeIndic == null ? null : repInfo.ReportingFI.DocSpec.DocTypeIndic.ToString()));
                para.Add("DOC_REF_ID", repInfo.ReportingFI.DocSpec.DocRefId);
                para.Add("CORR_DOC_REF_ID", repInfo.ReportingFI.DocSpec.CorrDocRefId);
            }
            else
            {
                para.Add("DOC_TYPE_INDIC", null);
                para.Add("DOC_REF_ID", null);
                para.Add("CORR_DOC_REF_ID", null);
            }

            await connect.ExecuteAsync(query1, para, trn);

            // The generated FI ID is the parent key for both calls below, so it must be read
            // before they run.
            var result = para.Get<long>("ID");
            await AddReportingFIInfoDataAsync(repInfo.ReportingFI, result, connect, trn);

            // Account reports are written one at a time, in list order, on the same transaction,
            // and a null or empty list skips this step.
            if (repInfo.AccountReports != null && repInfo.AccountReports.Count > 0)
            {
                foreach (var item in repInfo.AccountReports)
                {
                    await AddAccountRepDataAsync(item, result, connect, trn);
                }
            }
        }
        #endregion
    }
}
