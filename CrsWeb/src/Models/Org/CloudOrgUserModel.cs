/*
 * Input form for an Rnokpp and an email. Both are required and capped at 15 and 200 characters.
 * Email must also parse as an address, with its error text taken from MessagesResource.
 */
using ComponentsCommon.Validation.Attributes;
using CrsWeb.Resources.Models;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CrsWeb.Models.Org;

public class CloudOrgUserModel
{
	[RequiredLocalized]
	[DisplayName("РНОКПП")]
	[MaxLengthLocalized(15)]
	public string Rnokpp { get; set; }

	[RequiredLocalized]
	[EmailAddress(ErrorMessageResourceType = typeof(Resources.Models.MessagesResource), ErrorMessageResourceName = nameof(Resources.Models.MessagesResource.FieldMustBeEmail))]
	[DataType(DataType.EmailAddress)]
	[DisplayName("Email")]
	[MaxLengthLocalized(200)]
	public string Email { get; set; }

	/// <summary>
	/// Carries no attributes, so model validation accepts any value here, null included.
	/// </summary>
	public string Edrpou { get; set; }
}
