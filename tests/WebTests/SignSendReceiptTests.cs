/*
 * Drives a report from signing, through sending to the gateway, to the tax office's receipts
 * coming back, against the running web app and a GovGate host started in the same process.
 * SetUpAsync runs once per run under a semaphore and fills the static state that every other
 * helper reads: the gate folder, three keys and the organisation. Each test therefore reaches it
 * first, either directly or through NewReportAsync or UserAsync. Reports are sent through the
 * services and a SOAP client, and receipts are written as files into the gate's inbox folder.
 * GovGateJob then fetches those files before the mailer endpoints list and process them, and
 * report status is read back through IDocService after each step.
 */
extern alias gate;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using CrsWeb;
using CrsWeb.Models;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Org;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.SOAP;
using CryptoServices;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;

namespace WebTests;

/// <summary>
/// Signing, sending to the gateway (stubs/GovGate) and the tax office's receipts coming back. The licence check
/// refuses Doc/GetXml and Doc/Send (no licence can be had), so what lies behind it is done through the services,
/// as the actions do; the browser's signing agent is played by the crypto services.
/// </summary>
[Collection("web")]
public class SignSendReceiptTests(WebApp app)
{
    /// <summary>
    /// Pwd protects every PKCS#12 export and is passed again to each sign, encrypt and decrypt
    /// call; Edrpou is the organisation's code and also names the folder the app keeps fetched
    /// receipts in.
    /// </summary>
    const string Pwd = "secret", Edrpou = "31234567";
    /// <summary>
    /// Initial count 1 makes this a mutex around the one-time setup.
    /// </summary>
    static readonly SemaphoreSlim Lock = new(1);
    /// <summary>
    /// Assigned last in SetUpAsync, so a non-null value means setup finished; the gate host keeps
    /// its sent and inbox folders under it.
    /// </summary>
    static string _gateFolder;
    static OrgModel _org;
    /// <summary>
    /// Signer of the reports, the tax office that signs receipts, and the gate whose certificate
    /// goes into the gates row.
    /// </summary>
    static CryptoSecretKey _signer, _tax, _gate;
    /// <summary>
    /// Lies under the working directory, which is kept between runs, so SetUpAsync deletes it
    /// before the first test.
    /// </summary>
    static readonly string ReceiptsDir = Path.Combine(Directory.GetCurrentDirectory(), "Receipts", Edrpou);

