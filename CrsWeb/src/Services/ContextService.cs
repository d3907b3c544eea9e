/*
 * Adapts the controller's session context to the IContextService contract. Current loads the
 * context through the Current extension method and returns its GetContextBase result.
 */
using Components.Interfaces;
using Components.Models.RefBook;
using ComponentsCommon.Models;
using ComponentsCommon.Services.RefBook;
using CrsWeb.Models;
using CrsWeb.Utility;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CrsWeb.Services
{
    public class ContextService : IContextService
    {
        public async Task<UserContextBase> Current(Controller ctr)
        {
            var ctx = await ctr.Current();
            return ctx.GetContextBase();
        }

        public Task RefBookLog(long userId, string ipAddress, ZvitSprDesc desc, IDictionary<string, object> row, RefBookLogEvent logEvent)
        {
            return Task.CompletedTask;
        }
    }
}
