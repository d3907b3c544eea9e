/*
 * Covers pages that sit outside the organisation screens: release notes, the JavaScript resources
 * file, the static files the main page names, the developer's XML table download, and the cloud
 * schema update. Most tests use fresh clients from the shared WebApp; SignIn instead forges the
 * program's own authentication cookie so a user can be given any role without the login form. The
 * cloud test creates a throwaway organisation database, runs a cloud-configured host over it and
 * always drops that database afterwards.
 */
using System.Data;
using System.Net;
using CrsWeb;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Npgsql;

namespace WebTests;

/// <summary>Release notes, the resources script, the developer's table download and the cloud schema update.</summary>
[Collection("web")]
public class ServicePagesTests(WebApp app)
{
    [Fact]
    public async Task LatestReleaseNoteAndHistoryAreRead()
    {
        // Replaces every release note, so what the pages show depends only on these two rows; id 2
        // has both the later date and the higher id.
        WebApp.Execute(app.ConnectionString, "DELETE FROM releasenotes; INSERT INTO releasenotes (id, title, note, releasedate) VALUES " +
            "(1, 'Версія 1.0', '<p>Перша</p>', '2026-01-10'), (2, 'Версія 1.1', '<p>Нові <b>звіти</b></p>', '2026-03-05')");
        var client = app.NewClient();

        var info = await Text(await client.PostAsync("/releasenotes/info", null));
        Assert.Contains("Версія 1.1", info);
        Assert.Contains("/releasenotes/shownote/2", info);
        var history = await Text(await client.PostAsync("/releasenotes/history", null));
        // (?s) lets . cross line breaks, so the pattern requires 1.1 to appear before 1.0, newest
        // first.
        Assert.Matches("(?s)Версія 1.1 ВІД.*Версія 1.0 ВІД", history);
        Assert.Contains("<p>Нові <b>звіти</b></p>", await Text(await client.GetAsync("/releasenotes/shownote/2")));
    }

    [Fact]
    public async Task ResourcesScriptLoadsInPage()
    {
        // Any page that uses the shared layout would do; the error page needs no sign-in.
        var page = await Text(await app.NewClient().GetAsync("/home/error"));
        Assert.Contains("<script src=\"/service/getresources\"></script>", page);
        var script = await app.NewClient().GetAsync("/service/getresources");
        Assert.Equal("text/javascript", script.Content.Headers.ContentType!.MediaType);
        var js = await script.Content.ReadAsStringAsync();
        Assert.StartsWith("window.Resources = {", js);
        // Cuts the "window.Resources =" prefix at the first '=' and the trailing ';' and line end,
        // so "window.Resources = {...};\n" leaves " {...}" to parse as JSON.
        var resources = Newtonsoft.Json.Linq.JObject.Parse(js[(js.IndexOf('=') + 1)..].TrimEnd(';', ' ', '\n', '\r'));
        Assert.NotEmpty(resources["Messages"]!);
    }

    [Fact]
    public async Task RegistryLoadsTheBrowserLibrariesAndScriptsItNames()
    {
        var (client, _) = await app.UserOfNewOrgAsync();
        var page = await Text(await client.GetAsync("/"));
        // Collects only root-relative script and stylesheet URLs; absolute external ones do not
        // start with '/' and are not fetched.
        var files = System.Text.RegularExpressions.Regex.Matches(page, "<(?:script src|link rel=\"stylesheet\" href)=\"(/[^\"]+)\"")
            .Select(m => m.Groups[1].Value).ToList();
        Assert.Contains("/lib/vendor/jquery.min.js", files);
        Assert.Contains("/js/docs.min.js", files);
        foreach (var file in files)
        {
            var answer = await client.GetAsync(file);
            // The file name is the failure message, so a missing file is named in the report.
            Assert.True(answer.IsSuccessStatusCode, file);
            Assert.NotEmpty(await answer.Content.ReadAsStringAsync());
        }
    }

