using System.Net;

namespace WebTests;

/// <summary>
/// The test CA's servers (stubs/CryptoServers: time stamps, OCSP, CMP), started once per run on a free
/// loopback port. Its certificates go to the folder the program's certificate storage reads by default
/// (CertStorage in the working directory), so certificates it issues pass the program's checks.
/// </summary>
public static class TestCaServer
{
    static readonly Lazy<CryptoServers.TestCa> Instance = new(() =>
    {
        var folder = Path.Combine(Directory.GetCurrentDirectory(), "CertStorage");
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        l.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        var server = CryptoServers.Program.Create(["--urls", url, "--Folder", folder]);
        server.StartAsync().GetAwaiter().GetResult();
        return (CryptoServers.TestCa)server.Services.GetService(typeof(CryptoServers.TestCa));
    });

    public static CryptoServers.TestCa Ca => Instance.Value;
}
