/*
 * MVC controller whose actions return views, a JSON-serialized licence read from a fixed Base64
 * string, table data from DBConvert, or a plain-text result of deleting a settings file.
 * Dependencies come in through the constructor and are kept in fields, and the actions share no
 * other state or call order.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System.Diagnostics;
using Newtonsoft.Json;
using System;
using CrsWeb.Data;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using CrsWeb.Models;
using Components.Filters;
using CrsWeb.Services.CRS;
using CrsLicence;
using System.IO;

namespace CrsWeb.Controllers
{
    [Roles("Developer")]
    public class HomeController : Controller
    {
        private readonly ILogger<HomeController> _logger;
        private IConfigurationRoot configRoot { get; set; } = null!;
        private readonly ComponentsCommon.Interfaces.IDb _db;
        private readonly DBConvert _dbConvert;


        public HomeController(ILogger<HomeController> logger, IConfiguration con,
                                ComponentsCommon.Interfaces.IDb db, DBConvert dbConvert)
                            {
            _logger = logger;
            // The as cast leaves configRoot null, rather than throwing, when the injected
            // configuration is not an IConfigurationRoot.
            configRoot = con as IConfigurationRoot;
            _db = db;
            _dbConvert = dbConvert;
        }
        public IActionResult Index()
        {
            return View();
        }
        public IActionResult TestLicence()
        {
            string str = "LICENCE_BASE64_PLACEHOLDER";
            // Convert.FromBase64String throws FormatException on invalid Base64, so GetInfo is
            // then never reached.
            Byte[] bytes = Convert.FromBase64String(str);
            LicModel licModel = LicenceCryptService.GetInfo(bytes);
            return Content(JsonConvert.SerializeObject(licModel)); 

        }
        public IActionResult ClearConfig()
        {
            // The path is resolved against the process's current directory, and the reply text
            // tells whether a file was found and deleted.
            string jsonFile= Path.Combine(Directory.GetCurrentDirectory(),"serversettings.json");   
            if(System.IO.File.Exists(jsonFile))
            {
                System.IO.File.Delete(jsonFile);
                return Content("Config file deleted");
            }
            return Content("Config file not found");
        }
        
        [Roles("Developer")]
        public async Task<IActionResult> DownloadXml([FromServices] DBConvert convert, string tableName)
        {
           // The result of DownloadData is returned as this action's result unchanged.
           var dd= await _dbConvert.DownloadData(tableName);
          
           return dd;
        }
       public IActionResult Privacy()
        {
            return View();
        }
        [Microsoft.AspNetCore.Authorization.AllowAnonymous]
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            // Uses the current Activity id if one is running, otherwise the request's
            // TraceIdentifier.
            return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }
    }
}
