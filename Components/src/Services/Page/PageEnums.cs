namespace Components.Services.Page;

// Языки контента
public enum Langs
{
    /// <summary>
    /// Numbering starts at 1, so 0 is never a valid language.
    /// </summary>
    Uk = 1,
    En = 2
}

// Типы страниц
public enum PageTypes
{
    /// <summary>
    /// Unknown is 0, the value of an unset field.
    /// </summary>
    Unknown = 0,
    Page = 1,
    Content = 2,
    Hint = 3,
    Tax = 4
}
