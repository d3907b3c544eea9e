/*
 * Contract for reference books (Spr). It looks up descriptions by id or name, reads a column
 * schema and queries rows with paging, sorting, filters, user and organization scope and a date
 * range. It also inserts, updates and deletes rows and keeps per-user preference rows.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Ardalis.Result;
using ComponentsCommon.Services.Identity;

namespace ComponentsCommon.Services.RefBook
{
  public interface IRefBookStore
  {
    List<ZvitSprDesc> GetZviSprDescList();
    ZvitSprDesc GetZvitSprDescById(int sprId);
    ZvitSprDesc GetZvitSprDescByName(string name);
    Task<IDictionary<string, Type>?> GetSprTableSchemaAsync(ZvitSprDesc desc);
    /// <summary>
    /// rowStart and rowEnd bound a window, and the Tuple pairs the rows with a nullable integer.
    /// </summary>
    Task<Tuple<IList<IDictionary<string, object>>?, int?>> GetSprAsync(int dicId, int? rowStart, int? rowEnd,
      List<ZSprSort>? sort, List<ZSprFilterOperationList>? filters, long? idUser = null, long? idOrg = null,
      DateTime? dbegin = null, DateTime? dend = null, bool preferRows = false);
    /// <summary>
    /// Same as the previous overload, but takes a single filter group instead of a list.
    /// </summary>
    Task<Tuple<IList<IDictionary<string, object>>?, int?>> GetSprAsync(int dicId, int? rowStart, int? rowEnd,
      List<ZSprSort>? sort, ZSprFilterOperationList? filter, long? idUser = null, long? idOrg = null,
      DateTime? dbegin = null, DateTime? dend = null, bool preferRows = false);
    /// <summary>
    /// These overloads take no paging window and return the rows directly.
    /// </summary>
    Task<IList<IDictionary<string, object>>> GetSprAsync(int dicId, ZSprFilterOperationList filter, List<ZSprSort>? sort = null,
      long? idUser = null, long? idOrg = null, DateTime? dbegin = null, DateTime? dend = null);
    Task<IList<IDictionary<string, object>>> GetSprAsync(int dicId, List<ZSprFilterItem> filterItems, List<ZSprSort>? sort = null,
      long? idUser = null, long? idOrg = null, DateTime? dbegin = null, DateTime? dend = null);
    /// <summary>
    /// The cache flag is the only option besides the id.
    /// </summary>
    Task<IList<IDictionary<string, object>>> GetSprAsync(int dicId, bool cache = false);
    /// <summary>
    /// Reads one column value from the row whose key column matches keyValue.
    /// </summary>
    Task<object?> GetSprValueAsync(string tableName, string keyName, string keyValue, string valueName);
    Task<Result<IDictionary<string, object>>> InsertRowAsync(int dictId, IDictionary<string, object> row, long idUser, long idOrg);
    Task<Result<IDictionary<string, object>>> UpdateRowAsync(long code, int dictId, IDictionary<string, object> row, long idUser, long idOrg);
    Task<Result> DeleteRowAsync(long code, int dictId, long idUser, long idOrg);
    /// <summary>
    /// Preference rows are keyed by user, Spr id and num; DeletePrefRowFromAllAsync drops the user
    /// key.
    /// </summary>
    Task InsertPrefRowAsync(long idUser, int sprId, string num);
    Task DeletePrefRowAsync(long idUser, int sprId, string num);
    Task DeletePrefRowFromAllAsync(int sprId, string num);
  }

  /// <summary>
  /// Filter comparisons: equality, ordering, three Like variants, IN and NOTIN lists, and null
  /// checks.
  /// </summary>
  public enum OperType
  {
    Equals,
    Like,
    MoreEquals,
    LessEquals,
    Less,
    More,
    IN,
    NOTIN,
    Null,
    NotNull,
    LikeFromStart,
    LikeFromWordStart,
    NotEquals
  }

  public enum ZSprFilterOperator
  {
    And,
    Or
  }

  /// <summary>
  /// Column types, with separate UTC variants for date and date-time.
  /// </summary>
  public enum RefBookDataType
  {
    String,
    Bool,
    Int,
    Float,
    Date,
    DateTime,
    DateUtc,
    DateTimeUtc
  }

  public enum ZSprSortDirection
  {
    Asc, Desc
  }
}
