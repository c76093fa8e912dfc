using System;
using System.Reflection;

namespace Torritix.QuickConnect
{
    /// <summary>
    /// This class is not supposed to change anything, it is just storing some constant values
    /// that are commonly used throughout the solution.
    /// </summary>
    internal static class SolutionWideGlobals
    {

        /// <summary>
        /// Taken from the first AssemblyFileVersionAttribute on the executing assembly;
        /// construction fails if it is absent or has fewer than two parts.
        /// </summary>
        static Version fileVersion = new Version (((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true) [0]).Version) ;

			/// <summary> The product version. </summary>
       public static readonly string ProductVersion = fileVersion.ToString (2);

			/// <summary> The product version with build number. </summary>
       public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString (3);

			/// <summary> The product version with build and revision number. </summary>
       public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString (4);


		 /// <summary>
		 /// Fixed display strings, not derived from the version above.
		 /// </summary>
		 public static readonly string InternalProductNameWithoutVersion = "Example Vendor Quick Connect Express for Active Directory";
        public static readonly string ManufacturerName = "Torritix Inc.";

    }
}
