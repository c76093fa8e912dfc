/*
 * Shows the state of a migration run by swapping the control's whole template whenever the Status
 * dependency property changes. The static callback logs the new value and looks up one of four
 * ControlTemplate resources by key, so resources in scope must define those keys.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;
using NLog;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages
{
	/// <summary>
	/// Interaction logic for MigrationRunStatusPanel.xaml
	/// </summary>
	public partial class MigrationRunStatusPanel : UserControl
	{
		private static Logger _log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// WPF calls the callback only when the effective value changes, so setting the same status
		/// twice does not reapply the template.
		/// </summary>
		public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(MigrationRunStatuses), typeof(MigrationRunStatusPanel),
            new PropertyMetadata(StatusChangedCallback));

		public MigrationRunStatuses Status
		{
			get
			{
				return (MigrationRunStatuses)GetValue(StatusProperty);
			}
			set
			{
				SetValue(StatusProperty, value);
			}
		}

		public MigrationRunStatusPanel()
		{
			InitializeComponent();
		}

		static void StatusChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var pane = d as MigrationRunStatusPanel;
			_log.Debug("MigrationRunStatusPanel.StatusChangedCallback: new status = " + e.NewValue.ToString());
			switch ((MigrationRunStatuses)e.NewValue)
			{
				case MigrationRunStatuses.Running:
					// TryFindResource returns null for a missing key, and the as cast yields null
					// for a resource that is not a template; in both cases Template is set to
					// null.
					pane.Template = pane.TryFindResource("MigrationRunStatusPaneRunningTemplate") as ControlTemplate;
					break;
				case MigrationRunStatuses.CompletedSuccess:
					pane.Template = pane.TryFindResource("MigrationRunStatusPaneCompletedTemplate") as ControlTemplate;
					break;
				case MigrationRunStatuses.CompletedError:
					pane.Template = pane.TryFindResource("MigrationRunStatusPaneErrorTemplate") as ControlTemplate;
					break;
				case MigrationRunStatuses.Aborted:
					pane.Template = pane.TryFindResource("MigrationRunStatusPaneAbortedTemplate") as ControlTemplate;
					break;
				default:
					// Any status value other than the four handled ones throws.
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
