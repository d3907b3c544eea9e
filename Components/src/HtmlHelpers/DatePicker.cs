namespace Components.HtmlHelpers;

// Как календарь появляется на странице
public enum DatepickerShowOn
{
    /// <summary>
    /// Values are fixed numbers, so reordering the members keeps their meaning.
    /// </summary>
    Focus = 0, // В момент получения фокуса элементом input
    Button = 1, // По нажатию кнопки
    Both = 2 // Используется всегда
}

// Показывать дни предьшущего и следующего месяца
public enum DatepickerOtherMonths
{
    Hidden = 0, // Скрывает
    Visible = 1,  // И показывает
    VisibleAndSelectable = 2 // И позволяет их выбирать
}
