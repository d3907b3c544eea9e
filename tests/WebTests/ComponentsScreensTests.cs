/*
 * Exercises the library screens: reference-book grids, help pages and hints with their export,
 * time stamps through the proxy, OCSP status and the health check. Post and Get use the fixture's
 * signed-in client and add the X-Requested-With header, as the screens' scripts do. Both require a
 * 200 answer before the body is examined. Post parses the reply as JSON, whose code 0 means
 * success and whose data holds the result. Get returns the decoded HTML.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;

namespace WebTests;

/// <summary>
/// The library screens (Components): reference books, help pages and hints, the time-stamp and OCSP proxies,
/// the health check. The admin the wizard signed in works through AJAX requests, as the screens do.
/// </summary>
[Collection("web")]
public class ComponentsScreensTests(WebApp app)
{
    async Task<JToken> Post(string url, Dictionary<string, string> form)
    {
        // The form fields are URL-encoded, in the same way as the screens' AJAX posts.
        var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(form) };
        // The header marks the request as an AJAX one, in the same way as the screens' calls.
        request.Headers.Add("X-Requested-With", "XMLHttpRequest");
        var response = await app.Client.SendAsync(request);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JToken.Parse(await response.Content.ReadAsStringAsync());
    }

    async Task<string> Get(string url)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Add("X-Requested-With", "XMLHttpRequest");
        var response = await app.Client.SendAsync(request);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Decoded so that Cyrillic text in the assertions matches entity-encoded output.
        return WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync());
    }

    /// <summary>Grid request as the DataTables grid sends it: first page, two columns, a search value.</summary>
    static Dictionary<string, string> Grid(string search) => new()
    {
        ["draw"] = "1", ["start"] = "0", ["length"] = "10", ["search[value]"] = search,
        ["columns[0][name]"] = "CODE", ["columns[0][searchable]"] = "true",
        ["columns[1][name]"] = "NAME", ["columns[1][searchable]"] = "true",
        ["order[0][column]"] = "0", ["order[0][dir]"] = "asc"
    };

    [Fact]
    public async Task CountryBookOpensAndFindsCountry()
    {
        // Book 12 is opened as a page whose title holds the country-book word that is checked.
        Assert.Contains("Країни", await Get("/refbook/open/12"));
        // The search value is matched against both searchable columns, CODE and NAME. "Ukrai" must
        // find exactly one row, whose CODE is UA.
        var found = await Post("/refbook/gethbtab?num=12", Grid("Ukrai"));
        Assert.Equal(1, (int)found["recordsTotal"]);
        Assert.Equal("UA", (string)found["data"][0]["CODE"]);
    }

    [Fact]
    public async Task RowIsAddedToEditableBookAndDeleted()
    {
        // Book 6 accepts new rows whose column values come as jrow[...] fields. The reply's data
        // returns the saved row with the CODE given to it.
        var added = await Post("/refbook/addhbrow", new() { ["num"] = "6", ["jrow[CHARCODE]"] = "2650", ["jrow[NAME]"] = "ГУ ДПС у м. Києві" });
        Assert.Equal(0, (int)added["code"]);
        var code = (string)added["data"]["CODE"];
        // A search by a word of the name finds exactly the added row, so no other row in book 6
        // may hold that word.
        Assert.Equal(1, (int)(await Post("/refbook/gethbtab?num=6", Grid("Києві")))["recordsTotal"]);

        // Deletion takes a list of rows identified by CODE. Afterwards the same search finds
        // nothing.
        var deleted = await Post("/refbook/delhbrow", new() { ["num"] = "6", ["jrows[0][CODE]"] = code });
        Assert.Equal(0, (int)deleted["code"]);
        Assert.Equal(0, (int)(await Post("/refbook/gethbtab?num=6", Grid("Києві")))["recordsTotal"]);
    }

    [Fact]
    public async Task HelpPageAndHintAreCreatedAndOpened()
    {
        // Builds the form for a new top-level page (Id -1, Parent 0). Tp 1 is used for the help
        // page and Tp 3 for the hint, and PageData holds one language's URL, title and content.
        Dictionary<string, string> Page(string tp, string url, string title) => new()
        {
            ["Id"] = "-1", ["Parent"] = "0", ["Tp"] = tp, ["PageData.Lang"] = "1",
            ["PageData.Url"] = url, ["PageData.Title"] = title, ["PageData.Content"] = "<p>" + title + ": текст</p>"
        };
        // The reply's data is the saved page's id, which the export below uses.
        var saved = await Post("/page/edit", Page("1", "reports-help", "Як подати звіт"));
        Assert.Equal(0, (int)saved["code"]);
        Assert.Equal(0, (int)(await Post("/page/edit", Page("3", "tin-hint", "Що таке TIN")))["code"]);

        Assert.Contains("Як подати звіт: текст", await Get("/page/reports-help"));
        // The hint tree links the hint by its URL under /page/hint/.
        Assert.Contains("/page/hint/tin-hint", await Get("/page/hintpagestree"));
        Assert.Contains("Що таке TIN: текст", await Get("/page/hint/tin-hint"));

        // The page's own export (its branch) carries its content, as XML and as SQL.
        foreach (var (query, entry) in new[] { ("", "PAGEDATA.xml"), ("?sql=true", "PAGEDATA.sql") })
        {
            // The export is a zip archive; the plain query holds PAGEDATA.xml and sql=true holds
            // PAGEDATA.sql.
            using var zip = new System.IO.Compression.ZipArchive(new MemoryStream(await app.Client.GetByteArrayAsync($"/page/export/{saved["data"]}{query}")));
            Assert.Contains("Як подати звіт: текст", new StreamReader(zip.GetEntry(entry)!.Open()).ReadToEnd());
        }
        // A SQL export for SQL Server from another database turns IDENTITY_INSERT on for the explicit ids.
        using var ms = new System.IO.Compression.ZipArchive(new MemoryStream(await app.Client.GetByteArrayAsync($"/page/export/{saved["data"]}?sql=true&dbKind=SQLServer")));
        Assert.Contains("SET IDENTITY_INSERT Pages ON;", new StreamReader(ms.GetEntry("PAGES.sql")!.Open()).ReadToEnd());
    }

    [Fact]
    public async Task HashIsTimeStampedThroughReqTS()
    {
        var cert = TestCaServer.Ca.Issue("Тестовий Підписувач", "1234567890", "12345678");
        // Only the SHA-256 hash of the document is sent, inside an RFC 3161 request that asks for
        // the TSA's certificate in the reply.
        var hash = SHA256.HashData("звіт"u8);
        var query = Rfc3161TimestampRequest.CreateFromHash(hash, HashAlgorithmName.SHA256, requestSignerCertificates: true);

        // The form carries the signer's certificate and an indexed list of encoded requests. The
        // reply's data is a list of Base64 responses, read here by index 0.
        var reply = await Post("/crypto/reqts", new() { ["cert"] = Convert.ToBase64String(cert.RawData), ["hashes[0]"] = Convert.ToBase64String(query.Encode()) });

        Assert.Equal(0, (int)reply["code"]);
        // ProcessResponse matches the response to the request and returns the time-stamp token.
        var token = query.ProcessResponse(Convert.FromBase64String((string)reply["data"][0]), out _);
        // The token's signature is checked over the same hash with the test CA's TSA certificate
        // supplied, and the signer it finds must be that TSA.
        Assert.True(token.VerifySignatureForHash(hash, HashAlgorithmName.SHA256, out var tsa, new X509Certificate2Collection(TestCaServer.Ca.Tsa)));
        Assert.Equal(TestCaServer.Ca.Tsa.Thumbprint, tsa.Thumbprint);
    }

    [Fact]
    public async Task CertificateInfoWindowAndStatusAreRead()
    {
        var cert = TestCaServer.Ca.Issue("Власник Сертифіката");
        Assert.Contains("Інформація про сертифікат", await Get("/crypto/getcertinfowindow"));

        var status = await Post("/crypto/reqocsp", new() { ["cert"] = Convert.ToBase64String(cert.RawData) });
        // Both the proxy's Code and the OCSP Status must be 0 for the freshly issued certificate.
        Assert.Equal(0, (int)status["data"]["Code"]);
        Assert.Equal(0, (int)status["data"]["Ocsp"]["Status"]);
    }

    [Fact]
    public async Task HealthCheckAnswers()
    {
        // A new, anonymous client is used, so the health check must answer without a sign-in. Its
        // body must parse as a date and time.
        var response = await app.NewClient().GetAsync("/log/healthcheck");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.True(DateTime.TryParse(await response.Content.ReadAsStringAsync(), out _));
    }
}
