/*
 * Id, title and release date of a release note, with no note text and no validation attributes on
 * any member.
 */
using ComponentsCommon.Validation.Attributes;
using CrsWeb.Resources.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CrsWeb.Models.ReleaseNotes;

public class ReleaseNotesInfoViewModel
{
	public long Id { get; set; }

	public string Title { get; set; }

	public DateTime ReleaseDate { get; set; }
}
