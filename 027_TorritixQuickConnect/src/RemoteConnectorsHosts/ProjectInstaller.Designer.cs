using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;

namespace Torritix.QuickConnect.RemoteConnectorsHosts
{
    partial class ProjectInstaller
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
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
            this.serviceInstaller.Description = "Quick connect service. This windows service is used as host to remotable quick c" +
                "onnect WCF server objects.";
            this.serviceInstaller.DisplayName = "Quick Connect Service";
            this.serviceInstaller.ServiceName = "QuickConnectService";
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private EventLogging.QCEventLogInstaller qcEventLogInstaller;
        
        private void InitializeEventLogInstaller()
        {
            this.qcEventLogInstaller = new EventLogging.QCEventLogInstaller();
            this.Installers.Add(this.qcEventLogInstaller);
        }
    }
}
