/*
 * Holds one row of an id, an Rnokpp and a name, with no logic.
 */
namespace CrsWeb.Models.Org;

public class CloudOrgUserGridViewModel
{
	public long Id { get; set; }

	public string Rnokpp { get; set; }

	public string Name { get; set; }
}
