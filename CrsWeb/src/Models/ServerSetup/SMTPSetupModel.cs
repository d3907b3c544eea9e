/*
 * Mail server settings: server, port, SSL flag, sender, user name and password. All are marked
 * required, and the text fields are capped at 100 characters.
 */
using ComponentsCommon.Validation.Attributes;
using CrsWeb.Resources.Models;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.ServerSetup;

public class SMTPSetupModel
{
	[RequiredLocalized]
	[Display(Name = "Server")]
	[MaxLengthLocalized(100)]
	public string Server { get; set; }

	[RequiredLocalized]
	[Display(Name = "Port")]
	public int Port {  get; set; }

	/// <summary>
	/// Chooses whether the mail connection uses SSL.
	/// </summary>
	[RequiredLocalized]
	[Display(Name = "SSL")]
	public bool SSL {  get; set; }

	[RequiredLocalized]
	[Display(Name = "Sender")]
	[MaxLengthLocalized(100)]
	public string Sender { get; set; }

	[RequiredLocalized]
	[Display(Name = "UserName")]
	[MaxLengthLocalized(100)]
	public string UserName { get; set; }

	[RequiredLocalized]
	[DataType(DataType.Password)]
	[Display(Name = "Password")]
	[MaxLengthLocalized(100)]
	public string Password { get; set; }
}
