using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// The class the WiX Burn engine loads as the bundle's user interface (BootstrapperCore.config names this assembly).
[assembly: BootstrapperApplication(typeof(BootstrapperUpdateUI.BootstrapperUpdateUI))]
