using Components.Utility;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using UAParser.FormFactor;
using System.ComponentModel.DataAnnotations;
using System.Text;
using Components.Filters;

namespace Components.Controllers
{
    ///<summary>
    ///<para xml:lang="uk">Контролер роботи з журналом</para> 
    ///<para xml:lang="en">Logging controller</para> 
    ///</summary> 
    [Route("[controller]/[action]")]
    [SkipBrowserCheck]
    [SkipCustomUserCheck]
    public class LogController : Controller
    {
        private readonly ILogger<LogController> _log;
        private readonly IUAParser _uaParser;

        ///<summary>
        ///<para xml:lang="uk">Конструктор</para> 
        ///<para xml:lang="en">Logging</para> 
        ///</summary> 
        ///<param name="logger"> 
        ///<para xml:lang="uk">Журнал</para> 
        ///<para xml:lang="en">Logging</para> 
        ///</param> 
        ///<param name="uaParser"> 
        ///<para xml:lang="uk">Користувацький агент</para> 
        ///<para xml:lang="en">User agent</para> 
        ///</param> 
        public LogController(ILogger<LogController> logger, IUAParser uaParser)
        {
            _log = logger;
            _uaParser = uaParser;
        }

        // Health check
        ///<summary>
        ///<para xml:lang="uk">Перевірка роботи серверу</para> 
        ///<para xml:lang="en">Server health check</para> 
        ///</summary> 
        public Microsoft.AspNetCore.Mvc.IActionResult HealthCheck()
        {
            return Content(DateTime.Now.ToString());
        }

        // Log
        ///<summary>
        ///<para xml:lang="uk">Обробник помилок JavaScript</para> 
        ///<para xml:lang="en">JavaScript error handler</para> 
        ///</summary> 
        ///<param name="userAgent"> 
        ///<para xml:lang="uk">Рядок з користувацьким агентом</para> 
        ///<para xml:lang="en">User agent string</para> 
        ///</param> 
        ///<param name="error"> 
        ///<para xml:lang="uk">Об'єкт роботи з даними про помилки</para> 
        ///<para xml:lang="en">Error data object</para> 
        ///</param> 
        [HttpPost]
        public Microsoft.AspNetCore.Mvc.EmptyResult Error([FromHeader(Name = "User-Agent")] string userAgent, ErrorData error)
        {
            if (!ModelState.IsValid)
            {
                // An invalid model is still logged, but only with the validation messages, because
                // the error fields cannot be relied on.
                _log.LogError("Помилка JavaScript {Message}", ModelState.ErrorsMessage());
            }
            else
            {
                var client = _uaParser.Parse(userAgent);

                // client.ToString() gives the parsed device and browser description, not the raw
                // header.
                _log.LogError("Помилка JavaScript {Message}, пристрій {Device}, адреса {Url}, трасування {Trace}", error.MessageString, client.ToString(), error.Url, error.TraceString);
            }
            return new EmptyResult();
        }
    }

    ///<summary>
    ///<para xml:lang="uk">Макет об'єкта роботи з журналом помилок</para> 
    ///<para xml:lang="en">Error log data object model</para>
    ///</summary>
    public class ErrorData
    {
        ///<summary>
        ///<para xml:lang="uk">Повідомлення про помилку</para> 
        ///<para xml:lang="en">Error message</para> 
        ///</summary> 
        [Required]
        [MaxLength(500)]
        public byte[] Message { get; set; }

        ///<summary>
        ///<para xml:lang="uk">Повідомлення як рядок</para> 
        ///<para xml:lang="en">String message</para> 
        ///</summary>
        public string MessageString
        {
            get
            {
                // A missing message becomes an empty string so that logging never receives null.
                return Message != null ? Encoding.UTF8.GetString(Message) : string.Empty;
            }
        }

        ///<summary>
        ///<para xml:lang="uk">Адреса сторінки</para> 
        ///<para xml:lang="en">Page url</para> 
        ///</summary>
        [MaxLength(200)]
        public string Url { get; set; }

        ///<summary>
        ///<para xml:lang="uk">Трасування</para> 
        ///<para xml:lang="en">Trace</para> 
        ///</summary>
        public byte[] Trace { get; set; }

        ///<summary>
        ///<para xml:lang="uk">Трасування як рядок</para> 
        ///<para xml:lang="en">String trace</para> 
        ///</summary>
        public string TraceString
        {
            get
            {
                if (Trace != null)
                {
                    // The trace is cut to 5000 characters after decoding, because it has no
                    // MaxLength attribute; the character count can differ from the byte count for
                    // non-ASCII text.
                    int traceLength = 5000;
                    string trace = Encoding.UTF8.GetString(Trace);
                    if (trace.Length > traceLength)
                    {
                        trace = trace.Substring(0, traceLength);
                    }
                    return trace;
                }
                else return string.Empty;
            }
        }
    }
}
