namespace Components.HtmlHelpers;

// Тип оповещения (предупредительное окно)
public enum Notice
{
    complete,
    mail,
    info,
    warning,
    license, /* Эпилог */
    ok = complete, Success = complete
}

// Где хранить данные
// auto - автоматически
// none - не хранить совсем
// localStorage - постоянно
// sessionStorage - только пока активна сессия
public enum NoticeStorage
{
    /// <summary>
    /// auto is -1 so that none stays 0, the default of an unset field; localStorage and
    /// sessionStorage follow as 1 and 2.
    /// </summary>
    auto = -1, none = 0, localStorage, sessionStorage
}
