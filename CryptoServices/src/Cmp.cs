/*
 * Keeps a list of CMP servers and downloads certificates from them by key identifier. GetServers
 * reads the server list from XML once and caches it. GetServersNames and DownloadCerts build on
 * that list and add the test server from the ICrypto config. DownloadCerts fetches each key
 * through DownloadCert, which builds a CMP request, sends it via ICrypto and parses the reply.
 */
using CSPLibNET;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;

namespace CryptoServices
{
	public class CryptoCmp : ICryptoCmp
	{
		const string _configName = "cmp.config";

		readonly ILogger<CryptoCmp> _logger;
		readonly ICrypto _crypto;

		List<CryptoCmpServer> _cmpServers;

		public CryptoCmp(ILogger<CryptoCmp> logger, ICrypto crypto)
		{
			_logger = logger;
			_crypto = crypto;
		}

		public List<CryptoCmpServer> GetServers()
		{
			if (_cmpServers == null)
			{
				_cmpServers = new List<CryptoCmpServer>();

				XmlDocument doc = new XmlDocument();
				// A cmp.config in the current directory wins over the copy embedded as
				// CryptoServices.cmp.config.
				if (File.Exists(_configName))
				{
					doc.Load(_configName);
				}
				else
				{
					using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("CryptoServices." + _configName))
						doc.Load(s);
				}

				XmlNodeList servNodes = doc.SelectNodes("/cmp/servers/server");
				foreach (XmlNode servNode in servNodes)
				{
					_cmpServers.Add(new CryptoCmpServer
					{
						Name = servNode.Attributes?.GetNamedItem("name")?.Value,
						Host = servNode.Attributes?.GetNamedItem("host")?.Value,
					});
				}
			}

			return _cmpServers;
		}


		public Dictionary<int, string> GetServersNames()
		{
			var cmpServersList = new Dictionary<int, string>();

			var server = _crypto.Config.TestCmp;
			// Key -1 marks the test server, matching the negative cmpIndex that DownloadCerts
			// accepts; config servers keep their positions 0..n-1.
			if (server != null)
				cmpServersList.Add(-1, server.Name);

			var cmpServers = GetServers();
			for (int i = 0; i < cmpServers.Count; i++)
				cmpServersList.Add(i, cmpServers[i].Name);

			return cmpServersList;
		}

		public async Task<List<byte[]>> DownloadCert(CryptoCmpServer server, string[] keyId)
		{
			_crypto.CreateCMPRequest(keyId, out var req);
			var r = await _crypto.CenterRequest(server.Host, req, _crypto.Config.CmpTimeout, null);

			if (r.IsSuccess)
			{
				_crypto.ParseCMPResponse(r.Response, keyId, out var certs);

				return certs;
			}

			// Reached when the request fails; DownloadCerts then moves on to the next server.
			return null;
		}

		public async Task<byte[][]> DownloadCerts(string[] keysId, int? cmpIndex = null)
		{
			// Index of the server that last returned a certificate, which later keys try first.
			// Example: with servers [test, A, B], key 0 fails on test and succeeds on A, so
			// prefIdx becomes 1; key 1 goes to A first, then to test and B.
			int prefIdx = -1;

			if (keysId == null || keysId.Length == 0)
				return null;

			List<CryptoCmpServer> cmpServers = GetServers();
			if (cmpIndex != null)
			{
				if (cmpIndex < 0)
					cmpServers = new List<CryptoCmpServer> { _crypto.Config.TestCmp };
				else if (cmpIndex < cmpServers.Count)
					cmpServers = new List<CryptoCmpServer> { cmpServers[cmpIndex.Value] };
			}
			else
			{
				if (_crypto.Config.TestCmp != null)
				{
					cmpServers = cmpServers.Prepend(_crypto.Config.TestCmp).ToList();
				}
			}

			var certs = new byte[keysId.Length][];

			for (int k = 0; k < keysId.Length; k++)
			{
				// Null or empty ids keep a null slot, so results stay aligned with keysId by
				// position.
				if (string.IsNullOrEmpty(keysId[k]))
				{
					certs[k] = null;
					continue;
				}

				if (prefIdx >= 0)
				{
					var res = await DownloadCert(cmpServers[prefIdx], new string[] { keysId[k] });
					if (res != null && res.Count > 0)
					{
						certs[k] = res[0];
						continue;
					}
				}

				for (int i = 0; i < cmpServers.Count; i++)
				{
					if (i == prefIdx) continue;

					var res = await DownloadCert(cmpServers[i], new string[] { keysId[k] });
					if (res != null && res.Count > 0)
					{
						certs[k] = res[0];
						prefIdx = i;
						break;
					}
				}

				if (certs[k] == null)
				{
					_logger.LogWarning("Сертифікат не знайдено {KeysId}", keysId[k]);
				}
			}

			return certs;
		}
	}

}