    T Service<T>(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Makes a fresh 2048-bit RSA self-signed certificate and returns its DER bytes together with a
    /// PKCS#12 export under Pwd.
    /// </summary>
    static (byte[], byte[]) MakeKey(string subject)
    {
        using var rsa = RSA.Create(2048);
        var req = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
        // NotBefore is set a day back so the certificate is valid at once even if clocks differ
        // slightly; it expires a year ahead.
        using var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return (cert.RawData, cert.Export(X509ContentType.Pkcs12, Pwd));
    }

    /// <summary>
    /// Single() asserts that the opened container holds exactly one key pair.
    /// </summary>
    CryptoSecretKey Open(ICrypto crypto, string subject) => crypto.OpenSecretKey(MakeKey(subject).Item2, ".pfx", Pwd).Keys.Single();

    /// <summary>Once per run: the gateway stand-in, the gates row pointed at it, the keys, an organisation of the admin.</summary>
    async Task SetUpAsync()
    {
        // Callers that arrive while setup is running wait here, then see _gateFolder set and
        // return at once.
        await Lock.WaitAsync();
        try
        {
            if (_gateFolder != null) return;
            _ = TestCaServer.Ca; // before the crypto services load their certificate storage
            // Code pages are not available on .NET by default; windows-1251 is needed later by
            // PlaceReceiptAsync.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Receipts the job fetched in an earlier run (the program's working directory is kept).
            if (Directory.Exists(ReceiptsDir)) Directory.Delete(ReceiptsDir, true);
            // Each run gets its own temp folder, named with eight hex characters of a GUID.
            var folder = Path.Combine(Path.GetTempPath(), "crs_gate_" + Guid.NewGuid().ToString("N")[..8]);
            // Port 0 lets the OS pick a free port; the real address is read back from gate.Urls
            // after start.
            var gate = gate::GovGate.Program.Create(["--urls", "http://127.0.0.1:0", "--Folder", folder]);
            await gate.StartAsync();
            using var scope = app.Factory.Services.CreateScope();
            var crypto = Service<ICrypto>(scope);
            _signer = Open(crypto, "CN=Петренко Петро, SERIALNUMBER=TINUA-1234567890");
            _tax = Open(crypto, "CN=ДПС України");
            _gate = Open(crypto, "CN=Шлюз ДПС");
            // Points gates row 1 at the host's /gate endpoint and stores the gate key's
            // certificate as base64.
            WebApp.Execute(app.ConnectionString, $"UPDATE gates SET gate = '{gate.Urls.First()}/gate', certserial = '43005393', certdata = '{Convert.ToBase64String(_gate.Cert)}' WHERE id = 1");
            // The organisation is created on behalf of the admin, so app.Client (the admin) can
            // act on its reports.
            var admin = await Service<UserManager<AppUser>>(scope).FindByEmailAsync(WebApp.AdminEmail);
            var org = new OrgModel
            {
                Edrpou = Edrpou, Dept = Edrpou, Residency = "UA", Contacts = "Contact",
                Names = [new OrgName { Name = "Тест Банк", Type = "OECD207" }],
                Addresses = [new Address { Type = "OECD304", Country = "UA", City = "Kyiv", Street = "Khreshchatyk", Building = "1" }],
                IdentNums = []
            };
            await Service<IOrgStore>(scope).CreateOrgAsync(org, admin.Id);
            // CreateOrgAsync fills Code; UserAsync later grants access by that code, so zero would
            // mean no usable organisation.
            Assert.NotEqual(0, org.Code);
            _org = org;
            // Set only after everything above succeeded; if a step throws, the next caller runs
            // the whole setup again.
            _gateFolder = folder;
        }
        finally { Lock.Release(); }
    }

    /// <summary>A new report of the organisation: its id and XML file name.</summary>
    async Task<(long id, string xml)> NewReportAsync()
    {
        await SetUpAsync();
        using var scope = app.Factory.Services.CreateScope();
        var docs = Service<IDocService>(scope);
        // Report for the previous year; .Value is taken without checking the result.
        var report = (await docs.CreateNewReportModelAsync("editor", _org, Edrpou, DateTime.Now.Year - 1)).Value;
        report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic = CrsDocTypeIndic.OECD1;
        // No account reports, so the report carries only its reporting FI part with the OECD1
        // indicator set just above.
        report.ReportInfos[0].AccountReports = [];
        Assert.True((await docs.AddReportDataAsync(report)).IsSuccess);
        return (report.Id, report.XmlName);
    }

    /// <summary>What Doc/Send does behind the licence check, after the browser encrypted the signed report for the gate.</summary>
    async Task<govgate.ProcessResult> SendBehindLicenceAsync(long id, string xml)
    {
        using var scope = app.Factory.Services.CreateScope();
        var crypto = Service<ICrypto>(scope);
        var docs = Service<IDocService>(scope);
        var gates = Service<IGovGateService>(scope);
        // The signed content is only an empty root element; it is what SaveSignedAsync keeps for
        // the report and what is encrypted below.
        var signed = (await crypto.DfsSign(Encoding.UTF8.GetBytes("<CRS_OECD/>"), _signer.Cert, _signer.Key, Pwd)).Data;
        await docs.SaveSignedAsync(signed, id);
        var email = await gates.GetSenderEmail();
        // The sender e-mail is signed with the same key and kept for the organisation, as the page
        // does before a send.
        await docs.SaveSignedEmailAsync(Edrpou, email, (await crypto.DfsSign(Encoding.ASCII.GetBytes(email), _signer.Cert, _signer.Key, Pwd)).Data);
        // The gate certificate is fetched through the app endpoint, as the browser does; the
        // response body is base64.
        var gateCert = Convert.FromBase64String(await (await app.Client.PostAsync("/doc/getgatecert?id=1", null)).Content.ReadAsStringAsync());
        // CAdES envelope addressed to the gate certificate only, with the signer's key as
        // originator.
        var encrypted = crypto.CadesEncrypt(signed, _signer.Cert, _signer.Key, Pwd, [gateCert]).Data;
        var info = await gates.GetGateInfoAsync(1);
        // Receiver code and e-mail come from the gates row, so RCV_EDRPOU carries the certserial
        // written in SetUpAsync.
        var header = new MailHeader
        {
            { MailHeader.HeaderKeys.FILENAME, xml }, { MailHeader.HeaderKeys.EDRPOU, Edrpou }, { MailHeader.HeaderKeys.SND_EMAIL, email },
            { MailHeader.HeaderKeys.RCV_EDRPOU, info.CertSerial }, { MailHeader.HeaderKeys.RCV_EMAIL, info.Email }
        };
        // Gate id is recorded before the SOAP call, as it is in the real action.
        await docs.SetGateIdAsync(1, id);
        // Payload is the header block followed directly by the encrypted bytes.
        var response = await new GateSoapClient(GateSoapClient.EndpointConfiguration.GateSoap12, await gates.GetGateUrlAsync(1))
            .SendAsync(xml, email, header.GetBlock().Concat(encrypted).ToArray());
        // Only GATE_OK moves the report to EnRoute and stamps the send date; any other result
        // leaves both alone, and the caller asserts on the returned value.
        if (response.Body.SendResult == govgate.ProcessResult.GATE_OK)
        {
            await docs.UpdateReportStatusAsync(id, ReportStatus.EnRoute);
            await docs.SetSendDateAsync(id);
        }
        return response.Body.SendResult;
    }

    /// <summary>The tax office's answer put in the gateway's inbox for the sender: header, then text (notification) or the signed receipt.</summary>
    async Task PlaceReceiptAsync(string xml, int kvtNum, long msgId, string result = "0", byte[] encryptFor = null)
    {
        using var scope = app.Factory.Services.CreateScope();
        var crypto = Service<ICrypto>(scope);
        var w1251 = Encoding.GetEncoding(1251);
        // kvtNum 1 yields a plain windows-1251 notification with no signature; 2 and above yield a
        // DECLAR signed by the tax key whose HRESULT is numbered kvtNum - 1, e.g. kvtNum 3 with
        // result "0" gives "Квитанція 2: документ прийнято", and any other result gives "не
        // прийнято".
        var payload = kvtNum == 1
            ? w1251.GetBytes($"Повідомлення про отримання звітності\r\nЗвіт: {xml}")
            : (await crypto.DfsSign(w1251.GetBytes($"<DECLAR><DECLARHEAD><TIN>43005393</TIN></DECLARHEAD><DECLARBODY><HTIN>{Edrpou}</HTIN><HNAME>Тест Банк</HNAME><HFILENAME>{xml}</HFILENAME><HZY>2024</HZY><HDATE>{DateTime.Now:ddMMyyyy}</HDATE><HTIME>{DateTime.Now:HH:mm}</HTIME><HRESULT>Квитанція {kvtNum - 1}: документ {(result == "0" ? "прийнято" : "не прийнято")}</HRESULT><HSENDER>ДПС України</HSENDER><TEXT>Без помилок</TEXT></DECLARBODY></DECLAR>"), _tax.Cert, _tax.Key, Pwd)).Data;
        // SUBJECT follows the same numbering as HRESULT; RESULT carries the result argument
        // unchanged.
        var header = new MailHeader
        {
            { MailHeader.HeaderKeys.FILENAME, xml }, { MailHeader.HeaderKeys.SUBJECT, kvtNum == 1 ? "Повідомлення" : $"Квитанція №{kvtNum - 1}" },
            { MailHeader.HeaderKeys.RCV_EDRPOU, Edrpou }, { MailHeader.HeaderKeys.KVTNUM, kvtNum.ToString() }, { MailHeader.HeaderKeys.RESULT, result }
        };
        // Encryption wraps the already signed payload, so the receiver must decrypt before the
        // signature can be checked.
        if (encryptFor != null)
            payload = crypto.DfsEncrypt(payload, _tax.Cert, _tax.Key, Pwd, [encryptFor]).Data;
        // Inbox is per sender e-mail, matching the sent/<e-mail> layout the send produces.
        var inbox = Path.Combine(_gateFolder, "inbox", await Service<IGovGateService>(scope).GetSenderEmail());
        Directory.CreateDirectory(inbox);
        // Name is msgId, a dash, then the report name with ".XML" replaced by ".RPL"; e.g. msgId 2
        // and "R.XML" give "2-R.RPL". Distinct msgIds keep successive receipts of one report
        // apart.
        await File.WriteAllBytesAsync(Path.Combine(inbox, $"{msgId}-{xml.Replace(".XML", ".RPL")}"), header.GetBlock().Concat(payload).ToArray());
    }

    async Task<ReportStatus> StatusAsync(long id)
    {
        using var scope = app.Factory.Services.CreateScope();
        return (await Service<IDocService>(scope).GetStatusAsync(id)).Value;
    }

    /// <summary>
    /// A null form posts an empty form body; a null client means the admin's app.Client.
    /// </summary>
    Task<HttpResponseMessage> Post(string url, Dictionary<string, string> form = null, HttpClient client = null) =>
        (client ?? app.Client).PostAsync(url, new FormUrlEncodedContent(form ?? new()));

    /// <summary>GET as the screens' scripts make it (the wizard admin's plain page requests go to /admin).</summary>
    Task<HttpResponseMessage> Get(string url, HttpClient client = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, url);
        // Marks the request as a script call, as the screens' scripts send it.
        request.Headers.Add("X-Requested-With", "XMLHttpRequest");
        return (client ?? app.Client).SendAsync(request);
    }

