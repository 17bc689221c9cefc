/*
 * Holds a parsed manifest: creation details, owning record id, command parameters, reboot setting,
 * excluded files and components.
 */
#region using
using System;
using System.Collections.Generic;
#endregion

namespace DSADownloadCenter
{
    public class Manifest
    {
        /// <summary>
        /// Fixed at "1.0" with no setter, so it can never be assigned from parsed data.
        /// </summary>
        public string Version => "1.0";
        public DateTime? CreatedDate { get; set; }
        public string CreatedByUser { get; set; }
        public string CreatedByTool { get; set; }
        public string CreatedByToolVersion { get; set; }
        /// <summary>
        /// GetAllManifests keys manifests by this id and drops any manifest where it is null.
        /// </summary>
        public int? RecordId;
        public string CommandParameters;
        public ManifestTypes.RebootType Reboot;
        public bool OnlyForIntelSystems;
        public List<string> ExcludedFiles { get; set; } = new List<string>();
        public List<ManifestComponent> Components { get; set; } = new List<ManifestComponent>();
    }
}
