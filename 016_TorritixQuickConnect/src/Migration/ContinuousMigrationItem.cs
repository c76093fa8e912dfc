/*
 * Snapshot of a counted migration step: a fixed Name and Count, plus CurrentItem, State and Error
 * that the controller updates.
 */
namespace Torritix.QuickConnect.Migration {
    public class ContinuousMigrationItem : MigrationItem {
        public enum ItemState {
            Start,
            InProgress,
            Complete,
            Error
        }

        #region Public Properties

        public string Name { get; private set; }
        public int Count { get; private set; }

        public int CurrentItem { get; set; }
        public ItemState State { get; set; }
        public string Error { get; set; }

        #endregion

        #region Constructor

        public ContinuousMigrationItem(string name, int count) {
            Name = name;
            Count = count;
        }

        /// <summary>
        /// Copies every field, and the Id through the base, so all snapshots of one step share an
        /// Id; the first constructor gets a fresh one.
        /// </summary>
        public ContinuousMigrationItem(ContinuousMigrationItem from) : base(from) {
            Name = from.Name;
            Count = from.Count;
            
            CurrentItem = from.CurrentItem;
            State = from.State;
            Error = from.Error;
        }

        #endregion
    }
}
