/*
 * Admin registration form with name, email, password and confirmation. Name, email and password
 * are required and capped at 100 characters. Email must parse as an address.
 */
using ComponentsCommon.Validation.Attributes;
using CrsWeb.Resources.Models;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.ServerSetup
{
	public class AdminRegisterModel
	{
		[RequiredLocalized]
		[Display(Name = "Name")]
		[MaxLengthLocalized(100)]
		public string Name { get; set; }

		[RequiredLocalized]
		[EmailAddress(ErrorMessageResourceType = typeof(Resources.Models.MessagesResource), ErrorMessageResourceName = nameof(Resources.Models.MessagesResource.FieldMustBeEmail))]
		[DataType(DataType.EmailAddress)]
		[Display(Name = "Email")]
		[MaxLengthLocalized(100)]
		public string Email { get; set; }

		/// <summary>
		/// Must be 7 to 100 characters long.
		/// </summary>
		[RequiredLocalized]
		[MinLengthLocalized(7)]
		[MaxLengthLocalized(100)]
		[DataType(DataType.Password)]
		[Display(Name = "Password")]
		public string Password { get; set; }

		/// <summary>
		/// Not marked required, but Compare fails whenever this differs from Password, including
		/// when it is left empty while Password is set. It shares the same 7-to-100 length limits.
		/// </summary>
		[DataType(DataType.Password)]
		[Display(Name = "ConfirmPassword")]
		[Compare(nameof(Password), ErrorMessageResourceName = "passConfirm", ErrorMessageResourceType = typeof(Resources.Models.MessagesResource))]
		[MinLengthLocalized(7)]
		[MaxLengthLocalized(100)]
		public string ConfirmPassword { get; set; }
	}
}
