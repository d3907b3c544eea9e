/*
 * Connection settings: a DBTypes choice, host, port, database name, user name and password. All
 * are marked required, and the text fields are capped at 100 characters.
 */
using ComponentsCommon.Validation.Attributes;
using CrsWeb.Resources.Models;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.ServerSetup;

public class DBSetupModel
{
	[RequiredLocalized]
	[Display(Name = "Type")]
	public DBTypes Type { get; set; }

	[RequiredLocalized]
	[Display(Name = "HostName")]
	[MaxLengthLocalized(100)]
	public string HostName { get; set; }

	[RequiredLocalized]
	[Display(Name = "Port")]
	public int Port { get; set; }

	[RequiredLocalized]
	[Display(Name = "DBName")]
	[MaxLengthLocalized(100)]
	public string DBName { get; set; }

	[RequiredLocalized]
	[Display(Name = "UserName")]
	[MaxLengthLocalized(100)]
	public string UserName {  get; set; }

	/// <summary>
	/// Marked as a password so views render it masked.
	/// </summary>
	[RequiredLocalized]
	[DataType(DataType.Password)]
	[Display(Name = "UserPass")]
	[MaxLengthLocalized(100)]
	public string UserPass { get; set; }
}
