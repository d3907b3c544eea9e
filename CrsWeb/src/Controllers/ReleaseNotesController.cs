/*
 * Serves release notes as partial views. Each action awaits one IReleaseNotesService call and
 * passes the result unchanged to the view of the same name.
 */
using CrsWeb.Services.CRS;
using Microsoft.AspNetCore.Mvc;

namespace CrsWeb.Controllers;

public class ReleaseNotesController : Controller
{
	private readonly IReleaseNotesService _releaseNotesService;
	public ReleaseNotesController(IReleaseNotesService releaseNotesService)
	{
		_releaseNotesService = releaseNotesService;
	}

	[HttpPost]
	public async Task<IActionResult> Info()
	{
		var model = await _releaseNotesService.GetLastNoteInfo();
		return PartialView(model);
	}

	[HttpPost]
	public async Task<IActionResult> History()
	{
		var data = await _releaseNotesService.GetNotesInfoList();
		return PartialView(data);
	}

	/// <summary>
	/// With no verb attribute, unlike Info and History, this action also answers GET requests.
	/// </summary>
	public async Task<IActionResult> ShowNote(long id)
	{
		var data = await _releaseNotesService.GetNote(id);
		return PartialView(data);
	}
}
