// Stand-in for CSPLibNET (qualified e-signature crypto library): the store of trusted CA, TSA and
// OCSP certificates, loaded from a folder of .cer/.crt/.der/.p7b files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using CryptoServices;

namespace CSPLibNET
{
    public class CertStorage
    {
        private readonly List<CertStorageItem> _items = new List<CertStorageItem>();

        public void Load(bool enabled, bool test, string folder)
        {
            if (!enabled)
                return;
            folder ??= "CertStorage";
            LoadFolder(folder);
            if (test)
                LoadFolder(Path.Combine(folder, "Test"));
        }

        void LoadFolder(string folder)
        {
            if (!Directory.Exists(folder))
                return;
            var list = new List<CertStorageItem>();
            foreach (var file in Directory.GetFiles(folder))
            {
                var ext = Path.GetExtension(file).ToLowerInvariant();
                var data = File.ReadAllBytes(file);
                var certs = new List<byte[]>();
                if (ext == ".p7b")
                {
                    var cms = new SignedCms();
                    cms.Decode(data);
                    certs.AddRange(cms.Certificates.Cast<X509Certificate2>().Select(c => c.RawData));
                }
                else if (ext == ".cer" || ext == ".crt" || ext == ".der")
                {
                    certs.Add(X509CertificateLoader.LoadCertificate(data).RawData);
                }
                list.AddRange(certs.Select(c => new CertStorageItem(CSP.GetCertificateInfo(c), c)));
            }
            AddRange(list);
        }

        public int Count()
        {
            lock (_items)
                return _items.Count;
        }

        public void AddRange(List<CertStorageItem> items)
        {
            lock (_items)
                _items.AddRange(items.Where(i => !_items.Any(x => x.Cert.AsSpan().SequenceEqual(i.Cert))));
        }

        static string IssuerSerial(CertStorageItem item) => Util.Rdn(Util.Cert(item.Cert).IssuerName, "2.5.4.5");

        bool Find(Func<CertStorageItem, bool> match, string issuerSerial, out byte[] cert)
        {
            lock (_items)
            {
                var item = _items.FirstOrDefault(i => match(i) && (string.IsNullOrEmpty(issuerSerial) || IssuerSerial(i) == issuerSerial));
                cert = item?.Cert;
                return item != null;
            }
        }

        /// <summary>The certificate whose key id is aki, and the self-signed root above it.</summary>
        public bool GetCertIssuer(string aki, out byte[] issuer, out byte[] root)
        {
            issuer = root = null;
            if (string.IsNullOrEmpty(aki))
                return false;
            CertStorageItem item;
            lock (_items)
                item = _items.FirstOrDefault(i => string.Equals(i.Info.subjectKeyIdentifier, aki, StringComparison.OrdinalIgnoreCase));
            if (item == null)
                return false;
            issuer = item.Cert;
            for (int depth = 0; depth < 10; depth++)
            {
                var up = item.Info.authorityKeyIdentifier;
                if (string.IsNullOrEmpty(up) || string.Equals(up, item.Info.subjectKeyIdentifier, StringComparison.OrdinalIgnoreCase))
                    break;
                CertStorageItem next;
                lock (_items)
                    next = _items.FirstOrDefault(i => string.Equals(i.Info.subjectKeyIdentifier, up, StringComparison.OrdinalIgnoreCase));
                if (next == null)
                    break;
                item = next;
            }
            root = item.Cert;
            return true;
        }

        public bool FindBySubjKeyID(string ski, string issuerSerial, out byte[] cert)
        {
            return Find(i => string.Equals(i.Info.subjectKeyIdentifier, ski, StringComparison.OrdinalIgnoreCase), issuerSerial, out cert);
        }

        public bool FindBySN(string sn, string issuerSerial, out byte[] cert)
        {
            return Find(i => string.Equals(i.Info.serialNumber, sn, StringComparison.OrdinalIgnoreCase), issuerSerial, out cert);
        }

        /// <summary>The next stored certificate from index n on with the OCSP-signing or time-stamping usage.</summary>
        public bool IterateByExtKeyUsage(ref int n, TenExtKeyUsage eku, string issuerSerial, string subjectSerial, out byte[] cert)
        {
            var oid = eku == TenExtKeyUsage.enEKuOCSP ? "1.3.6.1.5.5.7.3.9" : "1.3.6.1.5.5.7.3.8";
            lock (_items)
            {
                for (; n < _items.Count; n++)
                {
                    var i = _items[n];
                    if (i.Info.extKeyUsageExt?.Contains(oid) == true
                        && (string.IsNullOrEmpty(issuerSerial) || IssuerSerial(i) == issuerSerial)
                        && (string.IsNullOrEmpty(subjectSerial) || i.Info.subject.serialNumber == subjectSerial))
                    {
                        cert = i.Cert;
                        n++;
                        return true;
                    }
                }
            }
            cert = null;
            return false;
        }
    }
}
