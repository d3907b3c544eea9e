using Ardalis.Result;
using CrsWeb.Models.ServerSetup;
using ComponentsCommon.Services.Email;

namespace CrsWeb.Services.CRS
{
    /// <summary>
    /// Initial portal setup: database connection and migration, the administrator account and SMTP
    /// settings. The Is* checks report which setup steps are already done.
    /// </summary>
    public interface IServerSetupService
    {
        /// <summary>
        /// Проверка подключения к базе данных
        /// </summary>
        /// <param name="model">бизнес-модель DBSetupModel</param>
        /// <returns></returns>
        Task<bool> TestConnection(DBSetupModel model);

        /// <summary>
        /// Создание строки подключения к базе данных
        /// </summary>
        /// <param name="model">бизнес-модель DBSetupModel</param>
        /// <returns>строка подключения</returns>
        string GetConnectionString(DBSetupModel model);

        /// <summary>
        /// Миграция схемы базы данных
        /// </summary>
        /// <returns>результаты выполнения метода</returns>
        Task<Result<string>> DBConvert();

        /// <summary>
        /// Id Админиcтратора
        /// </summary>
        /// <returns>Id исполнителя</returns>
        Task<long?> GetAdminId();

        /// <summary>
        /// Проверка сконфигурирована ли база
        /// Проверка cконфигурирован ли портал (соответствующая запись в БД)
        /// </summary>
        /// <returns> результат проверки </returns>
        Task<bool> IsDBConfig();

        /// <summary>
        /// Проверка сконфигурирован ли SMTP-сервер
        /// </summary>
        /// <returns></returns>
        Task<bool> IsSMTPConfig();

        /// <summary>
        /// Проверка наличия пользователя-администратора
        /// </summary>
        /// <returns> результат проверки </returns>
        Task<bool> IsAdminRegistered();

        /// <summary>
        /// Проверка email администратора
        /// </summary>
        /// <returns></returns>
        Task<bool> IsEmailConfirmed();

        /// <summary>
        /// Обнуление таблицы Users конфигурации
        /// </summary>
        Task TruncateUsers();

        /// <summary>
        /// Логин пользователя администратора
        /// </summary>
        /// <returns></returns>
        Task<string?> GetAdminUserName();

        /// <summary>
        ///  Получение параментров Smtp сервера
        /// </summary>
        /// <returns></returns>
        Task<EmailConfiguration?> GetSmtpConfig();

        /// <summary>
        /// Сохранение параметров SMTP-сервера
        /// </summary>
        /// <param name="config">конфигурация</param>
        /// <returns></returns>
        Task<Result> SaveSmtpConfig(EmailConfiguration config);
    }
}
