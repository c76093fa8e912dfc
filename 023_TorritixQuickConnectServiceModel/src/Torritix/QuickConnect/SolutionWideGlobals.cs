/*
 * Product version strings derived once from the executing assembly's file version attribute, plus
 * fixed product and maker names.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Torritix.QuickConnect
{
	[ExcludeFromCodeCoverage]
	static internal class SolutionWideGlobals
	{
		static private readonly Version fileVersion = new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);

		static public readonly string ProductVersion = fileVersion.ToString(2);
		static public readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
		static public readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);
		static public readonly string InternalProductNameWithoutVersion = "Example Corp Quick Connect";
		static public readonly string ManufacturerName = "Torritix Inc.";
	}
}
