/*
 * Derives version strings from the executing assembly's file version attribute, indexing the first
 * match, so a missing attribute throws during type initialization. For a version a.b.c.d, the
 * three fields hold "a.b", "a.b.c" and "a.b.c.d". The class also holds fixed product and
 * manufacturer names.
 */
using System;
using System.Reflection;

namespace Torritix.QuickConnect
{
    /// <summary>
	/// Class for using a solution-wide globals for AssemblyInfo.cs files
	/// </summary>
	internal static class SolutionWideGlobals
	{
		private static Version fileVersion = new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);
		public static readonly string ProductVersion = fileVersion.ToString(2);
		public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
		public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);

		public static readonly string InternalProductNameWithoutVersion = "Northwind Quick Connect Express for Active Directory";
		public static readonly string ManufacturerName = "Torritix Inc.";
	}
}
