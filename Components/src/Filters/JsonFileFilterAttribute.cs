/*
 * Replaces an action argument with an object deserialized from the uploaded form file whose field
 * name equals Parameter. The whole file is read as UTF-8 JSON into JsonDataType.
 */
using Components.Utility;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Text;
using Microsoft.AspNetCore.Http;

namespace Components.Filters
{
	public class JsonFileFilterAttribute : ActionFilterAttribute
	{
		public string Parameter { get; set; }

		public Type JsonDataType { get; set; }

		public JsonFileFilterAttribute()
		{ }

		public JsonFileFilterAttribute(string parameter, Type jsonDataType)
		{
			this.Parameter = parameter;
			this.JsonDataType = jsonDataType;
		}

		public override void OnActionExecuting(ActionExecutingContext context)
		{
			// When no file has that name, the argument keeps the value model binding set.
			if (context.HttpContext.Request.Form.Files[this.Parameter] != null)
			{
				try
				{
					IFormFile file = context.HttpContext.Request.Form.Files[this.Parameter];
					using (var stream = file.OpenReadStream())
					using (var binaryReader = new BinaryReader(stream))
					{
						// The stream length is cast to int, so the entire file is read in one
						// call.
						byte[] data = binaryReader.ReadBytes((int)stream.Length);
						var model = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(data), JsonDataType);
						context.ActionArguments[this.Parameter] = model;
					}
				}
				catch (Exception ex)
				{
					// Any read or parse failure sets the argument to null and logs the parameter
					// name.
					context.ActionArguments[this.Parameter] = null;
					var logger = context.HttpContext.RequestServices.GetService(typeof(ILogger<JsonFilterAttribute>)) as ILogger<JsonFilterAttribute>;
					logger.LogError(ex, "Помилка десеріалізації {Parameter}", this.Parameter);

				}
			}
		}
	}
}
