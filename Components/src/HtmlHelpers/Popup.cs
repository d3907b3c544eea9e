namespace Components.HtmlHelpers;

// Имена css классов всплывающего окна
public static class PopupCssClass
{
    public const string HideHead = "popup-window-head-hide"; // Просто скрыть заголовок
    /// <summary>
    /// Each RelativeWidth class gives the width as the percentage in its name, 50 through 90.
    /// </summary>
    public const string RelativeWidth50 = "relative-width-50"; // Относительная ширина во вьюпорт = 50%
    public const string RelativeWidth60 = "relative-width-60";
    public const string RelativeWidth70 = "relative-width-70";
    public const string RelativeWidth80 = "relative-width-80";
    public const string RelativeWidth90 = "relative-width-90";
    public const string MaxWidth = "max-width";
}

// Результат работы формы
public enum PopupResult
{
    // В зависимости от типа МОДЕЛИ
    Undefined, /* Неопределен */
    /// <summary>
    /// Undefined is 0, so an unset result never reads as OK.
    /// </summary>
    OK, /* Да */
    Cancel, /* Нет */
    Yes,
    No
}

// Кнопки, появляющиеся внизу всплывающего окна
public enum PopupButtons
{
    /// <summary>
    /// The button set a window shows is chosen independently of the PopupResult it returns.
    /// </summary>
    OK, // Кнопка ОК
    OKCancel, // ОК и Отмена
    YesNo, // Да и Нет
    YesNoCancel, // Да, Нет и Отмена
    Close, // Кнопка Закрыть
    CreateCancel, // Создать и Отмена
    ContinueCancel, // Продолжить и Отмена
    EditClose, // Редактировать и Закрыть
    SaveCloseNotSave, // Сохранить, ЗакрытьБезСохранения и ЗакрытьИнаяЧастьВкладки
    SelectCancel, // Выбрать и Отмена
    SendCancel, // Отправить и Отмена
    ExecuteCancel, // Исполнить и Отмена
    SelectClose, // Закрыть после выбора
}
