/*
 * Registers the QuickConnectService Windows service so that it runs as LocalSystem. Installation
 * tools pick this class up through RunInstaller(true). It also adds a QCEventLogInstaller to the
 * same Installers collection.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

using Torritix.QuickConnect.EventLogging;

namespace Torritix.QuickConnect.ServerHosts
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private QCEventLogInstaller qcEventLogInstaller;
        private System.ComponentModel.IContainer components = null;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the event log installer comes after the service
            // process and service installers in the Installers collection.
            InitializeEventLogInstaller();
        }

        private void InitializeEventLogInstaller()
        {
            qcEventLogInstaller = new QCEventLogInstaller();
            Installers.Add(qcEventLogInstaller);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// LocalSystem needs no credentials, which is why Username and Password stay null;
        /// ServiceName is the key the service is registered under, while DisplayName and
        /// Description are only shown to users.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.Description = "Quick connect service. " +
                "This windows service is used as host to remotable quick connect WCF server objects.";
            this.serviceInstaller.DisplayName = "Quick Connect Service";
            this.serviceInstaller.ServiceName = "QuickConnectService";
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});
        }

    }
}