    [Fact]
    public async Task DeveloperDownloadsTableAsXml()
    {
        // Without auto-redirect, a redirect to sign-in also counts as a refusal, since any status
        // other than OK passes.
        var refused = await (await SignIn("Dealer")).GetAsync("/home/downloadxml?tableName=approles");
        Assert.NotEqual(HttpStatusCode.OK, refused.StatusCode);

        var answer = await (await SignIn("Developer")).GetAsync("/home/downloadxml?tableName=approles");
        Assert.Equal("APPROLES.xml", answer.Content.Headers.ContentDisposition!.FileName);
        using var table = new DataTable();
        // The body is read back as a DataTable, so the download must be XML in the layout
        // DataTable reads.
        table.ReadXml(await answer.Content.ReadAsStreamAsync());
        Assert.Contains(table.Rows.Cast<DataRow>(), r => (string)r["NAME"] == "Developer");
    }

    [Fact]
    public async Task UpdateDbInCloudBringsOrgDatabaseToSchema()
    {
        // A random six-digit suffix keeps runs from meeting an earlier database of the same name.
        var org = "org_15" + Random.Shared.Next(100000, 999999);
        var orgConnection = new NpgsqlConnectionStringBuilder(app.ConnectionString) { Database = org }.ConnectionString;
        WebApp.Execute(app.ConnectionString, "CREATE DATABASE " + org);
        try
        {
            using var cloud = app.Factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration(c => c.AddInMemoryCollection(
                new Dictionary<string, string> { ["App:IsCloud"] = "true", ["App:AESEncryptionKey"] = "web-tests-key" })));
            var answer = await cloud.CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("https://localhost") })
                .GetAsync("/service/updatedb");
            Assert.Equal("OK", await answer.Content.ReadAsStringAsync());
            await using var con = new NpgsqlConnection(orgConnection);
            await con.OpenAsync();
            // The counts show that the update reached the new organisation database and filled its
            // reference tables.
            Assert.Equal(1L, await new NpgsqlCommand("SELECT count(*) FROM appversion", con).ExecuteScalarAsync());
            Assert.Equal(9L, await new NpgsqlCommand("SELECT count(*) FROM approles", con).ExecuteScalarAsync());
        }
        finally
        {
            NpgsqlConnection.ClearAllPools();
            WebApp.Execute(app.ConnectionString, $"DROP DATABASE IF EXISTS {org} WITH (FORCE)");
        }
    }

    /// <summary>
    /// Checks the status before decoding, so an error page fails here instead of at a later
    /// Contains.
    /// </summary>
    private static async Task<string> Text(HttpResponseMessage answer)
    {
        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
        return WebUtility.HtmlDecode(await answer.Content.ReadAsStringAsync());
    }

    /// <summary>A client carrying the program's own sign-in cookie for a new user in the given role.</summary>
    private async Task<HttpClient> SignIn(string role)
    {
        // The scope is disposed when the method returns, which is safe because only the cookie
        // string outlives it.
        using var scope = app.Factory.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>();
        var user = new AppUser { Name = role, UserName = $"{role}{Guid.NewGuid():N}@crs.test" };
        user.Email = user.UserName;
        Assert.True((await users.CreateAsync(user, WebApp.AdminPassword)).Succeeded);
        // Must come before the principal is built, because the claims factory reads the user's
        // roles at that time.
        await users.AddToRoleAsync(user, role);
        var principal = await scope.ServiceProvider.GetRequiredService<IUserClaimsPrincipalFactory<AppUser>>().CreateAsync(user);
        var cookie = app.Factory.Services.GetRequiredService<IOptionsMonitor<CookieAuthenticationOptions>>().Get(IdentityConstants.ApplicationScheme);
        // HandleCookies is false, so the hand-made Cookie header is the only one sent, and nothing
        // the server sets replaces it.
        var client = app.Factory.CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("https://localhost"), AllowAutoRedirect = false, HandleCookies = false });
        // The ticket is protected with the format the program's cookie handler uses to read it, so
        // the server accepts it as its own sign-in.
        client.DefaultRequestHeaders.Add("Cookie", $"{cookie.Cookie.Name}={cookie.TicketDataFormat.Protect(new AuthenticationTicket(principal, IdentityConstants.ApplicationScheme))}");
        return client;
    }
}
