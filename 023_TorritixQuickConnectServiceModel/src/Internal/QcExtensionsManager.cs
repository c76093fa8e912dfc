using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using NLog;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Finds the installed extensions, for the service and the console alike. The assemblies to
    /// search are listed in "extensions.config" beside the program:
    /// &lt;extensions&gt;&lt;extension assembly="file.dll" /&gt;&lt;/extensions&gt;, a relative path
    /// being taken from the file's folder. Every loadable QcExtension class with a QcExtension
    /// attribute found there is an extension, known by its attribute's id. An assembly or class
    /// that fails to load is logged and skipped, so one broken extension hides no other.
    /// </summary>
    public class QcExtensionsManager : IQcExtensionsManager
    {
        public const string ConfigurationFileName = "extensions.config";

        /// <summary>
        /// The id the PowerShell script extension declares.
        /// </summary>
        public const string PowerShellScriptExtensionId = "PowerShell script";

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly string configurationFile;

        // Replaced as a whole on reload, so readers on other threads see one consistent set.
        private Dictionary<string, Type> extensionTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private IExtensionAdapter[] extensionAdapters = new IExtensionAdapter[0];

        public QcExtensionsManager()
            : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationFileName))
        {
        }

        public QcExtensionsManager(string configurationFile)
        {
            this.configurationFile = configurationFile;
            ReloadExtensions();
        }

        public void ReloadExtensions()
        {
            var types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            var adapters = new List<IExtensionAdapter>();

            foreach (Assembly assembly in LoadListedAssemblies())
            {
                try
                {
                    foreach (Type type in GetLoadableTypes(assembly))
                    {
                        try
                        {
                            // Only a class marked as an extension reaches the extension classes:
                            // under Mono without WPF, the adapter class first set up before any
                            // extension page class is loaded stays broken for the process, so an
                            // assembly without extensions listed first would hide all the others.
                            if (!type.IsDefined(typeof(QcExtensionAttribute), false))
                                continue;

                            IExtensionAdapter adapter = CreateAdapterIfExtension(type);
                            if (adapter == null)
                                continue;

                            if (types.ContainsKey(adapter.Id))
                            {
                                log.Warn("Extension id '{0}' of {1} is taken by {2}; skipped.", adapter.Id, type, types[adapter.Id]);
                                continue;
                            }
                            types.Add(adapter.Id, type);
                            adapters.Add(adapter);
                        }
                        catch (Exception ex) when (!(ex is TypeLoadException))
                        {
                            log.Warn("Extension class {0} can't be loaded: {1}", type, ex.Message);
                        }
                    }
                }
                catch (TypeLoadException ex)
                {
                    // A type an extension class names can't be loaded (such as a WPF page where
                    // WPF is missing): the rest of the assembly is not searched.
                    log.Warn("Extensions of {0} can't be loaded: {1}", assembly, ex.Message);
                }
            }

            extensionTypes = types;
            extensionAdapters = adapters.ToArray();
        }

        public IExtensionAdapter[] ExtensionAdapters
        {
            get { return extensionAdapters; }
        }

        public IList<IExtensionAdapter> GetExtensionAdapters(ExtensionTargets targets)
        {
            return extensionAdapters.Where(adapter => (adapter.ExtensionUsage & targets) != 0).ToList();
        }

        public IList<ExtensionInfo> GetExtensionInfos(ExtensionTargets targets)
        {
            return GetExtensionAdapters(targets)
                .Select(adapter => new ExtensionInfo { Id = adapter.Id, Name = adapter.Name, Description = adapter.Description, ExtensionUsage = adapter.ExtensionUsage })
                .ToList();
        }

        public IExtensionAdapter FindExtensionAdapter(ExtensionCommand extensionCommand)
        {
            return extensionAdapters.FirstOrDefault(adapter => string.Equals(adapter.Id, extensionCommand.Id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A new instance of the command's extension, configured by the command.
        /// </summary>
        public IExtensionAdapter CreateExtensionAdapter(ExtensionCommand extensionCommand)
        {
            IExtensionAdapter adapter = CreateExtensionAdapter(extensionCommand.Id);
            adapter.SetConfiguration(extensionCommand);
            return adapter;
        }

        /// <summary>
        /// A new, unconfigured instance; an id that no installed extension has throws.
        /// </summary>
        public IExtensionAdapter CreateExtensionAdapter(string id)
        {
            Type type;
            if (id == null || !extensionTypes.TryGetValue(id, out type))
                throw new ArgumentException(string.Format("Extension '{0}' is not installed.", id), "id");

            return NewAdapter(type);
        }

        public IExtensionAdapter CreatePowerShellScriptExtensionAdapter()
        {
            return CreateExtensionAdapter(PowerShellScriptExtensionId);
        }

        // The extension classes are touched only in these two methods, so that a platform where
        // they don't load fails here, where the callers catch it, and not in their own compiling.
        private static IExtensionAdapter CreateAdapterIfExtension(Type type)
        {
            return QcExtensionAdapter.IsExtensionType(type) ? NewAdapter(type) : null;
        }

        private static IExtensionAdapter NewAdapter(Type type)
        {
            return new QcExtensionAdapter((QcExtension)Activator.CreateInstance(type));
        }

        private IEnumerable<Assembly> LoadListedAssemblies()
        {
            if (!File.Exists(configurationFile))
            {
                log.Info("No {0}; no extensions are installed.", configurationFile);
                yield break;
            }

            string folder = Path.GetDirectoryName(Path.GetFullPath(configurationFile));
            foreach (XElement entry in XDocument.Load(configurationFile).Root.Elements("extension"))
            {
                string file = (string)entry.Attribute("assembly");
                if (string.IsNullOrEmpty(file))
                    continue;

                Assembly assembly = null;
                try
                {
                    assembly = Assembly.LoadFrom(Path.Combine(folder, file));
                }
                catch (Exception ex)
                {
                    log.Warn("Extension assembly {0} can't be loaded: {1}", file, ex.Message);
                }

                if (assembly != null)
                    yield return assembly;
            }
        }

        /// <summary>
        /// The types of the assembly that load; one whose base or references are missing (such
        /// as a UI class without WPF) leaves out only itself.
        /// </summary>
        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(type => type != null);
            }
        }
    }
}
