/*
 * Drives sign-in, sign-out, password, e-mail and personal-data changes, key sign-in and cloud
 * sign-up through HTTP requests to the started web application, sharing the WebApp fixture of the
 * "web" collection. Most tests create a user with a random e-mail through UserManager and sign it
 * in on a client of its own, which later requests reuse to stay signed in. The tests then post
 * forms and check the redirect Location or the decoded page text. Key sign-in signs the page's
 * login data as a CMS message with a certificate issued by the test CA. The cloud test runs a
 * reconfigured copy of the factory and drops the organisation database it makes in a finally
 * block.
 */
using System.Net;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using CrsWeb;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace WebTests;

/// <summary>Sign-in, sign-out and the Manage pages over HTTP; changes are made on users of their own, not on the admin.</summary>
[Collection("web")]
public class AccountTests(WebApp app)
{
    /// <summary>
    /// Shared password for every user these tests create. It has to pass the application's password
    /// rules, or CreateUser's assertion fails.
    /// </summary>
    private const string Password = "Us3r!pass";

    /// <summary>
    /// Each call takes a new client, so an earlier sign-in leaves nothing behind. The answer is the
    /// login post's response: on success its Location is the root, and on refusal it is a 200 page
    /// holding the form.
    /// </summary>
    private async Task<(HttpClient client, HttpResponseMessage answer)> SignIn(string login, string password)
    {
        var client = app.NewClient();
        return (client, await app.PostForm("/account/login", "/account/login", new() { ["Email"] = login, ["Password"] = password }, client));
    }

    private async Task CreateUser(string userName, string email)
    {
        // UserManager is taken from a fresh scope rather than from the root provider, and the
        // scope is disposed with the method.
        using var scope = app.Factory.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>();
        // Creating the user through UserManager stores the password hashed as the application
        // does, so the user can then sign in over HTTP with Password.
        Assert.True((await users.CreateAsync(new AppUser { UserName = userName, Email = email, Name = "Користувач" }, Password)).Succeeded);
    }

    private async Task<HttpClient> NewUserSignedIn(string email)
    {
        await CreateUser(email, email);
        var (client, answer) = await SignIn(email, Password);
        // A redirect to the root is how a successful sign-in shows, so any other Location fails
        // the test here.
        Assert.Equal("/", answer.Headers.Location?.ToString());
        return client;
    }

    /// <summary>
    /// Ten hex characters of a new GUID keep each e-mail unique across tests and runs that share
    /// one database.
    /// </summary>
    private static string NewEmail() => "u" + Guid.NewGuid().ToString("N")[..10] + "@crs.test";

    /// <summary>
    /// Decodes HTML entities so that Cyrillic text and quotes can be matched in the assertions
    /// exactly as written.
    /// </summary>
    private static async Task<string> Text(HttpResponseMessage answer) => WebUtility.HtmlDecode(await answer.Content.ReadAsStringAsync());

    [Fact]
    public async Task AdminMadeByWizardSignsIn()
    {
        var (client, answer) = await SignIn(WebApp.AdminEmail, WebApp.AdminPassword);
        Assert.Equal("/", answer.Headers.Location?.ToString());
        // A signed-in client gets 200 from the Manage page rather than a redirect.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/manage/personaldata")).StatusCode);
    }

    [Fact]
    public async Task WrongPasswordIsRefused()
    {
        var (client, answer) = await SignIn(WebApp.AdminEmail, WebApp.AdminPassword + "x");
        // A refused sign-in answers 200 with the form and its error message, not a redirect.
        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
        Assert.Contains("Невірний логін або пароль", await Text(answer));
        // The client is still anonymous, so the protected page redirects to the login URL, given
        // in absolute form.
        Assert.StartsWith("https://localhost/account/login", (await client.GetAsync("/manage/personaldata")).Headers.Location?.ToString());
    }

    [Fact]
    public async Task SignOutEndsTheSignIn()
    {
        var (client, _) = await SignIn(WebApp.AdminEmail, WebApp.AdminPassword);
        // Logout redirects to the login page. Afterwards the Manage page redirects again, which
        // shows the client is signed out.
        Assert.Equal("/account/login", (await client.GetAsync("/account/logout")).Headers.Location?.ToString());
        Assert.StartsWith("https://localhost/account/login", (await client.GetAsync("/manage/personaldata")).Headers.Location?.ToString());
    }

