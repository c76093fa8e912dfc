/*
 * Reads value generation rules during migration. Each legacy scriptRule element becomes an
 * ExtensionRule that runs its script body as a PowerShell extension command, and every other
 * element falls through to the default serializer.
 */
using System.Xml;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.Migration
{
    internal class MigrateValueGenerationRuleSerializer52 : DefaultValueGenerationRuleSerializer
    {
        protected override ValueGenerationRuleBase ReadRule(XmlReader reader)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "scriptRule")
            {
                var scriptRule = (ScriptRule52)ValueGenerationRuleSerializer52.ReadXml(reader);

                return new ExtensionRule
                {
                    Extension = MigrationUtils.CreatePowerShellExtensionCommand(scriptRule.ScriptBody)
                };
            }

            return base.ReadRule(reader);
        }
    }
}
