using CryptoPackedXml;
using CryptoServices;
using CryptoServices.Torvito;
using CryptoServices.SmartId;
using Components.Filters;
using Components.Models;
using Components.Utility;
using ComponentsCommon.Services.Diia;
using ComponentsCommon.Services.Diia.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using UAParser.FormFactor;
using UAParser.FormFactor.Models;

namespace Components.Controllers
{
    ///<summary>
    ///<para xml:lang="uk">Контролер роботи з криптографією</para> 
    ///<para xml:lang="en">Cryptography controller</para> 
    ///</summary> 
    [Route("[controller]/[action]")]
    [SkipBrowserCheck]
    [SkipCustomUserCheck]
    public class CryptoController : Controller
    {
        private readonly ICrypto _crypto;
        private readonly ICryptoCmp _cmp;
        private readonly IUAParser _uaParser;

        ///<summary>
        ///<para xml:lang="uk">Конструктор</para> 
        ///<para xml:lang="en">Crypto</para> 
        ///</summary> 
        ///<param name="crypto"> 
        ///<para xml:lang="uk">Інтерфейс роботи з криптографією</para> 
        ///<para xml:lang="en">Crypto interface</para> 
        ///</param> 
        ///<param name="cmp"> 
        ///<para xml:lang="uk">Інтерфейс роботи з CMP</para> 
        ///<para xml:lang="en">CMP interface</para> 
        ///</param> 
        ///<param name="uaParser"> 
        ///<para xml:lang="uk">Користувацький агент</para> 
        ///<para xml:lang="en">User agent</para> 
        ///</param> 
        public CryptoController(ICrypto crypto, ICryptoCmp cmp, IUAParser uaParser)
        {
            _crypto = crypto;
            _cmp = cmp;
            _uaParser = uaParser;
        }

        ///<summary>
        ///<para xml:lang="uk">Отримати об'єднаний файл JS</para> 
        ///<para xml:lang="en">Get combined JS file</para> 
        ///</summary> 
        ///<param name="provider"> 
        ///<para xml:lang="uk">Провайдер версії файлу</para> 
        ///<para xml:lang="en">File version provider</para> 
        ///</param> 
        public ContentResult Bundle([FromServices] IFileVersionProvider provider)
        {
            // PathBase is prefixed so the script path still resolves when the app is hosted under
            // a sub-path.
            return Content("<script src=\"" + provider.AddFileVersionToPath(HttpContext.Request.PathBase, "/_content/Components/js/crypto.min.js") + "\"></script>");
        }

        ///<summary>
        ///<para xml:lang="uk">Отримати JS робітник</para> 
        ///<para xml:lang="en">Get combined JS worker</para> 
        ///</summary> 
        ///<param name="provider"> 
        ///<para xml:lang="uk">Провайдер версії файлу</para> 
        ///<para xml:lang="en">File version provider</para> 
        ///</param> 
        public ContentResult Worker([FromServices] IFileVersionProvider provider)
        {
            // base64 is imported before crypto so that it is loaded first when importScripts runs
            // the files in order; the version suffix changes the URL whenever the file changes.
            string jsToImport = "'" + provider.AddFileVersionToPath(HttpContext.Request.PathBase, "/_content/Components/js/base64.min.js") + "', ";
            jsToImport += "'" + provider.AddFileVersionToPath(HttpContext.Request.PathBase, "/_content/Components/js/crypto.min.js") + "'";
            string js = $"importScripts({jsToImport});";
            // Creating JSCrypto inside the worker starts its message handling once both scripts
            // are loaded.
            js += "new JSCrypto();";

            return Content(js, "text/javascript", Encoding.UTF8);
        }

        //------------------
        // Timestamping
        //------------------

