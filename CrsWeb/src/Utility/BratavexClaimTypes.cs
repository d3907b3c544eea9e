namespace CrsWeb.Utility
{
    /// <summary>
    /// These strings are the claim types written into the user principal. Renaming one stops
    /// reading claims issued under the old name, including those in sign-ins that are still active.
    /// </summary>
    public static class BratavexClaimTypes
    {
        /// <summary>
        /// Тип клейма для контекста BRATAVEX
        /// </summary>
        public const string BratavexContext = "bratavexContext";

        /// <summary>
        /// Тип клейма для информации о портале
        /// </summary>
        public const string PortalCode = "portal";

        /// <summary>
        /// Тип клейма для информации о порталах
        /// </summary>
        public const string PortalData = "portalData";

        /// <summary>
        /// Тип клейма для информации о головной организации
        /// </summary>
        public const string BratavexOrgs = "orgs";

        /// <summary>
        /// Тип клейма для информации о типе портала
        /// </summary>
        public const string SiteType = "site";

        /// <summary>
        /// Тип клейма для информации о ключа КЕП (серийном номере)
        /// </summary>
        public const string KeySerial = "serial";

        /// <summary>
        /// Тип клейма для информации о работе (только для авторизации при обработке connected задач)
        /// </summary>
        public const string Job = "job";

        /// <summary>
        /// Тип клейма для информации о ЕДРПОУ головной организации
        /// </summary>
        public const string Edrpou = "edrpou";
    }
}
