using System;

namespace DSARestService
{
    /// <summary>
    /// The REST API versions this service serves.
    /// </summary>
    public class VersionController
    {
        public bool ValidVersion(Version version)
        {
            // Any 1.x version is accepted, e.g. 1.0 and 1.5. Null and 2.0 are not.
            return version != null && version.Major == 1;
        }
    }
}