    [Fact]
    public async Task ChangedPasswordSignsIn()
    {
        var email = NewEmail();
        var client = await NewUserSignedIn(email);
        var answer = await app.PostForm("/manage/changepassword", "/manage/changepassword",
            new() { ["CurrentPassword"] = Password, ["Password"] = "N3w!passw", ["ConfirmPassword"] = "N3w!passw" }, client);
        Assert.Equal("/manage/changepasswordsuccessfully", answer.Headers.Location?.ToString());
        // The old password is now refused (a 200 page with the form), while the new one signs in
        // with a redirect to the root.
        Assert.Equal(HttpStatusCode.OK, (await SignIn(email, Password)).answer.StatusCode);
        Assert.Equal("/", (await SignIn(email, "N3w!passw")).answer.Headers.Location?.ToString());

        // Hashes are salted: another user with the same password has another hash. One kept unsalted (SHA-1) signs in and is replaced.
        async Task<string> Hash(string e) { using var scope = app.Factory.Services.CreateScope(); return (await scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>().FindByEmailAsync(e)).PasswordHash; }
        var (first, second) = (NewEmail(), NewEmail());
        await CreateUser(first, first);
        await CreateUser(second, second);
        Assert.NotEqual(await Hash(first), await Hash(second));
        // Builds a password hash in the unsalted form: Base64 of SHA-1 over the UTF-16LE bytes
        // (Encoding.Unicode) of Password.
        var unsalted = Convert.ToBase64String(System.Security.Cryptography.SHA1.HashData(Encoding.Unicode.GetBytes(Password)));
        // Writes the hash straight into the table, because UserManager would store a salted hash
        // instead.
        WebApp.Execute(app.ConnectionString, $"UPDATE appusers SET passwordhash = '{unsalted}' WHERE email = '{first}'");
        Assert.Equal("/", (await SignIn(first, Password)).answer.Headers.Location?.ToString());
        Assert.NotEqual(unsalted, await Hash(first));
    }

    [Fact]
    public async Task ChangedEmailIsConfirmedByMailedLink()
    {
        var (email, newEmail) = (NewEmail(), NewEmail());
        var client = await NewUserSignedIn(email);
        var answer = await app.PostForm("/manage/changeemail", "/manage/changeemail", new() { ["NewEmail"] = newEmail, ["OldEmail"] = email }, client);
        Assert.Equal("/manage/changeemailsuccessfully", answer.Headers.Location?.ToString());

        // Takes the first href in the last mail sent to the new address; the confirmation link
        // must be the first link in that mail.
        var link = Regex.Match(app.LastMail(newEmail), @"href=""([^""]+)""").Groups[1].Value;
        // Opens the link with a fresh, signed-out client, so the link alone is enough to confirm
        // the change.
        Assert.Contains("підтверджено", await Text(await app.NewClient().GetAsync(link)));
        // After the change, signing in with the new address works with the unchanged password.
        Assert.Equal("/", (await SignIn(newEmail, Password)).answer.Headers.Location?.ToString());
    }

    [Fact]
    public async Task PersonalDataIsSaved()
    {
        var client = await NewUserSignedIn(NewEmail());
        var answer = await app.PostForm("/manage/personaldata", "/manage/personaldata", new() { ["Name"] = "Петро Іваненко", ["Job"] = "Бухгалтер" }, client);
        Assert.Equal("/manage/personaldatachangedsuccessfully", answer.Headers.Location?.ToString());
        // After the success redirect, the form's inputs show the saved values.
        var page = await Text(await client.GetAsync("/manage/personaldata"));
        Assert.Contains("value=\"Петро Іваненко\"", page);
        Assert.Contains("value=\"Бухгалтер\"", page);
    }

