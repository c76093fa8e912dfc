/*
 * Builds an app.config-style XML document and returns it as UTF-8 bytes; the document redirects
 * binding of the assemblies listed in _oimDependantAssemblies to the copies found in the target
 * folder. GetAppConfigBytes calls GenerateConfigFile, which opens configuration, runtime and
 * assemblyBinding. For each listed file it reads the assembly identity with
 * AssemblyName.GetAssemblyName and hands it to AddOIMAssmebly, which writes one dependentAssembly
 * entry through three helpers in a fixed order. Every listed file must exist in the folder, or
 * generation stops with FileNotFoundException.
 */
using NLog;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Torritix.QuickConnect.Connectors.RalveLia
{
    public class AppConfigGenerator
    {
        private readonly string _targetPath;
        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each file named here gets its own dependentAssembly entry, and every one must be present
        /// in the target folder when the config is generated.
        /// </summary>
        private static readonly string[] _oimDependantAssemblies = new[] { "VI.DB.dll", "VI.Base.dll" };


        public AppConfigGenerator(string path)
        {
            if (path == null) { throw new ArgumentNullException("path"); }

            _targetPath = path;
        }

        public byte[] GetAppConfigBytes()
        {
            return Encoding.UTF8.GetBytes(GenerateConfigFile());
        }

        private string GenerateConfigFile()
        {
            var settings = new XmlWriterSettings {Encoding = Encoding.UTF32, Indent = true};
            var stringBuilder = new StringBuilder();

            using (var writer = XmlWriter.Create(stringBuilder, settings))
            {
                // The declaration is written by hand and names UTF-8, which matches the encoding
                // GetAppConfigBytes applies to the finished string.
                writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
                writer.WriteStartElement("configuration");

                writer.WriteStartElement("runtime");
                writer.WriteStartElement("assemblyBinding", "urn:schemas-microsoft-com:asm.v1");


                foreach (var fileName in _oimDependantAssemblies)
                {
                    var assemblyPath = Path.Combine(_targetPath, fileName);
                    LogUtils.DebugLog(_log, "[AppConfigGenerator.GenerateConfigFile]: AssemblyPath='{0}'", assemblyPath);
                    if (!File.Exists(assemblyPath))
                    {
                        throw new FileNotFoundException(Strings.UnabaleToGetQoimBinariesPath);
                    }
                    var asn = AssemblyName.GetAssemblyName(assemblyPath);
                    AddOIMAssmebly(writer,asn);
                }

                // Closes assemblyBinding, then runtime, then configuration; the three end calls
                // must match the three start elements opened above.
                writer.WriteEndElement();

                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            return stringBuilder.ToString();
        }

        private void AddOIMAssmebly(XmlWriter writer, AssemblyName asn)
        {
            writer.WriteStartElement("dependentAssembly");

            AddAssemblyIdentity(writer, asn);
            AddBindingRedirect(writer, asn);
            AddCodeBase(writer, asn);

            writer.WriteEndElement();

        }

        private void AddAssemblyIdentity(XmlWriter writer, AssemblyName asn)
        {
            writer.WriteStartElement("assemblyIdentity");

            writer.WriteAttributeString("name", asn.Name);
            // The token bytes are written as contiguous hex: BitConverter gives a form such as
            // "0A-1B-2C", and removing the dashes leaves "0A1B2C".
            writer.WriteAttributeString("publicKeyToken", BitConverter.ToString(asn.GetPublicKeyToken()).Replace("-", ""));

            writer.WriteEndElement();
        }

        private void AddCodeBase(XmlWriter writer, AssemblyName asn)
        {
            writer.WriteStartElement("codeBase");

            writer.WriteAttributeString("version", asn.Version.ToString());
            // href is the CodeBase of the AssemblyName read from the file, a file URI for the path
            // given to GetAssemblyName, so it points the runtime at that exact file for this
            // version.
            writer.WriteAttributeString("href", asn.CodeBase);

            writer.WriteEndElement();
        }

        private void AddBindingRedirect(XmlWriter writer, AssemblyName asn)
        {
            writer.WriteStartElement("bindingRedirect");

            // The range covers every possible four-part version, so any requested version of this
            // assembly is redirected to the version read from the file.
            writer.WriteAttributeString("oldVersion", "0.0.0.0-65535.65535.65535.65535");
            writer.WriteAttributeString("newVersion", asn.Version.ToString());

            writer.WriteEndElement();
        }
    }
}
