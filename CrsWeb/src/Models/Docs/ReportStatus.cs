using System.ComponentModel;

namespace CrsWeb.Models.Docs;

public enum ReportStatus
{
    #region Видимость(их)
    /// <summary>
    /// Members up to Ready sit in the visible region. EnRoute and the later members sit in the
    /// hidden one. Numbers rise through the filing steps.
    /// </summary>
    [Description("Новий")]
    New = 0,
    [Description("Імпортований")]
    Imported = 1,
    [Description("Вірний")]
    True = 2,
    [Description("Помилковий")]
    Erroneous = 3,
    /// <summary>
    /// Another name of Erroneous: the check found errors and the document is to be edited.
    /// </summary>
    [Description("Помилковий")]
    Edit = Erroneous,
    [Description("На підписі")]
    OnTheSignature = 4,
    [Description("Готовий до подачі")]
    Ready = 5,
    #endregion Видимость(их)
    #region Невидимость(и)
    [Description("В дорозі")]
    EnRoute = 6,
    [Description("Очікується квитанція №1")]
    Waiting1 = 7,          // Отправлено ХМЛ
    [Description("Очікується квитанція №2")]
    Waiting2 = 8,        // Получен пис.подтв в естт
    [Description("Неприйнятий")]
    Unaccepted = 9,        // Получена нет/ отказ по естт
    /// <summary>
    /// The trailing note marks Accepted as the final status. At 10, it is also the highest value.
    /// </summary>
    [Description("Прийнятий")]
    Accepted = 10,          // Получен да-поручение по естт, финальный статус
    #endregion Невидимость(и)
}
