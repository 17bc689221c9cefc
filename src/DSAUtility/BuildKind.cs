/*
 * Classifies the build as dev, beta or production by matching an assembly's exact four-part
 * version against fixed version strings; production means neither list matches. The assembly is
 * the entry assembly unless SetAssembly replaces it.
 */
using DSAUtility.Interfaces;
using System;
using System.Reflection;

namespace DSAUtility
{
    public class BuildKind : IBuildKind
    {
        private Assembly _assembly;

        public void SetAssembly(Assembly assembly)
        {
            _assembly = assembly;
        }

        public bool IsBetaBuild()
        {
            var version = _assembly?.GetName()?.Version;
            return IsBetaBuild(version);
        }

        public bool IsDevBuild()
        {
            var version = _assembly?.GetName()?.Version;
            return IsDevBuild(version);
        }

        public bool IsProdBuild()
        {
            return !IsDevBuild() && !IsBetaBuild();
        }

        public BuildKind()
        {
            // GetEntryAssembly can return null; the null-conditional chains then give a null
            // version, which matches nothing, so the build counts as production.
            SetAssembly(Assembly.GetEntryAssembly());
        }
        private static bool IsBetaBuild(Version version)
        {
            var versionString = version?.ToString();
            switch (versionString)
            {
                case "19.8.34.5":
                case "19.8.34.4":
                case "19.8.34.3":
                case "19.8.34.2":
                case "19.8.34.1":
                    return true;
            }
            return false;
        }

        private static bool IsDevBuild(Version version)
        {
            var versionString = version?.ToString();
            // This version also appears in the beta list, so it reports both dev and beta and is
            // never production.
            if (versionString == "19.8.34.1") return true;
            return false;
        }
    }
}
