using System.Threading.Tasks;

namespace CryptoServices.Torvito
{
    /// <summary>
    /// Its only member is asynchronous and takes no arguments.
    /// </summary>
    public interface ITorvitoService
    {
        Task<TorvitoAuthData> GetAuthData();
    }
}
