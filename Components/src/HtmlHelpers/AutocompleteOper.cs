/*
 * Search match conditions, with explicit values 1, 10 and 11.
 */
namespace Components.HtmlHelpers;

// Условия поиска
public enum AutocompleteOper
{
    Like = 1,
    LikeFromStart = 10,
    LikeFromWordStart = 11
}
