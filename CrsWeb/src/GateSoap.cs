#pragma warning disable 1591

using System;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://govgate/", ConfigurationName="GateSoap")]
public interface GateSoap
{
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="http://govgate/Send", ReplyAction="*")]
    System.Threading.Tasks.Task<SendResponse> SendAsync(SendRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="http://govgate/GetMessages", ReplyAction="*")]
    System.Threading.Tasks.Task<GetMessagesResponse> GetMessagesAsync(GetMessagesRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="http://govgate/GetMessagesEx", ReplyAction="*")]
    System.Threading.Tasks.Task<GetMessagesExResponse> GetMessagesExAsync(GetMessagesExRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="http://govgate/Receive", ReplyAction="*")]
    System.Threading.Tasks.Task<ReceiveResponse> ReceiveAsync(ReceiveRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="http://govgate/ReceiveAll", ReplyAction="*")]
    System.Threading.Tasks.Task<ReceiveAllResponse> ReceiveAllAsync(ReceiveAllRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="http://govgate/Delete", ReplyAction="*")]
    System.Threading.Tasks.Task<DeleteResponse> DeleteAsync(DeleteRequest request);
}

#pragma warning restore 1591
