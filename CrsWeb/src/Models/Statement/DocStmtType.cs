using System.ComponentModel;

namespace CrsWeb.Models.Statement;

/// <summary>
/// Values step by ten. The trailing notes link each member to codes 21, 22 and 23 of table 1.
/// </summary>
public enum DocStmtType
{
    [Description("Взяття на облік")]
    Registration = 10, // Налагоджувальний | Код 21 таблиця 1

    [Description("Внесення змін про ПФУ")]
    Changes = 20, // Реорганізац. | Код 22 таблиця 1

    [Description("Зняття з обліку")]
    ExclusionFromList = 30, // Ліквідація | Код 23 таблиця 1
}
