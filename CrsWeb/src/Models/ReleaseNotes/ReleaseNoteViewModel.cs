/*
 * Title, note text and release date of one release note, with no validation attributes.
 */
using CrsWeb.Resources.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CrsWeb.Models.ReleaseNotes;

public class ReleaseNoteViewModel
{
	public string Title { get; set; }

	public string Note { get; set; }

	public DateTime ReleaseDate { get; set; }
}
