/*
 * Abstract base for property descriptors: a name, a source kind and a searchable flag, each
 * serialized as a data member. The KnownType list lets a DataContractSerializer resolve each
 * listed subclass when a value typed as the base crosses a service boundary.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[KnownType(typeof(QcImagePropertyDescriptor))]
	[KnownType(typeof(QcCustomPropertyDescriptor))]
	[KnownType(typeof(MultiplePropertyDescriptor))]
	[KnownType(typeof(QcAttributePropertyDescriptor))]
	[DataContract]
	[KnownType(typeof(QcPropertyPropertyDescriptor))]
	[KnownType(typeof(QcNestedOperationsPropertyDescriptor))]
	[KnownType(typeof(QcParentObjectPropertyDescriptor))]
	public abstract class QcPropertyDescriptor : IEquatable<QcPropertyDescriptor>{
		[DataMember]
		private string propertyName;
		[DataMember]
		private QcPropertySource propertySource;
		/// <summary>
		/// Defaults to true; subclasses switch it off as needed, as the image descriptor does.
		/// </summary>
		[DataMember]
		private bool isSearchable = true;

		public QcPropertyDescriptor(string propertyName, QcPropertySource propertySource)
		{
			this.propertyName = propertyName;
			this.propertySource = propertySource;
		}

		public string PropertyName { get {
			return this.propertyName; } set {
			this.propertyName = value; } }

		public virtual string PropertyDisplayName { get {
			return this.PropertyName; } }

		public QcPropertySource PropertySource { get {
			return this.propertySource; } set {
			this.propertySource = value; } }

		public bool IsSearchable { get {
			return this.isSearchable; } set {
			this.isSearchable = value; } }

		/// <summary>
		/// Descriptors are equal when their sources match and their names match ignoring case, e.g.
		/// "Mail" and "MAIL" from the same source.
		/// </summary>
		public bool Equals(QcPropertyDescriptor other)
		{
			if (object.ReferenceEquals(this, other))
				return true;
			if (object.ReferenceEquals(other, null))
				return false;
			return propertySource == other.propertySource && string.Equals(this.propertyName, other.propertyName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Hashes only the name, case-insensitively, so equal descriptors hash alike; two
		/// descriptors differing only in source share a hash but stay unequal.
		/// </summary>
		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(this.propertyName);
		}

	}
}
