/*
 * Grid row for a release note: id, title and date, without the note text that ReleaseNoteViewModel
 * carries.
 */
using CrsWeb.Resources.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CrsWeb.Models.ReleaseNotes;

public class ReleaseNotesGridViewModel
{
	public long Id { get; set; }

	public string Title { get; set; }

	public DateTime ReleaseDate { get; set; }
}
