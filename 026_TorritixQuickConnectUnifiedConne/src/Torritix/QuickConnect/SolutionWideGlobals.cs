/*
 * Reads the assembly's file version attribute once at type initialization and exposes it as two-,
 * three- and four-part strings, alongside fixed naming constants. A missing attribute, or a
 * version with fewer than four parts, makes type initialization throw.
 */
using System;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.QuickConnect
{
  [ExcludeFromCodeCoverage]
  internal static class SolutionWideGlobals
  {
    private static readonly Version fileVersion = new Version(
      ((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);

    public static readonly string ProductVersion = fileVersion.ToString(2);
    public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
    public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);
    public static readonly string InternalProductNameWithoutVersion = "Example Vendor Quick Connect";
    public static readonly string ManufacturerName = "Torritix Inc.";
  }
}
