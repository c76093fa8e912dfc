/*
 * Reads the executing assembly's file version once, at type initialization, and exposes it with
 * two, three or four components, alongside fixed product and manufacturer strings.
 */
using System.Reflection;

namespace Torritix.QuickConnect
{
    internal static class SolutionWideGlobals
    {
        private static System.Version fileVersion = new System.Version( ((AssemblyFileVersionAttribute)System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version );
        public static readonly string ProductVersion = fileVersion.ToString(2);
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);

        public static readonly string InternalProductNameWithoutVersion = "Fabrikam Quick Connect Express for Active Directory";
        public static readonly string ManufacturerName = "Torritix Inc.";
    }
}
