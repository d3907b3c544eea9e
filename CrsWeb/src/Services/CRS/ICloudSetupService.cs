using Ardalis.Result;
using CrsWeb.Models;

namespace CrsWeb.Services.CRS;

/// <summary>
/// Cloud setup: checks and creates a database, registers its admin and organisation, and manages
/// user access, email confirmation and XML file names.
/// </summary>
public interface ICloudSetupService
{
    /// <summary>
    /// Проверка существует ли БД
    /// </summary>
    /// <param name="dbName"></param>
    /// <returns></returns>
    Task<Result<bool>> CheckDbExistsAsync(string dbName);
    /// <summary>
    /// Создать БД
    /// </summary>
    /// <param name="dbName"></param>
    /// <returns></returns>
    Task<Result> CreateDbAsync(string dbName);
    /// <summary>
    /// Регистрация пользователя Admin + организационная структура (одна организация с названием БД)
    /// </summary>
    /// <param name="user"></param>
    /// <param name="org"></param>
    /// <returns></returns>
    Task<Result> CreateUserAdminAndOrgAsync(AppUser user, Models.Org.OrgModel org);
    /// <summary>
    /// A failed lookup comes back inside the Result rather than as an exception.
    /// </summary>
    Task<Result<AppUser>> FindUserByNameAsync(string userName);
    /// <summary>
    /// Takes the user id as a string, while the other user methods here take a long.
    /// </summary>
    Task<Result<AppUser>> FindUserByIdAsync(string userId);
    /// <summary>
    /// Проверяет есть ли у пользователя внутренняя роль Admin в орг.
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    Task<bool> IsUserOrgAdminAsync(long userId);
    /// <summary>
    /// Создание пользователя и назначение орг для него
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    Task<Result> CreateUserAsync(AppUser user);
    /// <summary>
    /// Проверить есть ли у юзера доступ к проекту
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    Task<bool> HasUserAccessAsync(long userId);
    /// <summary>
    /// Returning Result lets a missing admin address come back as a failure.
    /// </summary>
    Task<Result<string>> GetAdminEmailAsync();
    /// <summary>
    /// Установка подтверждения email
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="confirm"></param>
    /// <returns></returns>
    Task<Result> SetConfirmEmailAsync(long userId, bool confirm = true);
    /// <summary>
    /// Добавить разрешение на доступ пользователю
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    Task<Result> GrantAccessUser(long userId);
    /// <summary>
    /// Обновление данных пользователя
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    Task<Result> UpdateUserAsync(AppUser user);
    /// <summary>
    /// Получить список имен БД
    /// </summary>
    /// <returns></returns>
    Task<Result<List<string>>> GetAllDbNames();
    /// <summary>
    /// Установка названии xml-файлов
    /// </summary>
    /// <param name="dbName"></param>
    /// <returns></returns>
    Task<Result> SetXmlNames(string dbName);
    /// <summary>
    /// Установка признаков новых/обычных
    /// </summary>
    /// <param name="dbName"></param>
    /// <returns></returns>
    Task<Result> SetDocStanFromXmlNames(string dbName);
}
