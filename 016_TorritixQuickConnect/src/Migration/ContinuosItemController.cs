/*
 * Reports the progress of one counted migration step to a callback as ContinuousMigrationItem
 * snapshots. The constructor marks the step Start and reports at once. Next advances CurrentItem
 * and reports at most once per throttle window, while Complete and Fail set the final state and
 * always report. The callback gets a copy each time, so later changes to Item don't alter
 * snapshots already handed out.
 */
using System;

namespace Torritix.QuickConnect.Migration {
    public class ContinuosItemController {
        #region Public Properties

        public ContinuousMigrationItem Item { get; private set; }

        #endregion

        private const Double millisecondsThrottle = 200;
        private DateTime lastSentTime = DateTime.MinValue;
        private Action<MigrationItem> actionFunc;

        #region Constructor

        public ContinuosItemController(string itemName, int count, Action<MigrationItem> actionFunc) {
            Item = new ContinuousMigrationItem(itemName, count);
            this.actionFunc = actionFunc;

            Item.State = ContinuousMigrationItem.ItemState.Start;
            Do();
        }

        #endregion

        #region Public Methods

        public void Next() {
            Item.State = ContinuousMigrationItem.ItemState.InProgress;
            Item.CurrentItem++;

            var now = DateTime.Now;
            // Counts always advance, but after a send at 0 ms a call at 150 ms isn't reported,
            // while one at 210 ms is.
            if(lastSentTime == DateTime.MinValue || now >= lastSentTime.AddMilliseconds(millisecondsThrottle)) {
                lastSentTime = now;
                Do();
            }
        }

        public void Complete() {
            Item.State = ContinuousMigrationItem.ItemState.Complete;
            Do();
        }

        public void Fail(string error) {
            Item.State = ContinuousMigrationItem.ItemState.Error;
            Item.Error = error;
            Do();
        }

        #endregion

        #region Private Methods

        private void Do() {
            actionFunc(new ContinuousMigrationItem(Item));
        }

        #endregion
    }
}