    /// <summary>An ordinary user given access to the organisation by the admin, signed in.</summary>
    async Task<HttpClient> UserAsync()
    {
        await SetUpAsync();
        // Unique address from eight hex characters of a GUID, so repeated calls create distinct
        // users.
        var email = "mail" + Guid.NewGuid().ToString("N")[..8] + "@crs.test";
        using var scope = app.Factory.Services.CreateScope();
        var users = Service<UserManager<AppUser>>(scope);
        Assert.True((await users.CreateAsync(new AppUser { UserName = email, Email = email, Name = "Бухгалтер" }, "Us3r!pass")).Succeeded);
        // Grants access to the shared organisation only, by the code set in SetUpAsync.
        await Service<IOrgStore>(scope).UpdateUserOrgsAsync((await users.FindByEmailAsync(email)).Id, new() { [_org.Code] = true });
        // New client with its own cookies, so the admin's session is untouched.
        var client = app.NewClient();
        await app.PostForm("/account/login", "/account/login", new() { ["Email"] = email, ["Password"] = "Us3r!pass" }, client);
        return client;
    }

    /// <summary>The job fetches the messages; the user's mailer lists them and begins processing the one of the report.</summary>
    async Task<(string file, Newtonsoft.Json.Linq.JObject begin)> FetchAndBeginAsync(string xml, HttpClient client)
    {
        using (var scope = app.Factory.Services.CreateScope())
            await new CrsWeb.Jobs.GovGateJob(Service<IGovGateService>(scope)).Execute(null);
        // The listed file is found as digits, a dash and the .RPL name, the same pattern
        // PlaceReceiptAsync wrote.
        var file = Regex.Match(await Text(Post("/mail/getlist", null, client)), @"\d+-" + xml.Replace(".XML", ".RPL")).Value;
        Assert.NotEmpty(file);
        return (file, Newtonsoft.Json.Linq.JObject.Parse(await Text(Post("/mail/beginprocmessage", new() { ["Edrpou"] = Edrpou, ["FileName"] = file }, client))));
    }

