using Ardalis.Result;
// ReSharper disable InconsistentNaming

namespace CrsWeb.Models.Org;

public interface IOrgStore
{
    public Task CreateOrgAsync(OrgModel org, long adminId);
    Task<bool> ValidateTokenAsync(long Code, string token);
    /// <summary>
    /// The result is wrapped in Result so an unknown token can come back as a failure. The tuple
    /// holds a nullable id and a string.
    /// </summary>
    Task<Result<(long? OrgCode, string Edrpou)>> GetMainOrgIdByTokenAsync(string token);
    Task<Result<OrgModel>> GetMainOrgAsync(string edrpou, string depth = null);
    Task<OrgModel> GetOrgAsync(long code);
    /// <summary>
    /// This overload is scoped to a user. parentId and onlyMain are optional filters that default
    /// to null and false.
    /// </summary>
    Task<OrgModel> GetOrgAsync(long code, long userId, long? parentId = null, bool onlyMain = false);
    /// <summary>
    /// Получить список подразделений по id головной орг для НЕ Admin пользователей
    /// </summary>
    /// <param name="parentId"></param>
    /// <returns></returns>
    Task<Result<List<OrgModel>>> GetSubOrgsByParentIdAsync(long parentId);
    /// <summary>
    /// pfuEndDate is optional, and null is its default.
    /// </summary>
    Task<List<OrgViewModel>> GetOrgsInfoListAsync(long userId, long? parentId = null, DateTime? pfuEndDate = null);
    Task<List<OrgViewModel>> GetOrgsSearchInfoListAsync(long userId, string search, long? parentId = null, DateTime? pfuEndDate = null);
    Task<List<OrgViewModel>> GetOrgsAndPfuInfoListAsync(long userId, long mainCode, DateTime? pfuEndDate = null);
    Task<long> UpdateOrgAsync(long userId, OrgModel org);
    Task DeleteOrgAsync(long code, long userId);
    Task<List<UserOrgModel>> GetUserOrgs(long userId);
    Task<List<UserOrgModel>> GetUserAllOrgs(long userId);
    Task<List<UserOrgModel>> GetUserOrgsPFU(long userId, long mainOrgCode);
    Task DeleteOrgInRoleInUserAsync(long userId, long roleId, long orgId);
    Task<IEnumerable<long>> GetOrgUsersAsync(long orgId);
    /// <summary>
    /// This is the only synchronous member of this interface.
    /// </summary>
    string GetRoleName(long roleId);
    Task<List<OrgUserViewModel>> GetUsersAsync();
    Task<List<OrgUserViewModel>> GetUsersSearchAsync(string search);
    Task<List<OrgTreeViewModel>> GetOrgsTreeAsync(long userId);
    /// <summary>
    /// Обновить список доступных организаций для пользователя
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="access">словарь выбранных организаций с ключом = код орг.и значением = true </param>
    /// <returns></returns>
    Task UpdateUserOrgsAsync(long userId, Dictionary<long, bool> access);
    /// <summary>
    /// Проверяет, есть ли в БД орг.с таким IdentNum в отличных от текущего id(orgId) ора, если есть, то вернет id этого орг.
    /// </summary>
    Task<string> CheckIdentNumUnique(string num, long? orgId);
    /// <summary>
    /// Same contract as CheckIdentNumUnique: orgId excludes the current organisation, and the
    /// returned string identifies the clashing one.
    /// </summary>
    Task<string> CheckEdrpouUnique(string edrpou, long? orgId);
    /// <summary>
    /// Unlike the two checks above, this returns a bool rather than an identifier. userId excludes
    /// the user being edited.
    /// </summary>
    Task<bool> CheckEmailUnique(string email, long? userId);
    Task<string> GetOrgEdrpou(long orgCode);
    /// <summary>
    /// Checks admin rights in one organisation. The one-argument overload further down checks the
    /// internal Admin role instead.
    /// </summary>
    Task<bool> IsUserOrgAdminAsync(long userId, long orgId);
    /// <summary>
    /// Returning Result lets a failed role assignment reach the caller as a value.
    /// </summary>
    Task<Result> SetCloudUserOrgsRolesAsync(long userId, long mainOrgId);

    /// <summary>
    /// Проверить есть ли у юзера внутренняя роль Auditor
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    Task<bool> IsUserOrgAuditorAsync(long userId);
    /// <summary>
    /// Назначить роль 'Auditor' для всех окр в головной орг.
    /// </summary>
    /// <param name="mainOrgId">головная организация</param>
    /// <param name="pfuOrgId">орг.подразделения ПФУ</param>
    /// <returns></returns>
    Task SetRolesForAuditorAsync(long mainOrgId, long pfuOrgId);

    /// <summary>
    /// Получить список пользователей с ролью Admin для cloud-версии 
    /// </summary>
    /// <returns></returns>
    Task<Result<List<CloudOrgUserListViewModel>>> GetCloudOrgUsersListAsync();

    /// <summary>
    /// Проверить есть ли у юзера внутренняя роль Admin
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    Task<bool> IsUserOrgAdminAsync(long userId);

    /// <summary>
    /// Получить список пользователей с ролью Admin+user для роли Auditor для cloud-версии 
    /// </summary>
    /// <returns></returns>
    Task<Result<List<CloudOrgUserListViewModel>>> GetCloudOrgUsersListForAuditorAsync();
}
