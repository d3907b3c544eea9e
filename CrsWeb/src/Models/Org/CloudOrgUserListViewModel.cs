/*
 * Flat row with id, Rnokpp, name, email, role text and an access flag, with no logic.
 */
namespace CrsWeb.Models.Org;

public class CloudOrgUserListViewModel
{
	public long Id { get; set; }

	public string Rnokpp { get; set; }

	public string Name { get; set; }

	public string Email { get; set; }

	public string Role { get; set; }

	public bool Access { get; set; }
}
