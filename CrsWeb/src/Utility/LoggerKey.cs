namespace CrsWeb.Utility
{
    /// <summary>
    /// логгирования
    /// </summary>
    public static class LoggerKey
    {
        /// <summary>
        /// Код портала (В обработке IUserAccService вход жестко указан константой)
        /// </summary>
        public const string PortalCode = "PortalCode";
        /// <summary>
        /// Имя пользователя
        /// </summary>
        public const string User = "User";
        /// <summary>
        /// IP адрес пользователя
        /// </summary>
        public const string UserIp = "UserIp";
        /// <summary>
        /// Сессия пользователя
        /// </summary>
        public const string Session = "Session";
        /// <summary>
        /// Серийный номер ключа
        /// </summary>
        public const string KeySerial = "KeySerial";
        /// <summary>
        /// ЕДРПОУ головной организации
        /// </summary>
        public const string Edrpou = "Edrpou";
        /// <summary>
        /// Код подразделения
        /// </summary>
        public const string Dept = "Dept";
        /// <summary>
        /// ІПН(ДРФО)
        /// </summary>
        public const string Drfo = "Drfo";
        /// <summary>
        /// GuidDocId
        /// </summary>
        public const string GuidDocId = "GuidDocId";
        /// <summary>
        /// EttnId
        /// </summary>
        public const string EttnId = "EttnId";
        /// <summary>
        /// RefDocId
        /// </summary>
        public const string RefDocId = "RefDocId";
}
}
