/*
 * Supplies product name, manufacturer and version strings; the versions come from the executing
 * assembly's file version attribute, read once on first use.
 */
using System;

namespace Torritix.QuickConnect
{
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class SolutionWideGlobals
{
	private static readonly Version fileVersion = new Version(((System.Reflection.AssemblyFileVersionAttribute)System.Reflection.Assembly.GetExecutingAssembly()
		.GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), true)[0]).Version);
	public static readonly string ProductVersion = fileVersion.ToString(2);
	public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
	public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);
	public static readonly string InternalProductNameWithoutVersion = "Contoso Quick Connect";
	public static readonly string ManufacturerName = "Torritix Inc.";
}
}
