/*
 * Flags GET page requests from old browsers so views can react. BrowserCheckAttribute parses the
 * User-Agent header through the injected parser. It compares the browser family and major version
 * against a fixed table of Browser entries, and the OS major against a short list. On a match it
 * sets ViewBag.IsOldBrowser to true. SkipBrowserCheckAttribute is a marker that opts a controller
 * or action out of the check.
 */
using System.ComponentModel;
using System.Diagnostics;
using Components.Utility;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using UAParser.FormFactor;
using UAParser.FormFactor.Models;

namespace Components.Filters
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
	public class SkipBrowserCheckAttribute : Attribute, IFilterMetadata
	{ }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
	public class BrowserCheckAttribute : ActionFilterAttribute
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly IUAParser uaParser;

		public BrowserCheckAttribute([DefaultValue(null)] IUAParser uaParser)
		{
			this.uaParser = uaParser;
		}

		/// <summary>
		/// Built anew on each access. Families are matched by ReductionName, case-insensitively,
		/// and two rows share one Name so that either ReductionName matches.
		/// </summary>
		private static List<Browser> Browsers
		{
			get
			{
				return
				[
					new Browser { Name = "Google Chrome", ReductionName = "Chrome", MinVersion = 49 },
					new Browser { Name = "Firefox", ReductionName = "Firefox", MinVersion = 52 },
					new Browser { Name = "Opera", ReductionName = "Opera", MinVersion = 36 },
					new Browser { Name = "Safari", ReductionName = "Safari", MinVersion = 5 },
					new Browser { Name = "Internet Explorer", ReductionName = "InternetExplorer", MinVersion = 8 },
					new Browser { Name = "Internet Explorer", ReductionName = "IE", MinVersion = 8 },
					new Browser { Name = "Chromium", ReductionName = "Chromium", MinVersion = 49 },
					new Browser { Name = "Yandex Browser", ReductionName = "YaBrowser", MinVersion = 17 }
				];
			}
		}

		public override void OnActionExecuting(ActionExecutingContext context)
		{
			// Only non-AJAX GET requests without the skip marker are checked; any other request
			// leaves ViewBag untouched.
			if (context.HttpContext.Request.Method == HttpMethods.Get &&
			    !context.HttpContext.Request.IsAjaxRequest() &&
			    !(context.ActionDescriptor.EndpointMetadata.Any(x => x is SkipBrowserCheckAttribute)))
			{
				try
				{
					int version;
					List<string> os =
					[
						"xp"
					];

					var ua = context.HttpContext.Request.Headers.UserAgent.ToString();
					var userAgent = this.uaParser.ParseUserAgent(ua);
					var operationSystem = this.uaParser.ParseOS(ua);

					// A flag needs a numeric major version. Then either a family whose version is
					// at or below MinVersion, or an OS major equal to "xp", counts as old.
					// Example: Chrome 49 is flagged, Chrome 50 is not.
					if (int.TryParse(userAgent.Major, out version) && (
						Browsers.Any(b => b.ReductionName.Equals(userAgent.Family, StringComparison.InvariantCultureIgnoreCase) && version <= b.MinVersion) ||
						os.Any(o => o.Equals(operationSystem.Major, StringComparison.InvariantCultureIgnoreCase))))
					{
						((Controller)context.Controller).ViewBag.IsOldBrowser = true;
					}
				}
				catch
				{ }
			}
		}
	}

	public class Browser
	{
		public string Name { get; set; }

		public string ReductionName { get; set; }

		public int MinVersion { get; set; }
	}
}