    async Task<string> Text(Task<HttpResponseMessage> response)
    {
        var r = await response;
        // The failure message carries the redirect target, status and body, which shows where a
        // login or licence redirect went.
        Assert.True(r.StatusCode == HttpStatusCode.OK, r.Headers.Location?.ToString() + r.StatusCode + await r.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, r.StatusCode);
        // HTML entities are decoded so Cyrillic text can be matched as plain strings.
        return WebUtility.HtmlDecode(await r.Content.ReadAsStringAsync());
    }

    /// <summary>The job fetches (as Quartz runs it; Doc/TestJob is for the Developer role), the mailer lists and processes one message.</summary>
    async Task<string> FetchAndProcessAsync(long id, string xml)
    {
        // The report's actions rebuild the admin's context; the organisation last chosen (cookie) becomes the current one.
        var select = new HttpRequestMessage(HttpMethod.Get, $"/doc/gettimestamp?reportId={id}");
        select.Headers.Add("X-Requested-With", "XMLHttpRequest");
        // Cookie value is the organisation code twice, joined by '&'.
        select.Headers.Add("Cookie", $"___ulo={Edrpou}&{Edrpou}");
        // The response is not checked; the call is made only for its effect on the admin's current
        // organisation.
        await app.Client.SendAsync(select);
        using (var scope = app.Factory.Services.CreateScope())
            await new CrsWeb.Jobs.GovGateJob(Service<IGovGateService>(scope)).Execute(null);
        var list = await Text(Post("/mail/getlist"));
        var file = Regex.Match(list, @"\d+-" + xml.Replace(".XML", ".RPL")).Value;
        Assert.NotEmpty(file);
        var begin = await Text(Post("/mail/beginprocmessage", new() { ["Edrpou"] = Edrpou, ["FileName"] = file }));
        // Both casings are tried because the JSON may be serialised with either "Data" or "data".
        var data = Newtonsoft.Json.Linq.JObject.Parse(begin)["Data"] ?? Newtonsoft.Json.Linq.JObject.Parse(begin)["data"];
        // The processing endpoint takes a JSON array, so the one message is wrapped in brackets.
        return await Text(Post("/mail/messagesprocessresult", new() { ["data"] = $"[{data}]" }));
    }

