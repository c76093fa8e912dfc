using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// What the service tells a client about one installed extension.
	/// </summary>
	[DataContract]
	public class ExtensionInfo
	{
		[DataMember]
		public string Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public ExtensionTargets ExtensionUsage { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
