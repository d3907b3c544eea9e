// Namespaces that callers of this library import; no types of theirs are in use.
namespace CryptoServices.JwsTokenOptions { }
namespace CryptoServices.Service { }
namespace CryptoServices.Interfaces { }
