/*
 * Drives the statement register as an ordinary user of a fresh organisation. It covers creating
 * and saving statements and attachments, checks, imports from files, copies, deletion and restore,
 * decisions, and a send through a GovGate host with the receipts that follow. Every test starts
 * with SignInAsync, which fills the client, organisation code and antiforgery token held in
 * instance fields; Post adds that token, so it works only after sign-in. Results are checked both
 * in the HTTP answers and by loading data through IStatementService. Where the licence check
 * blocks an action, the work is done through the services and the endpoint is posted only to
 * confirm the refusal text.
 */
extern alias gate;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using CrsWeb;
using CrsWeb.Models.Org;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Statement;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.SOAP;
using CryptoServices;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;

namespace WebTests;

/// <summary>Statements (J1308701) with attachments (J1360102) and decisions (J1408701), used by an ordinary user of an organisation.</summary>
[Collection("web")]
public class StatementTests(WebApp app)
{
    /// <summary>
    /// Instance fields: xUnit makes a new instance for each test, so every test has its own user
    /// and organisation.
    /// </summary>
    private HttpClient _client;
    private string _edrpou, _token;

    /// <summary>A new user with a new organisation, signed in; the statements register's antiforgery token.</summary>
    private async Task SignInAsync()
    {
        // Registers windows-1251, used for the decision file and the receipts.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        (_client, var org) = await app.UserOfNewOrgAsync();
        _edrpou = org.Edrpou;
        var index = await Text(_client.GetAsync("/statements"));
        Assert.Contains("Реєстр заяв", index);
        // The token from the register page is reused for every later POST; the pattern expects
        // name, type and value in that order.
        _token = Regex.Match(index, @"name=""__RequestVerificationToken"" type=""hidden"" value=""([^""]+)""").Groups[1].Value;
    }

    private Task<HttpResponseMessage> Post(string url, Dictionary<string, string> form)
    {
        // Writes the token into the caller's dictionary before sending.
        form["__RequestVerificationToken"] = _token;
        return _client.PostAsync(url, new FormUrlEncodedContent(form));
    }

    private static async Task<string> Text(Task<HttpResponseMessage> response)
    {
        var r = await response;
        var body = await r.Content.ReadAsStringAsync();
        // On failure, the message shows status, redirect target and body.
        Assert.True(r.StatusCode == HttpStatusCode.OK, $"{r.StatusCode} {r.Headers.Location} {body}");
        return WebUtility.HtmlDecode(body);
    }

    /// <summary>Creates a statement for a month as the _Create form does; its id comes from the redirect.</summary>
    private async Task<long> CreateStatementAsync()
    {
        // id=0 creates a statement for March of the previous year and redirects to it.
        var created = await _client.GetAsync($"/statement/statement?id=0&month=3&year={DateTime.Now.Year - 1}");
        Assert.Equal(HttpStatusCode.Redirect, created.StatusCode);
        // The new id is the last path segment of the Location header.
        return long.Parse(created.Headers.Location!.ToString().Split('/').Last());
    }

    private async Task<long> CreateAttachmentAsync(long statementId)
    {
        var json = Newtonsoft.Json.Linq.JObject.Parse(await Text(Post("/statement/createattachment", new() { ["statementId"] = statementId.ToString() })));
        Assert.Equal(0, (int)json["code"]!);
        // The answer carries the attachment's rendered markup and its Id.
        Assert.Contains("data-attachment-id", (string)json["data"]!["viewHtml"]!);
        return (long)json["data"]!["Id"]!;
    }

