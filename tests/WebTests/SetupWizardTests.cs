/*
 * Checks the first-run setup flow through responses the shared WebApp fixture holds (FirstGet,
 * RightCode, WrongCode) and through its admin client. The last test starts a fresh host over the
 * same database to show the wizard is gone once setup is done.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;

namespace WebTests;

[Collection("web")]
public class SetupWizardTests(WebApp app)
{
    [Fact]
    public void FreshInstallSendsAnonymousUserToWizard()
    {
        Assert.Equal(HttpStatusCode.Redirect, app.FirstGet.StatusCode);
        Assert.EndsWith("/serversetup/welcome", app.FirstGet.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public async Task WizardSignsInConfirmedAdminWhoLandsOnAdminScreen()
    {
        Assert.Equal(HttpStatusCode.Redirect, app.RightCode.StatusCode);
        var home = await app.Client.GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, home.StatusCode);
        Assert.StartsWith("/admin", home.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);

        // the admin's menu offers no link that the setup middleware sends back to /admin
        var page = await app.Client.GetStringAsync("/admin");
        // Only links inside the first nav element are checked, and logout is left out so the admin
        // stays signed in for the rest of the loop.
        foreach (Match link in Regex.Matches(page[page.IndexOf("<nav")..page.IndexOf("</nav>")], @"href=""(/(?!account/logout)[^""]*)"""))
            Assert.False((await app.Client.GetAsync(link.Groups[1].Value)).Headers.Location?.ToString() == "/admin", link.Value);
    }

    [Fact]
    public async Task WrongConfirmationCodeIsRefused()
    {
        Assert.Equal(HttpStatusCode.OK, app.WrongCode.StatusCode);
        Assert.Contains("Невірний код", WebUtility.HtmlDecode(await app.WrongCode.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task SecondStartFindsInstallComplete()
    {
        // A new factory reads the state the wizard left behind, so home redirects elsewhere and
        // the wizard page answers 404.
        using var again = new WebApplicationFactory<CrsWeb.Program>();
        var client = again.CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("https://localhost"), AllowAutoRedirect = false });
        var home = await client.GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, home.StatusCode);
        Assert.DoesNotContain("serversetup", home.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/serversetup/welcome")).StatusCode);
    }
}
