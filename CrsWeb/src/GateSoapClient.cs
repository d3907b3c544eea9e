#pragma warning disable 1591

// Client side of the GateSoap service contract (GateSoap.cs): the request/response message
// contracts and GateSoapClient, in the shape of svcutil output for document/literal wrapped SOAP.
// Only Send and ReceiveAll are called; the other operations carry empty messages.

/// <remarks/>
[System.Runtime.Serialization.DataContractAttribute(Namespace="http://govgate/")]
public partial class SendRequestBody
{
    
    /// <summary>
    /// Order fixes the element sequence fileName, email, message on the wire.
    /// EmitDefaultValue=false leaves a null field out entirely instead of sending a nil element.
    /// </summary>
    [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
    public string fileName;
    
    [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
    public string email;
    
    [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
    public byte[] message;
    
    public SendRequestBody()
    {
    }
    
    public SendRequestBody(string fileName, string email, byte[] message)
    {
        this.fileName = fileName;
        this.email = email;
        this.message = message;
    }
}

/// <remarks/>
[System.Runtime.Serialization.DataContractAttribute(Namespace="http://govgate/")]
public partial class SendResponseBody
{
    
    /// <summary>
    /// EmitDefaultValue is not turned off here, so SendResult is always written, even when null.
    /// </summary>
    [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
    public govgate.ProcessResult SendResult;
    
    public SendResponseBody()
    {
    }
    
    public SendResponseBody(govgate.ProcessResult SendResult)
    {
        this.SendResult = SendResult;
    }
}

/// <remarks/>
[System.Runtime.Serialization.DataContractAttribute(Namespace="http://govgate/")]
public partial class ReceiveAllRequestBody
{
    
    [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
    public byte[] signedEmail;
    
    /// <summary>
    /// EmitDefaultValue keeps its default of true, so type is always sent, including the value 0.
    /// </summary>
    [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
    public int type;
    
    public ReceiveAllRequestBody()
    {
    }
    
    public ReceiveAllRequestBody(byte[] signedEmail, int type)
    {
        this.signedEmail = signedEmail;
        this.type = type;
    }
}

/// <remarks/>
[System.Runtime.Serialization.DataContractAttribute(Namespace="http://govgate/")]
public partial class ReceiveAllResponseBody
{
    
    [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
    public govgate.Status ReceiveAllResult;
    
    /// <summary>
    /// A missing messages element deserializes to null, so callers must handle null as well as an
    /// empty array.
    /// </summary>
    [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
    public govgate.Message[] messages;
    
    public ReceiveAllResponseBody()
    {
    }
    
    public ReceiveAllResponseBody(govgate.Status ReceiveAllResult, govgate.Message[] messages)
    {
        this.ReceiveAllResult = ReceiveAllResult;
        this.messages = messages;
    }
}

/// <remarks/>
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class SendRequest
{
    
    /// <summary>
    /// With IsWrapped=false no extra wrapper is added, so the element named Send, holding the
    /// SendRequestBody fields, is itself the child of the SOAP body.
    /// </summary>
    [System.ServiceModel.MessageBodyMemberAttribute(Name="Send", Namespace="http://govgate/", Order=0)]
    public SendRequestBody Body;
    
    public SendRequest()
    {
    }
    
    public SendRequest(SendRequestBody Body)
    {
        this.Body = Body;
    }
}

/// <remarks/>
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class SendResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="SendResponse", Namespace="http://govgate/", Order=0)]
    public SendResponseBody Body;
    
    public SendResponse()
    {
    }
    
    public SendResponse(SendResponseBody Body)
    {
        this.Body = Body;
    }
}

/// <remarks/>
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class GetMessagesRequest
{
}

/// <remarks/>
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class GetMessagesResponse
{
}

/// <remarks/>
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class GetMessagesExRequest
{
}

/// <remarks/>
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class GetMessagesExResponse
{
}

/// <remarks/>
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class ReceiveRequest
{
}

/// <remarks/>
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class ReceiveResponse
{
}

/// <remarks/>
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class ReceiveAllRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="ReceiveAll", Namespace="http://govgate/", Order=0)]
    public ReceiveAllRequestBody Body;
    
    public ReceiveAllRequest()
    {
    }
    
    public ReceiveAllRequest(ReceiveAllRequestBody Body)
    {
        this.Body = Body;
    }
}

/// <remarks/>
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class ReceiveAllResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="ReceiveAllResponse", Namespace="http://govgate/", Order=0)]
    public ReceiveAllResponseBody Body;
    
    public ReceiveAllResponse()
    {
    }
    
    public ReceiveAllResponse(ReceiveAllResponseBody Body)
    {
        this.Body = Body;
    }
}

/// <remarks/>
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class DeleteRequest
{
}

/// <remarks/>
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class DeleteResponse
{
}

/// <summary>
/// Combines the contract with IClientChannel, so one channel object can both call operations and be
/// opened, closed or aborted.
/// </summary>
public interface GateSoapChannel : GateSoap, System.ServiceModel.IClientChannel
{
}

/// <remarks/>
public partial class GateSoapClient : System.ServiceModel.ClientBase<GateSoap>, GateSoap
{
    
