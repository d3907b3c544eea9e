/*
 * Sets ForwardedHeadersOptions to accept X-Forwarded-For and X-Forwarded-Proto, trusting the
 * proxies and networks listed in two comma-separated connection strings. The lambda runs when the
 * options are first built, so configuration is read then.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Net;

namespace ComponentsCommon.Extensions;

/// <summary>
/// SampleCore ForwardedHeadersOptions Extensions
/// </summary>
public static class ForwardedHeadersExtensions
{
    /// <summary>
    /// These are names of connection strings; the first lists single proxy IPs, the second CIDR
    /// networks.
    /// </summary>
    private static readonly string LoadBalancerAddress = "LoadBalancerAddress";
    private static readonly string KnownNetworks = "KnownNetworks";


    /// <summary>
    /// AddForwardedHeaders
    /// </summary>
    public static void AddForwardedHeaders(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<ForwardedHeadersOptions>(options =>
        {
            options.ForwardedHeaders =
                ForwardedHeaders.XForwardedFor |
                ForwardedHeaders.XForwardedProto;
            //
            // Нормально только для тестов, должно быть минимум то, что всегда цепляется reverse proxy
            //
            var hostAddresses = configuration.GetConnectionString(LoadBalancerAddress);
            if (!string.IsNullOrEmpty(hostAddresses))
            {
                foreach (var host in hostAddresses.Split(","))
                {
                    // Entries are trimmed, so spaces after commas are fine; an empty or non-IP
                    // entry makes Parse throw.
                    options.KnownProxies.Add(IPAddress.Parse(host.Trim()));
                }
            }

            //
            // Сети, в которых цепляется нагрузочный балансер, например (10.0.0.1/26)
            //
            var networksAddresses = configuration.GetConnectionString(KnownNetworks);
            if(!string.IsNullOrEmpty(networksAddresses))
            {
                foreach (var host in networksAddresses.Split(","))
                {
                    // Each entry needs prefix notation; unreadable text makes Parse throw.
                    options.KnownIPNetworks.Add(System.Net.IPNetwork.Parse(host.Trim()));
                }
            }
        });
    }
}