    /// <summary>
    /// Posts the statement form with the field names the page uses; indexed names such as
    /// TAB1[0].TAB1_A2 bind to table rows. The mail argument is the value the checks test.
    /// </summary>
    private async Task SaveStatementAsync(long id, string mail) =>
        Assert.Contains("\"code\":0", await Text(Post("/statement/savestatement", new()
        {
            ["Id"] = id.ToString(), ["TYPEZ_1"] = "true", ["EDRPOU"] = _edrpou, ["NAME"] = "Банк " + _edrpou, ["MAIL"] = mail,
            ["RUK"] = "Петренко Петро", ["RUKINN"] = "1234567890", ["N1"] = "true", ["N3"] = "true",
            ["LASTNAME"] = "Петренко", ["FIRSTNAME"] = "Петро", ["PHONENUM"] = "+380 44 1234567", ["EMAIL"] = "petro@crs.test", ["CRDATE"] = DateTime.Now.ToString("yyyy-MM-dd"),
            ["TAB1[0].TAB1_A2"] = "Фонд", ["TAB1[0].TAB1_A3"] = "12345678", ["TAB2[0].TAB2_A2"] = ""
        })));

    private async Task<long> CreateFilledAttachmentAsync(long statementId)
    {
        var attachmentId = await CreateAttachmentAsync(statementId);
        // Fills the attachment's fields, then attaches a file whose content is base64 of UTF-8
        // text starting with "%PDF".
        Assert.Contains("\"code\":0", await Text(Post("/statement/saveattachment", new()
        {
            ["Id"] = attachmentId.ToString(), ["N1"] = "1", ["FIRM_NAME"] = "Банк " + _edrpou, ["FIRM_EDRPOU"] = _edrpou, ["N2"] = "Статут", ["N3"] = "7", ["REP_DATE"] = "2025-03-01", ["N4"] = "2025-02-01",
            ["REP_DPANM"] = "ДПС України", ["FIRM_RUK"] = "Петренко Петро"
        })));
        Assert.Contains("\"code\":0", await Text(Post("/statement/updateattachmentfile", new()
        {
            ["attachmentId"] = attachmentId.ToString(), ["name"] = "statut.pdf", ["data"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("%PDF статут"))
        })));
        return attachmentId;
    }

    private async Task<DocStatementModel> LoadAsync(long id)
    {
        using var scope = app.Factory.Services.CreateScope();
        var stmts = scope.ServiceProvider.GetRequiredService<IStatementService>();
        var statement = (await stmts.GetStatementDataAsync(id)).Value;
        // Attachments are loaded separately and set on the statement, as the page model has them.
        statement.Attachments = (await stmts.GetAttachmentsAsync(id, true)).Value;
        return statement;
    }

    [Fact]
    public async Task CheckGivesEditWithProtocolErrorOnBrokenRuleAndReadyOtherwise()
    {
        await SignInAsync();
        var id = await CreateStatementAsync();
        // "bank@@crs.test" breaks the e-mail rule while everything else is filled.
        await SaveStatementAsync(id, "bank@@crs.test");
        await CreateFilledAttachmentAsync(id);
        // The check itself succeeds ("code":0) even when a rule fails; the failure shows up in the
        // protocol and the status.
        Assert.Contains("\"code\":0", await Text(Post("/statement/check", new() { ["statementId"] = id.ToString() })));
        Assert.Contains("Невірний формат електронної пошти.", await Text(_client.GetAsync($"/statement/statement/{id}")));
        // A broken rule leaves the statement in Edit, while a clean check gives Ready.
        Assert.Equal((int)ReportStatus.Edit, (await LoadAsync(id)).Status);

        await SaveStatementAsync(id, "bank@crs.test");
        Assert.Contains("\"code\":0", await Text(Post("/statement/check", new() { ["statementId"] = id.ToString() })));
        Assert.DoesNotContain("Невірний формат електронної пошти.", await Text(_client.GetAsync($"/statement/statement/{id}")));
        Assert.Equal((int)ReportStatus.Ready, (await LoadAsync(id)).Status);
    }

    [Fact]
    public async Task CheckProtocolShowsItsMarkupAsHtml()
    {
        await SignInAsync();
        var id = await CreateStatementAsync();
        // The attachment is created but never filled, so the check protocol has entries for it.
        await CreateAttachmentAsync(id);
        Assert.Contains("\"code\":0", await Text(Post("/statement/check", new() { ["statementId"] = id.ToString() })));
        // The raw, undecoded page is read, so the span must appear as markup rather than as
        // encoded text.
        var page = await (await _client.GetAsync($"/statement/statement/{id}")).Content.ReadAsStringAsync();
        Assert.Contains("<span class=\"fw-semibold\">Документ № 1:</span>", page);
    }

