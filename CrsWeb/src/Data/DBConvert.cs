/*
 * Brings the database schema up to date from scripts embedded in the assembly, loads reference
 * data, and can export a table as XML. Convert reads the highest recorded version from appversion
 * and asks GetCnvItems for the script and data resources newer than it, grouped by minor version
 * and ordered by build. It runs each script through RunScript and records progress with
 * SetVersion. The reference data names gathered along the way are imported last, XML files by
 * UploadData and SQL files by RunScript. A version's Minor is the script folder number and its
 * Build the script file number, while Major comes only from configuration.
 */
using ComponentsCommon.Interfaces;
using Ardalis.Result;
using Dapper;
using Microsoft.AspNetCore.Mvc;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace CrsWeb.Data
{
    /// <summary>
    /// Depends on IDb for connections, the database kind and the provider's parameter syntax, and
    /// on configuration for the major version number.
    /// </summary>
    public class DBConvert(ILogger<DBConvert> logger, IDb db, IConfiguration configuration)
    {
        private readonly ILogger<DBConvert> _logger = logger;
        private readonly IDb _db = db;
        private readonly IConfiguration _configuration = configuration;

        /// <summary>
        /// Always returns a Result rather than throwing, and the whole step log goes to the logger
        /// as one entry. A failure in a schema script stops the run, but the versions already
        /// recorded by SetVersion stay, so the next run resumes after the last script that
        /// succeeded.
        /// </summary>
        public async Task<Result<string>> Convert()
        {
            var log = new StringBuilder("\n");

            log.AppendLine("---------- Розгортання схеми бази даних ----------");
            try
            {
                // Major is never read back from the database, so changing App:Major only affects
                // the rows written from now on.
                var major = _configuration.GetValue<int>("App:Major", 1);
                var ver = await GetVersion(major);
                // Minor and Build both -1 is the marker GetVersion returns for an empty appversion
                // table or an unreadable one.
                if (ver.Minor == -1 && ver.Build == -1)
                    log.AppendLine($" - поточна версія 0.0.0");
                else
                    log.AppendLine($" - поточна версія {ver.Major}.{ver.Minor}.{ver.Build}");

                // Returns an empty list when nothing is newer than the current version, in which
                // case only the log is written.
                var lst = GetCnvItems(ver);

                if (lst.Count > 0)
                {
                    var datas = new HashSet<string>();

                    var first = lst.First();
                    // A version 0 item means a fresh install only when the database has no recorded
                    // version. Its scripts alone build the full current schema.
                    if (first.Ver == 0 && ver.Minor == -1 && ver.Build == -1)
                    {
                        // практично нова БД
                        foreach (var scr in first.Scripts)
                        {
                            await RunScript(scr.Value);
                            log.AppendLine($" - виконано скрипт {scr.Value}");
                        }
                        // Records the last item's version and its highest build number, so later
                        // runs skip every script up to that point even though only the version 0
                        // scripts ran.
                        ver = await SetVersion(major, lst.Last().Ver, lst.Last().Scripts.Last().Key);
                        // On a fresh install only the version 0 data set is imported. Data lists
                        // from later versions are collected by GetCnvItems but are not used here.
                        if (first.Datas.Count > 0)
                        {
                            foreach (var nm in first.Datas[0])
                            {
                                if (!datas.Contains(nm))
                                    datas.Add(nm);
                            }
                        }
                    }
                    else
                    {
                        // уже існуючe
                        foreach (var i in lst)
                        {
                            // Scripts is a SortedDictionary, so builds run in ascending order
                            // within each minor version, and the list itself is sorted by minor
                            // version.
                            foreach (var scr in i.Scripts)
                            {
                                await RunScript(scr.Value);
                                log.AppendLine($" - виконано скрипт {scr.Value}");
                                // Saving the version after each script rather than after each item
                                // lets a failed run restart at the exact script that failed.
                                ver = await SetVersion(major, i.Ver, scr.Key);

                                // A data list is queued only when a script with the same build
                                // number ran in this pass. A data file keyed to a build that has
                                // no script is never imported.
                                if (i.Datas.ContainsKey(scr.Key))
                                {
                                    foreach (var nm in i.Datas[scr.Key])
                                    {
                                        if (!datas.Contains(nm))
                                            datas.Add(nm);
                                    }
                                }
                            }
                        }
                    }
                    // довідники
                    if (datas.Count > 0)
                    {
                        // The HashSet makes a table named by several builds import only once. Each
                        // import is caught on its own, so one failed table is logged and the rest
                        // still run.
                        foreach (var nm in datas)
                        {
                            try
                            {
                                // A name with an extension other than .xml or .sql runs nothing.
                                var ext = Path.GetExtension(nm).ToLower();
                                if (ext == ".xml")
                                    await UploadData(nm);
                                else if (ext == ".sql")
                                    await RunScript(nm);
                                log.AppendLine($" - виконано імпорт довідника {nm}");
                            }
                            catch (Exception ex)
                            {
                                log.AppendLine($" - помилка при імпорті довідника {nm}");
                                _logger.LogError(ex, "Помилка при імпорті довідника {Name}", nm);
                            }
                        }

                    }
                    // Shows the last version recorded, which on a fresh install is the newest
                    // available and not the version 0 that actually ran.
                    log.AppendLine($" - версія після розгортання {ver.Major}.{ver.Minor}.{ver.Build}");
                }
                _logger.LogInformation(log.ToString());
                return Result.Success("Схему бази даних успішно розгорнуто");
            }
            catch (Exception ex)
            {
                log.AppendLine(" - помилка при розгортанні схеми бази даних!");
                _logger.LogError(ex, log.ToString());
                return Result.Error("Помилка при розгортанні схеми бази даних");
            }
        }

        /// <summary>
        /// The kind code comes from the resource name in its original case, so only the lower-case
        /// codes pg, ms and ora match, and any other code makes the script be skipped.
        /// </summary>
        private bool IsOurDbKind(string kind)
        {
            switch (kind)
            {
                case "pg":
                    return _db.DbKind == RDBMS.PG;
                case "ms":
                    return _db.DbKind == RDBMS.MS;
                case "ora":
                    return _db.IsDbOracle;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Collects the pending work from resource names shaped like
        /// &lt;namespace&gt;.Convert.Scripts.v&lt;minor&gt;.&lt;build&gt;[-&lt;kind&gt;].&lt;ext&gt;.
        /// For example, with the database at 2.3 and resources v2.3.sql, v2.4-pg.sql and v3.1.sql,
        /// v2.3 is skipped as already applied. On a pg database v2.4-pg becomes build 4 of item 2,
        /// and v3.1 becomes build 1 of item 3.
        /// </summary>
        private List<DBConvertItem> GetCnvItems(AppVersion fromVer)
        {
            var lst = new List<DBConvertItem>();

            // The prefix and the names are matched upper-cased, so the letter case of the folders
            // in the resource names does not matter.
            var prefix = (GetType().Namespace + ".Convert.Scripts.v").ToUpper();
            var names = this.GetType().Assembly.GetManifestResourceNames()
                .Where(n => n.ToUpper().StartsWith(prefix))
                .Select(n =>
                   {
                       var s = n.Substring(prefix.Length);
                       s = s.Substring(0, s.IndexOf('.'));
                       // A resource under the prefix whose minor part is not a number makes
                       // int.Parse throw, which Convert reports as a failed deployment.
                       return int.Parse(s);
                   })
                .Distinct();
            if (names != null)
                foreach (var ver in names)
                {
                    // With the fresh-database marker, fromVer.Minor is -1, so every minor version
                    // passes.
                    if (ver >= fromVer.Minor)
                    {
                        DBConvertItem item = null;
                        var filesPath = prefix + ver.ToString() + ".";
                        var files = this.GetType().Assembly.GetManifestResourceNames()
                                            .Where(n => n.ToUpper().StartsWith(filesPath));
                        if (files != null)
                            foreach (var file in files)
                            {
                                var s = file.Substring(filesPath.Length);
                                s = s.Substring(0, s.IndexOf('.'));
                                // The part after the last hyphen is the database kind checked by
                                // IsOurDbKind, and the part before the first hyphen becomes the
                                // build number.
                                if (s.Contains("-"))
                                {
                                    // pg-ora - по БД
                                    var arr = s.Split("-");
                                    if (!IsOurDbKind(arr.Last()))
                                        continue;
                                    else
                                        s = arr.First();
                                }
                                var build = int.Parse(s);
                                // Builds are skipped only within the current minor version. Every
                                // build of a higher minor version is pending.
                                if (ver == fromVer.Minor && build <= fromVer.Build)
                                    continue;

                                item = lst.Find(i => i.Ver == ver);
                                if (item == null)
                                {
                                    item = new DBConvertItem(ver);
                                    lst.Add(item);
                                }
                                // Two matching files with the same build number in one folder
                                // overwrite each other, and the one enumerated last wins.
                                item.Scripts[build] = file;
                            }
                    }
                }

            // довідники
            prefix = (GetType().Namespace + ".Convert.Data.v").ToUpper();
            // Data resources follow the same naming,
            // <namespace>.Convert.Data.v<minor>.<build>.<ext>. Folder v0 holds the actual table
            // files, and each later folder holds list files that name them.
            names = this.GetType().Assembly.GetManifestResourceNames()
                .Where(n => n.ToUpper().StartsWith(prefix))
                .Select(n =>
                   {
                       var s = n.Substring(prefix.Length);
                       s = s.Substring(0, s.IndexOf('.'));
                       return int.Parse(s);
                   })
                .Distinct();
            if (names != null)
                foreach (var ver in names)
                {
                    DBConvertItem item;

                    // нова БД взяти всі з 0-ї версії (версії -1 не існує, дані довідників стартують з 0)
                    var p = (ver == 0 ? ver : fromVer.Minor);
                    // Version 0 always passes this check, but its data is used only when the
                    // database is fresh.
                    if (ver >= p)
                    {
                        var filesPath = prefix + ver.ToString() + ".";
                        var files = this.GetType().Assembly.GetManifestResourceNames()
                                            .Where(n => n.ToUpper().StartsWith(filesPath));
                        if (files != null)
                        {
                            if (ver == 0)
                            {
                                // нова БД
                                if (fromVer.Minor == -1 && fromVer.Build == -1)
                                {
                                    item = lst.Find(i => i.Ver == ver);
                                    if (item == null)
                                    {
                                        item = new DBConvertItem(ver);
                                        lst.Add(item);
                                    }
                                    // A fresh database takes every file in the v0 folder,
                                    // unfiltered by build number.
                                    item.Datas[0] = files.ToList();
                                }
                            }
                            else
                            {
                                // Each list file is plain text with one file name per line. For
                                // example, a v3.2 file containing currency.xml resolves to the
                                // resource named v0.currency.xml and is queued under build 2 of
                                // item 3.
                                foreach (var file in files)
                                {
                                    var s = file.Substring(filesPath.Length);
                                    s = s.Substring(0, s.IndexOf('.'));
                                    var build = int.Parse(s);
                                    if (ver == fromVer.Minor && build <= fromVer.Build)
                                        continue;

                                    var dt_body = "";
                                    using (Stream stream = this.GetType().Assembly.GetManifestResourceStream(file))
                                    {
                                        using (TextReader tr = new StreamReader(stream))
                                        {
                                            dt_body = tr.ReadToEnd();
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(dt_body))
                                    {
                                        // Blank or unknown lines match no resource and are dropped
                                        // silently.
                                        string[] dt_lines = dt_body.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                                        if (dt_lines.Length > 0)
                                        {
                                            item = lst.Find(i => i.Ver == ver);
                                            if (item == null)
                                            {
                                                item = new DBConvertItem(ver);
                                                lst.Add(item);
                                            }
                                            item.Datas[build] = new List<string>();
                                            foreach (var line in dt_lines)
                                            {
                                                // The lookup ignores case, so list lines need not
                                                // match the letter case of the resource names.
                                                var fn = this.GetType().Assembly.GetManifestResourceNames()
                                                    .FirstOrDefault(n => n.Equals(prefix + "0." + line.Trim(), StringComparison.InvariantCultureIgnoreCase));
                                                if (!string.IsNullOrEmpty(fn))
                                                    item.Datas[build].Add(fn);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            // Sorting uses DBConvertItem.CompareTo, so items come out in ascending minor version
            // whatever order the resources were enumerated in.
            lst.Sort();

            return lst;
        }

        /// <summary>
        /// Any failure, including a missing appversion table, is logged and turned into the same
        /// Minor -1, Build -1 marker as an empty table.
        /// </summary>
        private async Task<AppVersion> GetVersion(int major)
        {
            try
            {
                using IDbConnection con = await _db.ConnectAsync();

                // Takes the highest row across all majors, not just the configured one.
                var ver = await con.QueryFirstOrDefaultAsync<AppVersion>(
                    $"select v.* \r\n" +
                    "from appversion v\r\n" +
                    "order by v.major desc, v.minor desc, v.build desc"
                );
                if (ver == null)
                    return new AppVersion { Major = major, Minor = -1, Build = -1 };
                return ver;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Неможливо отримати версію");
                return new AppVersion { Major = major, Minor = -1, Build = -1 };
            }
        }

        /// <summary>
        /// Writes a row only if the exact major, minor and build triple is not already present, so
        /// repeated calls with the same numbers add no duplicates. The returned object is built
        /// from the arguments and leaves Dt unset.
        /// </summary>
        private async Task<AppVersion> SetVersion(int major, int minor, int build)
        {
            using IDbConnection con = await _db.ConnectAsync();

            var param = new { major, minor, build };

            // _db.Param produces the provider's placeholder syntax, and Dapper binds the anonymous
            // object's members by name.
            if (await con.QueryFirstOrDefaultAsync<AppVersion>(
                $"select v.* \r\n" +
                $"from appversion v\r\n" +
                $"where v.major = {_db.Param("major")}\r\n" +
                $"and v.minor = {_db.Param("minor")}\r\n" +
                $"and v.build = {_db.Param("build")}", param) == null)
            {
                await con.ExecuteAsync(
                    $"insert into appversion \r\n" +
                    $"(major, minor, build) \r\n" +
                    $"values({_db.Param("major")}, \r\n" +
                    $"{_db.Param("minor")}, \r\n" +
                    $"{_db.Param("build")})", param);
            }

            return new AppVersion { Major = major, Minor = minor, Build = build };
        }

        /// <summary>
        /// Reads the named resource and runs it as separate commands split on the --###-- marker,
        /// all on one connection and with no transaction.
        /// </summary>
        private async Task RunScript(string name)
        {

            var body = "";
            using (Stream stream = this.GetType().Assembly.GetManifestResourceStream(name))
            {
                using (TextReader tr = new StreamReader(stream))
                {
                    body = tr.ReadToEnd();
                }
            }

            //run it
            var items = body.Split(new string[] { "--###--" }, StringSplitOptions.None);
            if (items == null || items.Length == 0)
                // if not splited
                items = new string[] { body };

            using IDbConnection con = await _db.ConnectAsync();

            // Commands run in file order, and the batches that already succeeded stay applied when
            // a later one fails.
            foreach (var item in items)
            {
                try
                {
                    await con.ExecuteAsync(item);
                }
                catch
                {
                    // The failing batch text is logged before rethrowing, so the caller's error
                    // log can be matched to the exact statement.
                    _logger.LogError("Помилка виконання скрипта" + Environment.NewLine + item);
                    throw;
                }
            }
        }

        /// <summary>
        /// Replaces the whole table named in the XML with the file's rows. The existing rows are
        /// deleted first, in the same transaction.
        /// </summary>
        public async Task UploadData(string name)
        {
            using DataTable dt = new();

            // The table name and the columns come from the XML, which for files from DownloadData
            // carries the upper-cased table name and an inline schema.
            using (var stream = this.GetType().Assembly.GetManifestResourceStream(name))
            {
                // BeginLoadData suspends notifications, index upkeep and constraint checks while
                // the rows load, and EndLoadData turns them back on.
                dt.BeginLoadData();
                dt.ReadXml(stream);
                dt.EndLoadData();
            }

            using IDbConnection con = await _db.ConnectAsync();
            using IDbTransaction trn = con.BeginTransaction();

            // затираємо при оновлені
            await con.ExecuteAsync("delete from " + dt.TableName, transaction: trn);

            await _db.WriteTableAsync(con, dt);
            // Commit is reached only after WriteTableAsync returns. An exception before it leaves
            // the transaction uncommitted when it is disposed.
            trn.Commit();
        }

        /// <summary>
        /// Returns null for a bad name or any failure, so callers must check for null before
        /// sending the result.
        /// </summary>
        public async Task<FileStreamResult?> DownloadData(string tableName)
        {
            // Accepts one identifier or a schema.table pair made of letters, digits, underscore
            // and $, with no leading digit. For example, dbo.CUSTOMERS passes and a;b fails, which
            // keeps anything else out of the concatenated SELECT.
            if (string.IsNullOrEmpty(tableName) ||
                !Regex.IsMatch(tableName, @"^[A-Za-z_][A-Za-z0-9_$]*(\.[A-Za-z_][A-Za-z0-9_$]*)?$"))
                return null;

            var stream = new MemoryStream();
            try
            {
                using (var con = await _db.ConnectAsync())
                {
                    // Upper-casing the table and column names keeps the exported names identical
                    // whatever case the caller used.
                    tableName = tableName.ToUpper();
                    var dt = new DataTable()
                    {
                        TableName = tableName,
                    };
                    dt.Load(await con.ExecuteReaderAsync("SELECT * FROM " + tableName));
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        dt.Columns[i].ColumnName = dt.Columns[i].ColumnName.ToUpper();
                    }

                    // The schema is written inline so that a later ReadXml in UploadData restores
                    // the column types and the table name.
                    dt.WriteXml(stream, XmlWriteMode.WriteSchema);
                    stream.Position = 0;

                    // The result takes over the stream, so it is neither disposed nor closed here
                    // on success.
                    return new FileStreamResult(stream, "text/xml")
                    { FileDownloadName = tableName + ".xml" };
                }
            }
            catch
            {
                // Disposed only on failure, because on success the returned result owns it.
                stream.Dispose();
                return null;
            }
        }


    }

    /// <summary>
    /// Groups the pending work for one minor version: schema scripts and reference data lists, each
    /// keyed by build number.
    /// </summary>
    class DBConvertItem : IComparable<DBConvertItem>
    {
        public DBConvertItem()
        {
            Scripts = new SortedDictionary<int, string>();
            Datas = new SortedDictionary<int, List<string>>();
        }
        public DBConvertItem(int ver)
            : this()
        {
            Ver = ver;
        }
        /// <summary>
        /// The minor version, taken from the v&lt;number&gt; folder of the resource names.
        /// </summary>
        public int Ver { get; set; }
        /// <summary>
        /// Maps each build number to one script resource name, and the sorted keys give the run
        /// order.
        /// </summary>
        public SortedDictionary<int, string> Scripts { get; }
        /// <summary>
        /// Maps a build number to the data resource names to import after that build's script. Key
        /// 0 holds the whole version 0 data set on a fresh install.
        /// </summary>
        public SortedDictionary<int, List<string>> Datas { get; } // для довідників

        /// <summary>
        /// Orders only by Ver, and an item compared with null sorts before it.
        /// </summary>
        public int CompareTo(DBConvertItem? other)
        {
            if (other == null)
                return -1;
            return Ver.CompareTo(other.Ver);
        }

        /// <summary>
        /// Equality and the hash both use only Ver, matching how GetCnvItems keeps a single item
        /// per minor version.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is not DBConvertItem other)
                return false;

            return other.Ver.Equals(Ver);
        }

        public override int GetHashCode()
        {
            return Ver.GetHashCode();
        }

        public override string ToString()
        {
            return Ver.ToString();
        }

    }

    /// <summary>
    /// Dapper fills it from appversion rows by column name, and elsewhere it carries the version
    /// triple between methods.
    /// </summary>
    class AppVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public DateTime Dt { get; set; }
    }
}
