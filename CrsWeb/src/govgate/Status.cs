namespace govgate {
    using System.Runtime.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Status", Namespace="http://govgate/")]
    public enum Status : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OK = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ERROR = 1,
    }
}