    /// <summary>
    /// Multipart form with the token, and each file added under the one field name "File".
    /// </summary>
    private MultipartFormDataContent Files(params (string Name, byte[] Data)[] files)
    {
        var form = new MultipartFormDataContent { { new StringContent(_token), "__RequestVerificationToken" } };
        foreach (var (name, data) in files)
            form.Add(new ByteArrayContent(data), "File", name);
        return form;
    }

    [Fact]
    public async Task StatementAndAttachmentsAreImportedFromFilesAndStatementDeletedPermanently()
    {
        await SignInAsync();
        var id = await CreateStatementAsync();
        await SaveStatementAsync(id, "bank@crs.test");
        await CreateFilledAttachmentAsync(id);
        var statement = await LoadAsync(id);
        byte[] stmtXml, attXml;
        using (var scope = app.Factory.Services.CreateScope())
        {
            var stmts = scope.ServiceProvider.GetRequiredService<IStatementService>();
            // The statement and its first attachment are serialised by the service, giving the
            // same files an export would produce.
            stmtXml = stmts.SerializeStatement(stmts.ProcessConvertStatementDataModelToXml(statement));
            attXml = stmts.SerializeAttachment(stmts.ProcessConvertAttachmentDataModelToXml(statement.Attachments[0], statement));
        }

        // The statement file with its linked attachment file, as _ImportFileForm sends them.
        using var form = Files((statement.FileName, stmtXml), (statement.Attachments[0].FileName, attXml));
        // Flags are indexed in the order files were added: index 0 is the statement, index 1 the
        // attachment.
        foreach (var (isStatement, i) in new[] { ("true", 0), ("false", 1) })
        {
            form.Add(new StringContent(isStatement), $"IsStatement[{i}]");
            form.Add(new StringContent("false"), $"IsDecision[{i}]");
        }
        var imported = await Text(_client.PostAsync("/statements/importfiles", form));
        Assert.Contains("J1360102", imported);
        // The imported statement's id is taken from the link in the answer; it must differ from
        // the source.
        var importedId = long.Parse(Regex.Match(imported, @"/statement/statement/(\d+)").Groups[1].Value);
        Assert.NotEqual(id, importedId);
        var copy = await LoadAsync(importedId);
        // R023G3S carries the MAIL value saved earlier.
        Assert.Equal("bank@crs.test", copy.R023G3S);
        Assert.Single(copy.Attachments);

        // An attachment file alone: into a chosen statement, then as a new statement.
        Assert.Matches($"(?i)\"id\":{importedId}\\b", await Text(Post("/statements/importattachmentstatements", new() { ["year"] = (DateTime.Now.Year - 1).ToString(), ["month"] = "3" })));
        // importedId adds the attachment to that statement; 0 puts it into a new statement
        // instead.
        foreach (var target in new[] { importedId, 0 })
        {
            using var attForm = Files((statement.Attachments[0].FileName, attXml));
            attForm.Add(new StringContent(target.ToString()), "StatementId");
            Assert.Contains("документ успішно завантажено", await Text(_client.PostAsync("/statements/importattachmentfile", attForm)));
        }
        // The import added one attachment, and the target-0 round did not change this statement.
        Assert.Equal(2, (await LoadAsync(importedId)).Attachments.Count);

        Assert.Contains("\"code\":0", await Text(Post("/statement/check", new() { ["statementId"] = importedId.ToString() })));
        // Permanent deletion is refused until the statement is deleted; the answer points to the
        // "Видалені" section, with its quote escaped in the JSON.
        Assert.Contains("розділі \\\"Видалені", await Text(Post("/statement/deletestatementpermanently", new() { ["id"] = importedId.ToString() })));
        Assert.Contains("\"code\":0", await Text(Post("/statement/deletestatement", new() { ["id"] = importedId.ToString() })));
        // Group 5 lists the soft-deleted statement, as the assertions below show.
        Func<Task<string>> deleted = () => Text(Post("/statements/data", new() { ["Group"] = "5", ["TypeList"] = "", ["StatusList"] = "" }));
        // Trailing comma so that e.g. 12 does not match 123.
        Assert.Contains($"\"StatementId\":{importedId},", await deleted());
        Assert.Contains("\"code\":0", await Text(Post("/statement/deletestatementpermanently", new() { ["id"] = importedId.ToString() })));
        Assert.DoesNotContain($"\"StatementId\":{importedId},", await deleted());
    }

