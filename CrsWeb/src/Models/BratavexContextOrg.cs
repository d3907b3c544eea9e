/*
 * Serializable organisation records held in the user session. BratavexContextOrg stores one
 * organisation's identity, tax and role codes, signing and printing options, dealer details,
 * licences and its OrgsPFU entries, and its Set methods only assign fields. BratavexContextOrgInfo
 * is a flatter view copied from it. BratavexContextOrgPFU pairs a code and Dept with its own
 * licence list.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace CrsWeb.Models
{
    [Serializable]
    public class BratavexContextOrgInfo
    {
        public long OrgCode { get; set; }
        public string Edrpou { get; set; }
        public string Dept { get; set; }
        public string Name { get; set; }
        public long Role { get; set; }
        public string RoleName { get; set; }
        public bool IsBlocked { get; set; }
        public string License { get; set; }

        public BratavexContextOrgInfo()
        {
        }

        /// <summary>
        /// Copies only Code, Edrpou, Dept, Name and Role. RoleName, IsBlocked and License keep
        /// their defaults and must be filled in separately.
        /// </summary>
        public BratavexContextOrgInfo(BratavexContextOrg org)
        {
            OrgCode = org.Code;
            Edrpou = org.Edrpou;
            Dept = org.Dept;
            Name = org.Name;
            Role = org.Role;
        }
    }

    [Serializable]
    public class BratavexContextOrg
    {

        public long Code { get; set; }
        public string Edrpou { get; set; }
        public bool IsJur { get; set; }
        public string Dept { get; set; }
        public string Name { get; set; }
        public DateTime DateBeg { get; set; }
        public DateTime GovRegDate { get; set; }
        public short STaxCode { get; set; }
        public short SingleTaxGrp { get; set; }
        public short Category { get; set; }
        public long Role { get; set; }
        /// <summary>
        /// True only for Role values 1 and 2.
        /// </summary>
        public bool IsSysRole => Role == 1 || Role == 2;

        public bool IsPromo { get; set; }
        /// <summary>
        /// Fixed cutoff that Eula compares against; being readonly, it cannot change after
        /// construction.
        /// </summary>
        public readonly DateTime updateEula = new DateTime(2020, 9, 1);

        public bool Eula
        {
            get
            {
                // The update must be strictly later than the cutoff: a LastUpdateEula equal to
                // updateEula gives false, as does null.
                if (LastUpdateEula != null)
                {
                    return LastUpdateEula > updateEula;
                }
                else
                {
                    return false;
                }
            }
        }
        public DateTime? LastUpdateEula { get; set; }

        public string DirInn { get; set; }
        public string DirName { get; set; }
        public string BuhInn { get; set; }
        public string BuhName { get; set; }
        public bool PrintImgSign { get; set; }
        public bool IsBlocked { get; set; }
        public bool PrintImgStamp { get; set; }

        // ознака заповнення найменування посади факсимільного підпису та найменування посади факсимільного відтиску печатки
        public bool FillSignerInfo { get; set; }

        public DateTime? CertChanges { get; set; } // дата запиту/і/або встановлення сертифікату(1111)
        public string DealerTel { get; set; } // телефон дилера
        public string DealerName { get; set; } // ім'я дилера
        public DateTime? EventsExpireDate { get; set; } // [Дедлайн] Дата виведення заходу/падходу з користування

        public List<BratavexContextOrgPFU> OrgsPFU { get; set; }
        public List<BratavexContextLicence> Licences { get; set; }

        public BratavexContextOrg()
        {
            // A new organisation starts with DateBeg one year before the current local time and
            // GovRegDate equal to it. Licences starts empty, while OrgsPFU stays null until
            // SetOrgs is called.
            DateBeg = DateTime.Now.AddYears(-1);
            GovRegDate = DateBeg;
            Licences = new List<BratavexContextLicence>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the default dates and the empty
        /// licence list are set before these fields.
        /// </summary>
        public BratavexContextOrg(long code, string edrpou, string dept, string name) : this()
        {
            Code = code;
            Edrpou = edrpou;
            Dept = dept;
            Name = name;
        }

        /// <summary>
        /// Chains in the same way, so a promo organisation also gets the default dates and licence
        /// list.
        /// </summary>
        public BratavexContextOrg(bool promo) : this()
        {
            IsPromo = promo;
        }

        public void SetCode(long code)
        {
            Code = code;
        }
        public void SetEdrpou(string edrpou)
        {
            Edrpou = edrpou;
        }
        public void SetIsJur(bool isJur)
        {
            IsJur = isJur;
        }
        public void SetDept(string dept)
        {
            Dept = dept;
        }
        public void SetName(string name)
        {
            Name = name;
        }
        public void SetLastUpdateEula(DateTime eula)
        {
            LastUpdateEula = eula;
        }

        public void SetDateBeg(DateTime dateBeg)
        {
            DateBeg = dateBeg;
        }

        public void SetGovRegDate(DateTime govRegDate)
        {
            GovRegDate = govRegDate;
        }

        /// <summary>
        /// Sets the inn and name as one pair; BuhInn works the same way.
        /// </summary>
        public void SetDirInn(string inn, string name)
        {
            DirInn = inn;
            DirName = name;
        }

        public void SetBuhInn(string inn, string name)
        {
            BuhInn = inn;
            BuhName = name;
        }

        public void SetPrintImgSign(bool printImgSign)
        {
            PrintImgSign = printImgSign;
        }

        public void SetPrintImgStamp(bool printImgStamp)
        {
            PrintImgStamp = printImgStamp;
        }

        public void SetIsBlocked(bool isBlocked)
        {
            IsBlocked = isBlocked;
        }

        public void SetFillSignerInfo(bool fillSignerInfo)
        {
            FillSignerInfo = fillSignerInfo;
        }


        public void SetRole(long role)
        {
            Role = role;
        }
        public void SetSTaxCode(short sTaxCode)
        {
            STaxCode = sTaxCode;
        }
        public void SetSingleTaxGrp(short singleTaxGrp)
        {
            SingleTaxGrp = singleTaxGrp;
        }

        public void SetCategory(short category)
        {
            Category = category;
        }

        public void SetDealerTel(string dealerTel)
        {
            DealerTel = dealerTel;
        }

        public void SetDealerName(string dealerName)
        {
            DealerName = dealerName;
        }
        public void SetEventsExpireDate(DateTime? date)
        {
            EventsExpireDate = date;
        }

        /// <summary>
        /// Replaces the OrgsPFU list rather than a list of organisations, and stores the reference
        /// as passed, including null.
        /// </summary>
        public void SetOrgs(List<BratavexContextOrgPFU> orgs)
        {
            OrgsPFU = orgs;
        }
    }

    [Serializable]
    public class BratavexContextOrgPFU
    {
        public long Code { get; set; }
        public string Dept { get; set; }
        public List<BratavexContextLicence> Licences { get; set; }

        /// <summary>
        /// Starts with an empty licence list, so callers can add to it without a null check.
        /// </summary>
        public BratavexContextOrgPFU()
        {
            Licences = new List<BratavexContextLicence>();
        }
        /// <summary>
        /// Chains to the parameterless constructor, so Licences is non-null after either
        /// constructor.
        /// </summary>
        public BratavexContextOrgPFU(long code, string dept) : this()
        {
            Code = code;
            Dept = dept;
        }
    }
}
