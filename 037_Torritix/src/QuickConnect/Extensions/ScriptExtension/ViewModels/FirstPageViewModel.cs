/*
 * View model for editing a script's text and its list of custom parameters. The constructor copies
 * both values from the ScriptExtension into local properties. The add and remove commands then
 * change only the local parameter collection. Validate writes the text and parameters back to the
 * data source, and only when it returns true, so unvalidated edits never reach the source.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Windows;
using System.Windows.Data;
using System.Linq;

namespace Torritix.QuickConnect.Extensions.ScriptExtension.ViewModels
{
    public class FirstPageViewModel : ViewModelBase
    {
        #region DataSource
        /// <summary>
        /// Source object: read once in FillData and written back only by Validate.
        /// </summary>
        private ScriptExtension _data;
        #endregion

        #region ViewModel member
        private string _scriptText;
        public string ScriptText
        {
            get
            {
                return _scriptText;
            }
            set
            {
                _scriptText = value;
                Notify("ScriptText");
            }
        }
        /// <summary>
        /// Unlike ScriptText, the setter raises no change notification; the collection is assigned
        /// once, from the constructor through FillData.
        /// </summary>
        private ObservableCollection<CustomParameter> _customParameters;
        public ObservableCollection<CustomParameter> CustomParameters
        {
            get
            {
                return _customParameters;
            }
            set
            {
                _customParameters = value;
            }
        }
        #endregion

        #region Command binding
        private ICommand _addParameterCommand;
        public ICommand AddParameterCommand
        {
            get
            {
                if (_addParameterCommand == null)
                {
                    // The command parameter arrives as a string: "0" adds a plain parameter and
                    // any other integer, such as "1", adds a secure one; non-numeric text makes
                    // int.Parse throw.
                    _addParameterCommand = new DelegateCommand<string>(i => { AddParameter(int.Parse(i) != 0); });
                }
                return _addParameterCommand;
            }
        }
        private ICommand _removeParameterCommand;
        public ICommand RemoveParameterCommand
        {
            get
            {
                if (_removeParameterCommand == null)
                {
                    _removeParameterCommand = new DelegateCommand<CustomParameter>(RemoveParameter);
                }
                return _removeParameterCommand;
            }
        }
        #endregion

        #region Constructor
        public FirstPageViewModel(ScriptExtension data)
        {
            _data = data;
            FillData();
        }
        #endregion

        #region Inner function

        /// <summary>
        /// Binding the data in data source to the ViewModel
        /// </summary>
        private void FillData()
        {
            this.ScriptText = _data.ScriptText;
            // Copies into a new collection so adding and removing rows leaves the source's list
            // untouched until Validate succeeds.
            this.CustomParameters = new ObservableCollection<CustomParameter>(_data.CustomParameters);
        }

        /// <summary>
        /// Logic of the command
        /// </summary>
        private void AddParameter(bool isSecure)
        {
            // A new row starts with an empty name, so Validate counts it as unfilled until the
            // user names it.
            CustomParameters.Add(new CustomParameter { Name = string.Empty, Value = new SecureValue(string.Empty, isSecure) });
            CollectionViewSource.GetDefaultView(CustomParameters).Refresh();
        }

        /// <summary>
        /// Logic of the command
        /// </summary>
        private void RemoveParameter(CustomParameter par)
        {
            // Removes only after the user confirms; any other answer leaves the collection
            // unchanged.
            if (QCMessageBox.Show("Are you sure you want to delete this variable?", "Delete this variable?", InformationWindowType.YesNo) == true)
            {
                CustomParameters.Remove(par);
                CollectionViewSource.GetDefaultView(CustomParameters).Refresh();
            }
        }
        #endregion

        #region Public function

        #region Validate

        public override bool Validate()
        {
            bool result = true;
            // Blank-named rows are gathered first because removing items from CustomParameters
            // while the foreach enumerates it would throw.
            var list = new List<CustomParameter>();
            foreach (var par in this.CustomParameters)
            {
                if (string.IsNullOrEmpty(par.Name))
                {
                    list.Add(par);
                }
            }
            if (list.Count > 0)
            {
                // Yes removes every blank-named row and validation continues; No keeps them and
                // fails validation.
                if (QCMessageBox.Show("Do you want to remove these parameters before save?", "There are one or more unfilled parameter keys", InformationWindowType.YesNo) == true)
                {
                    foreach (var par in list)
                    {
                        this.CustomParameters.Remove(par);
                    }
                }
                else
                {
                    result = false;
                }
            }
            // Example: rows named "a" and "" with the answer No give false, and _data keeps its
            // old text and parameters.
            if (result)
            {
                _data.ScriptText = this.ScriptText;
                // ToList stores a separate list, so later edits to the collection do not change
                // the source.
                _data.CustomParameters = this.CustomParameters.ToList();
            }
            return result;
        }
        #endregion
        #endregion
    }
}
