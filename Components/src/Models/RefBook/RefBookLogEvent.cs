/*
 * Event kinds passed to IContextService.RefBookLog, one per row operation.
 */
namespace Components.Models.RefBook;

public enum RefBookLogEvent
{
    AddHbRow, UpdHbRow, DelHbRow
}