    /// <summary>The XML Doc/GetXml gives behind the licence check, signed as the signing agent does with a key of the test CA.</summary>
    async Task<byte[]> SignAsAgentAsync(long id)
    {
        using var scope = app.Factory.Services.CreateScope();
        var docs = Service<IDocService>(scope);
        var crypto = Service<ICrypto>(scope);
        // Report data is converted to the XML model and serialised, giving the bytes GetXml would
        // return.
        var xml = docs.SerializeCrsRep(docs.ProcessConvertReportDataModelToXml((await docs.GetReportDataAsync(id)).Value));
        // Unlike the self-signed keys, this certificate is issued by the test CA with a person's
        // name, a number, the organisation code and its name.
        var pfx = TestCaServer.Ca.Issue("Коваль Олена", "2345678901", Edrpou, "Тест Банк").Export(X509ContentType.Pkcs12, Pwd);
        var key = crypto.OpenSecretKey(pfx, ".pfx", Pwd).Keys.Single();
        return (await crypto.DfsSign(xml, key.Cert, key.Key, Pwd)).Data;
    }

    /// <summary>Doc/SaveSigned as the page posts it: the signed report as a file, the sender e-mail signed.</summary>
    async Task<HttpResponseMessage> SaveSignedAsync(long id, byte[] signed)
    {
        // The antiforgery token is scraped from the admin page; the pattern expects name, type and
        // value in that order.
        var page = await (await Get("/admin")).Content.ReadAsStringAsync();
        // Field names are those the page posts, "singedEmail" included; the signed report bytes
        // are sent again as base64 in that field.
        var form = new MultipartFormDataContent
        {
            { new StringContent(Regex.Match(page, @"name=""__RequestVerificationToken"" type=""hidden"" value=""([^""]+)""").Groups[1].Value), "__RequestVerificationToken" },
            { new ByteArrayContent(signed), "data", "report.p7s" },
            { new StringContent(id.ToString()), "reportId" }, { new StringContent(Edrpou), "edrpou" },
            { new StringContent("crs@crs.test"), "email" }, { new StringContent(Convert.ToBase64String(signed)), "singedEmail" }
        };
        var request = new HttpRequestMessage(HttpMethod.Post, "/doc/savesigned") { Content = form };
        request.Headers.Add("X-Requested-With", "XMLHttpRequest");
        return await app.Client.SendAsync(request);
    }

