/*
 * Defines thirty-two counter names as static strings, each value spelled exactly like its field.
 * Twenty of them form Src/Tgt pairs. The other twelve form Provision/Update/Deprovision triples
 * across the ObjTo…, …RequestErrors, …edObj and …Errors groups.
 */
namespace JalneBex.ServiceModelPublic
{
  /// <summary>
  /// These are static readonly rather than const, so code in other assemblies reads the strings at
  /// run time instead of having them copied in at compile time. A changed value therefore reaches
  /// that code without rebuilding it.
  /// </summary>
  public static class QCCounterNames
  {
    public static readonly string ProcessedSrcObj = "ProcessedSrcObj";
    /// <summary>
    /// Spelled with a double c in both name and value, while ProcessedSrcObj above has one, so
    /// swapping Src for Tgt in that name does not produce this string.
    /// </summary>
    public static readonly string ProccessedTgtObj = "ProccessedTgtObj";
    public static readonly string SrcObjOutOfScope = "SrcObjOutOfScope";
    public static readonly string TgtObjOutOfScope = "TgtObjOutOfScope";
    public static readonly string MappedSrcObj = "MappedSrcObj";
    public static readonly string MappedTgtObj = "MappedTgtObj";
    public static readonly string NotMappedSrcObj = "NotMappedSrcObj";
    public static readonly string NotMappedTgtObj = "NotMappedTgtObj";
    public static readonly string SrcObjToMap = "SrcObjToMap";
    public static readonly string TgtObjToMap = "TgtObjToMap";
    public static readonly string SrcAmbiguities = "SrcAmbiguities";
    public static readonly string TgtAmbiguities = "TgtAmbiguities";
    public static readonly string SrcObjToUnmap = "SrcObjToUnmap";
    public static readonly string TgtObjToUnmap = "TgtObjToUnmap";
    public static readonly string ObjToProvision = "ObjToProvision";
    public static readonly string ObjToUpdate = "ObjToUpdate";
    public static readonly string ObjToDeprovision = "ObjToDeprovision";
    public static readonly string ProvisionRequestErrors = "ProvisionRequestErrors";
    public static readonly string UpdateRequestErrors = "UpdateRequestErrors";
    public static readonly string DeprovisionRequestErrors = "DeprovisionRequestErrors";
    public static readonly string SrcObjMappedThisRun = "SrcObjMappedThisRun";
    public static readonly string TgtObjMappedThisRun = "TgtObjMappedThisRun";
    public static readonly string SrcObjUnmappedThisRun = "SrcObjUnmappedThisRun";
    public static readonly string TgtObjUnmappedThisRun = "TgtObjUnmappedThisRun";
    public static readonly string ProvisionedObj = "ProvisionedObj";
    public static readonly string ProvisionErrors = "ProvisionErrors";
    public static readonly string UpdatedObj = "UpdatedObj";
    public static readonly string UpdateErrors = "UpdateErrors";
    public static readonly string DeprovisionedObj = "DeprovisionedObj";
    public static readonly string DeprovisionErrors = "DeprovisionErrors";
    /// <summary>
    /// This pair lists Tgt before Src, the reverse of every other Src/Tgt pair in this class.
    /// </summary>
    public static readonly string TgtImportObjectsArrangedFromDuplicates = "TgtImportObjectsArrangedFromDuplicates";
    public static readonly string SrcImportObjectsArrangedFromDuplicates = "SrcImportObjectsArrangedFromDuplicates";
  }
}
