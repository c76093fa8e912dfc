using System;
using System.Reflection;

namespace Torritix.QuickConnect
{
    /// <summary>
    /// Holds references to the version of our compiled assemblies.  Since it is a one-utility
    /// class, we will not bother with dependency injection, or convert to instance-based.
    /// </summary>
    // Intended for Internal use
    internal static class SolutionWideGlobals
    {
        /// <summary>
        /// Read once when the class is first used; throws if the assembly has no file version
        /// attribute, because of the [0] index.
        /// </summary>
        private static readonly Version fileVersion = new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);
       
        /// <summary>
        /// Used internally to populate the ProductVersion (short form version)
        /// </summary>
        public static readonly string ProductVersion = fileVersion.ToString(2);    // The final parameter indicates how many parts of the version to get.  Default = 4, which is the Major.Minor.Build.Revision(a.k.a SVN revision) 

        /// <summary>
        /// Used internally to populate the ProductVersionWithBuildNumber (long form version)
        /// </summary>
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);    // The final parameter indicates how many parts of the version to get.  Default = 4, which is the Major.Minor.Build.Revision(a.k.a SVN revision) 

        /// <summary>
        /// Used internally to populate the ProductVersionWithBuildAndRevisionNumber (long form version)
        /// </summary>
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);    // The final parameter indicates how many parts of the version to get.  Default = 4, which is the Major.Minor.Build.Revision(a.k.a SVN revision) 


        /// <summary>
        /// The internal full name of a product.
        /// This is NOT user-facing, just internal, and intended to be a way to provide it's full name
        /// if customer-facing name or abbreviated name needs to change.
        /// </summary>
        public static readonly string InternalProductNameWithoutVersion = "Examplesoft Quick Connect Express for Active Directory";          

        /// <summary>
        /// Kept as a static field beside the product name so both are read from one place.
        /// </summary>
        public static readonly string ManufacturerName = "Torritix Inc.";
    }    
}
