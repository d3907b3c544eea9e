/*
 * Checks a list of report addresses and turns every problem it finds into a ProtocolError, instead
 * of stopping at the first one. ValidateAddress walks the addresses in order. It requires a
 * country code, and it requires content in either the fixed field-by-field form or the free-text
 * form. It requires a city once the fixed form is used, then runs each fixed field and the free
 * text through ValidateForProhibitedSymbols and ValidateForLatin. Every error carries the same
 * caller-supplied context plus a Name path built from fieldPrefix and the address index, so the
 * caller can tie each message to a form field.
 */
using ComponentsCommon.Extensions;
using CrsWeb.Models.Doc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Xml.Serialization;
namespace CrsWeb.Services.CRS;
public partial class DocService : IDocService
{
    /// <summary>
    /// fieldPrefix roots the Name path of each error. protocolTab, isJur and the nullable tab,
    /// account and person ids are copied unchanged into every error. textPrefix is put in front of
    /// each Text only when it is non-empty. addresses must not be null, because Count is read
    /// straight away; an empty list returns an empty result. The addresses are only read, never
    /// modified.
    /// </summary>
    private List<ProtocolError> ValidateAddress(List<CrsRepAddress> addresses, string fieldPrefix, byte protocolTab, bool? isJur = null, byte? mainTabId = null, byte? subTabId = null, byte? subSubTabId = null, long? accountId = null, string textPrefix = null, int? ctrlPersonId = null)
    {
        // Errors accumulate here across all addresses and no check returns early. One address can
        // contribute many entries, and the result is ordered by address first, then by check order
        // within each address.
        List<ProtocolError> result = [];
        // i is zero-based and goes into Name paths as is, while the Text shows i + 1 for people.
        // For example, with fieldPrefix "P" the first address gives the Name
        // "P.Address[0].CountryCode" while the message says address 1.
        for (int i = 0; i < addresses.Count; i++)
        {
            // Only null is tested here, so an empty-string country code passes. This check does
            // not skip the rest: the same address is still examined by every following check.
            if (addresses[i].CountryCode == null)
            {
                // Each error repeats the same context fields, and only Text, ValidationText and
                // Name change from check to check. Text holds the optional prefix and the
                // one-based address number. ValidationText is a shorter message without either.
                result.Add(new ProtocolError
                {
                    Type = ProtocolErrorType.Error,
                    Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Не вказано код країни в адресі {i + 1}",
                    ProtocolTab = protocolTab,
                    ValidationText = "Поле \"Код країни\" необхідно заповнити.",
                    Name = $"{fieldPrefix}.Address[{i}].CountryCode",
                    MainTabId = mainTabId,
                    IsJur = isJur,
                    SubTabId = subTabId,
                    SubSubTabId = subSubTabId,
                    AccountId = accountId,
                    CtrlPersonId = ctrlPersonId
                });
            }
            // With no fixed form, the null-conditional gives null instead of calling ToKeyValue,
            // and the next line then falls back to an empty array.
            IDictionary<string, string> fixedAddressValues = addresses[i].AddressFix?.ToKeyValue();
            // The values are joined with no separator, so the string is blank only when every
            // value is null, empty or whitespace. One non-blank value anywhere makes the whole
            // fixed form count as filled. A null AddressFix always yields an empty string here.
            string addressFixString = string.Join(string.Empty, fixedAddressValues?.Values ?? Array.Empty<string>());
            // An address needs content in at least one of the two forms. Both sides use
            // IsNullOrWhiteSpace, so spaces alone do not count as content. The resulting error's
            // Name points at AddressFree.
            if (string.IsNullOrWhiteSpace(addressFixString) && string.IsNullOrWhiteSpace(addresses[i].AddressFree))
            {
                result.Add(new ProtocolError
                {
                    Type = ProtocolErrorType.Error,
                    Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} дані мають бути заповнені хоча б в одній довільній або фіксованій формі.",
                    ProtocolTab = protocolTab,
                    ValidationText = "Поле \"Адреса\" необхідно заповнити.",
                    Name = $"{fieldPrefix}.Address[{i}].AddressFree",
                    MainTabId = mainTabId,
                    IsJur = isJur,
                    SubTabId = subTabId,
                    SubSubTabId = subSubTabId,
                    AccountId = accountId,
                    CtrlPersonId = ctrlPersonId
                });
            }
            // Once the fixed form has any content, City becomes mandatory. The right side of the
            // condition dereferences AddressFix only after the left side found non-blank content,
            // and that cannot happen with a null AddressFix. For example, a fixed form with only
            // PostCode set and an empty City produces this error.
            if (!string.IsNullOrWhiteSpace(addressFixString) && string.IsNullOrWhiteSpace(addresses[i].AddressFix.City))
            {
                result.Add(new ProtocolError
                {
                    Type = ProtocolErrorType.Error,
                    Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"Місто\" має бути заповненим.",
                    ProtocolTab = protocolTab,
                    ValidationText = "Поле \"Місто\" необхідно заповнити.",
                    Name = $"{fieldPrefix}.Address[{i}].AddressFix.City",
                    MainTabId = mainTabId,
                    IsJur = isJur,
                    SubTabId = subTabId,
                    SubSubTabId = subSubTabId,
                    AccountId = accountId,
                    CtrlPersonId = ctrlPersonId
                });
            }
            // The per-field checks run only for a filled fixed form, which also means AddressFix
            // is non-null inside this block. Each field goes to ValidateForProhibitedSymbols and
            // then ValidateForLatin. The two results are independent, so one field can yield two
            // errors with the same Name. Null or empty fields are still passed to both helpers,
            // and whether they pass depends on those helpers.
            if (!string.IsNullOrWhiteSpace(addressFixString))
            {
                // The order of fields here sets the order of errors in the result: PostCode, POB,
                // CountrySubentity, City, DistrictName, Street, BuildingIdentifier,
                // SuiteIdentifier, FloorIdentifier.
                if (!ValidateForProhibitedSymbols(addresses[i].AddressFix.PostCode))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"Поштовий індекс\" містить заборонені символи.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"Поштовий індекс\" містить заборонені символи.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.PostCode",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                // A false return from ValidateForLatin reports the field as not written in Latin
                // script. It is reported separately from the prohibited-symbol result just above.
                if (!ValidateForLatin(addresses[i].AddressFix.PostCode))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"Поштовий індекс\" заповнено не на латиниці.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"Поштовий індекс\" заповнено не на латиниці.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.PostCode",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                // POB gets the same pair of checks, and its error Name ends in AddressFix.POB so
                // the message lands on that field.
                if (!ValidateForProhibitedSymbols(addresses[i].AddressFix.POB))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"Абонентська скринька\" містить заборонені символи.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"Абонентська скринька\" містить заборонені символи.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.POB",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                if (!ValidateForLatin(addresses[i].AddressFix.POB))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"Абонентська скринька\" заповнено не на латиниці.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"Абонентська скринька\" заповнено не на латиниці.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.POB",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                // CountrySubentity is only checked for its characters here and takes no part in
                // the required-field tests above.
                if (!ValidateForProhibitedSymbols(addresses[i].AddressFix.CountrySubentity))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"Регіон країни\" містить заборонені символи.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"Регіон країни\" містить заборонені символи.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.CountrySubentity",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                if (!ValidateForLatin(addresses[i].AddressFix.CountrySubentity))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"Регіон країни\" заповнено не на латиниці.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"Регіон країни\" заповнено не на латиниці.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.CountrySubentity",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                // City may already have a missing-city error from the required check, but these
                // character checks still run on it. A blank City can therefore collect further
                // errors here, depending on how the helpers treat blank input.
                if (!ValidateForProhibitedSymbols(addresses[i].AddressFix.City))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"Місто\" містить заборонені символи.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"Місто\" містить заборонені символи.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.City",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                if (!ValidateForLatin(addresses[i].AddressFix.City))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"Місто\" заповнено не на латиниці.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"Місто\" заповнено не на латиниці.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.City",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                // DistrictName, like the fixed fields after it, is optional at this level: only
                // its characters are checked, never its presence.
                if (!ValidateForProhibitedSymbols(addresses[i].AddressFix.DistrictName))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"Район\" містить заборонені символи.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"Район\" містить заборонені символи.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.DistrictName",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                if (!ValidateForLatin(addresses[i].AddressFix.DistrictName))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"Район\" заповнено не на латиниці.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"Район\" заповнено не на латиниці.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.DistrictName",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                // Street follows the same two-check pattern, and both errors use the
                // AddressFix.Street Name.
                if (!ValidateForProhibitedSymbols(addresses[i].AddressFix.Street))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"Вулиця\" містить заборонені символи.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"Вулиця\" містить заборонені символи.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.Street",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                if (!ValidateForLatin(addresses[i].AddressFix.Street))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"Вулиця\" заповнено не на латиниці.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"Вулиця\" заповнено не на латиниці.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.Street",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                // BuildingIdentifier is checked the same way, with its own Name path so each
                // message stays on the building-number field.
                if (!ValidateForProhibitedSymbols(addresses[i].AddressFix.BuildingIdentifier))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"№ будинку\" містить заборонені символи.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"№ будинку\" містить заборонені символи.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.BuildingIdentifier",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                if (!ValidateForLatin(addresses[i].AddressFix.BuildingIdentifier))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"№ будинку\" заповнено не на латиниці.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"№ будинку\" заповнено не на латиниці.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.BuildingIdentifier",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                // The user-facing label for SuiteIdentifier covers both office and flat numbers,
                // while the Name keeps the model property name.
                if (!ValidateForProhibitedSymbols(addresses[i].AddressFix.SuiteIdentifier))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"№ офісу (квартири)\" містить заборонені символи.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"№ офісу (квартири)\" містить заборонені символи.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.SuiteIdentifier",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                if (!ValidateForLatin(addresses[i].AddressFix.SuiteIdentifier))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"№ офісу (квартири)\" заповнено не на латиниці.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"№ офісу (квартири)\" заповнено не на латиниці.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.SuiteIdentifier",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                // FloorIdentifier is the last fixed-form field checked. The emptiness test above
                // covers whatever ToKeyValue returns, but the character checks cover only the
                // fields listed explicitly in this block.
                if (!ValidateForProhibitedSymbols(addresses[i].AddressFix.FloorIdentifier))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"№ поверху\" містить заборонені символи.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"№ поверху\" містить заборонені символи.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.FloorIdentifier",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                if (!ValidateForLatin(addresses[i].AddressFix.FloorIdentifier))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} в фіксованій формі поле \"№ поверху\" заповнено не на латиниці.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"№ поверху\" заповнено не на латиниці.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFix.FloorIdentifier",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
            }
            // Free text is checked whenever it is non-empty, whether or not the fixed form was
            // used, so an address with both forms filled has both validated. This test uses
            // IsNullOrEmpty rather than IsNullOrWhiteSpace. A whitespace-only AddressFree, which
            // the emptiness check above treated as blank, therefore still goes through both
            // character checks.
            if (!string.IsNullOrEmpty(addresses[i].AddressFree))
            {
                // These free-text errors share the AddressFree Name with the missing-content
                // error, so that field can gather several messages for one address.
                if (!ValidateForProhibitedSymbols(addresses[i].AddressFree))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} поле \"Адреса (довільної форми)\" містить заборонені символи.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"Адреса (довільної форми)\" містить заборонені символи.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFree",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
                // The Latin-script test runs even when the prohibited-symbol test has already
                // failed, so both messages can appear together.
                if (!ValidateForLatin(addresses[i].AddressFree))
                {
                    result.Add(new ProtocolError
                    {
                        Type = ProtocolErrorType.Error,
                        Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}В адресі {i + 1} поле \"Адреса (довільної форми)\" заповнено не на латиниці.",
                        ProtocolTab = protocolTab,
                        ValidationText = "Поле \"Адреса (довільної форми)\" заповнено не на латиниці.",
                        Name = $"{fieldPrefix}.Address[{i}].AddressFree",
                        MainTabId = mainTabId,
                        IsJur = isJur,
                        SubTabId = subTabId,
                        SubSubTabId = subSubTabId,
                        AccountId = accountId,
                        CtrlPersonId = ctrlPersonId
                    });
                }
            }
        }
        // Every entry created here has Type Error. A non-empty result therefore always means at
        // least one error, never only warnings.
        return result;
    }
}