    [Fact]
    public async Task SignedReportShowsSignerAndTime()
    {
        var (id, xml) = await NewReportAsync();
        // Without a licence GetXml must not return the report XML.
        Assert.DoesNotContain("<CRS_OECD", await Text(Post("/doc/getxml", new() { ["reportId"] = id.ToString() })));

        // "code":0 in the JSON answer means the signed file was accepted.
        Assert.Contains("\"code\":0", await Text(SaveSignedAsync(id, await SignAsAgentAsync(id))));

        Assert.Equal(ReportStatus.Ready, await StatusAsync(id));
        var info = await Text(Get($"/doc/showsigninfo?reportId={id}"));
        Assert.Contains("Коваль Олена", info);
        Assert.Contains(xml, info);
        // Sign time is shown as dd.MM.yyyy HH:mm:ss.
        Assert.Matches(@"\d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d", info);
        // Removing the signature takes the report back from Ready to New.
        await app.PostForm("/admin", "/doc/removesigned", new() { ["reportId"] = id.ToString() });
        Assert.Equal(ReportStatus.New, await StatusAsync(id));
    }

    [Fact]
    public async Task SignatureOverOtherDataIsRefused()
    {
        var (id, _) = await NewReportAsync();
        var signed = await SignAsAgentAsync(id);
        // XOR with 1 flips the lowest bit of the byte right after the first '<' found in the
        // signed blob.
        signed[signed.AsSpan().IndexOf("<"u8) + 1] ^= 1; // the signed XML changed after signing

        // A non-OK status and an unchanged New status together show that nothing was stored.
        Assert.NotEqual(HttpStatusCode.OK, (await SaveSignedAsync(id, signed)).StatusCode);
        Assert.Equal(ReportStatus.New, await StatusAsync(id));
    }

    [Fact]
    public async Task ReportIsSentToGateway()
    {
        var (id, xml) = await NewReportAsync();
        Assert.Contains("Локальний шлюз", await Text(Post("/doc/gatestable")));
        Assert.Equal("crs@crs.test", await Text(Get("/doc/getsenderemail?orgCode=0")));
        // Without a licence, Send answers without reaching the gate: the page shows no gate text
        // and no file appears in sent.
        Assert.DoesNotContain("Шлюз", await Text(app.PostForm("/admin", "/doc/send", new() { ["reportId"] = id.ToString(), ["gateId"] = "1", ["data"] = "AAAA" })));
        Assert.False(File.Exists(Path.Combine(_gateFolder, "sent", "crs@crs.test", xml)));

        Assert.Equal(govgate.ProcessResult.GATE_OK, await SendBehindLicenceAsync(id, xml));

        Assert.Equal(ReportStatus.EnRoute, await StatusAsync(id));
        // The gate host stores each sent message as sent/<sender e-mail>/<XML name>.
        var sent = await File.ReadAllBytesAsync(Path.Combine(_gateFolder, "sent", "crs@crs.test", xml));
        // The stored message must begin with a parseable header block and carry a non-empty body
        // after it.
        Assert.True(new MailHeader().ParseBlock(sent, out var body) && body.Length > 0);
        var info = await Text(Get($"/doc/showsendinfo?reportId={id}"));
        Assert.Contains(xml, info);
        // The signer's name comes from the CN of the self-signed key made in SetUpAsync.
        Assert.Contains("Петренко Петро", info);
    }

