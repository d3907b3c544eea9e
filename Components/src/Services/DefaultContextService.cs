/*
 * Minimal context service that does no lookup. Every caller gets a user context holding one
 * organisation, and reference-book log events are discarded without being stored.
 */
using Components.Interfaces;
using Components.Models.RefBook;

using ComponentsCommon.Models;
using ComponentsCommon.Services.RefBook;

using Microsoft.AspNetCore.Mvc;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Components.Services
{
    public class DefaultContextService : IContextService
    {
        public Task<UserContextBase> Current(Controller ctr)
        {
            // A new context object is built on each call, so one caller changing it does not
            // affect another.
            return Task.FromResult(new UserContextBase
            {
                Orgs = [new UserContextBaseOrg(true)]
            });
        }

        public Task RefBookLog(long userId, string ipAddress, ZvitSprDesc desc, IDictionary<string, object> row, RefBookLogEvent logEvent) => Task.CompletedTask;
    }
}
