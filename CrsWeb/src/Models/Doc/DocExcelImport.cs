/*
 * Describes an uploaded Excel workbook for import, the errors that import reports, and the tables
 * that tie each known worksheet's header text to a dotted path in the report model. DocExcelImport
 * carries the file, which its validation attributes check, and two nullable numbers for the
 * organisation code and the report ID. DocExcelImportHelper holds three sheet-name constants and
 * one caption list per sheet, and GetCaptions picks a list by exact tab name. Each Caption pairs
 * one header with its model path. ImportError places a problem by sheet, zero-based row and
 * column, and its ToString turns that into a one-based message for the user.
 */
using ComponentsCommon.Validation.Attributes;
using ComponentsCommon.Validation.FileTypes;
using Microsoft.AspNetCore.Http;
using System.ComponentModel;
using System.Text;
using static CrsWeb.Models.Doc.DocExcelImportHelper;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Унаслідуйте IExceptMethods якщо потрібно, щоб клас був не валідуємий (IgnoreAllPropertiesForValidateAttribute не працюватиме)
/// </summary>
public class DocExcelImport
{
    /// <summary>
    /// Upload must be an xls or xlsx file within the import size limit; the validation attributes
    /// reject anything else before import runs.
    /// </summary>
    [DisplayName("Файл")]
    [RequiredLocalized]
    [ImportMaxFileSize]
    [FileType(FileTypeKind.Xls, FileTypeKind.Xlsx)]
    public IFormFile File { get; set; }

    /// <summary>Код ПФУ організації для фільтрування при операціях імпорту</summary>
    public long? OrgPFUCode { get; set; }

    /// <summary>ID Звіту для імпорту</summary>
    public long? ReportId { get; set; }
}

/// <summary>
/// One column mapping: Key is the sheet header text, Value the dotted model path it fills;
/// IsRequired is false in every mapping shown.
/// </summary>
public class Caption
{
  /// <summary>
  /// Matched against header text exactly as written, so trailing spaces and apostrophe characters
  /// count.
  /// </summary>
  public string Key { get; set; }
  /// <summary>
  /// The first segment of the path picks the part of the model a column fills: AccountHolder,
  /// ControllingPerson or Payment, or a top-level field such as AccountId or AccountNumber. A Key
  /// is unique only within one sheet's list. "Код валюти" maps to AccountBalance.currCode on the
  /// account sheet but to Payment.currCode on the payment sheet, so a header must be resolved
  /// against the list of the sheet it came from.
  /// </summary>
  public string Value { get; set; }
  /// <summary>
  /// No initializer in the helper sets this, so every mapping keeps the bool default of false;
  /// adding a required column means setting it explicitly in that column's Caption.
  /// </summary>
  public bool IsRequired { get; set; }
}

/// <summary>
/// One import problem; sheet, row and column are optional so file-level errors can carry only a
/// message.
/// </summary>
public class ImportError
{
  /// <summary>ID Аркуша</summary>
  public string WorkSheetName { get; set; }
  /// <summary>Рядок з помилкою</summary>
  public int? ErrorRow { get; set; }
  /// <summary>Ім'я колонки з помилкою</summary>
  public string ErrorColumn { get; set; }
  /// <summary>Текст помилки</summary>
  public string Message { get; set; }

  /// <summary>
  /// Needed for object-initializer syntax. With nothing set, ToString finds no row and no column,
  /// and appending a null Message adds nothing, so the result is an empty string.
  /// </summary>
  public ImportError()
  {
  }
  /// <summary>
  /// For errors not tied to a cell, such as a missing sheet.
  /// </summary>
  public ImportError(string message)
  {
    // Sheet, row and column stay null here, so ToString skips both prefixes and returns exactly
    // this message.
    this.Message = message;
  }
  /// <summary>
  /// Row is zero-based here; ToString adds one for display.
  /// </summary>
  public ImportError(string workSheetName, int row, string column, string message)
  {
    // Stored for callers, but ToString never prints it, so a message shown to the user does not
    // name the sheet unless the caller adds the sheet name itself.
    this.WorkSheetName = workSheetName;
    // The int argument is widened to int?, so an error built here always has a row, and its row
    // prefix is always printed; row 0 is shown as "Рядок: 1".
    this.ErrorRow = row;
    // A null or empty column passed here suppresses the "Поле" part in ToString, while the row
    // part still appears.
    this.ErrorColumn = column;
    // The message is always the last part of the text and is not checked, so a null here leaves
    // only the row and column prefixes.
    this.Message = message;
  }

