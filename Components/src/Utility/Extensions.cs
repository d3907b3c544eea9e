/*
 * Session, cookie, model-state, request and DataTables helpers for MVC controllers, plus the
 * signed-key login check. Session values and cookies are stored as JSON, and cookies are also
 * Base64 over UTF-8; their readers reverse those steps. Model errors from validation results or
 * Ardalis results are merged into one ModelStateDictionary, which ErrorsMessage and Errors then
 * flatten for JSON replies. GetKeyLoginInfo verifies a CAdES-signed JSON payload in a fixed order:
 * signature, certificate validity, payload, antiforgery token, then freshness and revocation. The
 * DataTables helpers turn a grid request into paging, filter and sort lists, keeping only columns
 * that match properties of T.
 */
using System.ComponentModel.DataAnnotations;
using System.Text;
using Newtonsoft.Json;
using CryptoServices;
using System.Data;
using System.Linq;
using System;
using Components.HtmlHelpers;
using ComponentsCommon.Models;
using ComponentsCommon.Resources;
using CSPLibNET;
using ComponentsCommon.Services.RefBook;
using System.IO;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Html;
using System.Net;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Http;
using Ardalis.Result;

namespace Components.Utility
{
    public static class Extensions
    {
        /// <summary>
        /// Serializes the value to JSON and commits at once, so the change is persisted before the
        /// awaiting caller goes on.
        /// </summary>
        public static async Task Set<T>(this ISession session, string key, T value)
        {
            session.SetString(key, JsonConvert.SerializeObject(value));
            await session.CommitAsync();
        }

        public static T Get<T>(this ISession session, string key)
        {
            var value = session.GetString(key);
            // A missing key gives default(T), e.g. null for classes or 0 for int, rather than an
            // exception.
            return value is null ? default : JsonConvert.DeserializeObject<T>(value);
        }

