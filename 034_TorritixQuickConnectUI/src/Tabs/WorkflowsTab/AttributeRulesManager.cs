/*
 * Moves lists of attribute generation rules between memory, strings and XML files the user picks.
 * SerializeRules and DeserializeRules wrap DataContractSerializationTools. The export and import
 * methods build on them: each opens a Windows Forms file dialog, writes or reads the whole file as
 * text, and reports the result. Apart from a shared logger the class holds no state, so its
 * methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Manages exporting and importing of AttributeGenerationRules from/to file
    /// </summary>
    public class AttributeRulesManager
    {
        /// <summary>
        /// Shared by all methods; export and import failures are logged here at debug level.
        /// </summary>
        private static Logger _log = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Serializes list of attribute generation rules to string
        /// </summary>
        /// <param name="rules"></param>
        /// <returns></returns>
        public static string SerializeRules(List<AttributeGenerationRule> rules)
        {
            return DataContractSerializationTools.Serialize(rules);
        }


        /// <summary>
        /// Deserializes list of attribute generation rules from string
        /// </summary>
        /// <param name="xmlRules"></param>
        /// <returns></returns>
        public static List<AttributeGenerationRule> DeserializeRules(string xmlRules)
        {
            // Null or empty input returns null rather than an empty list, so callers must check
            // for null.
            if (!String.IsNullOrEmpty(xmlRules))
            {
                return DataContractSerializationTools.Deserialize<List<AttributeGenerationRule>>(xmlRules);
            }
            return null;
        }


        /// <summary>
        /// Exports attribute generation rules to XML file
        /// </summary>
        /// <param name="rules"></param>
        public static void ExportRules(List<AttributeGenerationRule> rules)
        {            
            try
            {
                using (var dlg = new System.Windows.Forms.SaveFileDialog())
                {
                    dlg.Filter = "Xml files|*.xml";

                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Runs only after the user confirms a file; a null rules list throws here
                        // and goes to the catch below with nothing written.
                        string fileContent = SerializeRules(rules.ToList());
                        System.IO.File.WriteAllText(dlg.FileName, fileContent);

                        QCMessageBox.Show(String.Format("{0} rules were successfully exported to {1}.", rules.Count, dlg.FileName), "Export attribute rules to XML", InformationWindowType.Information);
                        _log.Debug("File {0} was successfully exported.", dlg.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Export failures are only logged; unlike import, no message box is shown.
                _log.DebugException(String.Format("Error while exporting attribute synchronization rules"), ex);
            }
        }


        /// <summary>
        /// Imports attribute generation rules from XML file
        /// </summary>
        public static IList<AttributeGenerationRule> ImportRules(ref string importFileName)
        {
            // Starts empty, so a cancelled dialog or a failed read returns an empty list, not
            // null.
            List<AttributeGenerationRule> rules = new List<AttributeGenerationRule>();
            try
            {
                using (var dlg = new System.Windows.Forms.OpenFileDialog())
                {
                    dlg.Filter = "Xml files|*.xml";
                    
                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // An empty file makes DeserializeRules return null, and the method then
                        // returns that null.
                        rules = DeserializeRules(System.IO.File.ReadAllText(dlg.FileName));
                        // Set only after a successful read, so a cancel or an error leaves the
                        // caller's value unchanged.
                        importFileName = dlg.FileName;
                        _log.Debug("File {0} was successfully imported.", dlg.FileName);
                    }
                }

            }
            catch (Exception ex)
            {
                _log.DebugException("Error while importing attribute synchronization rules", ex);
                QCMessageBox.Show("The specified file has an incorrect format or does not contain synchronization rules. Specify a valid file.", 
                    "Cannot import synchronization rules from the file", InformationWindowType.Error);                
            }

            return rules;
        }
    }
}
