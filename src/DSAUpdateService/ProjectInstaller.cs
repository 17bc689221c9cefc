/*
 * Registers DSAUpdateService with Windows at install time, running as LocalSystem and starting
 * automatically.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace DSAUpdateService
{
    /// <summary>
    /// RunInstaller(true) lets installation tools find and run this installer; its service name
    /// must match Service.ServiceName.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components = null;

        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            serviceProcessInstaller = new ServiceProcessInstaller
            {
                Account = ServiceAccount.LocalSystem,
                Password = null,
                Username = null
            };

            serviceInstaller = new ServiceInstaller
            {
                ServiceName = "DSAUpdateService",
                StartType = ServiceStartMode.Automatic
            };

            Installers.AddRange(new Installer[] {
                serviceProcessInstaller, serviceInstaller});
        }
    }
}
