/*
 * Setup form for an organization with EDRPOU, name and a key. EDRPOU must match the same pattern
 * that OrgModel checks in Validate: 8 to 10 digits, or two Cyrillic letters followed by six
 * digits.
 */
using ComponentsCommon.Validation.Attributes;
using CrsWeb.Resources;
using CrsWeb.Resources.Models;
using FoolProof.Core;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.ServerSetup;

public class OrgSetupModel
{
	[RequiredLocalized]
	[Display(Name = nameof(Resources.Models.GlobalResource.Edrpou), ResourceType = typeof(Resources.Models.GlobalResource))]
	[RegularExpression(@"^(\d{8,10}|[ЙЦУКЕНГШЩЗХЇФІВАПРОЛДЖЄЯЧСМИТЬБЮйцукенгшщзхїфівапролджєячсмитьбю]{2}\d{6})$",
		ErrorMessageResourceType = typeof(Resources.Models.GlobalResource),
		ErrorMessageResourceName = nameof(Resources.Models.GlobalResource.EdrpouRules))]
	public string Edrpou { get; set; }

	[RequiredLocalized]
	[Display(Name = nameof(Resources.Models.GlobalResource.name), ResourceType = typeof(Resources.Models.GlobalResource))]
	public string Name { get; set; }

	/// <summary>
	/// Required only when ContinueWithoutKey is false; with ContinueWithoutKey set to true, an
	/// empty Key passes.
	/// </summary>
	[Display(Name = "Key")]
	[RequiredIf(nameof(ContinueWithoutKey), false, ErrorMessageResourceName = "RequiredAttribute", ErrorMessageResourceType = typeof(ComponentsCommon.Resources.ValidationMessages))]
	public string Key { get; set; }

	[Display(Name = "ContinueWithoutKey")]
	public bool ContinueWithoutKey { get; set; }
}
