/*
 * Base view model that stores one validation error per property name and reports them through
 * IDataErrorInfo. Subclasses call SetError to add, replace or clear an entry, which re-notifies
 * the error-related bindings. Validate shows the first stored error and fails while any errors
 * remain.
 */
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Torritix.QuickConnect.UI.UICommon.MVVMCommon
{
    public class ViewModelBase : Notifier, IDataErrorInfo
    {
        #region Fields

        private Dictionary<string, ValidationErrorMessage> _errors = new Dictionary<string, ValidationErrorMessage>();

        #endregion Fields

        #region Ctors

        public ViewModelBase()
        : base() { }

        #endregion Ctors

        #region Properties

        public string this[string columnName]
        {
            get
            {
                // Returns null for a property with no stored error, which IDataErrorInfo treats as
                // valid.
                return !_errors.ContainsKey(columnName) ? null : _errors[columnName].Message;
            }
        }

        /// <summary>
        /// Joins each error's ToString, not its Message, so two errors A and B give
        /// "A\r\n&amp;&amp;\r\nB". Returns null when there are no errors.
        /// </summary>
        public string Error { get { return Errors.Count > 0 ? string.Join("\r\n&&\r\n", Errors.Select(e => e.Value.ToString()).ToArray()) : null; } }

        public Dictionary<string, ValidationErrorMessage> Errors
        {
            get { return _errors; }
        }

        #endregion Properties

        #region Methods

        protected void SetError(string propertyName, ValidationErrorMessage errorMessage)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            if (errorMessage != null)
            {
                if (Errors.ContainsKey(propertyName))
                {
                    Errors[propertyName] = errorMessage;
                }
                else
                {
                    Errors.Add(propertyName, errorMessage);
                }
            }
            else
            {
                if (Errors.ContainsKey(propertyName))
                {
                    Errors.Remove(propertyName);
                }
            }
            Notify("Errors");
            Notify("Error");
            // Item[] is the name WPF uses for indexer changes, so bound fields re-read this[...].
            // All three notifications fire even when nothing was changed.
            Notify("Item[]");
        }

        protected virtual bool CheckValidationState(string propertyName, string proposedValue)
        {
            return true;
        }

        public virtual bool Validate()
        {
            if (Errors.Count > 0)
            {
                // Only one error is shown: the first one the dictionary enumerates.
                var faultyField = Errors.FirstOrDefault();
                QCMessageBox.Show(faultyField.Value.Message, faultyField.Value.Header);
                return false;
            }
            return true;
        }

        #endregion Methods
    }
}
