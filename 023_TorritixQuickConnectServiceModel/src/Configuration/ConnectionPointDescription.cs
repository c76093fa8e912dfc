using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using NLog;
using Torritix.QuickConnect.UnifiedConnectorModel;


using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
	public class ConnectionPointDescription : IConnectionPointDescription, IXmlSerializable
	{
		string _companyName;

		public string CompanyName
		{
			get { return _companyName; }
			set { _companyName = value; }
		}

		string _productName;

		public string ProductName
		{
			get { return _productName; }
			set { _productName = value; }
		}

		string _productVersion;

		public string ProductVersion
		{
			get { return _productVersion; }
			set { _productVersion = value; }
		}

		Guid _protocolVersionRev;

		public Guid ProtocolVersion
		{
			get { return _protocolVersionRev; }
			set { _protocolVersionRev = value; }
		}

		string _serviceURL;

		public string ServiceURL
		{
			get { return _serviceURL; }
			set { _serviceURL = value; }
		}

		// In TCP/IP parlance: "Connection ID", i.e., { Source Service ID, Source URL, Destination Service ID, Destination URL }
		Guid _connectionId;

		public Guid ConnectionId
		{
			get { return _connectionId; }
			set { _connectionId = value; }
		}

		string _quickConnectServiceDNSName;

		public string QuickConnectServiceDNSName
		{
			get { return _quickConnectServiceDNSName; }
			set { _quickConnectServiceDNSName = value; }
		}

		DateTime _lastUpdated;

		public DateTime LastUpdated
		{
			get { return _lastUpdated; }
			set { _lastUpdated = value; }
		}

		// Replication group defines all replicas for one "service object", e.g.,
		// all replicas of lead captured by Marketo
		Guid _replicationGroupId;

		public Guid ReplicationGroupId
		{
			get { return _replicationGroupId; }
			set { _replicationGroupId = value; }
		}

		// Service ID is ID of agent. There may be several services, like QC Console, QC Agent and
		// QC Workflow Agent. Each maintains their own connection points.
		private Guid _serviceID_Rev;

		public Guid ServiceId
		{
			get { return _serviceID_Rev; }
			set { _serviceID_Rev = value; }
		}

		string _site;

		public string Site
		{
			get { return _site; }
			set { _site = value; }
		}

		IList<string> _supportedActions;

		public IList<string> SupportedActions
		{
			get { return _supportedActions; }
			set { _supportedActions = value; }
		}

		int _updatePeriod;

		public int UpdatePeriod
		{
			get { return _updatePeriod; }
			set { _updatePeriod = value; }
		}


		/// <summary>
		/// Every property starts non-null so a fresh instance can be written at once. WriteXml
		/// iterates SupportedActions, so it throws if that list is later set to null.
		/// </summary>
		public ConnectionPointDescription()
		{
			CompanyName = string.Empty;
			ProductName = string.Empty;
			ProductVersion = string.Empty;
			ProtocolVersion = Guid.Empty;
			ServiceURL = string.Empty;
			ConnectionId = Guid.Empty;
			QuickConnectServiceDNSName = string.Empty;
			LastUpdated = DateTime.MinValue;
			ReplicationGroupId = Guid.Empty;
			ServiceId = Guid.Empty;
			Site = string.Empty;
			SupportedActions = new string[0];
			UpdatePeriod = 0;
		}

		/// <summary>
		/// Copies any description into this serializable class, so it can travel over WCF.
		/// </summary>
		public ConnectionPointDescription(IConnectionPointDescription source)
		{
			CompanyName = source.CompanyName;
			ProductName = source.ProductName;
			ProductVersion = source.ProductVersion;
			ProtocolVersion = source.ProtocolVersion;
			ServiceURL = source.ServiceURL;
			ConnectionId = source.ConnectionId;
			QuickConnectServiceDNSName = source.QuickConnectServiceDNSName;
			LastUpdated = source.LastUpdated;
			ReplicationGroupId = source.ReplicationGroupId;
			ServiceId = source.ServiceId;
			Site = source.Site;
			SupportedActions = new List<string>(source.SupportedActions ?? new string[0]);
			UpdatePeriod = source.UpdatePeriod;
		}

		public string XmlRepresentation
		{
			get
			{
				return XmlTools.GetXmlRepresentation(this);
			}
		}

		/// <summary>
		/// Following the IXmlSerializable convention, no schema is supplied.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads the first connection-point-description element up to its end tag, and if there is none,
		/// nothing changes. Absent elements keep their current values and unknown names are
		/// ignored. A malformed Guid, date or number throws FormatException.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			int outerDepth = reader.Depth;
			bool wrapped = reader.NodeType == XmlNodeType.Element && reader.Name != "connection-point-description";
			if (reader.ReadToFollowing("connection-point-description"))
			{
				int ownDepth = reader.Depth;
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == ownDepth)
						break;
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == "company-name")
							CompanyName = reader.ReadString();
						else
							if (reader.Name == "product-name")
								ProductName = reader.ReadString();
							else
								if (reader.Name == "product-version")
									ProductVersion = reader.ReadString();
								else
									if (reader.Name == "protocol-version")
										ProtocolVersion = new Guid(reader.ReadString());
									else
										if (reader.Name == "service-url")
											ServiceURL = reader.ReadString();
										else
											if (reader.Name == "connection-id")
												ConnectionId = new Guid(reader.ReadString());
											else
												if (reader.Name == "qc-service-dns-name")
													QuickConnectServiceDNSName = reader.ReadString();
												else
													if (reader.Name == "last-updated")
														LastUpdated = DateTime.Parse(reader.ReadString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
													else
														if (reader.Name == "replication-group-id")
															ReplicationGroupId = new Guid(reader.ReadString());
														else
															if (reader.Name == "service-id")
																ServiceId = new Guid(reader.ReadString());
															else
																if (reader.Name == "site")
																	Site = reader.ReadString();
																else
																	if (reader.Name == "supported-action")
																	{
																		// The default list, or any read-only one a caller
																		// assigned, is copied before the first Add, because
																		// Add on a read-only IList throws. Actions already
																		// present are kept and new ones appended.
																		if (SupportedActions.IsReadOnly)
																			SupportedActions = new List<string>(SupportedActions);
																		SupportedActions.Add(reader.ReadString());
																	}
																	else
																		if (reader.Name == "update-period")
																			UpdatePeriod = int.Parse(reader.ReadString());
					}
				}
				reader.Read();
				if (wrapped)
				{
					while (!(reader.NodeType == XmlNodeType.EndElement && reader.Depth == outerDepth) && reader.Read())
					{
					}
					reader.Read();
				}
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("connection-point-description");

			writer.WriteElementString("company-name", CompanyName);
			writer.WriteElementString("product-name", ProductName);
			writer.WriteElementString("product-version", ProductVersion);
			// "B" writes the Guid in braces, a form that new Guid(string) in ReadXml accepts.
			writer.WriteElementString("protocol-version", ProtocolVersion.ToString("B"));
			writer.WriteElementString("service-url", ServiceURL);
			writer.WriteElementString("connection-id", ConnectionId.ToString("B"));
			writer.WriteElementString("qc-service-dns-name", QuickConnectServiceDNSName);
			// Written without time zone or fractional seconds, so a round trip drops sub-second
			// precision. ReadXml treats the text as UTC and returns it converted to local time.
			writer.WriteElementString("last-updated", LastUpdated.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("replication-group-id", ReplicationGroupId.ToString("B"));
			writer.WriteElementString("service-id", ServiceId.ToString("B"));
			writer.WriteElementString("site", Site);
			// Written and read with the current culture, unlike last-updated.
			writer.WriteElementString("update-period", UpdatePeriod.ToString());

			// Actions follow update-period, one element each. ReadXml matches by name, so element
			// order does not matter.
			foreach (string action in SupportedActions)
			{
				writer.WriteElementString("supported-action", action);
			}

			writer.WriteEndElement();
		}

		static readonly Logger log = LogManager.GetCurrentClassLogger();
	}
}
