/*
 * Contract that resolves the current user context from an MVC controller and logs RefBook row
 * events.
 */
using ComponentsCommon.Models;
using ComponentsCommon.Services.RefBook;
using Components.Models.RefBook;
using Microsoft.AspNetCore.Mvc;

namespace Components.Interfaces
{
    public interface IContextService
    {
        Task<UserContextBase> Current(Controller ctr);
        Task RefBookLog(long userId, string ipAddress, ZvitSprDesc desc, IDictionary<string, object> row, RefBookLogEvent logEvent);
    }
}
