using System.Collections.Generic;
using System.Windows.Media;
using Torritix.QuickConnect.Connectors.LyncConnector.UI;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

// ReSharper disable once CheckNamespace
namespace Torritix.QuickConnect.Connectors.LyncConnector.UI
{
    /// <summary>
    /// Class has two major purposes
    /// 1) provide methods of UI for connector
    ///   a) UI to display the title image in lower left corner of wizard
    ///   b) small icon shown on connector setup pages
    /// 2) Provide access to properties which hold UI information
    ///   a) Wizard pages - what pages to display
    /// 
    /// It is not used to provide any wizard functionality.  As such it should
    /// leverage the UI namespace classes shown below for UI functionality.
    /// 
    /// </summary>
    public class ConnectorPageManager : ConnectorUI
    {
        #region Section 1
        /// <summary>
        /// returns the title icon shown in lower left portion of wizard.
        /// </summary>
        /// <returns></returns>
        public override ImageSource GetIcon()
        {
            // Image must be a Resource (not embedded in file).  Resource must
            // have Build Action (resource) as PNG (or other supported imge types) 
           return ImageHelper.GetImageSourceFromBitmap_Streaming(Resource.connectionLync);
        }

        /// <summary>
        /// returns the small icon shown on connector setup pages
        /// </summary>
        /// <returns></returns>
        public override ImageSource GetSmallIcon()
        {
            // Image must be a Resource (not embedded in file).  Resource must
            // have Build Action (resource) as PNG (or other supported imge types) 
            return ImageHelper.GetImageSourceFromBitmap_Streaming(Resource.connectionLync_16);
        }
        #endregion

        #region Section 2
        /// <summary>
        /// The list order is the order the wizard shows pages; this connector has only the
        /// connection page.
        /// </summary>
        public override IEnumerable<ConnectorPage> GetWizardPages()
        {
            var pages = new List<ConnectorPage>();

            // validation page

            pages.Add(new ConnectionPage()); // this page will be called to define connection parameters

            return pages;
        }
        #endregion
    }
    
}