    [Fact]
    public async Task ReceiptsMoveReportToAcceptedAndPrint()
    {
        var (id, xml) = await NewReportAsync();
        Assert.Equal(govgate.ProcessResult.GATE_OK, await SendBehindLicenceAsync(id, xml));

        // Notification, then first and second receipts, each with its own msgId; status steps
        // New→EnRoute→Waiting1→Waiting2→Accepted.
        await PlaceReceiptAsync(xml, 1, 1);
        Assert.Contains("Повідомлення", await FetchAndProcessAsync(id, xml));
        Assert.Equal(ReportStatus.Waiting1, await StatusAsync(id));
        Assert.Contains("Повідомлення про отримання звітності", await Text(Get($"/doc/shownotificationinfo?reportId={id}")));

        await PlaceReceiptAsync(xml, 2, 2);
        Assert.Contains("Квитанція 1: документ прийнято", await FetchAndProcessAsync(id, xml));
        Assert.Equal(ReportStatus.Waiting2, await StatusAsync(id));

        await PlaceReceiptAsync(xml, 3, 3);
        Assert.Contains("Квитанція 2: документ прийнято", await FetchAndProcessAsync(id, xml));
        Assert.Equal(ReportStatus.Accepted, await StatusAsync(id));
        Assert.Contains("Квитанція 2: документ прийнято", await Text(Get($"/doc/showsecondreceiptinfo?reportId={id}")));
        // A user of another organisation is not shown the receipt by its id.
        using (var con = new Npgsql.NpgsqlConnection(app.ConnectionString))
        {
            con.Open();
            // Row of type 3, the one stored from the KVTNUM 3 message, read straight from the
            // database.
            var receiptId = new Npgsql.NpgsqlCommand($"SELECT id FROM receipts WHERE report_id = {id} AND type = 3", con).ExecuteScalar();
            // Hand-built process request naming that receipt id, in the shape the mailer posts.
            var data = $"[{{\"ReceiptId\":{receiptId},\"MailHeader\":{{\"KVTNUM\":\"3\",\"FILENAME\":\"{xml}\"}}}}]";
            // Posted by a user of a freshly made organisation, who must not get the receipt text
            // back.
            Assert.DoesNotContain("Квитанція 2: документ прийнято", await Text(Post("/mail/messagesprocessresult", new() { ["data"] = data }, (await app.UserOfNewOrgAsync()).client)));
        }

        // Printing uses the report's data, so both the organisation name and the XML name appear.
        var print = await Text(Post("/doc/print", new() { ["charCode"] = "J1499202", ["reportId"] = id.ToString() }));
        Assert.Contains("Тест Банк", print);
        Assert.Contains(xml, print);
    }

    [Fact]
    public async Task UnknownReceiptFileIsRefused()
    {
        await SetUpAsync();
        var dir = ReceiptsDir;
        Directory.CreateDirectory(dir);
        // Written straight into the receipts folder, skipping the job and the gate.
        var name = "9-99000031234567CRS00101100000009951220249900.RPL";
        await File.WriteAllBytesAsync(Path.Combine(dir, name), Encoding.ASCII.GetBytes("not a receipt"));

        // The file has no header block, so beginning processing answers with a transport header
        // error.
        var answer = await Text(Post("/mail/beginprocmessage", new() { ["Edrpou"] = Edrpou, ["FileName"] = name }));

        Assert.Contains("транспортний заголовок", answer);
        // A refused file is deleted from the receipts folder.
        Assert.False(File.Exists(Path.Combine(dir, name)));
    }

