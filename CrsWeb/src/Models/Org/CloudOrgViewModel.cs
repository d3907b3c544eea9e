/*
 * Display row for an organization. LicenceEnd and Access are plain strings, not dates or flags.
 */
namespace CrsWeb.Models.Org;

public class CloudOrgViewModel
{
	public long Code { get; set; }

	public string EDRPOU { get; set; }

	public string Name { get; set; }

	public string Licence { get; set; }

	public string LicenceEnd { get; set; }

	public string Access { get; set; }
}
