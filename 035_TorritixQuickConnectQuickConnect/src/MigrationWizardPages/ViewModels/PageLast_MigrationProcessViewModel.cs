/*
 * Drives the final wizard page, which runs the migration and shows its log. StartMigration hands
 * the shared MigrationContext and the page's dispatcher to a MigrationProcessStarter. Its progress
 * callback inserts or updates log entries keyed by item Guid, and its result callback sets Status.
 * MigrationItemViewModel turns each text or continuous migration item into a message and a message
 * type. RunAbortCommand stops the starter that StartMigration created.
 */
using System;
using System.Windows.Input;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;
using Torritix.QuickConnect.Migration;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using System.Windows.Threading;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.ViewModels
{
    class MigrationItemViewModel : Notifier
    {
        public Guid Id { get; private set; }
        public string Message { get; private set; }
        public MigrationMessageType MessageType { get; private set; }

        /// <summary>
        /// The Id is fixed here and serves as the key in the log collection; later calls to Modify
        /// refresh only the message and the type.
        /// </summary>
        public MigrationItemViewModel(MigrationItem item)
        {
            this.Id = item.Id;
            Modify(item);
        }

        public void Modify(MigrationItem item)
        {
            // An item of any other subtype shows a placeholder informational message instead of
            // failing.
            if (item is TextMigrationItem)
                ReadItem((TextMigrationItem)item);
            else if (item is ContinuousMigrationItem)
                ReadItem((ContinuousMigrationItem)item);
            else
            {
                this.Message = "Unknown item";
                this.MessageType = MigrationMessageType.Information;
            }

            // Notifies both properties after every update, because their private setters raise no
            // notification themselves.
            Notify("Message");
            Notify("MessageType");
        }

        private void ReadItem(TextMigrationItem item)
        {
            this.Message = item.Message;
            this.MessageType = item.MessageType;
        }

        private void ReadItem(ContinuousMigrationItem item)
        {
            // Example: an InProgress item named Users with CurrentItem 3 and Count 10 reads
            // "Importing Users: 3 of 10".
            if (item.State == ContinuousMigrationItem.ItemState.Start)
            {
                this.Message = string.Format("Importing {0}: Getting data…", item.Name);
                this.MessageType = MigrationMessageType.Information;
            }
            else if (item.State == ContinuousMigrationItem.ItemState.InProgress)
            {
                this.Message = string.Format("Importing {0}: {1} of {2}", item.Name, item.CurrentItem, item.Count);
                this.MessageType = MigrationMessageType.Information;
            }
            else if (item.State == ContinuousMigrationItem.ItemState.Complete)
            {
                // On completion, CurrentItem is reported as the number imported.
                this.Message = string.Format("Imported {0}: {1}", item.Name, item.CurrentItem);
                this.MessageType = MigrationMessageType.Information;
            }
            else if (item.State == ContinuousMigrationItem.ItemState.Error)
            {
                // Only the Error state produces the Error message type; every other state is
                // informational.
                this.Message = string.Format("{0} failed: {1}", item.Name, item.Error);
                this.MessageType = MigrationMessageType.Error;
            }
            else
            {
                // Any other state shows just the item name.
                this.Message = string.Format("{0}", item.Name);
                this.MessageType = MigrationMessageType.Information;
            }
        }
    }

    class PageLast_MigrationProcessViewModel : Notifier
    {
        private Dispatcher _uiDispatcher;
        private MigrationProcessStarter _starter;
        private MigrationContext _migrationContext;
        private MigrationRunStatuses _status;
        private ICommand _runAbortCommand;
        /// <summary>
        /// Keyed by item Id, so progress for the same item updates its existing entry instead of
        /// adding a new line.
        /// </summary>
        private ObservableKeyedCollection<Guid, MigrationItemViewModel> _logItems
            = new ObservableKeyedCollection<Guid, MigrationItemViewModel>(o => o.Id);

        public MigrationContext MigrationContext { get { return _migrationContext; } }
        public ObservableKeyedCollection<Guid, MigrationItemViewModel> LogItems { get { return _logItems; } }

        public MigrationRunStatuses Status
        {
            get { return _status; }
            set
            {
                _status = value;
                Notify("Status");
            }
        }
        public ICommand RunAbortCommand
        {
            get
            {
                if (_runAbortCommand == null)
                {
                    // Created once on first access and reused; executing it calls Abort.
                    _runAbortCommand = new DelegateCommand<object>(o => { Abort(); });
                }
                return _runAbortCommand;
            }
        }

        public PageLast_MigrationProcessViewModel(MigrationContext migrationContext, Dispatcher dispatcher)
        {
            this._migrationContext = migrationContext;
            this._uiDispatcher = dispatcher;
        }

        public void StartMigration()
        {
            // Set before the starter is created, so bound controls switch to the running state at
            // once.
            this.Status = MigrationRunStatuses.Running;

            _starter = new MigrationProcessStarter(_migrationContext, _uiDispatcher,
                // progress callback
                arg =>
                {
                    // A new Id is inserted at index 0 so the newest item appears first; a known Id
                    // is updated in place.
                    if (!_logItems.Contains(arg.Item.Id))
                        _logItems.Insert(0, new MigrationItemViewModel(arg.Item));
                    else
                        _logItems[arg.Item.Id].Modify(arg.Item);
                },
                // result callback
                resultStatus =>
                {
                    this.Status = resultStatus;
                    // Makes WPF re-query the CanExecute state of commands now that the run status
                    // has changed.
                    CommandManager.InvalidateRequerySuggested();
                }
            );

            _starter.Start();
        }

        private void Abort()
        {
            _starter.Stop();
        }
    }
}
