namespace DSACore
{
    public static class DsaApp
    {
        public static DsaVersionController DsaVersion { get; } = DsaVersionController.GetInstance();
        public static DSAUtility.RegistryController Registry { get; } = DSAUtility.RegistryController.GetInstance();
    }
}
