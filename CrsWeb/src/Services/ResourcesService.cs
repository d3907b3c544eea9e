/*
 * Holds four injected string localizers and builds a JavaScript snippet from three of them. The
 * Global, Messages and Buttons localizers each become a JSON section of name-to-value pairs, which
 * the snippet assigns to window.Resources. Crs is exposed as a property but is not included in the
 * snippet.
 */
using CrsWeb.Models;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace CrsWeb.Services
{
    public class ResourcesService
    {
        public IStringLocalizer<GlobalResource> Global { get; }
        public IStringLocalizer<MessagesResource> Messages { get; }
        public IStringLocalizer<ButtonsResource> Buttons { get; }
        public IStringLocalizer<CrsResource> Crs { get; }

        public string Js { get; }

        public ResourcesService(
                      IStringLocalizer<GlobalResource> global,
           IStringLocalizer<MessagesResource> messages,
           IStringLocalizer<ButtonsResource> buttons,
           IStringLocalizer<CrsResource> crs
            )
        {
            Global = global;

            Messages = messages;

            Buttons = buttons;

            Crs = crs;
            // Js is computed once, when the instance is created, so it holds the strings the
            // localizers returned at that moment. It is not rebuilt on later reads.
            Js = MakeJs(global, messages, buttons);
        }

        private string MakeJs(
                        IStringLocalizer<GlobalResource> global,
                        IStringLocalizer<MessagesResource> messages,
                        IStringLocalizer<ButtonsResource> buttons
            )
        {
            // A null localizer still produces its section, as an empty object, because MakeResObj
            // accepts a null sequence.
            var resObject = new
            {
                Global = MakeResObj(global?.GetAllStrings()),
                Messages = MakeResObj(messages?.GetAllStrings()),
                Buttons = MakeResObj(buttons?.GetAllStrings())
            };
            // For example, a Global string named "owner" ends up as window.Resources.Global.owner
            // in the browser.
            return $"window.Resources = {JsonConvert.SerializeObject(resObject, Formatting.None)}";
        }

        /// <summary>
        /// Each entry is added with JObject.Add, which throws if two strings share a name. A null
        /// sequence gives an empty object.
        /// </summary>
        private JObject MakeResObj(IEnumerable<Microsoft.Extensions.Localization.LocalizedString> strings)
        {
            var result = new JObject();
            if (strings != null)
            {
                foreach (var curString in strings)
                {
                    result.Add(curString.Name, curString.Value);
                }
            }

            return result;
        }
    }
}
