/*
 * Async contract for reading release notes: the latest note's summary, a grid list, and one note
 * by id.
 */
using CrsWeb.Models.ReleaseNotes;

namespace CrsWeb.Services.CRS
{
    public interface IReleaseNotesService
    {
        Task<ReleaseNotesInfoViewModel?> GetLastNoteInfo();
        Task<List<ReleaseNotesGridViewModel>> GetNotesInfoList();
        /// <summary>
        /// The nullable return type allows null, so callers must check the result before use.
        /// </summary>
        Task<ReleaseNoteViewModel?> GetNote(long id);
    }
}
