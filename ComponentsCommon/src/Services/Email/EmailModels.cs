/*
 * Plain data holders for mail: an address with a display name, a message with sender and recipient
 * lists and HTML content, and the SMTP and POP3 settings that EmailService reads.
 */
using System.Collections.Generic;

namespace ComponentsCommon.Services.Email;

public class EmailAddress
{
    public string Name { get; set; }
    public string Address { get; set; }
}

public class EmailMessage
{
    /// <summary>
    /// Both lists start empty rather than null, so callers can Add to them directly.
    /// </summary>
    public List<EmailAddress> ToAddresses { get; set; } = new();
    public List<EmailAddress> FromAddresses { get; set; } = new();
    public string Subject { get; set; }
    public string Content { get; set; }
}

/// <summary>
/// Налаштування пошти: SMTP для відправлення, POP3 для отримання.
/// </summary>
public class EmailConfiguration
{
    public string SmtpServer { get; set; }
    public int SmtpPort { get; set; }
    /// <summary>
    /// Only true turns SMTP encryption on; null and false both connect without it.
    /// </summary>
    public bool? SmtpUseSsl { get; set; }
    public string SmtpUsername { get; set; }
    public string SmtpPassword { get; set; }
    public EmailAddress From { get; set; }

    public string PopServer { get; set; }
    public int PopPort { get; set; }
    public bool PopUseSsl { get; set; }
    public string PopUsername { get; set; }
    public string PopPassword { get; set; }
}
