using ComponentsCommon.Services.Email;
using Microsoft.Extensions.Logging.Abstractions;
using netDumbster.smtp;

namespace CommonTests;

public class EmailServiceTests
{
    private static EmailService Service(int port) => new(NullLogger<EmailService>.Instance, new EmailConfiguration
    {
        SmtpServer = "127.0.0.1",
        SmtpPort = port,
        SmtpUseSsl = false,
        From = new ComponentsCommon.Services.Email.EmailAddress { Name = "CRS", Address = "crs@example.com" }
    });

    [Fact]
    public async Task SendAsync_DeliversToTheSmtpServer()
    {
        using var server = SimpleSmtpServer.Start();
        var result = await Service(server.Configuration.Port).SendAsync("user@example.com", "Підтвердження", "<b>Код 123</b>");

        Assert.True(result.IsSuccess);
        var mail = Assert.Single(server.ReceivedEmail);
        Assert.Equal("Підтвердження", mail.Subject);
        Assert.Equal("user@example.com", mail.ToAddresses.Single().Address);
        Assert.Equal("crs@example.com", mail.FromAddress.Address);
        Assert.Contains("Код 123", mail.MessageParts[0].BodyData);
    }

    [Fact]
    public async Task SendAsync_ReportsAnErrorWhenNoServerListens()
    {
        int port;
        using (var server = SimpleSmtpServer.Start())
            port = server.Configuration.Port;
        var result = await Service(port).SendAsync("user@example.com", "s", "b");
        Assert.False(result.IsSuccess);
    }
}