    [Fact]
    public async Task EncryptedReceiptIsDecryptedByUserAndProcessed()
    {
        // UserAsync runs setup first, so the report below belongs to the organisation the user was
        // given.
        var user = await UserAsync();
        var (id, xml) = await NewReportAsync();
        Assert.Equal(govgate.ProcessResult.GATE_OK, await SendBehindLicenceAsync(id, xml));
        // First receipt (kvtNum 2), encrypted for the signer's certificate, so only the signer's
        // key can open it.
        await PlaceReceiptAsync(xml, 2, 11, encryptFor: _signer.Cert);

        var (file, begin) = await FetchAndBeginAsync(xml, user);
        // Begin answers with the Decrypt action and, until processing finishes, leaves the status
        // at EnRoute.
        Assert.Equal((int)IncommingMailMessageAction.Decrypt, (int)(begin["Action"] ?? begin["action"]));
        Assert.Equal(ReportStatus.EnRoute, await StatusAsync(id));
        var data = begin["Data"] ?? begin["data"];
        var encrypted = Convert.FromBase64String((string)(data["EncryptedDoc"] ?? data["encryptedDoc"]));
        byte[] signed;
        using (var scope = app.Factory.Services.CreateScope())
            signed = Service<ICrypto>(scope).DfsDecrypt(encrypted, _signer.Cert, _signer.Key, Pwd).Data;
        var form = new Dictionary<string, string> { ["Edrpou"] = Edrpou, ["FileName"] = file, ["SignedDoc"] = Convert.ToBase64String(signed) };
        // Header entries are posted as MailHeader[key] fields so they bind as a dictionary.
        foreach (var p in (Newtonsoft.Json.Linq.JObject)(data["MailHeader"] ?? data["mailHeader"]))
            form[$"MailHeader[{p.Key}]"] = (string)p.Value;
        // procmessage gets the decrypted signed receipt and moves the report to Waiting2.
        var processed = await Text(Post("/mail/procmessage", form, user));

        Assert.Equal(ReportStatus.Waiting2, await StatusAsync(id));
        Assert.Contains("Квитанція 1: документ прийнято", await Text(Post("/mail/messagesprocessresult", new() { ["data"] = $"[{processed}]" }, user)));
        Assert.Contains("Квитанція 1: документ прийнято", await Text(Get($"/doc/showfirstreceiptinfo?reportId={id}", user)));
        Assert.Contains(xml, await Text(Post("/doc/viewreceipt", new() { ["charCode"] = "J1499102", ["reportId"] = id.ToString() }, user)));
    }

    [Fact]
    public async Task RejectingReceiptMovesReportToUnaccepted()
    {
        var user = await UserAsync();
        var (id, xml) = await NewReportAsync();
        Assert.Equal(govgate.ProcessResult.GATE_OK, await SendBehindLicenceAsync(id, xml));
        // Result "1" makes both HRESULT and the RESULT header a rejection.
        await PlaceReceiptAsync(xml, 2, 12, "1");

        // Beginning processing is enough for the rejection to set Unaccepted.
        await FetchAndBeginAsync(xml, user);

        Assert.Equal(ReportStatus.Unaccepted, await StatusAsync(id));
    }

    [Fact]
    public async Task ReceiptIsDeletedWithReason()
    {
        var user = await UserAsync();
        var (id, xml) = await NewReportAsync();
        Assert.Equal(govgate.ProcessResult.GATE_OK, await SendBehindLicenceAsync(id, xml));
        // A notification (kvtNum 1) that is fetched but never processed, so the status stays
        // EnRoute.
        await PlaceReceiptAsync(xml, 1, 13);
        using (var scope = app.Factory.Services.CreateScope())
            await new CrsWeb.Jobs.GovGateJob(Service<IGovGateService>(scope)).Execute(null);
        // Notifications are listed at /mail/notifications.
        var file = Regex.Match(await Text(Post("/mail/notifications", null, user)), @"\d+-" + xml.Replace(".XML", ".RPL")).Value;
        Assert.NotEmpty(file);

        // Deletion needs a reason; "code":0 means it was accepted.
        Assert.Contains("\"code\":0", await Text(Post("/mail/deletereceipt", new() { ["fileName"] = file, ["reason"] = "Дубль" }, user)));

        // The file disappears from the receipts folder and from the mailer list, and the report
        // status is not touched.
        Assert.False(File.Exists(Path.Combine(ReceiptsDir, file)));
        Assert.DoesNotContain(file, await Text(Post("/mail/getlist", null, user)));
        Assert.Equal(ReportStatus.EnRoute, await StatusAsync(id));
    }
}
