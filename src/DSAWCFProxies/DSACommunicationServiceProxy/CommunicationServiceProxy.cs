namespace DSACommunicationServiceProxy
{
    // This file was generated, but may be edited.

    using System.Runtime.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AutoCheckScanFrequency", Namespace="http://schemas.datacontract.org/2004/07/DSACore")]
    public enum AutoCheckScanFrequency : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Never = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Daily = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Weekly = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Monthly = 3,
    }
}
