/*
 * Windows service that hosts the Quick Connect server. OnStart creates and starts a
 * QuickConnectServerRunner. Both OnStop and a failed start go through StopQuickConnectServer,
 * which stops the runner and clears the field.
 */
using System;
using System.ServiceProcess;

using Torritix.QuickConnect.Server;

namespace Torritix.QuickConnect.ServerHosts
{
    public class WinServiceServerHost : ServiceBase
    {
        private QuickConnectServerRunner qcServerRunner;
        private System.ComponentModel.IContainer components = null;

        public WinServiceServerHost()
        {
            InitializeComponent(); 
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                qcServerRunner = new QuickConnectServerRunner();
                qcServerRunner.Start();
            }
            catch (SystemException)
            {
                // A SystemException from creating or starting the runner stops any runner already
                // assigned, then rethrows so the service start fails; other exception types pass
                // through without this cleanup.
                StopQuickConnectServer();
                throw;
            }
        }

        protected override void OnStop()
        {
            StopQuickConnectServer();

            // Reports a zero exit code to the service control manager after a normal stop.
            ExitCode = 0;
        }

        private void StopQuickConnectServer()
        {
            // The null check covers a runner whose constructor threw; clearing the field
            // afterwards makes any later call do nothing.
            if (qcServerRunner != null)
            {
                qcServerRunner.Stop();
                qcServerRunner = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
        }
    }
}
