namespace govgate {
    using System.Runtime.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ProcessResult", Namespace="http://govgate/")]
    public enum ProcessResult : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GATE_OK = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GATE_SEND_FAILED = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GATE_EMPTY_FILENAME = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GATE_EMPTY_MESSAGE = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GATE_FILENAME_TOOLONG = 4,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GATE_FILENAME_INVALID = 5,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GATE_PARSESIGN_FAILED = 6,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GATE_DB_INTERNAL = 7,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GATE_MSGID_INVALID = 8,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GATE_MSGID_ABSENT = 9,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GATE_EMPTY_EMAIL = 10,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GATE_TEMPORARY_UNAVAIL = 11,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GATE_INVALID_PARAMS = 12,
    }
}
