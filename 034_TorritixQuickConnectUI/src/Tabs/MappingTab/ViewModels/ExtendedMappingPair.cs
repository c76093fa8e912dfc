/*
 * Wraps one oriented pair of linked object types for display, together with the names and icons of
 * the connection on each side. The constructor creates a MappingPairPageViewModel that is handed
 * this instance, and the mapping-status and test-mode counter events are passed straight to it.
 * Equality and hashing use the pair Id plus the left connection Id, so the same linked pair seen
 * from each of its two connections gives two unequal entries.
 */
using System;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Common.Configuration2;
using Torritix.QuickConnect.UI.Utils;
using Torritix.QuickConnect.ServiceModel;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using System.Windows;
using Torritix.QuickConnect.UI.Tabs.ConnectionsTab.ViewModels;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
using NLog;

namespace Torritix.QuickConnect.UI.Tabs.MappingTab.ViewModels
{
    public class ExtendedMappingPair : Notifier, IEquatable<ExtendedMappingPair>
    {
        /// <summary>
        /// Stays null until ObjectTypesPair is assigned; AreMappingRulesConfigured and ToString
        /// both allow for that.
        /// </summary>
        private OrientedLinkedObjectTypesPair _objectTypesPair;
        public string LeftConnectionName
        {
            get;
            set;
        }
        public string RightConnectionName
        {
            get;
            set;
        }
        public System.Windows.Media.ImageSource LeftConnectionBigIcon
        {
            get;
            set;
        }
        public System.Windows.Media.ImageSource LeftConnectionIcon
        {
            get;
            set;
        }
        public System.Windows.Media.ImageSource RightConnectionIcon
        {
            get;
            set;
        }
        public OrientedLinkedObjectTypesPair ObjectTypesPair
        {
            get { return _objectTypesPair; }
            set
            {
                // AreMappingRulesConfigured is derived from this field, so its change notification
                // has to be raised here as well.
                _objectTypesPair = value;
                Notify("ObjectTypesPair");
                Notify("AreMappingRulesConfigured");
            }
        }
        public bool AreMappingRulesConfigured
        {
            get
            {
                // Zero rules, or no pair at all, gives false; one or more rules gives true.
                return _objectTypesPair != null && _objectTypesPair.MappingRules.Count > 0;
            }
        }
        public string DisplayView
        {
            get
            {
                // Reads the pair's object types directly, so ObjectTypesPair must be set before
                // this is bound.
                return string.Format("Mapping pair: {0} - {1} ({2})", _objectTypesPair.LeftObjectType, _objectTypesPair.RightObjectType, RightConnectionName);
            }
        }
        private readonly MappingPairPageViewModel _mappingPairPageViewModel;
        public MappingPairPageViewModel PageViewModel { get { return _mappingPairPageViewModel; } }
        public ExtendedMappingPair()
        {
            // The page view model is built once per pair and gets this instance, so it lives
            // exactly as long as this object.
            _mappingPairPageViewModel = new MappingPairPageViewModel(this);
        }

        public void OnMappingStatusChanged(MappingStatusEventArgs e)
        {
            _mappingPairPageViewModel.OnMappingStatusChanged(e);
        }

        public void OnTestModeMappingCountersChanged(TestModeMappingCountersChangedEventArgs e)
        {
            _mappingPairPageViewModel.OnTestModeMappingCountersChanged(e);
        }

        #region IEquatable<ExtendedMappingPair> Members
        public bool Equals(ExtendedMappingPair pair)
        {
            if (object.ReferenceEquals(this, pair))
                return true;
            // Compares only the pair Id and the left connection Id; names, icons and the right
            // side play no part.
            return pair.ObjectTypesPair.Id == this.ObjectTypesPair.Id &&
                   pair.ObjectTypesPair.LeftConnectionId == this.ObjectTypesPair.LeftConnectionId;
        }
        #endregion

        #region object overrides
        public override int GetHashCode()
        {
            // Sums the hashes of the same two fields that Equals compares, so equal pairs always
            // hash alike.
            return ObjectTypesPair.Id.GetHashCode() + ObjectTypesPair.LeftConnectionId.GetHashCode();
        }

        public override string ToString()
        {
            // With no pair this returns null; otherwise it gives, for example,
            // "Account_Contact(Target)" built from left type, right type and right connection
            // name.
            return _objectTypesPair == null ? null : string.Format("{0}_{1}({2})", _objectTypesPair.LeftObjectType, _objectTypesPair.RightObjectType, RightConnectionName);
        }
        #endregion
    }
}
