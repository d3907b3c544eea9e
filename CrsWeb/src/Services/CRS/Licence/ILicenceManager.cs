using Ardalis.Result;
using CrsWeb.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace CrsWeb.Services.CRS.Licence
{
    /// <summary>
    /// Organisation licences: loading them into the context, activating keys and listing them. A
    /// main organisation is identified by its EDRPOU together with its department code.
    /// </summary>
    public interface ILicenceManager
    {
        /// <summary>
        /// Установка лицензии
        /// </summary>
        /// <param name="ctxOrg">бизнес-модель BratavexContextOrg</param>
        /// <param name="ctx">бизнес-модель BratavexContext</param>
        /// <param name="reload">обновлять ли данные лицензии</param>
        /// <returns></returns>
        Task SetOrgLicence(BratavexContextOrg ctxOrg, BratavexContext ctx, bool reload = false);

        /// <summary>
        /// Активация ключа лицензии
        /// </summary>
        /// <param name="edrpou">ЕДРПОУ головной организации</param>
        /// <param name="dept">Код подразделения головной организации</param>
        /// <param name="key">Код ключа для активации</param>
        /// <returns>результат выполнения и активированная лицензия</returns>
        Task<Result<LicItem>> ActivateLic(string edrpou, string dept, string key);

        /// <summary>
        /// Список лицензий, установленных для головной организации
        /// </summary>
        /// <param name="edrpou">ЕДРПОУ головной организации</param>
        /// <param name="dept">Код подразделения головной организации</param>
        /// <returns>результат выполнения и список лицензий головной организации</returns>
        Task<Result<List<BratavexContextLicence>>> GetOrgLicences(string edrpou, string dept);

        /// <summary>
        /// Проверяет присутствие в базе активного счета с кодом 400 (SYSAREX API CRS (расширение))
        /// </summary>
        Task<bool> CheckActive400Presence();
    }

    /// <summary>
    /// Модули прайс-листа
    /// </summary>
    public enum PriceListModule : int
    {
        /// <summary>
        /// CheckActive400Presence looks for this numeric value. Changing it would break that check.
        /// </summary>
        [Description("SYSAREX API CRS")]
        Pro = 400,

        /// <summary>
        /// The numeric codes identify price-list modules, and the Description attribute holds their
        /// display name.
        /// </summary>
        [Description("SYSAREX CRS main")]
        CloudMainOrg = 401,

        /// <summary>
        /// Code 402, kept separate from the main organisation module 401.
        /// </summary>
        [Description("SYSAREX CRS sub")]
        CloudSubOrg = 402,

        /// <summary>
        /// Code 403. The codes skip 404, so the values are not consecutive and should not be
        /// iterated as a range.
        /// </summary>
        [Description("SYSAREX CRS Additional")]
        CloudAdditional = 403,

        /// <summary>
        /// Code 405, the add-on for the module with code 400.
        /// </summary>
        [Description("SYSAREX API CRS Additional")]
        ProAdditional = 405
    }
}
