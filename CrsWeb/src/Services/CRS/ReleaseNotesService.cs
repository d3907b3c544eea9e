/*
 * Reads release notes from the RELEASENOTES table with Dapper: the header of the newest note, the
 * headers of all notes for a grid, and the full text of one note by id. Each method opens its own
 * connection, chooses it the same way, and disposes it before returning. On any error a method
 * logs it and returns an empty model or list instead of throwing, so callers never get a database
 * exception from here.
 */
using ComponentsCommon.Interfaces;
using CrsWeb.Models;
using CrsWeb.Models.ReleaseNotes;
using Dapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Options;

namespace CrsWeb.Services.CRS
{
    public class ReleaseNotesService : IReleaseNotesService
    {
        private readonly IDb _db;
        private readonly ILogger<ReleaseNotesService> _logger;
        private readonly Components.ComponentsConfig _componentsConfig;
        private readonly AppConfig _appConfig;
        public ReleaseNotesService(IDb db, ILogger<ReleaseNotesService> logger, IOptions<Components.ComponentsConfig> componentsConfig, IOptions<AppConfig> appConfig)
        {
            _db = db;
            _logger = logger;
            _componentsConfig = componentsConfig.Value;
            _appConfig = appConfig.Value;
        }

        public async Task<ReleaseNotesInfoViewModel> GetLastNoteInfo()
        {
            try
            {
                // In cloud mode the connection string comes from the Page section of the
                // components config, which must then be set; otherwise IDb opens its default
                // connection.
                using (var con = _appConfig.IsCloud ? await _db.ConnectAsync(_componentsConfig.Page!.ConnectionString) : await _db.ConnectAsync())
                {
                    // Sorting by ID descending makes the highest ID the latest note.
                    // QueryFirstAsync throws on an empty table, so no notes ends in the catch with
                    // a blank model.
                    ReleaseNotesInfoViewModel note = await con.QueryFirstAsync<ReleaseNotesInfoViewModel>($"SELECT ID, TITLE, RELEASEDATE FROM RELEASENOTES ORDER BY ID DESC");
                    return note;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка при отриманні інформації про останнє оновлення");
                return new ReleaseNotesInfoViewModel();
            }
        }

        public async Task<List<ReleaseNotesGridViewModel>?> GetNotesInfoList()
        {
            try
            {
                using (var con = _appConfig.IsCloud ? await _db.ConnectAsync(_componentsConfig.Page!.ConnectionString) : await _db.ConnectAsync())
                {
                    List<ReleaseNotesGridViewModel>? notes = (await con.QueryAsync<ReleaseNotesGridViewModel>($"SELECT ID, TITLE, RELEASEDATE FROM RELEASENOTES ORDER BY ID DESC")).AsList();
                    foreach (ReleaseNotesGridViewModel note in notes)
                    {
                        // The grid header becomes "<title> ВІД <date>", with the date in the
                        // current culture's short date format.
                        note.Title = note.Title + " ВІД " + note.ReleaseDate.ToShortDateString();
                    }
                    return notes;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка при отриманні інформації про оновлення");
                return new List<ReleaseNotesGridViewModel>();
            }
        }

        public async Task<ReleaseNoteViewModel> GetNote(long id)
        {
            try
            {
                using (var con = _appConfig.IsCloud ? await _db.ConnectAsync(_componentsConfig.Page!.ConnectionString) : await _db.ConnectAsync())
                {
                    // The id is bound through the provider-specific placeholder from _db.Param. An
                    // unknown id makes QueryFirstAsync throw, and the caller gets a blank model.
                    ReleaseNoteViewModel note = await con.QueryFirstAsync<ReleaseNoteViewModel>($"SELECT TITLE, NOTE, RELEASEDATE FROM RELEASENOTES WHERE ID = {_db.Param("id")}", new { id });
                    return note;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка при отриманні інформації про оновлення id={id}", id);
                return new ReleaseNoteViewModel();
            }
        }
    }
}
