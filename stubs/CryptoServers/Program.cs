// Stand-in for the outside servers of the accredited key certification centre that the crypto
// services reach: RFC 3161 time-stamp authority (/tsp), OCSP responder (/ocsp), the CMP
// certificate server (/cmp) and, for trying things by hand, issuing a signer's key (/ca/issue).
// Settings: urls (default http://127.0.0.1:8180, the address cmp.config names), Url (the address
// written into certificates, default the first of urls), Folder (keys and certificates, default
// "testca"; point Crypto:CertStorageFolder of the web app at it).
namespace CryptoServers;

public class Program
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var urls = builder.Configuration["urls"];
        if (string.IsNullOrEmpty(urls))
            builder.WebHost.UseUrls(urls = "http://127.0.0.1:8180");
        var ca = new TestCa(builder.Configuration["Url"] ?? urls.Split(';')[0], builder.Configuration["Folder"] ?? "testca");
        builder.Services.AddSingleton(ca);
        var app = builder.Build();

        app.MapPost("/tsp", async (HttpRequest r) => Results.Bytes(Tsa.Reply(ca, await Body(r)), "application/timestamp-reply"));
        app.MapPost("/ocsp", async (HttpRequest r) => Results.Bytes(Ocsp.Reply(ca, await Body(r)), "application/ocsp-response"));
        app.MapPost("/cmp", async (HttpRequest r) => Cmp.Reply(ca, await Body(r)) is byte[] b ? Results.Bytes(b) : Results.BadRequest());
        // Form fields cn, drfo, edrpou, o, password: the new key and certificate as a PKCS#12 file.
        app.MapPost("/ca/issue", async (HttpRequest r) =>
        {
            var f = await r.ReadFormAsync();
            if (string.IsNullOrEmpty(f["cn"]))
                return Results.BadRequest();
            var cert = ca.Issue(f["cn"], f["drfo"], f["edrpou"], f["o"]);
            return Results.File(cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pfx, (string)f["password"]), "application/x-pkcs12", "key.pfx");
        });
        return app;
    }

    static async Task<byte[]> Body(HttpRequest r)
    {
        using var ms = new MemoryStream();
        await r.Body.CopyToAsync(ms);
        return ms.ToArray();
    }
}