    [Fact]
    public async Task StatementWithAttachmentIsEditedCheckedCopiedAndDeleted()
    {
        await SignInAsync();
        var id = await CreateStatementAsync();
        await SaveStatementAsync(id, "bank@crs.test");
        var attachmentId = await CreateFilledAttachmentAsync(id);
        Assert.Contains("statut.pdf", await Text(Post("/statement/getattachmentsfile", new() { ["attachmentId"] = attachmentId.ToString() })));

        Assert.Contains("\"code\":0", await Text(Post("/statement/check", new() { ["statementId"] = id.ToString() })));
        var page = await Text(_client.GetAsync($"/statement/statement/{id}"));
        Assert.Contains("Статут", page);
        Assert.Contains("Банк " + _edrpou, page);

        // The copy is deleted again at once by its data.Id.
        var copy = Newtonsoft.Json.Linq.JObject.Parse(await Text(Post("/statement/copyattachment", new() { ["id"] = attachmentId.ToString() })));
        Assert.Contains("\"code\":0", await Text(Post("/statement/deleteattachment", new() { ["id"] = (string)copy["data"]!["Id"]! })));
        // Copying the statement to April of the previous year returns the new id in data.
        var copyId = Newtonsoft.Json.Linq.JObject.Parse(await Text(Post("/statement/copystatement", new() { ["id"] = id.ToString(), ["month"] = "4", ["year"] = (DateTime.Now.Year - 1).ToString() })))["data"]!;
        Assert.Contains("\"code\":0", await Text(Post("/statement/deletestatement", new() { ["id"] = id.ToString() })));
        // Group 0 lists the copy but no longer the deleted original.
        var list = await Text(Post("/statements/data", new() { ["Group"] = "0", ["TypeList"] = "", ["StatusList"] = "" }));
        Assert.Contains($"\"StatementId\":{copyId}", list);
        Assert.DoesNotContain($"\"StatementId\":{id},", list);
        Assert.Contains("\"code\":0", await Text(Post("/statement/restorestatement", new() { ["id"] = id.ToString() })));
        // Restore succeeds, while export is still refused by the licence check.
        Assert.Contains("Дія доступна лише за наявності активної ліцензії", await Text(Post("/statement/export", new() { ["statementId"] = id.ToString() })));
    }

