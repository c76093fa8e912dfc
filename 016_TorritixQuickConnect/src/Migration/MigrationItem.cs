/*
 * Base of all migration items: a fresh item gets a new Guid Id, while the copy constructor keeps
 * the source's Id.
 */
using System;

namespace Torritix.QuickConnect.Migration {
    public class MigrationItem {
        #region Public Properties

        public Guid Id { get; private set; }

        #endregion

        #region Constructor

        public MigrationItem() {
            Id = Guid.NewGuid();
        }

        public MigrationItem(MigrationItem from) {
            Id = from.Id;
        }

        #endregion
    }
}