        /// <summary>
        /// Passing clear=true skips the cookie and returns a fresh T. A cookie whose Base64 or JSON
        /// is malformed is swallowed by the empty catch, so the caller also gets new T() and never
        /// an exception.
        /// </summary>
        public static T? GetCookie<T>(this Controller ctr, string name, bool clear = false) where T : new()
        {
            T? obj = default;
            if (!clear && ctr.Request.Cookies[name] != null)
            {
                try
                {
                    obj = JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Convert.FromBase64String(ctr.Request.Cookies[name])));
                }
                catch
                {
                }
            }
            return obj ?? new T();
        }

        public static void SetCookie(this Controller ctr, string name, object value, DateTime? expires = null, string? path = null)
        {
            // Null properties are left out of the JSON, and the JSON is Base64-encoded over UTF-8,
            // which is the format GetCookie reads back.
            var cookieValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore })));
            // By default the cookie is scoped to the current request path and expires 12 hours
            // from local server time; it is always HttpOnly and Secure.
            ctr.Response.Cookies.Append(name, cookieValue, new CookieOptions { Path = path ?? ctr.Request.Path, Expires = expires ?? DateTime.Now.AddHours(12), HttpOnly = true, Secure = true });
        }

        public static bool ViewExists(this ControllerBase controller, string name)
        {
            var services = controller.HttpContext.RequestServices;
            var viewEngine = services.GetRequiredService<Microsoft.AspNetCore.Mvc.ViewEngines.ICompositeViewEngine>();
            // GetView resolves an explicit view path such as one ending in .cshtml; if that fails,
            // FindView searches by plain view name using the controller's conventions.
            var result = viewEngine.GetView(executingFilePath: null, viewPath: name, isMainPage: true);
            if (!result.Success) result = viewEngine.FindView(controller.ControllerContext, name, isMainPage: true);
            return result.Success;
        }

        public static string ErrorsMessage(this ModelStateDictionary modelState)
        {
            // All messages from every key are joined with "; ", so two errors "A" and "B" become
            // "A; B".
            return string.Join("; ", modelState.Values.SelectMany(x => x.Errors).Select(x => x.ErrorMessage));
        }

        public static IEnumerable<KeyValuePair<string, string[]>> Errors(this ModelStateDictionary modelState)
        {
            // A valid state yields null rather than an empty sequence, so callers must check for
            // null.
            if (!modelState.IsValid)
            {
                // Maps each key to its message array, then drops keys with no errors, so only
                // failing fields remain.
                return modelState
                            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Errors.Select(e => e.ErrorMessage).ToArray())
                            .Where(m => m.Value.Any());
            }
            return null;
        }

        public static ModelStateDictionary AddModelErrors(this ModelStateDictionary modelState, List<ValidationResult> validationResults)
        {
            foreach (var validationResult in validationResults)
            {
                // A result with no member names and a non-empty message goes under the model-level
                // key "". A result with no member names and an empty message adds nothing, since
                // the loop below has no members to visit.
                if (!validationResult.MemberNames.Any() && !string.IsNullOrEmpty(validationResult.ErrorMessage))
                {
                    modelState.AddModelError("", validationResult.ErrorMessage);
                }
                else
                {
                    // A result naming "Start" and "End" adds the same message under both keys.
                    foreach (var memberName in validationResult.MemberNames)
                    {
                        modelState.AddModelError(memberName, validationResult.ErrorMessage);
                    }

                }
            }

            return modelState;
        }

        public static ModelStateDictionary AddModelErrors<T>(this ModelStateDictionary modelState, Ardalis.Result.Result<T> result)
        {
            if (result.IsSuccess) return modelState;

            // NotFound adds a generic message first, and any Errors and ValidationErrors are still
            // appended after it.
            if (result.Status == ResultStatus.NotFound)
            {
                modelState.AddModelError(string.Empty, ValidationMessages.NotFound);
            }
            if (result.Errors != null && result.Errors.Any())
            {
                foreach (var error in result.Errors)
                {
                    modelState.AddModelError(string.Empty, error);
                }
            }
            if (result.ValidationErrors != null && result.ValidationErrors.Any())
            {
                foreach (var validationError in result.ValidationErrors)
                {
                    // A validation error with no identifier becomes a model-level error under "".
                    modelState.AddModelError(validationError.Identifier ?? string.Empty, validationError.ErrorMessage);
                }
            }

            return modelState;
        }

        public static string? GetClientIp(this Controller ctr)
        {
            // Only the first comma-separated entry of X-Forwarded-For is used. A missing header
            // turns into "", which yields null below.
            string? ip = ctr.Request.Headers["X-Forwarded-For"].ToString().Split(",").FirstOrDefault();
            if (!String.IsNullOrEmpty(ip) && IPAddress.TryParse(ip, out var ipAddress))
            {
                // Returns the parsed address in its normalized text form, not the raw header text.
                return ipAddress?.ToString() ?? null;
            }
            return null;
        }

        public static bool IsAjaxRequest(this HttpRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            // The header is compared case-insensitively, so "XMLHttpRequest" also counts.
            return request.Headers != null ? !string.IsNullOrEmpty(request.Headers["X-Requested-With"]) && string.Equals(request.Headers["X-Requested-With"], "XmlHttpRequest", StringComparison.OrdinalIgnoreCase) : false;
        }

        public static string ToHtmlString(this IHtmlContent content)
        {
            if (content is HtmlString htmlString)
            {
                // An HtmlString already holds markup and is returned as is; any other content is
                // written through the default HTML encoder.
                return htmlString.Value;
            }
            using var writer = new StringWriter();
            content.WriteTo(writer, HtmlEncoder.Default);
            return writer.ToString();
        }

        public static JsonResponse AccessDenied(this Controller ctr, string? msg = null)
        {
            if (string.IsNullOrEmpty(msg))
            {
                msg = ValidationMessages.AccessDenied;
            }
            // Code -1 marks a failure in the JSON envelope; an empty or null message falls back to
            // the shared access-denied text.
            return new JsonResponse(-1, msg);
        }

        public static async Task<KeyLoginResult> GetKeyLoginInfo(this Controller ctr, byte[]? signed)
        {
            if (signed == null || signed.Length == 0)
            {
                return new KeyLoginResult(CPReturnCodes.INVALID_PARAMETERS, ValidationMessages.InvalidInputParameters);
            }
            var now = DateTime.UtcNow;
            var crypto = ctr.HttpContext.RequestServices.GetService<ICrypto>();
            List<byte[]>? certs = null;
            UATSInfo signatureTime = default;
            List<UATSInfo>? uatsInfo = null;
            List<UAOCSPCertInfo>? ocspInfo = null;
            byte[]? content = null;
            // Verifies the signature and returns, through out parameters, the signer certificates,
            // timestamp data, embedded revocation data and the signed content.
            var cad = crypto.CadesCheckSign(signed, true, out certs, out signatureTime, out uatsInfo, out ocspInfo, out content);
            // The first certificate and a non-empty signed content are required; either missing is
            // reported as a bad signature.
            if (!cad.IsSuccess || certs is null || certs.Count == 0 || certs[0] == null || content is null || content.Length == 0)
            {
                return new KeyLoginResult(CPReturnCodes.BAD_SIGNATURE, cad.Message ?? ValidationMessages.SignatureError);
            }
            var certInfo = crypto.GetCertificateInfo(certs[0], false);
            // now is captured once, so every time check below uses the same instant. A certificate
            // with a validity start after now or an end before now is rejected.
            if (!certInfo.IsSuccess || certInfo.Info.validAfterLocal?.ToUniversalTime() > now || certInfo.Info.validBeforeLocal?.ToUniversalTime() < now)
            {
                return new KeyLoginResult(CPReturnCodes.PRIVKEY_CERT_CHAIN_VALIDATION_FAILED, "Оберіть дійсний сертифікат");
            }
            // The signed content must be UTF-8 JSON for KeyLoginSignedData.
            var data = JsonConvert.DeserializeObject<KeyLoginSignedData>(Encoding.UTF8.GetString(content));
            if (data == null)
            {
                return new KeyLoginResult(CPReturnCodes.BAD_SIGNATURE, ValidationMessages.SignatureError);
            }
            var antiforgery = ctr.HttpContext.RequestServices.GetService<IAntiforgery>();
            var token = antiforgery.GetTokens(ctr.HttpContext);
            // The token inside the signed payload must equal the first value of the antiforgery
            // request header. This ties the signature to the current request's token.
            if (!ctr.Request.Headers.TryGetValue(token?.HeaderName, out var requestToken) || data.Token != requestToken.FirstOrDefault())
            {
                return new KeyLoginResult(CPReturnCodes.BAD_SIGNATURE, "Помилка авторизації");
            }
            // The checks below run only when the embedded revocation status is missing or
            // nonzero, or the signature timestamp is over 180 seconds old. A missing timestamp
            // skips the age test.
            if (ocspInfo is null || ocspInfo.Count == 0 || ocspInfo[0].certStatus > 0 || (now - signatureTime.genTimeUtc()?.ToUniversalTime())?.TotalSeconds > 180)
            {
                // The payload date must be no more than 20 seconds older than now; for example, a
                // date of 12:00:00 checked at 12:00:25 is 25 seconds old and rejected.
                if ((now - data.Date.ToUniversalTime()).TotalSeconds > 20)
                {
                    return new KeyLoginResult(CPReturnCodes.BAD_SIGNATURE, "Синхронізуйте дату і час вашого пристрою з мережею.");
                }
                // A revoked status (1) carried in the signature is refused even when the online
                // query is off.
                if (!crypto.Config.KeyLoginCheckOCSP && ocspInfo?.Count > 0 && ocspInfo[0].certStatus == 1)
                {
                    return new KeyLoginResult(CPReturnCodes.PRIVKEY_CERT_CHAIN_VALIDATION_FAILED, "Оберіть дійсний сертифікат");
                }
                if (crypto.Config.KeyLoginCheckOCSP)
                {
                    var ocsp = await crypto.GetOCSPAsync(certs[0]);
                    // The online query must succeed and report status 0; any other status is
                    // refused with the query's own message.
                    if (ocsp.Code != CPReturnCodes.OK || ocsp.Info.Status != 0)
                    {
                        return new KeyLoginResult(CPReturnCodes.PRIVKEY_CERT_CHAIN_VALIDATION_FAILED, ocsp.Message);
                    }
                }
            }

            return new KeyLoginResult() { Cert = certs[0], Info = certInfo.Info };
        }

        public static List<ZSprSort>? GetSorts<T>(this DataTablesRequest state) where T : class
        {
            List<ZSprSort>? sorts = null;
            // Null is returned when either columns or order is missing; an empty list means none
            // were valid.
            if (state.columns != null && state.order != null)
            {
                sorts = [];
                foreach (var order in state.order)
                {
                    // order.column is an index into columns, so an order entry points at a column
                    // by position.
                    var column = state.columns[order.column];
                    // A sort is kept only if the column is orderable and its name matches a public
                    // property of T exactly; others are dropped quietly.
                    if (column.orderable && typeof(T).GetProperty(column.name) != null)
                    {
                        // Any direction other than desc becomes ascending. Sorts keep the order
                        // given in the request, which sets their priority.
                        sorts.Add(new ZSprSort { Column = column.name, Direction = order.dir == DataTablesOrdering.desc ? ZSprSortDirection.Desc : ZSprSortDirection.Asc });
                    }
                }
            }

            return sorts;
        }

        public static List<RefBookFilterItem> GetSearches<T>(this DataTablesRequest state) where T : class
        {
            List<RefBookFilterItem> searches = [];
            if (state.columns != null)
            {
                foreach (var column in state.columns)
                {
                    if (column.searchable && !string.IsNullOrEmpty(column.search.value))
                    {
                        var property = typeof(T).GetProperty(column.name);
                        if (property != null)
                        {
                            // Nullable properties are unwrapped, so an int? column is typed as
                            // Int, not String.
                            var underlyingType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                            // Types not listed, such as float, byte or Guid, fall through to
                            // String.
                            var type = Type.GetTypeCode(underlyingType) switch
                            {
                                TypeCode.Boolean => RefBookDataType.Bool,
                                TypeCode.Int32 or TypeCode.Int64 or TypeCode.Int16 => RefBookDataType.Int,
                                TypeCode.Double or TypeCode.Decimal => RefBookDataType.Float,
                                TypeCode.DateTime => RefBookDataType.DateTime,
                                _ => RefBookDataType.String
                            };
                            // String columns are matched with Like and all other types with
                            // Equals. For example, a search "30" on an int? Age property gives
                            // type Int with Equals and value "30".
                            searches.Add(new RefBookFilterItem { Column = column.name, Type = type, Operation = type == RefBookDataType.String ? OperType.Like : OperType.Equals, Value = column.search.value });
                        }
                    }
                }
            }

            return searches;
        }

        public static ClientRequestData GetRequestData<T>(this DataTablesRequest state) where T : class
        {
            // Paging values pass straight through; Sorts may be null, while Searches is always a
            // list.
            return new ClientRequestData()
            {
                Start = state.start,
                Length = state.length,
                Searches = GetSearches<T>(state),
                Sorts = GetSorts<T>(state)
            };
        }
    }
}
