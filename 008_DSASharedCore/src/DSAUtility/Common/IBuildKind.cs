using System.Reflection;

namespace DSAUtility.Interfaces {
    public interface IBuildKind {
        void SetAssembly(Assembly assembly);
        bool IsProdBuild();
        bool IsBetaBuild();
        bool IsDevBuild();
    }
}
