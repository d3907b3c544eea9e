/*
 * Three protocol entry severities: Error is 0, Warning is 1 and Info is 2.
 */
namespace CrsWeb.Models.Doc
{
    public enum ProtocolErrorType
    {
        Error = 0,
        Warning = 1,
        Info = 2
    }
}
