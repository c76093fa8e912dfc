/*
 * Holds product-wide constants and derives the version strings from the executing assembly's file
 * version attribute.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Torritix.QuickConnect
{
	[ExcludeFromCodeCoverage]
	internal static class SolutionWideGlobals
	{
		/// <summary>
		/// Takes the first attribute found; the type initializer throws if none exists or its text
		/// does not parse as a Version.
		/// </summary>
		private static readonly Version fileVersion = new Version(((AssemblyFileVersionAttribute) Assembly.GetExecutingAssembly().GetCustomAttributes(typeof (AssemblyFileVersionAttribute), true)[0]).Version);

		public static readonly string ProductVersion								= fileVersion.ToString(2);
		public static readonly string ProductVersionWithBuildNumber					= fileVersion.ToString(3);
		public static readonly string ProductVersionWithBuildAndRevisionNumber		= fileVersion.ToString(4);

		public static readonly string InternalProductNameWithoutVersion				= "Northwind Quick Connect";

		public static readonly string ManufacturerName								= "Torritix Inc.";
	}
}
