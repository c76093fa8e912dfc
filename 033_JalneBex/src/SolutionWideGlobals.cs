/*
 * Reads the executing assembly's file version once, during static initialization, and exposes it
 * in 2-, 3- and 4-part forms, together with naming strings built from it.
 */
using System.Reflection;
using JalneBex.ServiceModel.Internal;

namespace JalneBex
{
  internal static class SolutionWideGlobals
  {
    public const string ProgIdOrigin = "JalneBex4";

    /// <summary>
    /// Indexing [0] throws if the assembly lacks AssemblyFileVersionAttribute, and this surfaces as
    /// a TypeInitializationException on first use of the class.
    /// </summary>
    private static readonly System.Version fileVersion =
      new System.Version(
        ((AssemblyFileVersionAttribute) Assembly.GetExecutingAssembly().GetCustomAttributes(typeof (AssemblyFileVersionAttribute), true)[0]).
          Version);

    public static readonly string ProductVersion = fileVersion.ToString(2);

    public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);

    public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);

    public static readonly string InternalProductNameWithoutVersion = "Quick Connect";

    public static readonly string ManufacturerName = @"Example Software, Inc.";

    /// <summary>
    /// Static fields initialize in textual order, so the fields this one reads must stay above it.
    /// </summary>
    public static readonly string InternalProductNameWithVersion =
      InternalProductNameWithoutVersion + " " + ProductVersion;

    public static readonly string RegistryFolderName = InternalProductNameWithVersion;
  }
}
