/*
 * Declares CMP server access: listing the servers, mapping integer keys to names, downloading
 * certificates for key ids from a given server, and batch downloading them with an optional index.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CryptoServices
{
    public interface ICryptoCmp
    {
        List<CryptoCmpServer> GetServers();
        Dictionary<int, string> GetServersNames();
        Task<List<byte[]>> DownloadCert(CryptoCmpServer server, string[] keyId);
        Task<byte[][]> DownloadCerts(string[] keysId, int? cmpIndex = null);
    }
}