  /// <summary>
  /// Builds the text shown to the user, leaving out parts that are not set.
  /// </summary>
  public override string ToString()
  {
    // The parts are joined in a fixed order: row, then column, then message, each prefix ending in
    // "; ". For example ErrorRow 0, ErrorColumn "Код валюти" and Message "Невірне значення" give
    // "Рядок: 1; Поле: Код валюти; Невірне значення". The result is built again on each call, so
    // it reflects the current property values.
    var resultStringBuilder = new StringBuilder();
    // Shifts to one-based numbering: an ErrorRow of 4 is shown as "Рядок: 5".
    if (this.ErrorRow != null) resultStringBuilder.Append($"Рядок: {this.ErrorRow.Value + 1}; ");
    // The column check treats an empty string as missing, whereas the row check above only tests
    // for null. A header of "" therefore prints nothing instead of "Поле: ; ".
    if (!String.IsNullOrEmpty(this.ErrorColumn)) resultStringBuilder.Append($"Поле: {this.ErrorColumn}; ");
    // Appended with no check. When both prefixes are absent there is no leading separator. When
    // Message is null but a prefix is present, the text ends with the trailing "; " of that
    // prefix; for example ErrorRow 2 alone gives "Рядок: 3; ".
    resultStringBuilder.Append(Message);
    // The result is never null: it is at least the empty string.
    return resultStringBuilder.ToString();
  }
}

/// <summary>
/// Sheet names and header mappings used to read the Excel workbook.
/// </summary>
public static class DocExcelImportHelper
{
  // Ім'я аркушів для імпорту
  public const string AccountReportSheetName = "Рахунок (AccountReport)";
  /// <summary>
  /// Sheet names must match the workbook tab names exactly, including the brackets.
  /// </summary>
  public const string ControllingPersonSheetName = "КО (ControllingPerson)";
  /// <summary>
  /// Being const, these names can serve as the case labels of the switch in GetCaptions, which
  /// compares them by exact, case-sensitive string equality. A tab named "виплати (Payment)", or
  /// one with an extra space, matches no case and gets null instead of a caption list. If a
  /// workbook tab is renamed, the constant must change with it so that the payment captions are
  /// still found.
  /// </summary>
  public const string PaymentSheetName = "Виплати (Payment)";

  /// <summary>
  /// Returns the shared static list, not a copy, so callers must not change it; an unknown sheet
  /// name gives null and callers must check for it.
  /// </summary>
  public static List<Caption> GetCaptions(string workSheetName) => workSheetName switch
  {
    AccountReportSheetName => accountReportCaptionMapping,
    ControllingPersonSheetName => controllingPersonCaptionMapping,
    PaymentSheetName => paymentCaptionMapping,
    _ => null
  };

