/*
 * The values are implicit, so NoChanges is 0 and Deleted is 3.
 */
namespace CrsWeb.Models.Doc;

public enum RecordAction
{
    NoChanges,
    Added,
    Edited,
    Deleted
}