    /// <summary>Signs the key sign-in page's login data with the key, as the browser's crypto worker would, and posts it.</summary>
    private static async Task<string> KeyLogin(HttpClient client, X509Certificate2 cert)
    {
        // The page is decoded first, so the login data and the token are read as plain text.
        var page = await Text(await client.GetAsync("/account/keylogin"));
        // Signs the exact text of the keyLoginData block, UTF-8 encoded, as an attached CMS
        // message, so the content travels together with the signature.
        var cms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(Regex.Match(page, @"<pre id=""keyLoginData"">([^<]+)</pre>").Groups[1].Value)));
        // CmsSigner uses the certificate's private key and puts the signer's certificate into the
        // message.
        cms.ComputeSignature(new CmsSigner(cert));
        var request = new HttpRequestMessage(HttpMethod.Post, "/account/keylogin")
        {
            Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["signed"] = Convert.ToBase64String(cms.Encode()) })
        };
        // The antiforgery token the page embeds for its script is sent as the
        // RequestVerificationToken header, the way the page's AJAX post sends it.
        request.Headers.Add("RequestVerificationToken", Regex.Match(page, @"'RequestVerificationToken': '([^']+)'").Groups[1].Value);
        // Returns the raw JSON text so callers can look for a result code or a redirect URL in it.
        return await (await client.SendAsync(request)).Content.ReadAsStringAsync();
    }

    [Fact]
    public async Task RegisteredKeyHolderSignsInWithSignedLoginData()
    {
        // The certificate holds a name, a ten-digit number and an eight-digit number, in the same
        // order as SignUp's name, drfo and edrpou.
        var cert = TestCaServer.Ca.Issue("Власник Ключа", "2345678901", "34567890");
        // The user name is key_ followed by the eight-digit code and then the ten-digit one from
        // the certificate. It marks the account that the key sign-in must find.
        await CreateUser("key_34567890_2345678901", NewEmail());
        var client = app.NewClient();
        // Code 0 means the signature was accepted and the client is signed in, which the next
        // request confirms.
        Assert.Contains("\"code\":0", await KeyLogin(client, cert));
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/manage/personaldata")).StatusCode);
    }

    [Fact]
    public async Task CloudKeyHoldersSignUpAndTheAdminGetsTheAccessRequest()
    {
        // A random eight-digit EDRPOU keeps this organisation and its org_ database apart from
        // other runs.
        var edrpou = Random.Shared.Next(10_000_000, 99_999_999).ToString();
        // WithWebHostBuilder starts a separate server with cloud mode and an AES key added over
        // the existing configuration. The using disposes it at the end.
        using var cloud = app.Factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration(c => c.AddInMemoryCollection(
            new Dictionary<string, string> { ["App:IsCloud"] = "true", ["App:AESEncryptionKey"] = "web-tests-key" })));
        async Task<HttpClient> SignUp(string name, string drfo, string email)
        {
            var client = cloud.CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("https://localhost"), AllowAutoRedirect = false });
            // An unknown key holder gets a registration URL rather than a sign-in. The fifth Issue
            // argument gives the certificate an organisation name.
            Assert.Contains("/account/register", await KeyLogin(client, TestCaServer.Ca.Issue(name, drfo, edrpou, "ТОВ Хмарна " + edrpou)));
            // the browser's equalto rule compares the hidden Accepted with the ticked box's "true"
            Assert.Contains("value=\"true\"", Regex.Match(await Text(await client.GetAsync("/account/register")), @"<input[^>]*name=""Accepted""[^>]*>").Value);
            var signUp = await app.PostForm("/account/register", "/account/register", new()
            {
                ["Name"] = name, ["Email"] = email, ["Phone"] = "+38 (067) 123 - 45 - 67", ["Password"] = Password,
                ["ConfirmPassword"] = Password, ["Accepted"] = "true", ["AcceptPrivatePolicy"] = "true"
            }, client);
            // The registration redirect leads to a page that itself redirects to the root, so the
            // new account is signed in.
            Assert.Equal("/", (await client.GetAsync(signUp.Headers.Location)).Headers.Location?.ToString());
            return client;
        }
        try
        {
            var adminEmail = NewEmail();
            var admin = await SignUp("Перший Власник", "1111111111", adminEmail);
            // Following the link in the last mail to the first owner confirms that account. After
            // that, the start page shows the report button.
            await admin.GetAsync(Regex.Match(app.LastMail(adminEmail), @"href=""([^""]+)""").Groups[1].Value);
            Assert.Contains("Створити звіт", await Text(await admin.GetAsync("/")));

            // The second owner signs up under the same EDRPOU, which makes an access request that
            // the first owner is mailed about.
            await SignUp("Другий Власник", "2222222222", NewEmail());
            // the mails are kept unordered (netDumbster), so the request is looked for among all the admin's mails
            Assert.Contains(app.Smtp.ReceivedEmail, m => m.ToAddresses.Any(a => a.Address == adminEmail) &&
                WebUtility.HtmlDecode(m.MessageParts[0].BodyData).Contains("Користувач <b>Другий Власник</b> (РНОКПП 2222222222"));
        }
        finally
        {
            // Pools are cleared first so no pooled connection keeps the database open. FORCE ends
            // any other sessions before the drop.
            Npgsql.NpgsqlConnection.ClearAllPools();
            WebApp.Execute(app.ConnectionString, $"DROP DATABASE IF EXISTS org_{edrpou} WITH (FORCE)");
        }
    }
}