    /// <summary>
    /// Selects the SOAP envelope version in GetBindingForEndpoint; both values follow the same
    /// address and transport rules.
    /// </summary>
    public enum EndpointConfiguration
    {
        
        GateSoap,
        
        GateSoap12,
    }
    
    /// <summary>
    /// remoteAddress is used twice: its scheme picks HTTP or HTTPS for the binding, and it becomes
    /// the EndpointAddress. For example, an address starting with https: gets the HTTPS transport.
    /// </summary>
    public GateSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
            base(GateSoapClient.GetBindingForEndpoint(endpointConfiguration, remoteAddress), new System.ServiceModel.EndpointAddress(remoteAddress))
    {
    }

    /// <summary>
    /// Each explicit implementation forwards to base.Channel, which ClientBase creates on first
    /// use.
    /// </summary>
    System.Threading.Tasks.Task<SendResponse> GateSoap.SendAsync(SendRequest request)
    {
        return base.Channel.SendAsync(request);
    }

    System.Threading.Tasks.Task<GetMessagesResponse> GateSoap.GetMessagesAsync(GetMessagesRequest request)
    {
        return base.Channel.GetMessagesAsync(request);
    }

    System.Threading.Tasks.Task<GetMessagesExResponse> GateSoap.GetMessagesExAsync(GetMessagesExRequest request)
    {
        return base.Channel.GetMessagesExAsync(request);
    }

    System.Threading.Tasks.Task<ReceiveResponse> GateSoap.ReceiveAsync(ReceiveRequest request)
    {
        return base.Channel.ReceiveAsync(request);
    }

    System.Threading.Tasks.Task<ReceiveAllResponse> GateSoap.ReceiveAllAsync(ReceiveAllRequest request)
    {
        return base.Channel.ReceiveAllAsync(request);
    }

    System.Threading.Tasks.Task<DeleteResponse> GateSoap.DeleteAsync(DeleteRequest request)
    {
        return base.Channel.DeleteAsync(request);
    }

    /// <summary>
    /// The cast to GateSoap is needed because the SendRequest overload is implemented explicitly
    /// and is not visible on GateSoapClient itself.
    /// </summary>
    public System.Threading.Tasks.Task<SendResponse> SendAsync(string fileName, string email, byte[] message)
    {
        SendRequest inValue = new SendRequest();
        inValue.Body = new SendRequestBody(fileName, email, message);
        return ((GateSoap)(this)).SendAsync(inValue);
    }
    
    /// <summary>
    /// Follows the same pattern: signedEmail and type are packed into a ReceiveAllRequestBody
    /// inside a ReceiveAllRequest.
    /// </summary>
    public System.Threading.Tasks.Task<ReceiveAllResponse> ReceiveAllAsync(byte[] signedEmail, int type)
    {
        ReceiveAllRequest inValue = new ReceiveAllRequest();
        inValue.Body = new ReceiveAllRequestBody(signedEmail, type);
        return ((GateSoap)(this)).ReceiveAllAsync(inValue);
    }
    
    /// <summary>
    /// GateSoap: SOAP 1.1; GateSoap12: SOAP 1.2. Plain HTTP or HTTPS after the address scheme;
    /// messages of any size (receipts come back in one answer).
    /// </summary>
    private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration, string remoteAddress)
    {
        System.ServiceModel.Channels.TextMessageEncodingBindingElement textBindingElement = new System.ServiceModel.Channels.TextMessageEncodingBindingElement();
        // AddressingVersion.None keeps WS-Addressing headers out of the envelope, giving plain
        // SOAP 1.1 or 1.2 messages.
        textBindingElement.MessageVersion = System.ServiceModel.Channels.MessageVersion.CreateVersion(
            endpointConfiguration == EndpointConfiguration.GateSoap12 ? System.ServiceModel.EnvelopeVersion.Soap12 : System.ServiceModel.EnvelopeVersion.Soap11,
            System.ServiceModel.Channels.AddressingVersion.None);
        // Max reader quotas lift the XML reader limits on depth, string length and array length,
        // so large base64 message fields can be read.
        textBindingElement.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
        // The scheme test ignores case, so both https: and HTTPS: choose
        // HttpsTransportBindingElement; anything else gets plain HTTP.
        System.ServiceModel.Channels.HttpTransportBindingElement httpBindingElement =
            remoteAddress.StartsWith("https:", System.StringComparison.OrdinalIgnoreCase)
                ? new System.ServiceModel.Channels.HttpsTransportBindingElement()
                : new System.ServiceModel.Channels.HttpTransportBindingElement();
        // Cookies set by the service are kept and sent back on later calls made through this
        // client.
        httpBindingElement.AllowCookies = true;
        // Both limits are int.MaxValue (2,147,483,647 bytes). In buffered transfer mode WCF
        // requires MaxBufferSize to equal MaxReceivedMessageSize, so the two are raised together.
        httpBindingElement.MaxBufferSize = int.MaxValue;
        httpBindingElement.MaxReceivedMessageSize = int.MaxValue;
        // The transport must be the last element of a CustomBinding, so the text encoding element
        // is passed first.
        return new System.ServiceModel.Channels.CustomBinding(textBindingElement, httpBindingElement);
    }
}

#pragma warning restore 1591
