/*
 * Queries for the running build kind, plus a setter that takes an Assembly.
 */
using System.Reflection;

namespace DSASharedCore.Interfaces
{
    public interface IBuildKind
    {
        void SetAssembly(Assembly assembly);
        bool IsProdBuild();
        bool IsBetaBuild();
        bool IsDevBuild();
    }
}
