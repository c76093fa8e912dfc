/*
 * Holds application-wide constants that are computed once, when the static class is first used.
 * The file version is read from the executing assembly and formatted with two, three and four
 * parts. The versioned product name and the registry folder name are both built from the two-part
 * form.
 */
using System;
using System.Reflection;
using Microsoft.Win32;

namespace JalneBex
{
	/// <summary>
	/// Miscellaneous data to be used by the application.
	/// </summary>
	internal static class ApplicationInfo
	{
        public const string ProgIdOrigin = "JalneBex4";

        private static Version fileVersion = new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);

        public static readonly string ProductVersion = fileVersion.ToString(2);
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);

		public static readonly string InternalProductNameWithoutVersion = "Quick Connect";
        
        public static readonly string ManufacturerName = "Northwind Labs Ltd."; 

		/// <summary>
		/// Static initializers run in textual order, so this must stay below both fields it reads,
		/// or it would see them still null.
		/// </summary>
		public static readonly string InternalProductNameWithVersion = InternalProductNameWithoutVersion + " " + ProductVersion;

        public static readonly string RegistryFolderName = InternalProductNameWithVersion;
	}
}
