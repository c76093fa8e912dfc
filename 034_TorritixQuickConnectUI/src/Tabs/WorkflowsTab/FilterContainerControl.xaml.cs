/*
 * Edits a list of parent containers stored as ContainerNode ids and shows them as ContainerEntry
 * items resolved through the connector. Replacing ParentContainers or ConnectionData rebuilds
 * Entries from scratch. After that, the add and remove commands update ParentContainers and
 * Entries side by side, because changing the collection's contents does not trigger the rebuild. A
 * dictionary remembers stored ids whose resolved entry carries a different Id, so commands that
 * work on displayed entries can find the stored node.
 */
using NLog;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.BasicControls;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon.Commands;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
	/// <summary>
	/// Interaction logic for FilterContainerControl.xaml
	/// </summary>
	public partial class FilterContainerControl : UserControl
	{
		private static Logger _log = LogManager.GetCurrentClassLogger();

		public static readonly DependencyProperty ConnectionDataProperty = DependencyProperty.Register("ConnectionData", typeof(ConnectionData), typeof(FilterContainerControl), new PropertyMetadata(ConnectionDataChangedCallback));
		public static readonly DependencyProperty SelectedContainerProperty = DependencyProperty.Register("SelectedContainer", typeof(ContainerEntry), typeof(FilterContainerControl), new PropertyMetadata(null));
		public static readonly DependencyProperty ParentContainersProperty = DependencyProperty.Register("ParentContainers", typeof(ContainerNodeCollection), typeof(FilterContainerControl), new PropertyMetadata(ParentContainersChangedCallback));
		public static readonly DependencyProperty EntriesProperty = DependencyProperty.Register("Entries", typeof(ObservableCollection<ContainerEntry>), typeof(FilterContainerControl), new PropertyMetadata(null));
		public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(FilterContainerControl), new PropertyMetadata(null));

		/// <summary>
		/// Maps a resolved entry Id to its stored node id, recorded only for nodes whose lookup
		/// returned a different Id. For example, node "a" resolving to an entry with Id "A" records
		/// "A" mapped to "a".
		/// </summary>
		private Dictionary<string, string> containersIDsMapping;

		public ConnectionData ConnectionData
		{
			get { return (ConnectionData)GetValue(ConnectionDataProperty); }
			set { SetValue(ConnectionDataProperty, value); }
		}

		public ContainerEntry SelectedContainer
		{
			get { return (ContainerEntry)GetValue(SelectedContainerProperty); }
			set { SetValue(SelectedContainerProperty, value); }
		}

		public ContainerNodeCollection ParentContainers
		{
			get { return (ContainerNodeCollection)GetValue(ParentContainersProperty); }
			set { SetValue(ParentContainersProperty, value); }
		}

		public ObservableCollection<ContainerEntry> Entries
		{
			get { return (ObservableCollection<ContainerEntry>)GetValue(EntriesProperty); }
			set { SetValue(EntriesProperty, value); }
		}

		public string Description
		{
			get { return (string)GetValue(DescriptionProperty); }
			set { SetValue(DescriptionProperty, value); }
		}

		public FilterContainerControl()
		{
			InitializeComponent();
			Entries = new ObservableCollection<ContainerEntry>();
			containersIDsMapping = new Dictionary<string, string>();
			CommandBindings.Add(new CommandBinding(ConfigurationCommands.CommandAddDNContainer, ExecutedAddDNContainer, CanExecuteAddDNContainer));
			CommandBindings.Add(new CommandBinding(ConfigurationCommands.CommandRemoveDNContainer, ExecutedRemoveDNContainer, CanExecuteRemoveDNContainer));
		}

		/// <summary>
		/// Rebuilds both Entries and the id mapping in ParentContainers order; with no
		/// ParentContainers, both stay empty. Each node is looked up on the connector, with a
		/// not-resolved placeholder used when there is no connector or the lookup throws.
		/// </summary>
		private void RefillEntries()
		{
			Entries.Clear();
			containersIDsMapping.Clear();

			if (ParentContainers != null)
			{
				foreach (var node in ParentContainers)
				{
					ContainerEntry entry = null;
					if (ConnectionData == null || ConnectionData.Connector == null)
					{
						entry = CreateNotResolvedContainerEntry(node);
					}
					else
					{
						try
						{
							entry = ConnectionData.Connector.LookupContainerById(node.ContainerId);
						}
						catch (System.Exception ex)
						{
							_log.DebugException(string.Format("Failed to lookup container. id: {0}", node.ContainerId), ex);
							entry = CreateNotResolvedContainerEntry(node);
						}
					}
					
					Entries.Add(entry);
					// Only differing ids are recorded, so removing or re-adding an entry can map
					// its displayed Id back to the stored one.
					if (!entry.Id.Equals(node.ContainerId))
					{
						containersIDsMapping.Add(entry.Id, node.ContainerId);
					}
				}
			}
		}

		private ContainerEntry CreateNotResolvedContainerEntry(ContainerNode fromNode)
		{
			return new ContainerEntry { DisplayName = fromNode.ContainerId, Id = fromNode.ContainerId, ParentPrintablePath = "<not resolved>" };
		}

		#region Remove CommandBinding

		void CanExecuteRemoveDNContainer(object sender, CanExecuteRoutedEventArgs e)
		{
			// Removal acts on the selected entry, so it needs a selection.
			e.CanExecute = SelectedContainer != null;
		}

		/// <summary>
		/// The stored key comes from the mapping when the entry resolved to a different Id. With
		/// "A" mapped to "a", removing the selected entry removes node "a" from ParentContainers
		/// and then the entry from Entries; otherwise the entry's own Id is the key.
		/// </summary>
		void ExecutedRemoveDNContainer(object sender, ExecutedRoutedEventArgs e)
		{
			_log.Debug("Removing selected container, ID = {0}", SelectedContainer.Id);
			string key;

			if (containersIDsMapping.ContainsKey(SelectedContainer.Id))
			{
				key = containersIDsMapping[SelectedContainer.Id];
				containersIDsMapping.Remove(SelectedContainer.Id);
			}
			else
			{
				key = SelectedContainer.Id;
			}
			ParentContainers.Remove(key);
			Entries.Remove(SelectedContainer);
		}

		#endregion

		#region Add CommadnBinding

		void CanExecuteAddDNContainer(object sender, CanExecuteRoutedEventArgs e)
		{
			// Adding needs a connector, because the picker dialog browses it.
			e.CanExecute = ConnectionData != null && ConnectionData.Connector != null;
		}

		void ExecutedAddDNContainer(object sender, ExecutedRoutedEventArgs e)
		{
			DNContainerInput page = new DNContainerInput();
			page.PageIcon = ConnectionData.ConnectorIcon;
			page.ConnectedSystem = ConnectionData.Connector;
			bool? ret = CommonDialog.ShowDialog(page);

			if (ret.GetValueOrDefault() == true)
			{
				string selectedContainerId = page.SelectedObject.Id;
				// If the picked Id was already shown as a resolved id of another stored id, the
				// stored node is replaced by the picked Id and the mapping is dropped. No new
				// entry is added, since one is already listed; in the "A"/"a" example, node "a"
				// becomes node "A". Any other pick appends both an entry and a node.
				if (containersIDsMapping.ContainsKey(selectedContainerId))
				{
					string oldId = containersIDsMapping[selectedContainerId];
					if (!oldId.Equals(selectedContainerId))
					{
						ParentContainers.Remove(oldId);
						ParentContainers.Add(new ContainerNode(selectedContainerId));
						containersIDsMapping.Remove(selectedContainerId);
					}
				}
				else
				{
					Entries.Add(page.SelectedObject);
					ParentContainers.Add(new ContainerNode(selectedContainerId));
				}
			}
		}

		#endregion

		/// <summary>
		/// Fires when the collection instance is replaced, not when items are added or removed, so
		/// a newly bound list is shown in full.
		/// </summary>
		private static void ParentContainersChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as FilterContainerControl;
			control.RefillEntries();
		}

		/// <summary>
		/// A new connection can resolve the same ids differently, so the whole list is rebuilt.
		/// </summary>
		private static void ConnectionDataChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as FilterContainerControl;
			control.RefillEntries();
		}
	}
}
