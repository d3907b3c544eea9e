/*
 * Per-user session state: identity fields, the organisations the user may act for, the code of the
 * selected one, and optional portal data. Setters fill it in, and SetOrgs selects the first
 * organisation by default. Lookups by Edrpou and Dept, or by code, scan the Orgs list in order.
 * GetContextBase projects the state into the shared UserContextBase type. BratavexContextRemote
 * carries a user record with a password-age check, and BratavexContextLicence records a module
 * licence with its end date and the time it was loaded.
 */
using CrsWeb.Models.Org;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.Licence;
using CrsWeb.Utility;
using Newtonsoft.Json;
using Serilog.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;

namespace CrsWeb.Models
{
    [Serializable]
    public class BratavexContext
    {
        // код реєстранта промо
        public const long PromoUserCode = 1; 
        // код організації промо
        public const long PromoOrgCode = 7;

        public long UserCode { get; set; }
        public string UserCd { get; set; }
        public string UserName { get; set; }
        public string UserKeySerial { get; set; }
        public string UserKeyDrfo { get; set; }
        /// <summary>
        /// Key login is inferred only from a non-empty UserKeyDrfo; UserKeySerial plays no part.
        /// </summary>
        public bool IsKeyLogin => !string.IsNullOrEmpty(UserKeyDrfo);
        public DateTime? LastPasswordChangedDate { get; set; }
        public bool IsPrivatePolicyAccepted { get; set; }
        public List<BratavexContextOrg> Orgs { get; set; }
        public long CurrentOrg { get; set; }
        /// <summary>
        /// Kept out of JSON because it is derived from CurrentOrg and Orgs.
        /// </summary>
        [JsonIgnore]
        public BratavexContextOrg Org
        {
            get
            {
                // Falls back to the first organisation's code when CurrentOrg is 0 or negative.
                // For example, CurrentOrg 0 with Orgs codes [12, 40] gives GetOrg(12). If no entry
                // has the chosen code, the result is null.
                var currOrg = CurrentOrg > 0 ? CurrentOrg : Orgs?.FirstOrDefault()?.Code ?? 0;
                return GetOrg(currOrg);
            }
        }
        // portal params
        public string PortalCode { get; set; }
        public object PortalData { get; set; }
        public bool IsPortal => !string.IsNullOrEmpty(PortalCode);
        public bool IsPromoUser => UserCode == PromoUserCode;
        public SiteType Type { get; set; } = SiteType.EttnWeb;
        

        public BratavexContext()
        {
            UserCd = string.Empty;
            Orgs = new List<BratavexContextOrg>();
        }

        public void SetUserCode(long userCode, bool setUserCd = true)
        {
            UserCode = userCode;

            if (setUserCd)
            {
                // UserCd is the MD5 of the 8 bytes of the long in machine byte order, Base64
                // encoded. The 16 hash bytes encode to 24 characters ending in "==" padding, and
                // the Substring removes that padding, leaving 22. When setUserCd is false, UserCd
                // keeps its previous value.
                using (var md5 = MD5.Create())
                {
                    var bytes = BitConverter.GetBytes(UserCode);
                    UserCd = Convert.ToBase64String(md5.ComputeHash(bytes));
                    UserCd = UserCd.Substring(0, UserCd.Length - 2);
                }
            }
        }   
        
        public void SetUserCd(string userCd)
        {
            UserCd = userCd;
        }

        public void SetUserName(string userName)
        {
            UserName = userName;
        }

        public void SetUserKey(string serial)
        {
            UserKeySerial = serial;
        }

        public void SetUserKeyDrfo(string drfo)
        {
            UserKeyDrfo = drfo;

        }

        public void SetAcceptPrivatePolicy(bool isAccepted)
        {
            IsPrivatePolicyAccepted = isAccepted;
        }

        public void SetLastPasswordChangedDate(DateTime? date)
        {
            LastPasswordChangedDate = date;
        }

        public void SetOrgs(List<BratavexContextOrg> orgs)
        {
            Orgs = orgs;
            // Replacing the list always resets the selection to the first organisation, or to 0
            // for a null or empty list.
            CurrentOrg = orgs?.FirstOrDefault()?.Code ?? 0;
        }

        public void SetOrg(BratavexContextOrg org)
        {
            // Stores only the code and does not check that the organisation is in Orgs, so Org
            // returns null for an organisation outside the list.
            CurrentOrg = org.Code;
        }

        public void SetPortalCode(string portalCode, object portalData = null)
        {
            PortalCode = portalCode;
            PortalData = portalData;
        }

        public long GetOrgCode(string edrpou, string dept = null)
        {
            var org = GetOrg(edrpou, dept);
            // -1 signals that no organisation matched.
            if (org == null)
                return -1;
            return org.Code;
        }

        public BratavexContextOrg GetOrg(string edrpou, string dept = null)
        {
            BratavexContextOrg org = null;

            // A null or empty edrpou never matches. Both keys compare case-insensitively, and a
            // null Dept equals an empty one, so GetOrg("123", null) finds an entry whose Dept is
            // "". The first match in list order wins.
            if (!string.IsNullOrEmpty(edrpou))
            {
                foreach (var o in Orgs)
                {
                    if (string.Compare(o.Edrpou, edrpou, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (string.Compare(o.Dept ?? "", dept ?? "", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            org = o;
                            break;
                        }
                    }
                }
            }

            return org;
        }

        public BratavexContextOrg GetOrg(long code)
        {
            BratavexContextOrg org = null;

            // Returns the first entry with the code, or null when there is none; Orgs must not be
            // null here.
            foreach (var o in Orgs)
            {
                if (o.Code == code)
                {
                    org = o;
                    break;
                }
            }

            return org;
        }

        public ComponentsCommon.Models.UserContextBase GetContextBase()
        {
            return new ComponentsCommon.Models.UserContextBase(UserCode, UserName)
            {
                Orgs = Orgs.Select(o => new ComponentsCommon.Models.UserContextBaseOrg(o.Code, o.Edrpou, o.Name, o.IsPromo)).ToList(),
                CurrentOrg = CurrentOrg
            };
        }
    }

    public class BratavexContextRemote
    {
        public long Id { get; set; }
        public string UserName { get; set; }
        public string PasswordHash { get; set; }
        public string SecurityStamp { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public bool PhoneNumberConfirmed { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public string UserKeySerial { get; set; }
        public string UserKeyDrfo { get; set; }
        public DateTime? LastPasswordChangedDate { get; set; }
        public bool IsPrivatePolicyAccepted { get; set; }
        public List<BratavexContextOrg> Orgs { get; set; }

        public bool NeedChangedPassword(int maxPasswordAgeInDay)
        {
            if (maxPasswordAgeInDay == int.MinValue) // int.MinValue - не перевіряти
                return false;

            if (LastPasswordChangedDate == null)
                return true;

            // Today is midnight, and Days truncates the difference. For example, a change made 360
            // days ago at noon is 359.5 days old, so Days is 359 and a limit of 360 gives false
            // until the next day. A missing change date always requires a change.
            var d = DateTime.Today - LastPasswordChangedDate.Value;

            return d.Days >= maxPasswordAgeInDay;
        }
    }

    [Serializable]
    public class BratavexContextLicence
    {
        public DateTime LicDateEnd { get; set; }
        public DateTime LicenseLoadDate { get; set; }
        public PriceListModule Module { get; set; }

        public BratavexContextLicence(PriceListModule module, DateTime dateEnd)
        {
            Module = module;
            LicDateEnd = dateEnd;
            // The load time comes from the local clock at construction and is not passed in.
            LicenseLoadDate = DateTime.Now;
        }
    }
}
