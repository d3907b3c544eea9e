/*
 * None of the twelve actions sets a value, so they take 0 to 11 in declaration order, from
 * Redacted as 0 to Import as 11. Inserting or moving a member renumbers every member after it.
 */
using System.ComponentModel;

namespace CrsWeb.Models.Doc;

public enum DocumentActionTypes
{
    [Description("Редагування")] Redacted,
    [Description("Експортування")] Exported,
    [Description("Створення")] Created,
    [Description("Відкриття")] Opened,
    [Description("Зняття підпису")] TakeOutSign,
    [Description("Видалення")] Deleted,
    [Description("Відновлення")] Restored,
    [Description("Друк")] Print,
    [Description("Підписання")] Sign,
    [Description("Відправка")] Send,
    [Description("Повторна відправка")] SendAgain,
    [Description("Імпортування")] Import
}
