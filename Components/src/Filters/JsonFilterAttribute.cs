/*
 * Replaces an action argument with an object deserialized from the form field named by Parameter,
 * treating the field's text as JSON of JsonDataType.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Components.Filters
{
	public class JsonFilterAttribute : ActionFilterAttribute
	{
		public string Parameter { get; set; }

		public Type JsonDataType { get; set; }

		public JsonFilterAttribute()
		{ }

		public JsonFilterAttribute(string parameter, Type jsonDataType)
		{
			this.Parameter = parameter;
			this.JsonDataType = jsonDataType;
		}

		public override void OnActionExecuting(ActionExecutingContext context)
		{
			// Without that form field, the argument keeps its bound value.
			if (context.HttpContext.Request.Form.ContainsKey(this.Parameter))
			{
				try
				{
					var model = JsonConvert.DeserializeObject((string) context.HttpContext.Request.Form[this.Parameter], JsonDataType);
					context.ActionArguments[this.Parameter] = model;
				}
				catch (Exception ex)
				{
					// On a parse failure the action gets null, and the raw field text is logged
					// with the error.
					context.ActionArguments[this.Parameter] = null;
					var logger = context.HttpContext.RequestServices.GetService(typeof(ILogger<JsonFilterAttribute>)) as ILogger<JsonFilterAttribute>;
					logger.LogError(ex, "Помилка десеріалізації {Parameter}, значення {Json}", this.Parameter, context.HttpContext.Request.Form[this.Parameter]);
				}
			}
		}
	}
}
