/*
 * Contract for validating email addresses, sending messages synchronously or asynchronously, and
 * receiving at most maxCount messages, ten by default.
 */
using Ardalis.Result;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ComponentsCommon.Services.Email;

public interface IEmailService
{
  bool ValidateEmail(string email);

  Result Send(EmailMessage emailMessage);

  Task<Result> SendAsync(EmailMessage emailMessage);

  Task<Result> SendAsync(string email, string subject, string htmlMessage);

  Result<IEnumerable<EmailMessage>> ReceiveEmail(int maxCount = 10);
}
