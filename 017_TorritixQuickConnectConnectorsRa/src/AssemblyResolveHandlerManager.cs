/*
 * Lets the process load assemblies that normal probing misses by looking for a matching .dll in
 * one directory. Initialize stores the directory and subscribes a static handler to the current
 * AppDomain's AssemblyResolve event, and Unitialize removes that subscription. The handler builds
 * a file name from the requested assembly's simple name and loads it, returning null on any
 * failure.
 */
namespace Torritix.QuickConnect.Connectors.RalveLia
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Reflection;

    public class AssemblyResolveHandlerManager
    {
        public static AssemblyResolveHandlerManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AssemblyResolveHandlerManager();
                }

                return _instance;
            }
        }

        public void Initialize(string path)
        {
            // Repeat calls return here, so the first directory stays in use until Unitialize.
            if (_inited)
            {
                return;
            }

            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException();
            }

            _path = path;

            _inited = true;

            AppDomain.CurrentDomain.AssemblyResolve += Handler;
        }

        public void Unitialize()
        {
            if (!_inited)
            {
                return;
            }

            _inited = false;

            AppDomain.CurrentDomain.AssemblyResolve -= Handler;
        }

        private AssemblyResolveHandlerManager()
        {
        }

        private static Assembly Handler(object sender, ResolveEventArgs args)
        {
            try
            {
                var name = args.Name.Split(',');
                var path = Path.Combine(_path, name[0].Trim() + ".dll");
                return Assembly.LoadFrom(path);
            }
            catch (Exception exception)
            {
                Trace.TraceWarning("[AssemblyResolveHandlerManager.Handler]: Failed: {0}", exception);
                return null;
            }
        }

        private static AssemblyResolveHandlerManager _instance = null;
        private static string _path;

        private bool _inited;
    }
}
