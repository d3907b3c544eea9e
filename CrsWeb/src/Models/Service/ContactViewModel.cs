/*
 * Contact block with title, description, a list of phone numbers and an email, with no logic.
 */
using CrsWeb.Resources.Models;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CrsWeb.Models.Service
{
	public class ContactViewModel
	{
		public string Title { get; set; }

		public string Description { get; set; }

		public List<string> Phones { get; set; }

		public string Email { get; set; }
	}
}
