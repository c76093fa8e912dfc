/*
 * Builds the connector pages for editing a connection each time the control's data context changes
 * to a ConnectionData. The list starts from the connector's configured edit pages and gains an
 * anchor page when the connector allows changing the unique id. Every page is handed the
 * connection's parameters and connector proxy before the list is published through PagesToShow. A
 * connection without connector config gets an empty list. An exception while building is logged
 * and not rethrown, which leaves PagesToShow as it was.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.Common;
using NLog;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab
{
	/// <summary>
	/// Interaction logic for EditConnectionInformationTab.xaml
	/// </summary>
	public partial class EditConnectionInformationTab : AdvancedUserControl
	{
		public static readonly DependencyProperty PagesToShowProperty =
				DependencyProperty.Register( "PagesToShow", typeof( IList <ConnectorPage>),
				typeof( EditConnectionInformationTab ), new PropertyMetadata() );

		public IList<ConnectorPage> PagesToShow
		{
			get
			{
				return (IList<ConnectorPage>)GetValue(PagesToShowProperty);
			}
			set
			{
				SetValue(PagesToShowProperty, value);
			}
		}

		public EditConnectionInformationTab()
		{
			InitializeComponent();
			this.DataContextChanged += delegate ( object sender, DependencyPropertyChangedEventArgs e )
			{
				// Any other data context, including null, leaves PagesToShow unchanged.
				ConnectionData connectionData = this.DataContext as ConnectionData;
				if( connectionData != null )
				{
					try
					{
						Connection connection = connectionData.Connection;
						QcConnectorInfo connectorInfo = connectionData.ConnectorConfig;
						if (connectorInfo == null)
						{
							PagesToShow = new List<ConnectorPage>();
							return;
						}
						// The anchor page is added to a copy of the list this call returns, and the
						// pages are shown only once they are fully configured.
						List<ConnectorPage> pages = new List<ConnectorPage>(LocalConfiguration.GetEditPagesForConnector(connectorInfo.Id));
						if (connectorInfo.CanChangeUniqueID)
						{
							// The anchor page is built from the connection and from whether the
							// connector supports cascade import.
							pages.Add(new AnchorPage(connection, connectorInfo.SupportsCascadeImport));
						}
						// Every page, the anchor page included, receives the parameters and proxy
						// before the list is assigned.
						foreach (ConnectorPage page in pages)
						{
						    page.ConnectionParameters = connection.ConnectionParameters;
						    page.ConnectorProxy = connectionData.Connector;
						}
						PagesToShow = pages;
					}
					catch (Exception ex)
					{
						_log.ErrorException("Error filling connection pages", ex);
					}
				}
			};
		}

		static Logger _log = LogManager.GetCurrentClassLogger();

    }
}
