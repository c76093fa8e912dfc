/*
 * Keeps a list of naming contexts, each a DN with checked and manually-added flags, as a single
 * XML string in the connection parameter collection under the descriptor's name. Every read parses
 * that string into a new list. Each change method rereads the list, edits it, rewrites the whole
 * string and stores it through ConnectionParameterTools. Editing a list returned by Value or
 * GetValue therefore changes nothing that is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;

namespace Torritix.QuickConnect.Connectors.GenericLDAPConnector
{
	public class NamingContextsParameter
	{
		private NamingContextsParameterDescription desc;
		private Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameterCollection connectionParameters;

		public NamingContextsParameter(Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameterCollection connectionParameters, NamingContextsParameterDescription desc)
		{
			this.connectionParameters = connectionParameters;
			this.desc = desc;
		}

		public IList<NamingContextConfiguration> Value
		{
			get
			{
				return GetValue();
			}
		}

		/// <summary>
		/// Falls back to a copy of the descriptor's default list when nothing is stored or the
		/// stored XML holds no context elements.
		/// </summary>
		public IList<NamingContextConfiguration> ValueWithDefault
		{
			get
			{
				IList<NamingContextConfiguration> naming = this.Value;
				
				if(naming.Count == 0)
				{
					naming = this.desc.DefaultValue.ToArray();
				}
				return naming;
			}
		}
		/// <summary>
		/// Entries match by DN using an ordinal, case-insensitive comparison. With a stored
		/// "DC=Corp,DC=Local" and an argument "dc=corp,dc=local", the stored entry's flags are
		/// overwritten but its DN keeps its original casing. Only the first match is updated, and
		/// the list is written back in every case.
		/// </summary>
		public void SetNamingContext(NamingContextConfiguration nc)
		{
			IList<NamingContextConfiguration> contexts = this.GetValue();
			bool updated = false;
			foreach (NamingContextConfiguration it in contexts)
			{
				if (string.Equals(it.Dn, nc.Dn, StringComparison.OrdinalIgnoreCase))
				{
					it.IsChecked = nc.IsChecked;
					it.IsManuallyAdded = nc.IsManuallyAdded;
					updated = true;
					break;
				}
			}

			if (!updated)
			{
				contexts.Add(nc);
			}

			{
				var serializedVal = WriteNamingContextsToString(contexts);
				ConnectionParameterTools.SetValueOrDeleteIfNull(this.connectionParameters, desc.Name, serializedVal, false);
			}
		}
		
		
		/// <summary>Adds the naming context (if needed) and persists the data. </summary>
		public bool AddNamingContext(NamingContextConfiguration nc)
		{
			// Returns true only when no entry had the same DN (case-insensitively), in which case
			// the argument is appended and stored. An existing entry is left unchanged, flags
			// included, and nothing is written.
			IList<NamingContextConfiguration> contexts = this.GetValue();
			bool found = false;
			foreach (NamingContextConfiguration it in contexts)
			{
				if (string.Equals(it.Dn, nc.Dn, StringComparison.OrdinalIgnoreCase))
				{
					found = true;
					break;
				}
			}

			if (!found)
			{
				contexts.Add(nc);
				var serializedVal = WriteNamingContextsToString(contexts);
				ConnectionParameterTools.SetValueOrDeleteIfNull(this.connectionParameters, desc.Name, serializedVal, false);
			}
			
			return(!found);
		}

		public void DeleteNamingContext(NamingContextConfiguration nc)
		{
			IList<NamingContextConfiguration> contexts = this.GetValue();
			// Drops every entry whose DN matches, duplicates included, and writes the result even
			// when nothing matched; an emptied list is stored as a contexts root with no children.
			IEnumerable<NamingContextConfiguration> newNotSelected = contexts.Where(i => !string.Equals(i.Dn, nc.Dn, StringComparison.OrdinalIgnoreCase));

			var serializedVal = WriteNamingContextsToString(newNotSelected.ToArray());
			ConnectionParameterTools.SetValueOrDeleteIfNull(this.connectionParameters, desc.Name, serializedVal, false);
		}

		/// <summary>
		/// Returns a new list on each call; a null or empty stored value gives an empty list.
		/// </summary>
		public IList<NamingContextConfiguration> GetValue()
		{
			List<NamingContextConfiguration> naming = new List<NamingContextConfiguration>();
			var serializedVal = ConnectionParameterTools.GetValueOrNull(this.connectionParameters, desc.Name);
			if(!string.IsNullOrEmpty(serializedVal))
			{
				naming.AddRange(ReadNamingContextsFromString(serializedVal));
			}
		
			return naming;
		}


		/// <summary>
		/// Writes a contexts root with one context element per entry holding dn, isChecked and
		/// isManuallyAdded in that order; bool.ToString writes "True" or "False", which bool.Parse
		/// reads back.
		/// </summary>
		private static string WriteNamingContextsToString(IList<NamingContextConfiguration> contexts)
		{
			var sb = new StringBuilder();
			using (XmlWriter writer = System.Xml.XmlWriter.Create(sb))
			{

				writer.WriteStartElement("contexts");

				foreach (NamingContextConfiguration it in contexts)
				{
					writer.WriteStartElement("context");

					writer.WriteElementString("dn", it.Dn);
					writer.WriteElementString("isChecked", it.IsChecked.ToString());
					writer.WriteElementString("isManuallyAdded", it.IsManuallyAdded.ToString());
					
					writer.WriteEndElement();		// item
				}

				writer.WriteEndElement();			// Root element

				// Closing flushes the writer into the StringBuilder; reading sb before that could
				// return a truncated document.
				writer.Close();
				return sb.ToString();
			}
		}


		private static IList<NamingContextConfiguration> ReadNamingContextsFromString(string input)
		{
			List<NamingContextConfiguration> result = new List<NamingContextConfiguration>();

			using (XmlReader reader = System.Xml.XmlReader.Create(new StringReader(input)))
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == "context")
						{
							// The three children are read in a fixed order. A reordered or absent
							// child makes ReadElementString throw XmlException, and a flag other
							// than true or false makes bool.Parse throw FormatException. The outer
							// loop passes over elements other than context.
							reader.ReadStartElement("context");
							var serObj = new NamingContextConfiguration
							{
								Dn = reader.ReadElementString("dn"),
								IsChecked = bool.Parse(reader.ReadElementString("isChecked")),
								IsManuallyAdded = bool.Parse(reader.ReadElementString("isManuallyAdded")),
							};
						
							result.Add(serObj);
						}
					}
				}
			}

			return result;
		}
	}
}
