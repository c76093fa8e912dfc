/*
 * An editor for which containers a connection's scope includes, shown as a checkbox tree browsed
 * from the live connector. On first load, the top level is filled and each node is marked from the
 * stored Scope. Children are fetched lazily on first expansion and marked the same way. Saving
 * walks the tree and rebuilds Scope as a list of differences: every top-level node plus each
 * deeper node whose state differs from its parent's. DataContextChanged must supply a
 * ConnectionData before Loaded, because filling, marking and saving all read _data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.DataContexts;
using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using NLog;
using Torritix.QuickConnect.UI.Properties;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab
{
    /// <summary>
    /// Interaction logic for EditScopeTab.xaml
    /// </summary>
    public partial class EditScopeTab : AdvancedUserControl
    {
        /// <summary>
        /// Backs Scope, which DataContextChanged sets from the connection's Scope. SaveNodesStates
        /// clears and refills it in place.
        /// </summary>
        public static readonly DependencyProperty ScopeProperty = DependencyProperty.Register("Scope", typeof(ScopeNodeCollection),
            typeof(EditScopeTab), new PropertyMetadata(null));

        private static Logger _log = LogManager.GetCurrentClassLogger();

        private ConnectionData _data;
        /// <summary>
        /// Maps a scope container ID to the connector's entry for it, as looked up in
        /// LoadNodesStates. SetNodeState uses these entries to test whether a scope entry lies
        /// beneath a node.
        /// </summary>
        private Dictionary<string, ContainerEntry> _containers = new Dictionary<string, ContainerEntry>();
        /// <summary>
        /// Maps a connector entry's Id back to the scope container ID it was looked up by, so
        /// SetNodeState can find a tree node's own scope entry. It is filled only in
        /// LoadNodesStates.
        /// </summary>
        private Dictionary<string, string> _containersIDsMapping = new Dictionary<string, string>();
        /// <summary>
        /// Pairs each saved scope entry with its container entry for the advanced dialog. It is
        /// rebuilt together with Scope.
        /// </summary>
        private List<ScopeEntry> _scopeContainers = new List<ScopeEntry>();
        /// <summary>
        /// Ensures the tree is filled and marked only on the first Loaded, since WPF can raise
        /// Loaded again.
        /// </summary>
        private bool _initialUpdated;
        private ICommand _advancedCommand;

        public ICommand AdvancedCommand
        {
            get
            {
                if (_advancedCommand == null)
                {
                    _advancedCommand = new DelegateCommand<object>(o => OpenAdvancedPage());
                }

                return _advancedCommand;
            }
        }

        private void OpenAdvancedPage()
        {
            // Rebuilds Scope from the current checkboxes first, otherwise the dialog would show
            // the state from the last save; an unfilled tree leaves the scope as it is.
            if (treeContainers.Items.Count > 0)
                SaveNodesStates();

            // The dialog receives _scopeContainers. With an empty tree this is whatever the last
            // save left, or an empty list.
            EditScopeAdvancedDialog dlg = new EditScopeAdvancedDialog();
            CommonDialog.ShowDialog(dlg, _scopeContainers);
        }

        public ScopeNodeCollection Scope
        {
            get
            {
                return (ScopeNodeCollection)GetValue(ScopeProperty);
            }
            set
            {
                SetValue(ScopeProperty, value);
            }
        }

        public EditScopeTab()
        {
            this.InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(EditScope_DataContextChanged);
            this.Loaded += new RoutedEventHandler(EditScope_Loaded);
        }

        /// <summary>
        /// The tree holds the scope only once Loaded has filled it; an unfilled tree (tab never
        /// shown, connector not connected) leaves the connection's scope as it is.
        /// </summary>
        public void ApplyDataChange()
        {
            if (treeContainers.Items.Count > 0)
                SaveNodesStates();
        }

        void EditScope_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A direct cast, so the context is expected to be a ConnectionData. Without connector
            // config or container support, the tree is collapsed and the first grid row shrinks to
            // fit its content.
            _data = (ConnectionData)this.DataContext;
            if (_data.ConnectorConfig == null || !_data.ConnectorConfig.SupportsContainers)
            {
                TreeGrid.Visibility = Visibility.Collapsed;
                MainGrid.RowDefinitions[0].Height = GridLength.Auto;
            }
            Scope = _data.Connection.Scope;
        }

        private void EditScope_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_initialUpdated)
            {
                FillTree(null);
                LoadNodesStates();

                _initialUpdated = true;
            }
        }

        public void FillTree(CustomTreeViewItem parent)
        {
            // Does nothing unless the connector is connected and BrowseInit accepts the start
            // point, which is null for top-level containers or otherwise the parent's entry. Pages
            // of up to 100 entries are added until BrowseNext reports done.
            IQcConnector connector = _data.Connector;
            if (connector != null && connector.State == ConnectionState.Connected)
            {
                if (connector.BrowseInit(parent == null ? null : parent.ItemData))
                {
                    bool done = false;
                    while (!done)
                    {
                        List<ContainerEntry> containers = connector.BrowseNext(100, out done);
                        AddNodes(parent, containers.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Used for initial update only.
        /// </summary>
        public void LoadNodesStates()
        {
            using (treeContainers.Items.DeferRefresh())
            {
                // Runs inside DeferRefresh, so the items view refreshes once at the end. An empty
                // scope is shown as every top-level node included along with its children.
                if (_data.Connector != null && _data.Connector.State == ConnectionState.Connected)
                {
                    if (Scope.Count == 0)
                    {
                        foreach (CustomTreeViewItem node in treeContainers.Items)
                        {
                            node.IsIncluded = true;
                            node.IsChildrenIncluded = true;
                        }

                        return;
                    }

                    _containers.Clear();
                    // If resolving one entry raises a FaultException, the entry is logged and
                    // skipped, so it marks no node. A CommunicationException is rethrown to the
                    // caller.
                    foreach (ScopeNode scopeNode in Scope)
                    {
                        try
                        {
                            ContainerEntry containerEntry = _data.Connector.LookupContainerById(scopeNode.Container.ContainerId);
                            _containers.Add(scopeNode.Container.ContainerId, containerEntry);
                            _containersIDsMapping.Add(containerEntry.Id, scopeNode.Container.ContainerId);
                        }
                        catch (FaultException ex)
                        {
                            _log.WarnException(string.Empty, ex);
                            continue;
                        }
                        catch (CommunicationException)
                        {
                            throw;
                        }
                    }

                    // Only top-level nodes are marked here; deeper nodes are marked when first
                    // expanded, through the handler set in AddNodes.
                    foreach (CustomTreeViewItem node in treeContainers.Items)
                    {
                        SetNodeState(node);
                    }
                }
            }
        }

        /// <summary>
        /// A node with its own scope entry takes that entry's type for itself and its children.
        /// Then the first scope entry of the opposite type (or of any type, when the node has no
        /// entry) whose container lies beneath the node sets IsChildrenIncluded from its type.
        /// Example: with scope A Include and B Exclude, where B is under A, node A becomes included
        /// with IsChildrenIncluded false.
        /// </summary>
        private void SetNodeState(CustomTreeViewItem node)
        {
            if (_data == null)
            {
                _log.Error("Data context is empty while setting node state");
                return;
            }            

            ContainerEntry parent = node.ItemData;
            string parentId = node.ItemData.Id;

            bool subNodeFound = false;
            ScopeNode subNodeTemp = null;
            if (_containersIDsMapping.ContainsKey(node.ItemData.Id))
            {
                subNodeTemp = Scope[_containersIDsMapping[node.ItemData.Id]];
                node.IsIncluded = subNodeTemp.Type == ScopeEntryType.Include;
                node.IsChildrenIncluded = node.IsIncluded;
            }            

            foreach (ScopeNode possibleChild in GetPossibleChilds(subNodeTemp)) 
            {
                ContainerEntry child;
                if (_containers.TryGetValue(possibleChild.Container.ContainerId, out child) && IsParent(parent, child))
                {
                    subNodeFound = true;

                    // Setting IsExpanded to true raises the Expanded handler from AddNodes, which
                    // loads and marks the children on first expansion. Collapsing right afterwards
                    // restores the view.
                    node.IsExpanded = true;
                    node.IsExpanded = false;

                    switch (possibleChild.Type)
                    {
                        case ScopeEntryType.Include:
                            node.IsChildrenIncluded = true;
                            break;
                        case ScopeEntryType.Exclude:
                            node.IsChildrenIncluded = false;
                            break;
                        default:
                            break;
                    }

                    break;
                }
            }

            // A node with no entry of its own and none beneath it copies its parent node's state.
            // A top-level node keeps the state it already has.
            if (!subNodeFound && subNodeTemp == null && node.Parent is CustomTreeViewItem)
            {
                node.IsIncluded = (node.Parent as CustomTreeViewItem).IsIncluded;
                node.IsChildrenIncluded = node.IsIncluded;
            }
        }

        /// <summary>
        /// With no node, the whole Scope is returned. Otherwise a new collection holds only the
        /// entries whose type differs from the node's, e.g. the Exclude entries for an Include
        /// node.
        /// </summary>
        private ScopeNodeCollection GetPossibleChilds(ScopeNode node)
        {
            ScopeNodeCollection childs = node == null ? Scope : new ScopeNodeCollection();
            if (node != null)
            {
                foreach (var scopeNode in Scope)
                {
                    if (scopeNode.Type != node.Type)
                        childs.Add(scopeNode);
                }
            }
            return childs;
        }

        private bool IsParent(ContainerEntry parent, ContainerEntry possibleChild)
        {
            return _data.Connector.IsParent(parent, possibleChild);
        }

        /// <summary>
        /// Example: root R included, child C excluded, grandchild G included, and sibling D
        /// included gives R Include, C Exclude and G Include; D matches its parent and is not
        /// recorded. Nodes never expanded have no children in the tree, so nothing beneath them is
        /// saved.
        /// </summary>
        private void SaveNodesStates()
        {
            Scope.Clear();
            _scopeContainers.Clear();

            foreach (CustomTreeViewItem node in treeContainers.Items)
            {
                ScopeNode child = new ScopeNode(new ContainerNode(node.ItemData.Id), node.IsIncluded ? ScopeEntryType.Include : ScopeEntryType.Exclude);
                Scope.Add(child);
                _scopeContainers.Add(new ScopeEntry(node.ItemData, child.Type));
                SaveNodeState(node);
            }
        }

        private void SaveNodeState(CustomTreeViewItem parent)
        {
            foreach (CustomTreeViewItem node in parent.Items)
            {
                // Records a child only where its state differs from its parent's.
                if (node.IsIncluded == !parent.IsIncluded)
                {
                    ScopeNode child = new ScopeNode(new ContainerNode(node.ItemData.Id), node.IsIncluded ? ScopeEntryType.Include : ScopeEntryType.Exclude);
                    Scope.Add(child);
                    _scopeContainers.Add(new ScopeEntry(node.ItemData, child.Type));
                }

                SaveNodeState(node);
            }
        }

        private void AddNodes(CustomTreeViewItem parent, ContainerEntry[] nodes)
        {
            foreach (ContainerEntry item in nodes)
            {
                CustomTreeViewItem node = new CustomTreeViewItem(item);
                node.IsCheckBoxVisible = true;

                // The tree is filled once, on first expansion, guarded by IsExpandedOnce. The new
                // children are then marked from Scope, refining the states AddNodes copied from
                // the parent.
                node.Expanded += delegate
                {
                    if (!node.IsExpandedOnce)
                    {
                        node.IsExpandedOnce = true;
                        FillTree(node);
                        foreach (CustomTreeViewItem n in node.Items)
                        {
                            SetNodeState(n);
                        }
                    }
                };

                // A child starts with its parent's included and children-included states.
                if (parent != null)
                {
                    node.IsIncluded = parent.IsIncluded;
                    node.IsChildrenIncluded = parent.IsChildrenIncluded;
                    parent.Items.Add(node);
                }
                else
                {
                    treeContainers.Items.Add(node);
                }

                node.CommandBindings.Add(new CommandBinding(CustomTreeViewItem.StateChanged, node.ExecutedStateChanged));
            }
        }
    }
}
