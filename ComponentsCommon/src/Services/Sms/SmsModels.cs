/*
 * Registers the SMS services in dependency injection and defines a descriptive record for one
 * provider. AddSms binds SmsConfiguration through the caller's delegate and adds the provider
 * store per scope. It also sets up ISmsService as a typed HttpClient whose handler decompresses
 * gzip and deflate responses and sends through the given proxy.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net;
using System.Net.Http;

namespace ComponentsCommon.Services.Sms
{
    public static class SmsExtensions
    {
        /// <summary>
        /// proxy defaults to null, which leaves the handler's Proxy unset, so its default proxy
        /// behaviour applies.
        /// </summary>
        public static void AddSms(this IServiceCollection services, Action<SmsConfiguration> configureOptions, IWebProxy proxy = null)
        {
            services.Configure(configureOptions);
            services.AddScoped<ISmsProvidersStore, SmsProvidersStore>();
            services.AddHttpClient<ISmsService, SmsService>()
                    .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler()
                    {
                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                        Proxy = proxy
                    });
            services.AddScoped<ISmsService, SmsService>();
        }
    }
    public class SmsProviderModel
    {
        public SmsProvider Provider { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Link { get; set; }
        public string ApiUrl { get; set; }
    }
}
