/*
 * Describes a property by its name and by where its value comes from, a QcPropertySource. There is
 * one subclass per source, and each fixes that source in its constructor. The abstract base lists
 * every subclass as a KnownType, so the data contract serializer can send any of them where the
 * base type is declared. Two descriptors are equal when their sources match and their names match
 * ignoring case. The hash uses only the case-insensitive name, which keeps it consistent with that
 * equality.
 */
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using JalneBex.Common;

namespace JalneBex.ServiceModel
{
    [DataContract]
    [KnownType(typeof(QcAttributePropertyDescriptor))]
    [KnownType(typeof(QcImagePropertyDescriptor))]
    [KnownType(typeof(QcPropertyPropertyDescriptor))]
    [KnownType(typeof(QcCustomPropertyDescriptor))]
    [KnownType(typeof(QcNestedOperationsPropertyDescriptor))]
    [KnownType(typeof(QcParentObjectPropertyDescriptor))]
    [KnownType(typeof(MultiplePropertyDescriptor))]
    public abstract class QcPropertyDescriptor : IEquatable<QcPropertyDescriptor>
    {
        /// <summary>
        /// These private fields carry [DataMember], so the data contract serializer sets them
        /// directly without running the constructor.
        /// </summary>
        [DataMember]
        private string propertyName;
        [DataMember]
        private QcPropertySource propertySource;
        /// <summary>
        /// Defaults to true. Of the subclasses here, only QcImagePropertyDescriptor turns it off.
        /// </summary>
        [DataMember]
        private bool isSearchable = true;

        public QcPropertyDescriptor(string propertyName, QcPropertySource propertySource)
        {
            this.propertyName = propertyName;
            this.propertySource = propertySource;
        }
        
        public string PropertyName
        {
            get { return propertyName; }
            set { propertyName = value; }
        }

        public QcPropertySource PropertySource
        {
            get { return propertySource; }
            set { propertySource = value; }
        }

        /// <summary>
        /// Virtual so a subclass can show a different label. Only
        /// QcNestedOperationsPropertyDescriptor overrides it here.
        /// </summary>
        public virtual string PropertyDisplayName
        {
            get { return PropertyName; }
        }

        public bool IsSearchable
        {
            get { return isSearchable; }
            set { isSearchable = value; }
        }

        #region IEquatable Implementation

        /// <summary>
        /// Apart from the reference shortcut, only source and name are compared. Subclass type,
        /// display name, format and inner descriptors are ignored, so an attribute descriptor
        /// "Name" equals one named "NAME".
        /// </summary>
        public bool Equals(QcPropertyDescriptor other)
        {
            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            return this.propertySource == other.propertySource
                && string.Equals(this.propertyName, other.propertyName, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        public override int GetHashCode()
        {
            // Hashing only the name gives equal descriptors equal hashes. For example, "Name" and
            // "NAME" hash alike whatever their source.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.propertyName);
        }
    }

    [DataContract]
    public class QcAttributePropertyDescriptor : QcPropertyDescriptor
    {
        public QcAttributePropertyDescriptor(string attributeName)
            : base(attributeName, QcPropertySource.Attribute)
        {
        } 
    }

    [DataContract]
    public class QcPropertyPropertyDescriptor : QcPropertyDescriptor
    {
        public QcPropertyPropertyDescriptor(string propertyName)
            : base(propertyName, QcPropertySource.Property)
        {
        } 
    }

    [DataContract]
    public class QcCustomPropertyDescriptor : QcPropertyDescriptor
    {
        public QcCustomPropertyDescriptor(string propertyName)
            : base(propertyName, QcPropertySource.CustomProperty)
        {
        } 
    }

    [DataContract]
    public class QcImagePropertyDescriptor : QcPropertyDescriptor
    {
        public QcImagePropertyDescriptor(string propertyName)
            : base(propertyName, QcPropertySource.Image)
        {
            this.IsSearchable = false;
        } 
    }

    [DataContract]
    public class QcNestedOperationsPropertyDescriptor : QcPropertyDescriptor
    {
        [DataMember]
        private readonly string displayName;

        /// <summary>
        /// The cookie becomes PropertyName, which equality and hashing use. displayName only
        /// changes what PropertyDisplayName returns.
        /// </summary>
        public QcNestedOperationsPropertyDescriptor(string cookie, string displayName)
            : base(cookie, QcPropertySource.NestedOperations)
        {
            this.displayName = displayName;
        }

        public override string PropertyDisplayName
        {
            get { return displayName; }
        }
    }

    [DataContract]
    public class QcParentObjectPropertyDescriptor : QcPropertyDescriptor
    {
        public QcParentObjectPropertyDescriptor(string propertyName)
            : base(propertyName, QcPropertySource.ParentObject)
        {
        }
    }

    /// <summary>
    /// A property shown as several properties put together by a format string.
    /// </summary>
    [DataContract]
    public class MultiplePropertyDescriptor : QcPropertyDescriptor
    {
        [DataMember]
        private string format;
        [DataMember]
        private IList<QcPropertyDescriptor> innerDescriptors;

        /// <summary>
        /// The caller's list instance is kept as is, so later changes to it show through
        /// InnerDescriptors.
        /// </summary>
        public MultiplePropertyDescriptor(string propertyName, IList<QcPropertyDescriptor> innerDescriptors, string format)
            : base(propertyName, QcPropertySource.Multiple)
        {
            this.innerDescriptors = innerDescriptors;
            this.format = format;
        }

        public IList<QcPropertyDescriptor> InnerDescriptors
        {
            get { return innerDescriptors; }
        }

        public string Format
        {
            get { return format; }
        }
    }
}
