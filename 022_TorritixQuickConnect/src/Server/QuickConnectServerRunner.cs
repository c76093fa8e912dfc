/*
 * Hosts the server in a separate application domain named "QCServer". Start builds that domain
 * with this executable's folder as its base and creates a QuickConnectServer there through a
 * remoting proxy. It then runs the server's Start on a new thread so the caller returns without
 * waiting. Stop forwards to the proxy and does nothing if Start never created it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Security.Policy;
using System.Threading;
using NLog;

namespace Torritix.QuickConnect.Server
{
	public class QuickConnectServerRunner
	{
		static Logger log = LogManager.GetCurrentClassLogger();

		private QuickConnectServer qcServer;

		public void Start()
		{
			log.Debug("{");
			try
			{
				Assembly thisExeAssembly = Assembly.GetExecutingAssembly();
				var dirPath = Path.GetDirectoryName(thisExeAssembly.Location);
				var dirs = new DirectoryInfo(dirPath).GetDirectories().Select(m => m.FullName).ToArray();
				var setup = new AppDomainSetup();
				// The new domain's base is this assembly's folder, also where a service launcher
				// (mono-service) runs from elsewhere.
				setup.ApplicationBase = dirPath;
				// Only the immediate subfolders are added to the probing path, as full paths
				// separated by ';'; nested folders are not included.
				setup.PrivateBinPath = string.Join(";", dirs);
				setup.DisallowCodeDownload = true;
				// The new domain reads the same configuration file as the current one.
				setup.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
				AppDomain qcDomain = AppDomain.CreateDomain("QCServer", null, setup);
				// QuickConnectServer derives from MarshalByRefObject, so this is a proxy and its
				// methods execute inside the new domain.
				qcServer = (QuickConnectServer)
					qcDomain.CreateInstanceAndUnwrap(thisExeAssembly.FullName, typeof(QuickConnectServer).FullName);

				// The new thread is a foreground thread; QuickConnectServer.Start catches its own
				// exceptions, so failures after this point do not reach this method.
				Thread t = new Thread(qcServer.Start);
				t.Start();
			}
			catch (Exception ex)
			{
				log.ErrorException("Error!", ex);
				throw ex;
			}
			finally
			{
				log.Debug("}");
			}
		}

      public void Stop()
      {
	      if (qcServer != null)
		      qcServer.Stop();
      }

	}
}
