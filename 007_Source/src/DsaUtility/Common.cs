using DSAUtility.Interfaces;

namespace DSAUtility
{
    /// <summary>
    /// Facts about this build and this computer.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The build kind, decided by the entry assembly's version.
        /// </summary>
        public static IBuildKind BuildKind { get; } = new BuildKind();

        public static bool IsDevBuild()
        {
            return BuildKind.IsDevBuild();
        }

        public static bool IsBetaBuild()
        {
            return BuildKind.IsBetaBuild();
        }

        public static bool IsProdBuild()
        {
            return BuildKind.IsProdBuild();
        }
    }
}
