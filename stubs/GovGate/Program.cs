// Stand-in for the tax service's SOAP gateway (GovGate) that the web app reaches through
// GateSoapClient (SOAP 1.2, namespace http://govgate/): Send stores what is sent; ReceiveAll checks
// the signed sender e-mail and answers with the messages waiting in the inbox folder for that
// e-mail. It does not make receipts: whoever plays the tax office puts files named
// "<id>-<file name>" into <Folder>/inbox/<e-mail>/.
// Settings: urls (default http://127.0.0.1:5081, the address the gates table names), Folder
// (default "govgate"). Endpoint: /gate (also /gate.asmx).
using SoapCore;

namespace GovGate;

public class Program
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:5081");
        var gate = new Gate(builder.Configuration["Folder"] ?? "govgate");
        builder.Services.AddSingleton(gate);
        builder.Services.AddSingleton<IGate>(gate);
        builder.Services.AddSoapCore();
        var app = builder.Build();
        foreach (var path in new[] { "/gate", "/gate.asmx" })
            ((IApplicationBuilder)app).UseSoapEndpoint<IGate>(o =>
            {
                o.Path = path;
                o.EncoderOptions = [new SoapEncoderOptions { MessageVersion = System.ServiceModel.Channels.MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, System.ServiceModel.Channels.AddressingVersion.None) }];
                o.SoapSerializer = SoapSerializer.DataContractSerializer;
            });
        return app;
    }
}
