/*
 * Registers the crypto services with dependency injection and adds helper extensions over
 * certificate, subject and timestamp info. AddCrypto runs the caller's options delegate on a local
 * CryptoConfig only to decide whether the Torvito services are needed, and also hands the same
 * delegate to the options system. The remaining methods read fields of the CSPLibNET info types to
 * give a display name, key usage checks, one extended key usage check and a timestamp.
 */
using CryptoServices.Torvito;
using CryptoServices.SmartId;
using CSPLibNET;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace CryptoServices
{
	public static class Extensions
	{
		public static void AddCrypto(this IServiceCollection services, Action<CryptoConfig> configureOptions = null, IWebProxy proxy = null, Func<HttpRequestMessage, X509Certificate2, X509Chain, System.Net.Security.SslPolicyErrors, bool> serverCertValidation = null)
		{
			CryptoConfig config = new CryptoConfig();
			configureOptions?.Invoke(config);

			services.Configure(configureOptions ?? delegate { });

			// Each HTTP client gets the same optional proxy and server certificate callback; the
			// SmartId and Torvito clients also accept gzip and deflate responses.
			services.AddHttpClient<ICrypto, Crypto>("ICrypto").ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler { Proxy = proxy, ServerCertificateCustomValidationCallback = serverCertValidation });
			services.AddHttpClient<ICryptoSmartId, CryptoSmartId>().ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler { Proxy = proxy, ServerCertificateCustomValidationCallback = serverCertValidation, AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip });

			services.AddSingleton<ICrypto, Crypto>();
			services.AddSingleton<ICryptoCmp, CryptoCmp>();
			services.AddSingleton<ICryptoSmartId, CryptoSmartId>();

			// The Torvito services are registered only when the config set up in configureOptions
			// marks Torvito as configured.
			if (config.Torvito?.Configured ?? false)
			{
				services.AddHttpClient<ITorvitoService, TorvitoService>().ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler { Proxy = proxy, ServerCertificateCustomValidationCallback = serverCertValidation, AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip });
				services.AddSingleton<ITorvitoService, TorvitoService>();
			}
		}

		public static string getName(this UASubjectInfo subject, int? truncate = null)
		{
			// A blank surname falls back to the trimmed common name; otherwise surname and given
			// name are joined by a space. Example: truncate 7 on "Surname Given" returns
			// "Surname".
			string name = string.IsNullOrWhiteSpace(subject.surname) ? subject.commonName.Trim() : subject.surname.Trim() + " " + subject.givenName.Trim();

			if (truncate != null && name.Length > truncate.Value)
			{
				name = name.Substring(0, truncate.Value);
			}

			return name;
		}

		public static bool keyInSmartID(this UACertificateInfo info)
		{
			if (info.extKeyUsageExt != null)
			{
			    for (var i = 0; i < info.extKeyUsageExt.Length; i++)
			    {
	                if (info.extKeyUsageExt[i] == "1.2.804.2.1.1.1.11.36865753.100")
                        return true;
                }
			}
			return false;
		}

		public static bool canCrypt(this UACertificateInfo info)
		{
			// 40 is 32 | 8, so this is true when either bit is set.
			return (info.keyUsage & 40) != 0;
		}

		public static bool canSign(this UACertificateInfo info)
		{
			// 192 is 128 | 64, so both bits are needed; a keyUsage of 64 alone gives false.
			return (info.keyUsage & 192) == 192;
		}

		public static DateTime? genTimeUtc(this UATSInfo info)
		{
			var genTime = CSPLibNET.CSP.StringToDate(info.genTime);
			return genTime?.DateTime;
		}

	}
}
