/*
 * Declares how a build is classified as production, beta or development after an assembly is
 * supplied.
 */
namespace DSAUtility.Interfaces
{
    using System.Reflection;

    public interface IBuildKind
    {
        void SetAssembly(Assembly assembly);

        bool IsProdBuild();

        bool IsBetaBuild();

        bool IsDevBuild();
    }
}
