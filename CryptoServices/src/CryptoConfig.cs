/*
 * Holds the settings read by the crypto services. CryptoConfig extends CryptoSmartIdConfig with
 * server keys, timeouts, OCSP and certificate storage switches, CMP and Torvito settings, and the
 * accepted file types.
 */
using CryptoServices.Torvito;
using CryptoServices.SmartId;
using System.Collections.Generic;

namespace CryptoServices
{
	public class CryptoConfig : CryptoSmartIdConfig
	{
		public CryptoKeyConfig ServerKey { get; set; }
		public List<CryptoKeyConfig> PreviousServerKeys { get; set; }

		public int CmpTimeout { get; set; } = 5;
		public int TimeStampTimeout { get; set; } = 10;
		public int OCSPTimeout { get; set; } = 10;
		public bool CheckOCSP { get; set; } = true;
		public bool KeyLoginCheckOCSP { get; set; } = true;

		public bool CertStorage { get; set; } = true;
		public string CertStorageFolder { get; set; } = "CertStorage";
		public bool TestCertStorage { get; set; }

		/// <summary>
		/// When set, DownloadCerts tries this server before the configured list, and
		/// GetServersNames lists it under key -1.
		/// </summary>
		public CryptoCmpServer TestCmp { get; set; }

		/// <summary>
		/// AddCrypto registers the Torvito services only when this is set and marked Configured.
		/// </summary>
		public TorvitoConfig Torvito { get; set; }

		/// <summary>
		/// With the defaults this gives ".zs2, .dat, .pfx, .jks, .cer, .crt".
		/// </summary>
		public string FilesAccept => KeyFilesAccept + ", " + CertFilesAccept;

		public string NewKeyUrl { get; set; }
		public string ReissueKeyUrl { get; set; }

		public bool Diia { get; set; }
		public string Version { get; set; } = "2.6.0.7";
		public string CryptoProviderUrl { get; set; } = "https://localhost:20026";
		public string InstallerUrl { get; set; } = "https://crypto-installer.example/distr/UniCryptH.exe";

		public string KeyFilesAccept { get; set; } = ".zs2, .dat, .pfx, .jks";
		public string CertFilesAccept { get; set; } = ".cer, .crt";
	}

	public class CryptoKeyConfig
	{
		public string Cert { get; set; }
		public string CertFile { get; set; }
		public string Key { get; set; }
		public string KeyFile { get; set; }
		public string Password { get; set; }
	}

}
