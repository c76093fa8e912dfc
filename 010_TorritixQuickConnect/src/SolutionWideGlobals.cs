/*
 * Exposes version strings read once from the executing assembly's AssemblyFileVersionAttribute,
 * cut to two, three or four components, alongside fixed product and manufacturer names.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Torritix.QuickConnect
{
	
	[ExcludeFromCodeCoverage]
	internal static class SolutionWideGlobals
	{
        /// <summary>
        /// Indexing [0] relies on the attribute being present. Without it, or with a string that
        /// Version cannot parse, the type initializer throws and no member of this class can be
        /// used.
        /// </summary>
        private static readonly Version fileVersion =
            new Version(((AssemblyFileVersionAttribute) Assembly.GetExecutingAssembly()
                                                        .GetCustomAttributes(
                                                            typeof (AssemblyFileVersionAttribute), true)[0]).Version);
		/// <summary>
		/// A file version a.b.c.d gives a.b here, a.b.c and a.b.c.d in the next two fields.
		/// </summary>
		public static readonly string ProductVersion = fileVersion.ToString(2);
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
		public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);
        public static readonly string InternalProductNameWithoutVersion = "Sample Vendor Quick Connect";
		public static readonly string ManufacturerName = "Torritix Inc.";
	}
}
