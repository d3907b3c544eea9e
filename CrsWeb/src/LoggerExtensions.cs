/*
 * Extension methods on ILogger that attach structured properties to log entries by opening a scope
 * built from a dictionary of name/value pairs. The organization overloads add the Edrpou and Dept
 * values of a BratavexContextOrg under those property names. The LogError, LogDebug, LogWarning
 * and LogInformation wrappers open that scope around a single call only. Callers of
 * BeginPropertyScope must dispose the returned object to end the scope.
 */
using System.Security.Claims;

using CrsWeb.Models;
using Newtonsoft.Json;

namespace CrsWeb;

public static class LoggerExtensions
{
    /// <summary>
    /// Create using sample:
    /// <code>
    /// using (_logger.BeginPropertyScope(("RequestPath", context.Request.Path), ("HttpMethod", context.Request.Method)))
    /// </code>
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="properties"></param>
    /// <returns></returns>
    public static IDisposable BeginPropertyScope(this ILogger logger, params (string, object)[] properties)
    {
        // ToDictionary throws on a repeated name, so each tuple needs a distinct first item; an
        // empty array gives an empty scope.
        var dict = properties.ToDictionary(p => p.Item1, p => p.Item2);
        return logger.BeginScope(dict);
    }

    /// <summary>
    /// Create using sample:
    /// <code>
    /// using (_logger.BeginPropertyScope((BratavexContextOrg)org))
    /// </code>
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="org"></param>
    /// <returns></returns>
    public static IDisposable BeginPropertyScope(this ILogger logger, BratavexContextOrg org)
    {
        var dict = new Dictionary<string, object> {
            { nameof(org.Edrpou), org.Edrpou },
            { nameof(org.Dept), org.Dept }
        };
        return logger.BeginScope(dict);
    }

    /// <summary>
    /// Create using sample:
    /// <code>
    /// using (_logger.BeginPropertyScope((BratavexContextOrg)org))
    /// </code>
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="org"></param>
    /// <param name="properties"></param>
    /// <returns></returns>
    public static IDisposable BeginPropertyScope(this ILogger logger, BratavexContextOrg org, params (string, object)[] properties)
    {
        var dict = properties.ToDictionary(p => p.Item1, p => p.Item2);
        // Indexer assignment overwrites instead of throwing, so an "Edrpou" or "Dept" entry passed
        // in properties is replaced by the org value.
        dict[nameof(org.Edrpou)] = org.Edrpou;
        dict[nameof(org.Dept)] = org.Dept;
        return logger.BeginScope(dict);
    }

    public static void LogError(this ILogger logger, BratavexContextOrg org, string message, params object[] args)
    {
        // The using block closes the scope right after the entry is written, so the org fields do
        // not carry over into later log calls.
        using (logger.BeginPropertyScope(org))
        {
            logger.LogError(message, args);
        }
    }

    public static void LogError(this ILogger logger, BratavexContextOrg org, Exception exception, string message, params object[] args)
    {
        using (logger.BeginPropertyScope(org))
        {
            logger.LogError(exception, message, args);
        }
    }

    public static void LogDebug(this ILogger logger, BratavexContextOrg org, string message, params object[] args)
    {
        using (logger.BeginPropertyScope(org))
        {
            logger.LogDebug(message, args);
        }
    }

    public static void LogWarning(this ILogger logger, BratavexContextOrg org, string message, params object[] args)
    {
        using (logger.BeginPropertyScope(org))
        {
            logger.LogWarning(message, args);
        }
    }

    public static void LogInformation(this ILogger logger, BratavexContextOrg org, string message, params object[] args)
    {
        using (logger.BeginPropertyScope(org))
        {
            logger.LogInformation(message, args);
        }
    }
}