        ///<summary>
        ///<para xml:lang="uk">Отримати підпис відмітки часу</para> 
        ///<para xml:lang="en">Sign timestamping hash</para> 
        ///</summary> 
        ///<param name="tsHash"> 
        ///<para xml:lang="uk">Хеш відмітки часу</para> 
        ///<para xml:lang="en">Timestamping hash</para> 
        ///</param> 
        ///<param name="accessTimeStamping"> 
        ///<para xml:lang="uk">Опис політики надання послуги позначки часу</para> 
        ///<para xml:lang="en">TSP access description (accessTimeStamping)</para> 
        ///</param> 
        public async Task<JsonResult> GetSignsTS(byte[] tsHash, string accessTimeStamping)
        {
            var res = await _crypto.GetSignTSAsync(tsHash, accessTimeStamping);

            // Any code other than NONE is reported to the user as the timestamp service being
            // unavailable, whatever the actual cause.
            if (res.Code != CPReturnCodes.NONE)
            {
                return new JsonResponse(-1, @"Підписання документа відмінено.<br />
                      Неможливо додати позначку часу:<br />
                      Сервіс надання позначки часу тимчасово недоступний.<br />
                      Спробуйте підписати повторно через 15 хвилин.");
            }

            return new JsonResponse(res.SignTSResponse);
        }

        ///<summary>
        ///<para xml:lang="uk">Підпис хешу</para> 
        ///<para xml:lang="en">Hash signing</para> 
        ///</summary> 
        ///<param name="cert"> 
        ///<para xml:lang="uk">Сертифікат</para> 
        ///<para xml:lang="en">Certificate</para> 
        ///</param> 
        ///<param name="hashes"> 
        ///<para xml:lang="uk">Хеші</para> 
        ///<para xml:lang="en">Hashes</para> 
        ///</param> 
        public async Task<JsonResult> ReqTS(byte[] cert, byte[][] hashes)
        {
            // The certificate supplies the timestamp service address (accessTimeStamping), so it
            // has to parse before any hash can be timestamped.
            var ci = _crypto.GetCertificateInfo(cert, true);
            if (ci.Code != CPReturnCodes.NONE)
            {
                return new JsonResponse(-1, ci.Message);
            }

            // One timestamp response per hash, in the same order as the input hashes.
            var tsResponse = new byte[hashes.Length][];

            for (int i = 0; i < hashes.Length; i++)
            {
                // Requests run one after another; the first failure discards any responses already
                // received and aborts the whole batch.
                var res = await _crypto.GetSignTSAsync(hashes[i], ci.Info.accessTimeStamping);
                if (res.Code != CPReturnCodes.NONE)
                {
                    return new JsonResponse(-1, @"Підписання документа відмінено.<br />
                      Неможливо додати позначку часу:<br />
                      Сервіс надання позначки часу тимчасово недоступний.<br />
                      Спробуйте підписати повторно через 15 хвилин.");
                }

                tsResponse[i] = res.SignTSResponse;
            }

            return new JsonResponse(tsResponse);
        }

        ///<summary>
        ///<para xml:lang="uk">Отримати сертифікати з CMP</para> 
        ///<para xml:lang="en">Get CMP certificates</para> 
        ///</summary> 
        ///<param name="keys"> 
        ///<para xml:lang="uk">Перелік ключів</para> 
        ///<para xml:lang="en">Keys collection</para> 
        ///</param> 
        ///<param name="cmpIndex"> 
        ///<para xml:lang="uk">Індекс CMP</para> 
        ///<para xml:lang="en">CMP index</para> 
        ///</param> 
        public async Task<JsonResult> ReqCmp(string[] keys, int? cmpIndex = null)
        {
            byte[][] certs = await _cmp.DownloadCerts(keys, cmpIndex);

            return new JsonResponse(new { Certs = certs });
        }

        ///<summary>
        ///<para xml:lang="uk">Запит OCSP</para> 
        ///<para xml:lang="en">OCSP request</para> 
        ///</summary> 
        ///<param name="cert"> 
        ///<para xml:lang="uk">Сертифікат</para> 
        ///<para xml:lang="en">Certificate</para> 
        ///</param> 
        ///<param name="issuer"> 
        ///<para xml:lang="uk">Перевіряти також сертифікат видавця</para> 
        ///<para xml:lang="en">Also check the issuer certificate</para> 
        ///</param> 
        public async Task<JsonResult> ReqOCSP(byte[] cert, bool issuer = false)
        {
            var res = await _crypto.GetOCSPAsync(cert, issuer);

            return new JsonResponse(new
            {
                Code = res.Code,
                Ocsp = res.Info,
                Response = res.OcspResponse,
                IssuerCert = res.IssuerCert,
                IssuerOcspResponse = res.IssuerOcspResponse,
                OcspRootCert = res.RootCert,
                res.Message,
                res.Title
            });
        }

        //------------------
        // SmartId
        //------------------
        /// <summary>
        /// <para xml:lang="uk">Повертає список корінних сертфікатів від smartID системи, що видає сертифікати відповідно до ЦЗО</para>
        /// <para xml:lang="en">Get root certificates</para>
        /// </summary>
        /// <param name="edrpou">
        /// <para xml:lang="uk">За наявності ідентифікатора організації показуємо тільки її корінні сертифікати</para>
        /// <para xml:lang="en">If an organization identifier is available, we show only its certificates</para>
        /// </param>
        [HttpPost]
        public async Task<IActionResult> SmartIdCertList([FromServices] ICryptoSmartId smartId, string edrpou)
        {
            IEnumerable<SmartIdCert> certs = await smartId.DownloadCerts(edrpou);

            return PartialView(certs);
        }

        /// <summary>
        /// <para xml:lang="uk">Повертає форму вікна паролю ключа</para>
        /// <para xml:lang="en">Return key password form</para>
        /// </summary>
        public ActionResult GetKeyPasswordWindow([FromHeader(Name = "User-Agent")] string userAgent)
        {
            var client = _uaParser.Parse(userAgent);

            // Any form factor other than Desktop, including tablets, is treated as mobile.
            ViewData["IsMobileDevice"] = client.Device.FormFactor != DeviceFormFactor.Desktop;

            return PartialView("KeyPassword");
        }

        /// <summary>
        /// <para xml:lang="uk">Повертає форму вікна вибору сертифікату</para>
        /// <para xml:lang="en">Return certificate list form</para>
        /// </summary>
        public ActionResult GetCertListWindow()
        {
            return PartialView("CertList");
        }

        /// <summary>
        /// <para xml:lang="uk">Повертає форму вікна інформації про сертифікат</para>
        /// <para xml:lang="en">Return certificate information form</para>
        /// </summary>
        public ActionResult GetCertInfoWindow()
        {
            return PartialView("CertInfo");
        }

        /// <summary>
        /// <para xml:lang="uk">Повертає форму вікна сповіщення про відтсуність криптобібліотек</para>
        /// <para xml:lang="en">Return crypto libraries is not found form</para>
        /// </summary>
        public ActionResult GetCryptoNotFoundWindow([FromHeader(Name = "User-Agent")] string userAgent)
        {
            var client = _uaParser.Parse(userAgent);

            // Families not listed fall back to the Chrome instructions.
            ViewBag.Browser = client.UserAgent.Family switch
            {
                "Firefox" => "Firefox",
                "Safari" => "Safari",
                "Internet Explorer" => "IE",
                _ => "Chrome",
            };

            return PartialView("CryptoNotFound");
        }

        /// <summary>
        /// <para xml:lang="uk">Повертає форму вікна інформації про підписи файлу</para>
        /// <para xml:lang="en">Return file signs information form</para>
        /// </summary>
        public ActionResult FileInfo()
        {
            return PartialView();
        }

        /// <summary>
        /// <para xml:lang="uk">Розпаковка файлу</para>
        /// <para xml:lang="en">Unpack file</para>
        /// </summary>
        [HttpPost]
        public JsonResult UnpackFile(byte[] fileData)
        {
            // A null buffer, from a missing or unbindable field, gets an error response with an
            // empty message.
            if (fileData != null)
            {
                return new JsonResponse(PackedXml.UnPackSignBuffIfNeeded(fileData));
            }

            return new JsonResponse(-1, "");
        }

        ///<summary>
        ///<para xml:lang="uk">Форма введення пароля для ключа DonjleBIT</para> 
        ///<para xml:lang="en">DonjleBIT key password form</para> 
        ///</summary> 
        ///<param name="init"> 
        ///<para xml:lang="uk">Встановлення нового пароля</para> 
        ///<para xml:lang="en">Installing a new password</para> 
        ///</param> 
        [AllowAnonymous]
        public ActionResult DonglePassword(bool init = false)
        {
            return PartialView(new DonglePasswordModel(init));
        }

        ///<summary>
        ///<para xml:lang="uk">Форма на зміну пароля ключа</para> 
        ///<para xml:lang="en">Change key password form</para> 
        ///</summary> 
        public ActionResult ChangeKeyPassword()
        {
            return PartialView(new ChangeKeyPasswordModel());
        }

        ///<summary>
        ///<para xml:lang="uk">Форма на зміну пароля smartId key</para> 
        ///<para xml:lang="en">Change smartId key password form</para> 
        ///</summary> 
        public ActionResult ChangeSmartIdPassword()
        {
            return PartialView(new ChangeSmartIdPasswordModel());
        }

        ///<summary>
        ///<para xml:lang="uk">Перетворення jsk</para> 
        ///<para xml:lang="en">Jks transformation</para> 
        ///</summary> 
        public ActionResult TransformJks()
        {
            return PartialView();
        }

        [HttpPost]
        public Microsoft.AspNetCore.Mvc.IActionResult ServerCert()
        {
            byte[] cert = _crypto.GetServerCert();
            if (cert != null)
            {
                return File(cert, "application/x-x509-ca-cert");
            }

            return NotFound();
        }

        [HttpPost]
        public async Task<Microsoft.AspNetCore.Mvc.IActionResult> TorvitoAuth()
        {
            // These services are optional registrations; when one is missing the endpoint answers
            // NotFound or AccessDenied instead of failing at construction.
            var torvito = HttpContext.RequestServices.GetService<ITorvitoService>();
            if (torvito != null)
            {
                var auth = await torvito.GetAuthData();
                if (auth != null)
                {
                    return Json(auth);
                }
            }

            return NotFound();
        }

        [HttpPost]
        public async Task<Microsoft.AspNetCore.Mvc.IActionResult> Diia()
        {
            var diia = HttpContext.RequestServices.GetService<IDiiaService>();
            if (diia != null)
            {
                var result = await diia.Upload(HttpContext.Request);
                // All upload errors are joined into one comma-separated message.
                var response = result.IsSuccess ? new DiiaFileUploadResponse(true, null) : new DiiaFileUploadResponse(false, string.Join(", ", result.Errors));
                return Content(diia.SerializeObject(response), "application/json");
            }

            return this.AccessDenied();
        }

        [HttpPost]
        public async Task<Microsoft.AspNetCore.Mvc.IActionResult> DiiaSign(DiiaOfferRequestBase model)
        {
            var diia = HttpContext.RequestServices.GetService<IDiiaService>();
            if (diia != null)
            {
                return new JsonResponse(await diia.OfferRequest(null, new DiiaOfferRequest(model), User.GetUserId()));
            }

            return this.AccessDenied();
        }

        [HttpPost]
        public async Task<Microsoft.AspNetCore.Mvc.IActionResult> DiiaGetSigns(string requestId)
        {
            var diia = HttpContext.RequestServices.GetService<IDiiaService>();
            if (diia != null)
            {
                // Both the offer and the signature lookup are tied to the current user's id.
                return new JsonResponse(await diia.GetSigns(requestId.ToString(), User.GetUserId()));
            }

            return this.AccessDenied();
        }

        /// <summary>
        /// <para xml:lang="uk">Конвертація p7b в zip cer</para>
        /// <para xml:lang="en">Convert p7b to zip cer</para>
        /// </summary>
        [HttpPost]
        public Microsoft.AspNetCore.Mvc.IActionResult ConvertP7B(byte[] p7b)
        {

            try
            {
                if (p7b != null)
                {
                    SignedCms cms = new SignedCms();
                    // Decode throws on input that is not a valid CMS structure; the catch below
                    // turns that into the same access-denied answer as empty input.
                    cms.Decode(p7b);

                    if (cms.Certificates.Count > 0)
                    {
                        Dictionary<string, int> names = new Dictionary<string, int>();

                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The archive leaves the stream open so that ms can still be read
                            // after the archive is disposed; disposing writes the central
                            // directory, which is why ToArray runs after this block.
                            using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                            {
                                foreach (var cert in cms.Certificates)
                                {
                                    // Subject is split on ", " into KEY=VALUE parts; a value that
                                    // itself contains "=" splits into more than two pieces and is
                                    // dropped, so its key stays absent.
                                    var items = cert.Subject.Split(", ");
                                    Dictionary<string, string> parts = new Dictionary<string, string>();

                                    foreach (var item in items)
                                    {
                                        var pair = item.Split("=");
                                        if (pair.Length == 2)
                                        {
                                            parts[pair[0]] = pair[1];
                                        }
                                    }

                                    StringBuilder name = new StringBuilder();
                                    if (parts.TryGetValue("CN", out var cn))
                                    {
                                        // A CN with one dash, e.g. "1234-Server Name", yields
                                        // "SERVER-NAME_1234" once "SERVER " is removed and spaces
                                        // become dashes; no dash marks a root certificate; two or
                                        // more dashes fall back to the O value.
                                        var cnParts = cn.Split("-");
                                        if (cnParts.Length == 1)
                                        {
                                            name.Append(TextUtil.ConvertCyrillicToLatin(cn).ToUpper());
                                            name.Append("_ROOT");
                                        }
                                        else if (cnParts.Length == 2)
                                        {
                                            name.Append(TextUtil.ConvertCyrillicToLatin(cnParts[1]).ToUpper().Replace("SERVER ", ""));
                                            name.Append("_" + cnParts[0]);
                                        }
                                        else
                                        {
                                            if (parts.TryGetValue("O", out var org))
                                            {
                                                name.Append(TextUtil.ConvertCyrillicToLatin(org).ToUpper());
                                            }
                                        }
                                    }
                                    // Validity years are always appended, so a certificate without
                                    // CN still gets a name such as "_2020-2025".
                                    name.Append($"_{cert.NotBefore.ToString("yyyy")}-{cert.NotAfter.ToString("yyyy")}");

                                    // Only the first three serial characters are added, and only
                                    // when the serial is longer than three characters, so names
                                    // can still collide.
                                    if (cert.SerialNumber.Length > 3)
                                    {
                                        name.Append($"_{cert.SerialNumber.Substring(0, 3)}");
                                    }


                                    var fileName = name.ToString().Replace(" ", "-").Replace("\"", "");
                                    // Duplicate names get a counter suffix: the second "X" becomes
                                    // "X-1", the third "X-2". The stored count is read before the
                                    // increment, so the suffix starts at 1.
                                    if (names.TryGetValue(fileName, out int count))
                                    {
                                        names[fileName]++;
                                        fileName = fileName + "-" + count.ToString();
                                    }
                                    else
                                    {
                                        names.Add(fileName, 1);
                                    }

                                    ZipArchiveEntry zipEntry = zip.CreateEntry(fileName + ".cer", CompressionLevel.Optimal);

                                    using (Stream entryStream = zipEntry.Open())
                                    using (MemoryStream certStream = new MemoryStream(cert.Export(X509ContentType.Cert)))
                                    {
                                        certStream.CopyTo(entryStream);
                                    }
                                }
                            }
                            // The zip is returned as bytes inside a JSON response, not as a file
                            // download.
                            return new JsonResponse(ms.ToArray());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached on null input, on a bundle with no certificates, or on any exception during
            // decoding or export.
            return this.AccessDenied();
        }
    }
}
