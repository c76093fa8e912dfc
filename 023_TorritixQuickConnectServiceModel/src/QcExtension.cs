using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Base of an extension: code the service runs in a workflow step, a connection handler or a
    /// value rule. The service sets ExtensionServices before BeginProcessing, calls ProcessRecord
    /// once per item and EndProcessing at the end; what the extension writes goes on down the
    /// pipeline. Properties marked QcExtensionParameter carry its configuration.
    /// </summary>
    public abstract class QcExtension
    {
        public IQcExtensionServices ExtensionServices { get; set; }

        /// <summary>
        /// The item the previous command of the pipeline wrote, if any.
        /// </summary>
        public object InputObject { get; set; }

        public virtual void BeginProcessing()
        {
        }

        public virtual void ProcessRecord()
        {
        }

        public virtual void EndProcessing()
        {
        }

        /// <summary>
        /// Pages the console adds to the dialog that configures the extension.
        /// </summary>
        public virtual IList<QcExtensionPage> GetUIPages()
        {
            return new List<QcExtensionPage>();
        }

        public IQcWellKnownVars GetWellKnownVars()
        {
            return ExtensionServices.WellKnownVars;
        }

        protected void WriteObject(object item)
        {
            ExtensionServices.WriteObject(item);
        }

        protected void WriteDebug(string text)
        {
            ExtensionServices.WriteDebug(text);
        }

        protected void WriteVerbose(string text)
        {
            ExtensionServices.WriteVerbose(text);
        }

        protected void WriteWarning(string text)
        {
            ExtensionServices.WriteWarning(text);
        }

        protected void WriteError(string text)
        {
            ExtensionServices.WriteError(text);
        }
    }

    /// <summary>
    /// Names an extension class and says where it may be used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class QcExtensionAttribute : Attribute
    {
        public QcExtensionAttribute(string id, string name, string description, ExtensionTargets extensionUsage)
        {
            Id = id;
            Name = name;
            Description = description;
            ExtensionUsage = extensionUsage;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public ExtensionTargets ExtensionUsage { get; private set; }
    }

    /// <summary>
    /// A string property that is saved in the extension command as a parameter of its name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class QcExtensionParameterAttribute : Attribute
    {
    }

    /// <summary>
    /// The string property that shows the configured extension in the console.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class QcExtensionDisplayViewAttribute : Attribute
    {
    }

    /// <summary>
    /// The QcAttributeNameCollection property naming the source attributes the extension reads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class QcExtensionUsedSourceAttributesAttribute : Attribute
    {
    }

    /// <summary>
    /// The QcAttributeNameCollection property naming the target attributes the extension reads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class QcExtensionUsedTargetAttributesAttribute : Attribute
    {
    }
}
