using System.Drawing;
using System.Reflection;

namespace Torritix.QuickConnect.UnifiedConnectorModel.Properties
{
    /// <summary>
    /// Resources of the UI helpers. QC is the Quick Connect icon: the icon of the running program,
    /// or the system's application icon where the program has none.
    /// </summary>
    internal static class Resources
    {
        private static Icon qc;

        internal static Icon QC
        {
            get
            {
                if (qc == null)
                {
                    Assembly program = Assembly.GetEntryAssembly();
                    qc = (program != null ? Icon.ExtractAssociatedIcon(program.Location) : null) ?? SystemIcons.Application;
                }
                return qc;
            }
        }
    }
}
