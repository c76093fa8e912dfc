using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.ViewModels {
    /// <summary>
    /// UI level interface for PVG pages
    /// </summary>
    public interface IPVG_Page {
        /// <summary>
        /// Gets the rule entry
        /// </summary>
        Torritix.QuickConnect.ServiceModel.RuleEntry RuleEntry { get; set; }
        
        /// <summary>
        /// save data from UI to the underlying rule entry and argument list
        /// </summary>
        void SaveData();
        
        /// <summary>
        /// Load data from the rule entry and the argument list
        /// </summary>
        /// <param name="data">the rule entry</param>
        void LoadData(Torritix.QuickConnect.ServiceModel.RuleEntry data);
        /// <summary>
        /// UI schema for the current rule entry
        /// </summary>
        Torritix.QuickConnect.ServiceModel.Internal.AttributeSchemaCollection ObjectSchema { get; set; }

    }
}
