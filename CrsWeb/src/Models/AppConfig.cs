/*
 * Holds application settings as a plain property bag whose initialisers act as defaults whenever a
 * setting is absent; other code reads it through IOptions<AppConfig>, as
 * ImportMaxFileSizeAttribute does. The two URL properties with only getters are computed, so
 * configuration cannot set them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CrsWeb.Models
{
    public class AppConfig
    {
        public bool IsDevelop { get; set; }
        public bool PortalMode { get; set; }
        public int KeepAliveInterval { get; set; } = 500000;
        public int MaxPasswordAgeInDay { get; set; } = 360;
        public bool KeyLogin { get; set; } = true;
        /// <summary>
        /// ImportMaxFileSizeXls, not this value, is the limit that ImportMaxFileSizeAttribute
        /// applies.
        /// </summary>
        public int ImportMaxFileSize { get; set; } = 1024000;
        public int ImportMaxFileSizeXls { get; set; } = 100_000_000;
        public int MaxOrgCount { get; set; } = 500;
        public string Url { get; set; } = "https://crs.portal.example";
        public string Contacts { get; set; } = "(000)-000-00-00 (000)-000-00-01";
        public int StartYear { get; set; } = 2023;
        public string LicKeyApiUrl { get; set; } = "https://api.licensing.example/lic/acc_code.php";
        public int LicKeyApiTimeout { get; set; } = 10;
        public string MivenoApiUrl { get => "https://api.licensing.example/lic/action_new.php"; } 
        public string BratavexMainUrl { get; set; } = "https://main.portal.example";
        /// <summary>
        /// Recomputed from BratavexMainUrl on every read, so changing that setting moves this URL
        /// as well.
        /// </summary>
        public string BratavexMainProductsUrl { get => BratavexMainUrl + "/home/products"; }
        public string GoogleAnalytics { get; set; }
        public bool IsCloud { get; set; }

        public string AESEncryptionKey { get; set; }

        public string SenderEmail { get; set; }
        public bool RunGovGateJob { get; set; }

        public string LocalStorageDir { get; set; }
        /// <summary>
        /// Both import lists stay null unless configured, because no default list is created.
        /// </summary>
        public List<ImportXmlOrg> ImportXmlOrgs { get; set; }
        public List<string> ImportExcelOrgs { get; set; }
    }

    /// <summary>
    /// One XML import entry that pairs an Edrpou value with its list of PfuNums.
    /// </summary>
    public class ImportXmlOrg
    {
        public string Edrpou { get; set; }
        public List<string> PfuNums { get; set; }

    }
}
