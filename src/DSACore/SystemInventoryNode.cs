using System.Collections.Generic;
using System.Runtime.Serialization;
using DSAServiceCore.Models;

namespace DSACore
{
    /// <summary>
    /// One entry of the system inventory: a category, or a named value within it.
    /// </summary>
    [DataContract]
    public class SystemInventoryNode
    {
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// True for a heading that has a name and no value.
        /// </summary>
        [DataMember]
        public bool NameOnly { get; set; }

        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// The root node leaves this at the enum's default value. Categories and their values carry
        /// the category they belong to.
        /// </summary>
        [DataMember]
        public SystemReportCategory Category { get; set; }

        /// <summary>
        /// True for a value that changes from one scan to the next (left out of saved scan results).
        /// </summary>
        [DataMember]
        public bool IsValueVariable { get; set; }

        /// <summary>
        /// DataContractSerializer skips initializers, so a deserialized node can have a null
        /// Children list when the member was absent.
        /// </summary>
        [DataMember]
        public List<SystemInventoryNode> Children { get; set; } = new List<SystemInventoryNode>();
    }
}