  /// <summary>
  /// Order follows the template columns; dotted paths such as AccountBalance.currCode address
  /// nested properties and attributes.
  /// </summary>
  private static List<Caption> accountReportCaptionMapping = new List<Caption>()
    {
        new Caption(){ Key = "ID запису ", Value = "AccountId" },
        new Caption() { Key = "Номер рахунку", Value = "AccountNumber" },
        new Caption() { Key = "Тип номера рахунку", Value = "AccountNumberType" },
        new Caption() { Key = "Незадокументований рахунок", Value = "UndocumentedAccount" },
        new Caption() { Key = "Закритий рахунок", Value = "ClosedAccount" },
        new Caption() { Key = "Неактивний рахунок", Value = "DormantAccount" },
        new Caption() { Key = "Залишок на рахунку", Value = "AccountBalance" },
        new Caption() { Key = "Код валюти", Value = "AccountBalance.currCode" },
        new Caption() { Key = "Фізична особа. Код країни резидентства", Value = "AccountHolder.Individual.ResCountryCode" },
        new Caption() { Key = "Фізична особа. Ідентифікаційний номер платника податків", Value = "AccountHolder.Individual.TIN" },
        new Caption() { Key = "Фізична особа. Код країни, яка видала ідентифікаційний номер платника податків", Value = "AccountHolder.Individual.IssuedBy" },
        new Caption() { Key = "Фізична особа. Тип імені", Value = "AccountHolder.Individual.Name.nameType" },
        new Caption() { Key = "Фізична особа. Власне ім’я", Value = "AccountHolder.Individual.Name.FirstName" },
        new Caption() { Key = "Фізична особа. Тип власного імені", Value = "AccountHolder.Individual.Name.FirstName.xnlNameType" },
        new Caption() { Key = "Фізична особа. Прізвище", Value = "AccountHolder.Individual.Name.LastName" },
        new Caption() { Key = "Фізична особа. Тип прізвища", Value = "AccountHolder.Individual.Name.LastName.xnlNameType" },
        new Caption() { Key = "Фізична особа. Середнє ім’я/ по батькові (за наявності)", Value = "AccountHolder.Individual.Name.MiddleName" },
        new Caption() { Key = "Фізична особа. Тип середнього імені", Value = "AccountHolder.Individual.Name.MiddleName.xnlNameType" },
        new Caption() { Key = "Фізична особа. Статусне звернення", Value = "AccountHolder.Individual.Name.PrecedingTitle" },
        new Caption() { Key = "Фізична особа. Звернення", Value = "AccountHolder.Individual.Name.Title" },
        new Caption() { Key = "Фізична особа. Префікс імені", Value = "AccountHolder.Individual.Name.NamePrefix" },
        new Caption() { Key = "Фізична особа. Тип префікса", Value = "AccountHolder.Individual.Name.NamePrefix.xnlNameType" },
        new Caption() { Key = "Фізична особа. Позначення покоління", Value = "AccountHolder.Individual.Name.GenerationIdentifier" },
        new Caption() { Key = "Фізична особа. Суфікс імені", Value = "AccountHolder.Individual.Name.Suffix" },
        new Caption() { Key = "Фізична особа. Загальний суфікс", Value = "AccountHolder.Individual.Name.GeneralSuffix" },
        new Caption() { Key = "Фізична особа. Тип адреси", Value = "AccountHolder.Individual.Address.legalAddressType" },
        new Caption() { Key = "Фізична особа. Код країни, до якої відноситься адреса", Value = "AccountHolder.Individual.Address.CountryCode" },
        new Caption() { Key = "Фізична особа. Адреса (фіксована форма). Вулиця", Value = "AccountHolder.Individual.Address.AddressFix.Street" },
        new Caption() { Key = "Фізична особа. Адреса (фіксована форма). Номер будинку", Value = "AccountHolder.Individual.Address.AddressFix.BuildingIdentifier" },
        new Caption() { Key = "Фізична особа. Адреса (фіксована форма). Номер офісу (квартири)", Value = "AccountHolder.Individual.Address.AddressFix.SuiteIdentifier" },
        new Caption() { Key = "Фізична особа. Адреса (фіксована форма). Номер поверху", Value = "AccountHolder.Individual.Address.AddressFix.FloorIdentifier" },
        new Caption() { Key = "Фізична особа. Адреса (фіксована форма). Район", Value = "AccountHolder.Individual.Address.AddressFix.DistrictName" },
        new Caption() { Key = "Фізична особа. Адреса (фіксована форма). Абонентська скринька", Value = "AccountHolder.Individual.Address.AddressFix.POB" },
        new Caption() { Key = "Фізична особа. Адреса (фіксована форма). Поштовий індекс", Value = "AccountHolder.Individual.Address.AddressFix.PostCode" },
        new Caption() { Key = "Фізична особа. Адреса (фіксована форма). Місто", Value = "AccountHolder.Individual.Address.AddressFix.City" },
        new Caption() { Key = "Фізична особа. Адреса (фіксована форма). Регіон країни", Value = "AccountHolder.Individual.Address.AddressFix.CountrySubentity" },
        new Caption() { Key = "Фізична особа. Адреса (довільна форма)", Value = "AccountHolder.Individual.Address.AddressFree" },
        new Caption() { Key = "Фізична особа. Дата народження", Value = "AccountHolder.Individual.BirthInfo.BirthDate" },
        new Caption() { Key = "Фізична особа. Місто народження", Value = "AccountHolder.Individual.BirthInfo.City" },
        new Caption() { Key = "Фізична особа. Район міста народження", Value = "AccountHolder.Individual.BirthInfo.CitySubentitty" },
        new Caption() { Key = "Фізична особа. Код країни народження", Value = "AccountHolder.Individual.BirthInfo.CountryInfo.CountryCode" },
        new Caption() { Key = "Фізична особа. Попередня назва країни", Value = "AccountHolder.Individual.BirthInfo.CountryInfo.ForemerCountryName" },
        new Caption() { Key = "Організація. Код країни резидентства", Value = "AccountHolder.Organisation.ResCountryCode" },
        new Caption() { Key = "Організація. Ідентифікаційний номер", Value = "AccountHolder.Organisation.IN" },
        new Caption() { Key = "Організація. Код країни, яка видала ідентифікаційний номер", Value = "AccountHolder.Organisation.issuedBy" },
        new Caption() { Key = "Організація. Тип ідентифікаційного номера", Value = "AccountHolder.Organisation.INType" },
        new Caption() { Key = "Організація. Найменування", Value = "AccountHolder.Organisation.Name" },
        new Caption() { Key = "Організація. Тип найменування", Value = "AccountHolder.Organisation.nameType" },
        new Caption() { Key = "Організація. Тип адреси", Value = "AccountHolder.Organisation.Address.legalAddressType" },
        new Caption() { Key = "Організація. Код країни, до якої відноситься адреса", Value = "AccountHolder.Organisation.Address.CountryCode" },
        new Caption() { Key = "Організація. Адреса (фіксована форма). Вулиця", Value = "AccountHolder.Organisation.Address.AddressFix.Street" },
        new Caption() { Key = "Організація. Адреса (фіксована форма). Номер будинку", Value = "AccountHolder.Organisation.Address.AddressFix.BuildingIdentifier" },
        new Caption() { Key = "Організація. Адреса (фіксована форма). Номер офісу (квартири)", Value = "AccountHolder.Organisation.Address.AddressFix.SuiteIdentifier" },
        new Caption() { Key = "Організація. Адреса (фіксована форма). Номер поверху", Value = "AccountHolder.Organisation.Address.AddressFix.FloorIdentifier" },
        new Caption() { Key = "Організація. Адреса (фіксована форма). Район", Value = "AccountHolder.Organisation.Address.AddressFix.DistrictName" },
        new Caption() { Key = "Організація. Адреса (фіксована форма). Абонентська скринька", Value = "AccountHolder.Organisation.Address.AddressFix.POB" },
        new Caption() { Key = "Організація. Адреса (фіксована форма). Поштовий індекс", Value = "AccountHolder.Organisation.Address.AddressFix.PostCode" },
        new Caption() { Key = "Організація. Адреса (фіксована форма). Місто", Value = "AccountHolder.Organisation.Address.AddressFix.City" },
        new Caption() { Key = "Організація. Адреса (фіксована форма). Регіон країни", Value = "AccountHolder.Organisation.Address.AddressFix.CountrySubentity" },
        new Caption() { Key = "Організація. Адреса (довільна форма)", Value = "AccountHolder.Organisation.Address.AddressFree" },
        new Caption() { Key = "Ознака організації - власника рахунку", Value = "AccountHolder.AcctHolderType" }
    };

