using ComponentsCommon.Extensions;

namespace CrsWeb.Models.Doc;

/// <summary>Дія над документом</summary>
public class DocumentActionModel
{
    /// <summary>ID запису</summary>
    public long Id { get; set; }

    /// <summary>
    /// Either the report or the statement the action refers to; both are nullable, so a row may
    /// carry only one of them.
    /// </summary>
    public long? ReportId { get; set; }
    /// <summary>
    /// Statement the action refers to, when it concerns one.
    /// </summary>
    public long? StatementId { get; set; }

    /// <summary>Час дії</summary>
    public DateTime TimeStamp { get; set; }

    /// <summary>ID типу дії</summary>
    public DocumentActionTypes Action { get; set; }
    /// <summary>Назва типу дії</summary>
    public string ActionName => Action.GetDescription();

    /// <summary>ID користувача</summary>
    public long? UserId { get; set; }
    /// <summary>Ім'я користувача</summary>
    public string UserName { get; set; }
}
