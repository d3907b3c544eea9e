using System.Text;
using Serilog;

namespace CrsWeb;

public class Program
{
    public static void Main(string[] args)
    {
        // Windows-1251 is used for receipts, mail headers and the gate exchange.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        CreateHostBuilder(args).Build().Run();
    }

    /// <summary>
    /// Generic host with Startup. serversettings.json, written by the setup wizard into the working
    /// directory, is added after appsettings so its database settings win, and is reloaded on change.
    /// </summary>
    public static IHostBuilder CreateHostBuilder(string[] args) =>
        Host.CreateDefaultBuilder(args)
            .ConfigureAppConfiguration(config =>
                config.AddJsonFile(Path.Combine(Directory.GetCurrentDirectory(), "serversettings.json"), optional: true, reloadOnChange: true))
            .UseSerilog((ctx, lc) => lc.ReadFrom.Configuration(ctx.Configuration))
            .ConfigureWebHostDefaults(webBuilder => webBuilder
                .UseStaticWebAssets()
                .UseStartup<Startup>());
}