  /// <summary>
  /// Every sheet starts with the same "ID запису " column, with its trailing space, so rows of
  /// other sheets can be tied to their account record.
  /// </summary>
  private static List<Caption> controllingPersonCaptionMapping = new List<Caption>()
    {
        new Caption(){ Key = "ID запису ", Value = "AccountId" },
        new Caption() { Key = "Контролююча особа. Код країни резидентства", Value = "ControllingPerson.ResCountryCode" },
        new Caption() { Key = "Контролююча особа. Ідентифікаційний номер платника податків", Value = "ControllingPerson.TIN" },
        new Caption() { Key = "Контролююча особа. Код країни, яка видала ідентифікаційний номер платника податків", Value = "ControllingPerson.IssuedBy" },
        new Caption() { Key = "Контролююча особа. Тип імені", Value = "ControllingPerson.Individual.Name.nameType" },
        new Caption() { Key = "Контролююча особа. Власне ім’я", Value = "ControllingPerson.Individual.Name.FirstName" },
        new Caption() { Key = "Контролююча особа. Тип власного імені", Value = "ControllingPerson.Individual.Name.FirstName.xnlNameType" },
        new Caption() { Key = "Контролююча особа. Прізвище", Value = "ControllingPerson.Individual.Name.LastName" },
        new Caption() { Key = "Контролююча особа. Тип прізвища", Value = "ControllingPerson.Individual.Name.LastName.xnlNameType" },
        new Caption() { Key = "Контролююча особа. Середнє ім’я/ по батькові (за наявності)", Value = "ControllingPerson.Individual.Name.MiddleName" },
        new Caption() { Key = "Контролююча особа. Тип середнього імені", Value = "ControllingPerson.Individual.Name.MiddleName.xnlNameType" },
        new Caption() { Key = "Контролююча особа. Статусне звернення", Value = "ControllingPerson.Individual.Name.PrecedingTitle" },
        new Caption() { Key = "Контролююча особа. Звернення", Value = "ControllingPerson.Individual.Name.Title" },
        new Caption() { Key = "Контролююча особа. Префікс імені", Value = "ControllingPerson.Individual.Name.NamePrefix" },
        new Caption() { Key = "Контролююча особа. Тип префікса", Value = "ControllingPerson.Individual.Name.NamePrefix.xnlNameType" },
        new Caption() { Key = "Контролююча особа. Позначення покоління", Value = "ControllingPerson.Individual.Name.GenerationIdentifier" },
        new Caption() { Key = "Контролююча особа. Суфікс імені", Value = "ControllingPerson.Individual.Name.Suffix" },
        new Caption() { Key = "Контролююча особа. Загальний суфікс", Value = "ControllingPerson.Individual.Name.GeneralSuffix" },
        new Caption() { Key = "Контролююча особа. Тип адреси", Value = "ControllingPerson.Individual.Address.legalAddressType" },
        new Caption() { Key = "Контролююча особа. Код країни, до якої відноситься адреса", Value = "ControllingPerson.Individual.Address.CountryCode" },
        new Caption() { Key = "Контролююча особа. Адреса (фіксована форма). Вулиця", Value = "ControllingPerson.Individual.Address.AddressFix.Street" },
        new Caption() { Key = "Контролююча особа. Адреса (фіксована форма). Номер будинку", Value = "ControllingPerson.Individual.Address.AddressFix.BuildingIdentifier" },
        new Caption() { Key = "Контролююча особа. Адреса (фіксована форма). Номер офісу (квартири)", Value = "ControllingPerson.Individual.Address.AddressFix.SuiteIdentifier" },
        new Caption() { Key = "Контролююча особа. Адреса (фіксована форма). Номер поверху", Value = "ControllingPerson.Individual.Address.AddressFix.FloorIdentifier" },
        new Caption() { Key = "Контролююча особа. Адреса (фіксована форма). Район", Value = "ControllingPerson.Individual.Address.AddressFix.DistrictName" },
        new Caption() { Key = "Контролююча особа. Адреса (фіксована форма). Абонентська скринька", Value = "ControllingPerson.Individual.Address.AddressFix.POB" },
        new Caption() { Key = "Контролююча особа. Адреса (фіксована форма). Поштовий індекс", Value = "ControllingPerson.Individual.Address.AddressFix.PostCode" },
        new Caption() { Key = "Контролююча особа. Адреса (фіксована форма). Місто", Value = "ControllingPerson.Individual.Address.AddressFix.City" },
        new Caption() { Key = "Контролююча особа. Адреса (фіксована форма). Регіон країни", Value = "ControllingPerson.Individual.Address.AddressFix.CountrySubentity" },
        new Caption() { Key = "Контролююча особа. Адреса (довільна форма)", Value = "ControllingPerson.Individual.Address.AddressFree" },
        new Caption() { Key = "Контролююча особа. Дата народження", Value = "ControllingPerson.Individual.BirthInfo.BirthDate" },
        new Caption() { Key = "Контролююча особа. Місто народження", Value = "ControllingPerson.Individual.BirthInfo.City" },
        new Caption() { Key = "Контролююча особа. Район міста народження", Value = "ControllingPerson.Individual.BirthInfo.CitySubentitty" },
        new Caption() { Key = "Контролююча особа. Код країни народження", Value = "ControllingPerson.Individual.BirthInfo.CountryInfo.CountryCode" },
        new Caption() { Key = "Контролююча особа. Попередня назва країни", Value = "ControllingPerson.Individual.BirthInfo.CountryInfo.ForemerCountryName" },
        new Caption() { Key = "Тип контролюючої особи", Value = "ControllingPerson.ControllingPersonType" }
    };

  /// <summary>
  /// Payment rows link to an account only by AccountId; one row is one payment with its amount and
  /// currency.
  /// </summary>
  private static List<Caption> paymentCaptionMapping = new List<Caption>()
    {
        new Caption(){ Key = "ID запису ", Value = "AccountId" },
        new Caption() { Key = "Тип виплати (надходження)", Value = "Payment.Type" },
        new Caption() { Key = "Сума виплати (надходження)", Value = "Payment.PaymentAmnt" },
        new Caption() { Key = "Код валюти", Value = "Payment.currCode" }
    };
}
