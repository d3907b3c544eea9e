/*
 * Deletes account report rows by ID inside the caller's connection and transaction. On PostgreSQL
 * it first removes the country, TIN, name and address rows, both those tied to the reports and
 * those tied to their controlling persons. On other database kinds only the report rows are
 * deleted.
 */
using ComponentsCommon.Interfaces;

using CrsWeb.Models.Doc;
using CryptoServices;
using Dapper;

using System.Data;
using System.Security.Claims;
using System.Xml.Serialization;


namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
        private async Task DeleteAccountsWithLinksAsync(List<long> ids, IDbConnection connect, IDbTransaction trn)
        {
            // A null or empty list runs no statement, so the caller's transaction is left
            // untouched.
            if (ids is not null && ids.Count > 0)
            {
                // One parameter set is shared by every statement, and each filters on "ids"
                // through _db.InParam.
                DynamicParameters param = new();
                param.Add("ids", ids);
                if (_db.DbKind == RDBMS.PgSql)//Устаревшая структура MS SQL то DELETE FROM CRS_ACCOUNT_COUNTRIES WHERE ACCOUNT_REPORTS_ID И CTRL_PERSON_ID одинаковое наименование полей но разный смысл - не пересекается с InParam
                {
                    await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_COUNTRIES WHERE ACCOUNT_REPORTS_ID {_db.InParam("ids")}", param, trn);
                    await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_TINS WHERE ACCOUNT_REPORTS_ID {_db.InParam("ids")}", param, trn);
                    await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_NAMES WHERE ACCOUNT_REPORTS_ID {_db.InParam("ids")}", param, trn);
                    await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_ADDRESSES WHERE ACCOUNT_REPORTS_ID {_db.InParam("ids")}", param, trn);
                    // These four reach controlling-person child rows through CRS_CTRL_PERSON,
                    // whose own rows are not deleted here.
                    await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_COUNTRIES WHERE CTRL_PERSON_ID IN (SELECT ID FROM CRS_CTRL_PERSON WHERE ACCOUNT_REPORTS_ID {_db.InParam("ids")})", param, trn);
                    await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_TINS WHERE CTRL_PERSON_ID IN (SELECT ID FROM CRS_CTRL_PERSON WHERE ACCOUNT_REPORTS_ID {_db.InParam("ids")})", param, trn);
                    await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_NAMES WHERE CTRL_PERSON_ID IN (SELECT ID FROM CRS_CTRL_PERSON WHERE ACCOUNT_REPORTS_ID {_db.InParam("ids")})", param, trn);
                    await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_ADDRESSES  WHERE CTRL_PERSON_ID IN (SELECT ID FROM CRS_CTRL_PERSON WHERE ACCOUNT_REPORTS_ID {_db.InParam("ids")})", param, trn);
                }

                // Runs last for every database kind. All statements share trn, so the caller's
                // commit or rollback decides whether any delete persists.
                await connect.ExecuteAsync($"DELETE FROM CRS_ACCOUNT_REPORTS WHERE ID {_db.InParam("ids")}", param, trn);
            }
        }
    } //DocService
} //CrsWeb
