using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Drives one instance of an extension class through IExtensionAdapter: its identity comes
    /// from the class's QcExtension attribute, its configuration goes to and from the properties
    /// marked QcExtensionParameter (and IDynamicParameters, for the parameters a user added).
    /// </summary>
    public class QcExtensionAdapter : IExtensionAdapter
    {
        private readonly QcExtension extension;
        private readonly QcExtensionAttribute description;

        public QcExtensionAdapter(QcExtension extension)
        {
            if (extension == null)
                throw new ArgumentNullException("extension");

            this.extension = extension;
            this.description = (QcExtensionAttribute)Attribute.GetCustomAttribute(extension.GetType(), typeof(QcExtensionAttribute));
            if (this.description == null)
                throw new ArgumentException("The extension class has no QcExtension attribute.", "extension");
        }

        /// <summary>
        /// True for a class that the service can load as an extension.
        /// </summary>
        public static bool IsExtensionType(Type type)
        {
            return typeof(QcExtension).IsAssignableFrom(type) && !type.IsAbstract
                   && Attribute.IsDefined(type, typeof(QcExtensionAttribute)) && type.GetConstructor(Type.EmptyTypes) != null;
        }

        public string Id { get { return description.Id; } }

        public string Name { get { return description.Name; } }

        public string Description { get { return description.Description; } }

        public ExtensionTargets ExtensionUsage { get { return description.ExtensionUsage; } }

        public IQcExtensionServices ExtensionServices
        {
            get { return extension.ExtensionServices; }
            set { extension.ExtensionServices = value; }
        }

        public string GetDisplayView()
        {
            return (string)ReadMarked(typeof(QcExtensionDisplayViewAttribute));
        }

        public QcAttributeNameCollection GetUsedSourceAttributes()
        {
            return (QcAttributeNameCollection)ReadMarked(typeof(QcExtensionUsedSourceAttributesAttribute));
        }

        public QcAttributeNameCollection GetUsedTargetAttributes()
        {
            return (QcAttributeNameCollection)ReadMarked(typeof(QcExtensionUsedTargetAttributesAttribute));
        }

        public IList<QcExtensionPage> GetUIPages()
        {
            return extension.GetUIPages();
        }

        public void BeginProcessing()
        {
            extension.BeginProcessing();
        }

        public void EndProcessing()
        {
            extension.EndProcessing();
        }

        public void ProcessRecord()
        {
            extension.ProcessRecord();
        }

        /// <summary>
        /// Sets each parameter property from the command's parameter of that name; a property
        /// the command does not name keeps its value.
        /// </summary>
        public void SetConfiguration(ExtensionCommand extensionCommand)
        {
            foreach (PropertyInfo property in MarkedProperties(typeof(QcExtensionParameterAttribute)))
            {
                ExtensionParameter parameter;
                if (extensionCommand.Parameters.TryGetValue(property.Name, out parameter))
                {
                    property.SetValue(extension, parameter.Value, null);
                }
            }

            var dynamicParameters = extension as IDynamicParameters;
            if (dynamicParameters != null)
            {
                dynamicParameters.SetDynamicParameters(extensionCommand.DynamicParameters
                    .Select(p => new KeyValuePair<string, SecureValue>(p.Name, new SecureValue(p.Value, p.IsSecure)))
                    .ToList());
            }
        }

        public void SetPipelineConfiguration(object inputObject)
        {
            extension.InputObject = inputObject;
        }

        public ExtensionCommand GetConfiguration()
        {
            var command = new ExtensionCommand { Id = Id };
            foreach (PropertyInfo property in MarkedProperties(typeof(QcExtensionParameterAttribute)))
            {
                command.Parameters.Add(new ExtensionParameter(property.Name, (string)property.GetValue(extension, null), false));
            }

            var dynamicParameters = extension as IDynamicParameters;
            if (dynamicParameters != null)
            {
                foreach (var pair in dynamicParameters.GetDynamicParameters())
                {
                    command.DynamicParameters.Add(new ExtensionParameter(pair.Key, pair.Value == null ? null : pair.Value.Value, pair.Value != null && pair.Value.IsSecure));
                }
            }
            return command;
        }

        private IEnumerable<PropertyInfo> MarkedProperties(Type attributeType)
        {
            return extension.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                            .Where(p => Attribute.IsDefined(p, attributeType));
        }

        private object ReadMarked(Type attributeType)
        {
            PropertyInfo property = MarkedProperties(attributeType).FirstOrDefault();
            return property == null ? null : property.GetValue(extension, null);
        }
    }
}