    [Fact]
    public async Task DecisionIsImportedFromFileAndOpened()
    {
        await SignInAsync();
        // The decision's XML is built in windows-1251, with the user's organisation code in TIN
        // and "77" in R02G1S to be found on its page.
        var xml = $"<?xml version=\"1.0\" encoding=\"windows-1251\"?><DECLAR><DECLARHEAD><TIN>{_edrpou}</TIN><C_DOC>J14</C_DOC><C_DOC_SUB>087</C_DOC_SUB><C_DOC_VER>1</C_DOC_VER>" +
            "<C_DOC_TYPE>0</C_DOC_TYPE><C_DOC_CNT>1</C_DOC_CNT><C_REG>99</C_REG><C_RAJ>0</C_RAJ><PERIOD_MONTH>3</PERIOD_MONTH><PERIOD_TYPE>1</PERIOD_TYPE>" +
            $"<PERIOD_YEAR>{DateTime.Now.Year - 1}</PERIOD_YEAR><C_STI_ORIG>9900</C_STI_ORIG><C_DOC_STAN>1</C_DOC_STAN><LINKED_DOCS xsi:nil=\"true\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />" +
            $"<D_FILL>1503{DateTime.Now.Year - 1}</D_FILL></DECLARHEAD><DECLARBODY><HSTI>ДПС України</HSTI><HNUM>42</HNUM><H1>1</H1><R01G1S>Банк {_edrpou}</R01G1S><R02G1S>77</R02G1S></DECLARBODY></DECLAR>";
        // IsStatement false and IsDecision true route the file to decision import.
        using var form = new MultipartFormDataContent
        {
            { new StringContent(_token), "__RequestVerificationToken" }, { new StringContent("false"), "IsStatement" }, { new StringContent("true"), "IsDecision" },
            { new ByteArrayContent(Encoding.GetEncoding(1251).GetBytes(xml)), "File", $"9900{_edrpou}J1408701100000000110320259900.XML" }
        };
        var imported = await Text(_client.PostAsync("/statements/importfiles", form));
        var link = Regex.Match(imported, @"/statement/decision/(\d+)").Value;
        // On failure, the whole answer is shown.
        Assert.True(link != "", imported);

        var page = await Text(_client.GetAsync(link));
        Assert.Contains("J1408701", page);
        Assert.Contains("77", page);
        // The decision id is the last path segment of the link.
        Assert.Contains(LicenceOnly, await Text(Post("/statement/exportdecision", new() { ["decisionId"] = link.Split('/').Last() })));
    }

    private const string LicenceOnly = "Дія доступна лише за наявності активної ліцензії", Pwd = "secret";

    /// <summary>
    /// Same certificate recipe as MakeKey in the receipts tests, but the opened key is returned
    /// directly.
    /// </summary>
    private static CryptoSecretKey Key(ICrypto crypto, string subject)
    {
        using var rsa = RSA.Create(2048);
        var req = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
        using var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return crypto.OpenSecretKey(cert.Export(X509ContentType.Pkcs12, Pwd), ".pfx", Pwd).Keys.Single();
    }

