/*
 * Describes a property built from several inner descriptors combined through a format string,
 * tagged with source Multiple and marked searchable.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[DataContract]
	public class MultiplePropertyDescriptor : QcPropertyDescriptor{
		private string _format;
		private IList<QcPropertyDescriptor> _innerDescriptors = new List<QcPropertyDescriptor>();

		public MultiplePropertyDescriptor(string propertyName, IList<QcPropertyDescriptor> innerDescriptors, string format) : base(propertyName, QcPropertySource.Multiple)
		{
			// Stores the caller's list reference directly, replacing the initial empty list;
			// passing null leaves InnerDescriptors null.
			_innerDescriptors = innerDescriptors;
			_format = format;
			IsSearchable = true;
		}

		public IList<QcPropertyDescriptor> InnerDescriptors { get {
			return this._innerDescriptors; } }

		public string Format { get {
			return this._format; } }
	}
}
