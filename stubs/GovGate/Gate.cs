// Stand-in for the tax service's SOAP gateway (GovGate): the two operations the web app calls.
using System.Security.Cryptography.Pkcs;
using System.ServiceModel;
using System.Text;
using govgate;

namespace GovGate;

[ServiceContract(Namespace = "http://govgate/")]
public interface IGate
{
    [OperationContract(Action = "http://govgate/Send")]
    ProcessResult Send(string fileName, string email, byte[] message);

    [OperationContract(Action = "http://govgate/ReceiveAll")]
    Status ReceiveAll(byte[] signedEmail, int type, out Message[] messages);
}

public class Gate(string folder) : IGate
{
    static readonly byte[] UniSign = Encoding.ASCII.GetBytes("UA1_SIGN\0");

    public string Folder { get; } = Path.GetFullPath(folder);

    /// <summary>The folder where messages for this sender e-mail wait.</summary>
    public string Inbox(string email) => Path.Combine(Folder, "inbox", email);

    public ProcessResult Send(string fileName, string email, byte[] message)
    {
        if (string.IsNullOrEmpty(fileName))
            return ProcessResult.GATE_EMPTY_FILENAME;
        if (string.IsNullOrEmpty(email))
            return ProcessResult.GATE_EMPTY_EMAIL;
        if (message == null || message.Length == 0)
            return ProcessResult.GATE_EMPTY_MESSAGE;
        if (Path.GetFileName(fileName) != fileName || fileName.Contains('-'))
            return ProcessResult.GATE_FILENAME_INVALID;
        var dir = Path.Combine(Folder, "sent", Path.GetFileName(email));
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, fileName), message);
        return ProcessResult.GATE_OK;
    }

    public Status ReceiveAll(byte[] signedEmail, int type, out Message[] messages)
    {
        messages = [];
        var email = SignedEmail(signedEmail);
        if (email == null)
            return Status.ERROR;
        var dir = Inbox(email);
        if (!Directory.Exists(dir))
            return Status.OK;
        var list = new List<Message>();
        foreach (var path in Directory.GetFiles(dir))
        {
            var name = Path.GetFileName(path);
            var dash = name.IndexOf('-');
            if (dash <= 0 || !long.TryParse(name[..dash], out var id))
                continue;
            list.Add(new Message { id = id, fileName = name[(dash + 1)..], body = File.ReadAllBytes(path) });
            File.Delete(path);
        }
        messages = list.OrderBy(m => m.id).ToArray();
        return Status.OK;
    }

    /// <summary>The e-mail a valid signature covers (CMS, optionally behind the UA1_SIGN block prefix), or null.</summary>
    static string SignedEmail(byte[] signed)
    {
        if (signed == null)
            return null;
        if (signed.AsSpan().StartsWith(UniSign))
            signed = signed[(UniSign.Length + 4)..];
        try
        {
            var cms = new SignedCms();
            cms.Decode(signed);
            cms.CheckSignature(true);
            var email = Encoding.ASCII.GetString(cms.ContentInfo.Content).Trim('\0', ' ');
            return email.Length == 0 || Path.GetFileName(email) != email ? null : email;
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            return null;
        }
    }
}
