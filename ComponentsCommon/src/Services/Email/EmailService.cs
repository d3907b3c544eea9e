/*
 * Sends mail over SMTP and reads mail over POP3 with MailKit, using one EmailConfiguration given
 * at construction. Both send paths build a MimeMessage through BuildMessage, open a new client for
 * each call and disconnect afterwards. Errors are logged and returned as an error Result instead
 * of being thrown. ReceiveEmail maps the fetched messages back into EmailMessage.
 */
using Ardalis.Result;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Logging;
using MimeKit;
using MimeKit.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ComponentsCommon.Services.Email;

/// <summary>
/// Відправлення пошти через SMTP та отримання через POP3 (MailKit).
/// </summary>
public class EmailService : IEmailService
{
    private readonly ILogger<EmailService> _logger;
    private readonly EmailConfiguration _config;

    public EmailService(ILogger<EmailService> logger, EmailConfiguration config)
    {
        _logger = logger;
        // A null configuration becomes an empty one, so reading its properties never throws; a
        // connection then fails, and the failure is reported through the Result.
        _config = config ?? new EmailConfiguration();
    }

    public bool ValidateEmail(string email)
        => !string.IsNullOrWhiteSpace(email)
           && System.Net.Mail.MailAddress.TryCreate(email, out var address)
           && address.Address == email.Trim();

    private MimeMessage BuildMessage(EmailMessage emailMessage)
    {
        var message = new MimeMessage();
        // When the message has no senders, the configured From address is used.
        var from = emailMessage.FromAddresses?.Count > 0
            ? emailMessage.FromAddresses
            : new List<EmailAddress> { _config.From };
        message.From.AddRange(from.Select(x => new MailboxAddress(x.Name, x.Address)));
        message.To.AddRange(emailMessage.ToAddresses.Select(x => new MailboxAddress(x.Name, x.Address)));
        message.Subject = emailMessage.Subject;
        // Content is always sent as an HTML body, even when it is plain text.
        message.Body = new TextPart(TextFormat.Html) { Text = emailMessage.Content };
        return message;
    }

    /// <summary>
    /// Auto lets MailKit choose implicit TLS or STARTTLS from the port; None connects without
    /// encryption.
    /// </summary>
    private SecureSocketOptions SmtpSecurity => _config.SmtpUseSsl == true ? SecureSocketOptions.Auto : SecureSocketOptions.None;

    public Result Send(EmailMessage emailMessage)
    {
        try
        {
            var message = BuildMessage(emailMessage);
            using var client = new SmtpClient();
            client.Connect(_config.SmtpServer, _config.SmtpPort, SmtpSecurity);
            // Authentication is skipped when no username is set, for servers that accept mail
            // without a login.
            if (!string.IsNullOrEmpty(_config.SmtpUsername))
                client.Authenticate(_config.SmtpUsername, _config.SmtpPassword);
            client.Send(message);
            // Disconnect(true) sends QUIT before the socket is closed.
            client.Disconnect(true);
            return Result.Success();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка відправлення листа");
            return Result.Error(ex.Message);
        }
    }

    public async Task<Result> SendAsync(EmailMessage emailMessage)
    {
        try
        {
            var message = BuildMessage(emailMessage);
            using var client = new SmtpClient();
            await client.ConnectAsync(_config.SmtpServer, _config.SmtpPort, SmtpSecurity);
            if (!string.IsNullOrEmpty(_config.SmtpUsername))
                await client.AuthenticateAsync(_config.SmtpUsername, _config.SmtpPassword);
            await client.SendAsync(message);
            await client.DisconnectAsync(true);
            return Result.Success();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка відправлення листа");
            return Result.Error(ex.Message);
        }
    }

    /// <summary>
    /// Convenience overload with one recipient that has no display name; the sender comes from the
    /// configuration.
    /// </summary>
    public Task<Result> SendAsync(string email, string subject, string htmlMessage)
        => SendAsync(new EmailMessage
        {
            ToAddresses = new List<EmailAddress> { new EmailAddress { Address = email } },
            Subject = subject,
            Content = htmlMessage
        });

    public Result<IEnumerable<EmailMessage>> ReceiveEmail(int maxCount = 10)
    {
        try
        {
            using var client = new Pop3Client();
            client.Connect(_config.PopServer, _config.PopPort, _config.PopUseSsl ? SecureSocketOptions.Auto : SecureSocketOptions.None);
            client.Authenticate(_config.PopUsername, _config.PopPassword);
            var emails = new List<EmailMessage>();
            // Fetches at most maxCount messages, starting at index 0, so a maxCount of zero or
            // less returns an empty list. Messages are only read here, not deleted from the
            // server.
            for (int i = 0; i < client.Count && i < maxCount; i++)
            {
                var message = client.GetMessage(i);
                emails.Add(new EmailMessage
                {
                    Content = !string.IsNullOrEmpty(message.HtmlBody) ? message.HtmlBody : message.TextBody,
                    Subject = message.Subject,
                    ToAddresses = message.To.Mailboxes.Select(x => new EmailAddress { Address = x.Address, Name = x.Name }).ToList(),
                    FromAddresses = message.From.Mailboxes.Select(x => new EmailAddress { Address = x.Address, Name = x.Name }).ToList()
                });
            }
            client.Disconnect(true);
            return Result.Success<IEnumerable<EmailMessage>>(emails);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка отримання листів");
            return Result<IEnumerable<EmailMessage>>.Error(ex.Message);
        }
    }
}