    [Fact]
    public async Task StatementIsSignedSentAndItsReceiptProcessed()
    {
        await SignInAsync();
        var id = await CreateStatementAsync();
        await CreateAttachmentAsync(id);
        Assert.Contains("\"code\":0", await Text(Post("/statement/check", new() { ["statementId"] = id.ToString() })));
        // Each licence-guarded statement action answers with the same refusal text.
        foreach (var url in new[] { "/statement/getxml", "/statement/finishsend", "/statement/checklicence" })
            Assert.Contains(LicenceOnly, await Text(Post(url, new() { ["statementId"] = id.ToString() })));
        // Send binds a data object, so its fields carry the "data." prefix.
        Assert.Contains(LicenceOnly, await Text(Post("/statement/send", new() { ["data.StatementId"] = id.ToString(), ["data.GateId"] = "1", ["data.Data"] = "AAAA" })));

        // Behind the licence check: the XML GetXml gives, signed by the browser's agent and kept as SaveSigned keeps it,
        // encrypted for the gate and sent as Send does, then FinishSend's status.
        var folder = Path.Combine(Path.GetTempPath(), "crs_gate12_" + Guid.NewGuid().ToString("N")[..8]);
        // This test's own gate host in its own temp folder, disposed at the end of the test.
        await using var gateApp = gate::GovGate.Program.Create(["--urls", "http://127.0.0.1:0", "--Folder", folder]);
        await gateApp.StartAsync();
        using var scope = app.Factory.Services.CreateScope();
        var sp = scope.ServiceProvider;
        var (crypto, stmts, gates) = (sp.GetRequiredService<ICrypto>(), sp.GetRequiredService<IStatementService>(), sp.GetRequiredService<IGovGateService>());
        var (signer, gateKey, tax) = (Key(crypto, "CN=Петренко Петро"), Key(crypto, "CN=Шлюз ДПС"), Key(crypto, "CN=ДПС України"));
        // Random id from 100 to 99,999 for the new gates row.
        var gateId = Random.Shared.Next(100, 100000);
        WebApp.Execute(app.ConnectionString, $"INSERT INTO gates (id, name, email, gate, disabled, certserial) VALUES ({gateId}, 'Шлюз {gateId}', 'gate@localhost', '{gateApp.Urls.First()}/gate', 1, '43005393')");
        var statement = (await stmts.GetStatementDataAsync(id)).Value;
        statement.Attachments = (await stmts.GetAttachmentsAsync(id, true)).Value;
        // The statement comes first with id 0, then each attachment with its own id; 0 tells the
        // services that the statement itself is meant. Select is lazy, so the XML is serialised
        // while the loop runs.
        var files = statement.Attachments.Select(a => (a.Id, a.FileName, stmts.SerializeAttachment(stmts.ProcessConvertAttachmentDataModelToXml(a, statement))))
            .Prepend((0L, statement.FileName, stmts.SerializeStatement(stmts.ProcessConvertStatementDataModelToXml(statement))));
        var email = await gates.GetSenderEmail();
        // The signed sender e-mail is saved through IDocService, the same store reports use.
        await sp.GetRequiredService<IDocService>().SaveSignedEmailAsync(_edrpou, email, (await crypto.DfsSign(Encoding.ASCII.GetBytes(email), signer.Cert, signer.Key, Pwd)).Data);
        // The statement is tied to the new gate row before anything is sent.
        Assert.True((await stmts.SetGateIdAsync(gateId, id)).IsSuccess);
        var client = new GateSoapClient(GateSoapClient.EndpointConfiguration.GateSoap12, await gates.GetGateUrlAsync(gateId));
        // For each file: sign, store the signature, encrypt for the gate key, send with a header
        // block, then stamp the send date.
        foreach (var (attachmentId, name, xml) in files)
        {
            var signed = (await crypto.DfsSign(xml, signer.Cert, signer.Key, Pwd)).Data;
            Assert.True((await stmts.SaveSignedAsync(signed, id, attachmentId)).IsSuccess);
            var header = new MailHeader { { MailHeader.HeaderKeys.FILENAME, name }, { MailHeader.HeaderKeys.EDRPOU, _edrpou }, { MailHeader.HeaderKeys.SND_EMAIL, email } };
            var encrypted = crypto.CadesEncrypt(signed, signer.Cert, signer.Key, Pwd, [gateKey.Cert]).Data;
            Assert.Equal(govgate.ProcessResult.GATE_OK, (await client.SendAsync(name, email, header.GetBlock().Concat(encrypted).ToArray())).Body.SendResult);
            Assert.True((await stmts.SetSendDateAsync(id, attachmentId)).IsSuccess);
            // Attachments move to EnRoute one by one; the statement's own status is set after the
            // loop.
            if (attachmentId != 0) await stmts.UpdateAttachmentStatusAsync(attachmentId, ReportStatus.EnRoute);
        }
        await stmts.SetStatementSignDateAsync(id, DateTime.Now);
        await stmts.UpdateStatementStatusAsync(id, ReportStatus.EnRoute);
        Assert.Contains("Петренко Петро", await Text(Post("/statement/showstatementsigninfo", new() { ["statementId"] = id.ToString() })));
        Assert.Contains(statement.FileName, await Text(Post("/statement/showstatementsendinfo", new() { ["statementId"] = id.ToString() })));

        // The tax office's notification and first receipts wait in the gate; the job fetches them and the user processes them in the mailer.
        var w1251 = Encoding.GetEncoding(1251);
        var inbox = Path.Combine(folder, "inbox", email);
        Directory.CreateDirectory(inbox);
        // Writes one receipt into the inbox, named with kvtnum as its prefix, then runs the job,
        // finds the file in the list and processes it. Statement and attachment receipts with the
        // same kvtnum are told apart by their names.
        async Task Receive(string fileName, int kvtnum, byte[] body)
        {
            var header = new MailHeader
            {
                { MailHeader.HeaderKeys.FILENAME, fileName }, { MailHeader.HeaderKeys.SUBJECT, "Квитанція" },
                { MailHeader.HeaderKeys.RCV_EDRPOU, _edrpou }, { MailHeader.HeaderKeys.KVTNUM, kvtnum.ToString() }, { MailHeader.HeaderKeys.RESULT, "0" }
            };
            var rpl = fileName.Replace(".XML", ".RPL");
            await File.WriteAllBytesAsync(Path.Combine(inbox, $"{kvtnum}-{rpl}"), header.GetBlock().Concat(body).ToArray());
            await new CrsWeb.Jobs.GovGateJob(gates).Execute(null);
            var file = Regex.Match(await Text(Post("/mail/getlist", new())), @"\d+-" + rpl).Value;
            var begin = Newtonsoft.Json.Linq.JObject.Parse(await Text(Post("/mail/beginprocmessage", new() { ["Edrpou"] = _edrpou, ["FileName"] = file })));
            Assert.Contains(fileName, await Text(Post("/mail/messagesprocessresult", new() { ["data"] = $"[{begin["Data"] ?? begin["data"]}]" })));
        }
        // Receipt body: a DECLAR naming the file and result text, signed with the tax key.
        Task<CryptoSignResult> Receipt(string fileName, string text) => crypto.DfsSign(w1251.GetBytes($"<DECLAR><DECLARHEAD><TIN>43005393</TIN></DECLARHEAD><DECLARBODY><HTIN>{_edrpou}</HTIN><HNAME>Банк</HNAME><HFILENAME>{fileName}</HFILENAME><HDATE>{DateTime.Now:ddMMyyyy}</HDATE><HTIME>{DateTime.Now:HH:mm}</HTIME><HRESULT>{text}</HRESULT><HSENDER>ДПС України</HSENDER><TEXT>Без помилок</TEXT></DECLARBODY></DECLAR>"), tax.Cert, tax.Key, Pwd);
        // The statement gets only its first receipt (kvtnum 2), with no notification before it.
        await Receive(statement.FileName, 2, (await Receipt(statement.FileName, "Квитанція 1: заяву прийнято")).Data);
        var attachment = statement.Attachments[0];
        // The attachment gets a notification, then its first receipt.
        await Receive(attachment.FileName, 1, w1251.GetBytes("Повідомлення про отримання звітності\nЗвіт: " + attachment.FileName));
        await Receive(attachment.FileName, 2, (await Receipt(attachment.FileName, "Квитанція 1: додаток прийнято")).Data);
        Assert.Contains(attachment.FileName, await Text(Post("/statement/showattachmentnotificationinfo", new() { ["attachmentId"] = attachment.Id.ToString() })));
        Assert.Contains("Квитанція 1: додаток прийнято", await Text(Post("/statement/showattachmentfirstreceiptinfo", new() { ["attachmentId"] = attachment.Id.ToString() })));
        Assert.Contains(attachment.FileName, await Text(Post("/statement/viewattachmentreceipt", new() { ["charCode"] = "J1499102", ["attachmentId"] = attachment.Id.ToString(), ["statementId"] = id.ToString() })));

        // After first receipts, both the statement and its attachment stand at Waiting2.
        Assert.Equal((int)ReportStatus.Waiting2, (await stmts.GetStatementDataAsync(id)).Value.Status);
        Assert.Equal((int)ReportStatus.Waiting2, (await LoadAsync(id)).Attachments[0].Status);
        Assert.Contains("Квитанція 1: заяву прийнято", await Text(Post("/statement/showstatementfirstreceiptinfo", new() { ["statementId"] = id.ToString() })));
        Assert.Contains(statement.FileName, await Text(Post("/statement/printstatementreceipt", new() { ["charCode"] = "J1499102", ["statementId"] = id.ToString() })));

        // The attachment's second receipt is its own, not the statement's.
        await Receive(attachment.FileName, 3, (await Receipt(attachment.FileName, "Квитанція 2: додаток прийнято")).Data);
        // The second receipt is read through the attachment id; the statement id is passed along
        // with it.
        Assert.Contains("Квитанція 2: додаток прийнято", await Text(Post("/statement/showattachmentsecondreceiptinfo", new() { ["statementId"] = id.ToString(), ["attachmentId"] = attachment.Id.ToString() })));
    }
}
