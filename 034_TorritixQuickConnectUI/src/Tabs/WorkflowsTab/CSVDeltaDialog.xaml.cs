/*
 * Edits the CSV delta import options of a workflow step. When the data context becomes a
 * WorkflowStep, the path box and the two choice buttons are filled from its
 * SourceDeltaImportOptions, and Validate writes them back. The browse command opens a file picker
 * and puts the chosen path into the box. Validate returns false and logs an error when the data
 * context is not a WorkflowStep.
 */
using System;
using System.Windows;
using Torritix.QuickConnect.UI.UICommon;
using Microsoft.Win32;
using System.Windows.Input;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
	/// <summary>
	/// Interaction logic for CSVDeltaDialog.xaml
	/// </summary>
	public partial class CSVDeltaDialog : DialogPage
	{
		public ICommand SelectFileCommand
		{
			get
			{
				if( _selectFileCommand == null )
				{
					// Created on first access and reused after that.
					_selectFileCommand = new DelegateCommand<Object> (
						o => SelectFile()
						);
				}
				return _selectFileCommand;
			}
		}

		private void SelectFile()
		{
			OpenFileDialog dlg = new OpenFileDialog();

			dlg.Multiselect = false;
			dlg.Filter = "Csv files(*.csv)|*.csv|All files (*.*)|*.*";
			dlg.FilterIndex = 0;
			bool? ofdResult = dlg.ShowDialog(Window.GetWindow(this));

			// Cancelling or closing the picker leaves the path box unchanged.
			if ((ofdResult == true) && ofdResult.HasValue)
			{
				boxPath.Text = dlg.FileName;
			}
		}


		public CSVDeltaDialog()
		{
			InitializeComponent();
			this.DataContextChanged += (sender, e) => 
			{
				if(this.DataContext is WorkflowStep)
				{
					WorkflowStep workflowStep = this.DataContext as WorkflowStep;
					boxPath.Text = workflowStep.SourceDeltaImportOptions.ExplicitImportCookie;
					// The two buttons get opposite values, so exactly one of them is checked after
					// loading.
					btnAll.IsChecked = !workflowStep.SourceDeltaImportOptions.MergeImportedAttributes;
					btnModifiedOnly.IsChecked = workflowStep.SourceDeltaImportOptions.MergeImportedAttributes;
				}
			};
		}

		public override bool Validate()
		{
			if(this.DataContext is WorkflowStep)
			{
				WorkflowStep workflowStep = this.DataContext as WorkflowStep;
				workflowStep.SourceDeltaImportOptions.ExplicitImportCookie = boxPath.Text;
				// Merge is turned on only when btnAll is explicitly unchecked, for example when
				// btnModifiedOnly is chosen; a null IsChecked does not equal false, so merge stays
				// off.
				workflowStep.SourceDeltaImportOptions.MergeImportedAttributes = btnAll.IsChecked == false;
				return true;
			}
			else
			{
				_log.Error( "DataContext==null while configuring CSV delta" );
				return false;
			}
		}

		private ICommand _selectFileCommand;
		private NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();
	}
}
