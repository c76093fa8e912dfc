/*
 * Groups the mapping pairs shown for one connection and holds that connection's id, name and icon.
 * Adding or deleting a pair changes the observable list and raises a change notice for
 * MappingPairs. Equality and the hash code use only ConnectionId, so two groups for the same
 * connection match in sets and lookups even when their names or pairs differ.
 */
namespace Torritix.QuickConnect.UI.Tabs.MappingTab.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows.Media;
    using UI.UICommon.MVVMCommon;

    public class MappingPairsByConnection : Notifier, IEquatable<MappingPairsByConnection>
    {

        #region Properties
        public Guid ConnectionId { get; set; }

        public string ConnectionName { get; set; }

        public ImageSource ConnectionIcon { get; set; }


        /// <summary>
        /// When defined, head of these pairs is the source connection
        /// </summary>
        public ObservableCollection<ExtendedMappingPair> MappingPairs { get; set; }
        #endregion
        #region Constructors
        /// <summary>
        /// Starts with an empty pair list, so callers can add pairs at once without a null check.
        /// </summary>
        public MappingPairsByConnection(Guid connectionId, string connectionName, ImageSource connectionIcon)
        {
            ConnectionId = connectionId;
            ConnectionName = connectionName;
            ConnectionIcon = connectionIcon;
            MappingPairs = new ObservableCollection<ExtendedMappingPair>();
        }
        #endregion
        public void DeletePair(ExtendedMappingPair pair)
        {
            this.MappingPairs.Remove(pair);
            Notify("MappingPairs");
        }

        public void AddMappingPair(ExtendedMappingPair pair)
        {
            this.MappingPairs.Add(pair);
            Notify("MappingPairs");
        }

        /// <summary>
        /// Rests only on ConnectionId; name, icon and pairs are ignored.
        /// </summary>
        public bool Equals(MappingPairsByConnection pair)
        {
            // A null argument is never equal to this group.
            if (object.ReferenceEquals(pair, null))
                return false;
            if (object.ReferenceEquals(this, pair))
                return true;
            return pair.ConnectionId == this.ConnectionId;
        }

        /// <summary>
        /// Matches Equals by hashing the same single field.
        /// </summary>
        public override int GetHashCode()
        {
            return ConnectionId.GetHashCode();
        }

        public override string ToString()
        {
            return this.ConnectionName;
        }
    }
}
