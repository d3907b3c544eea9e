/*
 * Handles encrypted AJAX exchanges around an action. Before it runs, the filter reads the form
 * file "encrypted" as Base64 text and decrypts it through ICrypto. It then deserializes the
 * plaintext JSON as JsonDataType into the argument named by Parameter and validates it recursively
 * into ModelState. The client certificate returned by decryption is kept, and after the action a
 * JsonResult value is serialized, encrypted to that certificate and replaced by its Base64 form.
 * Errors at each step are logged rather than thrown, so the action still runs.
 */
using CryptoServices;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Text;
using RecursiveDataAnnotationsValidation;
using Components.Utility;

namespace Components.Filters
{
	public class CryptoAjaxAttribute : Attribute, IAsyncActionFilter
	{
		private const string CryptoParameter = "encrypted";

		public string Parameter { get; set; }

		public Type JsonDataType { get; set; }

		public CryptoAjaxAttribute()
		{ }

		public CryptoAjaxAttribute(string parameter, Type jsonDataType)
		{
			this.Parameter = parameter;
			this.JsonDataType = jsonDataType;
		}

		public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
		{
			ICrypto crypto = context.HttpContext.RequestServices.GetService(typeof(ICrypto)) as ICrypto;
			ILogger<CryptoAjaxAttribute> logger = context.HttpContext.RequestServices.GetService(typeof(ILogger<CryptoAjaxAttribute>)) as ILogger<CryptoAjaxAttribute>;

			byte[] cryptCert = null;
			var file = context.HttpContext.Request.Form.Files.GetFile(CryptoParameter);
			if (file is not null)
			{
				if (!string.IsNullOrEmpty(this.Parameter))
				{
					// Cleared up front so that any later failure hands the action null rather than
					// a value bound from the form.
					context.ActionArguments[this.Parameter] = null;
				}

				try
				{
					if (context.Controller is Controller controller)
					{
						byte[] data;
						using (var stream = file.OpenReadStream())
						using (var reader = new StreamReader(stream))
						{
							data = Convert.FromBase64String(await reader.ReadToEndAsync());
						}

						var decrypt = crypto.ServerDecrypt(data, null);
						if (decrypt.Code == CPReturnCodes.OK)
						{
							// Only a successful decrypt sets cryptCert, and only a set cryptCert
							// enables response encryption below.
							cryptCert = decrypt.CryptCert;

							if (!string.IsNullOrEmpty(Parameter))
							{
								var json = Encoding.UTF8.GetString(decrypt.Data);
								var model = JsonConvert.DeserializeObject(json, JsonDataType);

								if (model is null)
								{
									logger.LogWarning("Помилка при десеріалізації запиту, {Json}", json);
								}

								context.ActionArguments[this.Parameter] = model;

								// Model binding ran on the form, not on the decrypted payload, so
								// its errors are dropped before the recursive validation results
								// are added.
								controller.ModelState.Clear();

								var validator = new RecursiveDataAnnotationValidator();
								var validationResults = new List<ValidationResult>();
								if (!validator.TryValidateObjectRecursive(model, validationResults))
								{
									controller.ModelState.AddModelErrors(validationResults);
								}
							}
						}
						else
						{
							logger.LogError("Помилка при розшифруванні запиту {Code}, {Message}", decrypt.Code, decrypt.Message);
						}
					}
					else
					{
						logger.LogWarning("Помилка при розшифруванні запиту, controller is null");
					}
				}
				catch (Exception ex)
				{
					logger.LogError(ex, "Помилка при розшифруванні запиту");
				}
			}
			else
			{
				logger.LogWarning("Помилка при розшифруванні запиту, Form not ContainsKey CryptoParameter");
			}

			// Runs whether or not decryption worked; the response is encrypted afterwards only if
			// a certificate was obtained.
			var executedContext = await next();

			if (cryptCert is not null)
			{
				try
				{
					if (executedContext.Result is JsonResult result)
					{
						var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result.Value));
						var encrypt = crypto.ServerEncrypt(data, cryptCert, false);

						if (encrypt.Code == CPReturnCodes.OK)
						{
							// Value becomes a Base64 string, so the client receives a JSON string
							// instead of the original object.
							result.Value = Convert.ToBase64String(encrypt.Data);
						}
						else
						{
							logger.LogError("Помилка при шифруванні відповіді {Code}, {Message}", encrypt.Code, encrypt.Message);
						}
					}
					else
					{
						logger.LogWarning("Помилка при шифруванні відповіді, result is null");
					}
				}
				catch (Exception ex)
				{
					logger.LogError(ex, "Помилка при шифруванні відповіді");
				}
			}
			else
			{
				logger.LogError("Помилка при шифруванні відповіді, відсутній сертифікат клієнта");
			}
		}
	}
}
