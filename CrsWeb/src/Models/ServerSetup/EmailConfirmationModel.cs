/*
 * Holds one required Code string, with no length limit, for email confirmation.
 */
using System.ComponentModel.DataAnnotations;
using ComponentsCommon.Validation.Attributes;
using CrsWeb.Resources.Models;

namespace CrsWeb.Models.ServerSetup
{
	public class EmailConfirmationModel
	{
		[RequiredLocalized]
		[Display(Name = "Code")]
		public string Code { get; set; }
	}
}
