/*
 * Document type names as string constants, usable where a type is given as a string, such as
 * DiiaRequestScope.Type.
 */
using System.Text.Json.Serialization;

namespace ComponentsCommon.Services.Diia.Models;

public static class DiiaDocumentType
{
  public const string Passport = "passport";
  public const string InternalPassport = "internal-passport";
  public const string ForeignPassport = "foreign-passport";
  public const string TaxPayerCard = "taxpayer-card";
  public const string ResidencePermitTemporary = "residence-permit-temporary";
  public const string ResidencePermitPermanent = "residence-permit-permanent";
}
