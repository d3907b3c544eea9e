/*
 * Issues tokens for a context, resolves contexts from tokens, and fetches dealer phones.
 */
namespace CrsWeb.Models.Identity;

public interface IAppUserApiTokens
{
    Task<string> CreateToken(BratavexContext ctx);
    Task<BratavexContext> GetUserByToken(string token);
    Task<string> GetDealerPhone(string edrpou, int quantity = 0);
}
