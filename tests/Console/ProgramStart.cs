using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Torritix.QuickConnect.Tests.Console
{
    /// <summary>
    /// What a WPF program (034, 035) needs at its start, read as the program reads it (WPF does not run here): the
    /// clients its factory makes from its App.config, and the dictionaries and resource keys its App.xaml gives.
    /// </summary>
    internal static class ProgramStart
    {
        /// <summary>"contract address" of each client that <paramref name="make"/> creates (it calls <see cref="Record"/>) in a
        /// domain whose configuration is the program's App.config, as the program's own configuration is read.</summary>
        public static string[] Clients(string appConfig, CrossAppDomainDelegate make)
        {
            var domain = AppDomain.CreateDomain("clients", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Path.Combine(Xaml.Repo, appConfig) });
            try
            {
                // Mono's WCF finds the configured contract by scanning the loaded assemblies: 023 first (see tests/OnServer/LdapMigrationTests)
                domain.Load("Torritix.QuickConnect.ServiceModel");
                // the factories' loggers not from the program's nlog section: NLog's scan of the loaded assemblies for it aborts Mono here
                domain.DoCallBack(() => NLog.LogManager.Configuration = new NLog.Config.LoggingConfiguration());
                domain.DoCallBack(make);
                return (string[])domain.GetData("clients");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>In the clients' domain: what <see cref="Clients"/> returns.</summary>
        public static void Record(params string[] clients)
        {
            AppDomain.CurrentDomain.SetData("clients", clients);
        }

        /// <summary>The client's contract and address; it is left unopened (Mono's duplex channel connects when made).</summary>
        public static string Of<T>(ClientBase<T> client) where T : class
        {
            return typeof(T).FullName + " " + client.Endpoint.Address.Uri;
        }

        /// <summary>"contract address" of each service endpoint that a host's App.config serves.</summary>
        public static HashSet<string> Served(params string[] appConfigs)
        {
            return new HashSet<string>(appConfigs.SelectMany(c => Xaml.Load(c).Descendants("service").Elements("endpoint"))
                .Select(e => (string)e.Attribute("contract") + " " + new Uri((string)e.Attribute("address"))));
        }

        /// <summary>The XAML that an App.xaml (project-relative path) loads, as (assembly, resource name of the built BAML):
        /// its merged dictionaries and its StartupUri.</summary>
        public static IEnumerable<(string Assembly, string Resource, bool Dictionary)> Loaded(string project, string appXaml)
        {
            var app = Xaml.Load(Path.Combine(project, appXaml));
            var sources = app.Descendants().Where(e => e.Name.LocalName == "ResourceDictionary").Select(e => ((string)e.Attribute("Source"), true))
                .Append(((string)app.Root.Attribute("StartupUri"), false)).Where(s => s.Item1 != null);
            string assembly = Csproj(project).Descendants("AssemblyName").Single().Value;
            foreach (var (source, dictionary) in sources)
            {
                // a relative URI is taken from App.xaml's own place in its assembly
                var uri = new Uri(new Uri("http://app/" + assembly + ";component/" + appXaml), source.Replace("pack://application:,,,/", "http://app/"));
                var parts = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/').Split(new[] { ";component/" }, 2, StringSplitOptions.None);
                yield return (parts[0], Path.ChangeExtension(parts[1], ".baml").ToLowerInvariant(), dictionary);
            }
        }

        /// <summary>The names in an assembly's WPF resources (its .g.resources).</summary>
        public static string[] BuiltResources(string assembly)
        {
            var a = Assembly.Load(assembly);
            using (var reader = new ResourceReader(a.GetManifestResourceStream(a.GetName().Name + ".g.resources")))
                return reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToArray();
        }

        /// <summary>The keys that the code under <paramref name="dirs"/> looks up by name (FindResource / TryFindResource)
        /// and that neither the program's dictionaries (App.xaml and those it merges) nor the XAML beside the looking code
        /// (its own resources) define.</summary>
        public static string[] Missing(string project, string appXaml, params string[] dirs)
        {
            var dictionaries = Loaded(project, appXaml).Where(l => l.Dictionary).Select(l => SourceOf(l.Assembly, l.Resource)).Append(Path.Combine(project, appXaml));
            var keys = new HashSet<string>(dictionaries.SelectMany(d => Xaml.Load(d).Descendants().Select(e => (string)e.Attribute(Xaml.X + "Key"))).Where(k => k != null));
            return dirs.SelectMany(d => Directory.GetFiles(Path.Combine(Xaml.Repo, d), "*.cs", SearchOption.AllDirectories))
                .SelectMany(cs => Regex.Matches(File.ReadAllText(cs), "FindResource\\(\\s*\"([^\"]+)\"\\s*\\)").Cast<Match>().Select(m => m.Groups[1].Value)
                    .Where(k => !keys.Contains(k) && !(cs.EndsWith(".xaml.cs") && File.ReadAllText(cs.Substring(0, cs.Length - 3)).Contains("x:Key=\"" + k + "\"")))
                    .Select(k => Path.GetFileName(cs) + ": " + k))
                .ToArray();
        }

        /// <summary>The XAML file (repository-relative) that the project of <paramref name="assembly"/> builds as
        /// <paramref name="resource"/>: a Page whose Link names it, else the file at that path.</summary>
        private static string SourceOf(string assembly, string resource)
        {
            string project = Directory.GetDirectories(Xaml.Repo).Select(Path.GetFileName)
                .Single(d => Directory.GetFiles(Path.Combine(Xaml.Repo, d), "*.csproj").Any(p => Xaml.Load(p).Descendants("AssemblyName").Any(n => n.Value == assembly)));
            string xaml = Path.ChangeExtension(resource, ".xaml");
            var linked = Csproj(project).Descendants("Page").FirstOrDefault(p => string.Equals((string)p.Attribute("Link"), xaml, StringComparison.OrdinalIgnoreCase));
            string path = Path.Combine(project, linked != null ? (string)linked.Attribute("Include") ?? (string)linked.Attribute("Update") : xaml);
            // the build names resources in lower case
            var dir = new DirectoryInfo(Path.GetDirectoryName(Path.Combine(Xaml.Repo, path)));
            return Path.Combine(Path.GetDirectoryName(path), dir.GetFiles().Single(f => string.Equals(f.Name, Path.GetFileName(path), StringComparison.OrdinalIgnoreCase)).Name);
        }

        private static XDocument Csproj(string project)
        {
            return Xaml.Load(Directory.GetFiles(Path.Combine(Xaml.Repo, project), "*.csproj").Single());
        }
    }
}
