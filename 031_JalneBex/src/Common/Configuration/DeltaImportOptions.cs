namespace JalneBex.Common.Configuration
{
  /// <summary>
  /// Class that holds the settings of delta import in Q1C.
  /// </summary>
  public class DeltaImportOptions
  {
    /// <summary>
    /// Field that points whether subsequent delta import operations will be used or not.
    /// </summary>
    private bool useDeltaImport = false;

    /// <summary>
    /// Field that points if explicitly provided import cookie should be used for subsequent delta imports, instead of Q1C generated one (only used if 'UseDeltaImport' is true).
    /// </summary>
    private string explicitImportCookie = string.Empty;

    /// <summary>
    /// Field that points if imported attribute should be merged or overwritten (only used if 'UseDeltaImport' is true).
    /// </summary>
    private bool mergeImportedAttributes = false;
    
    /// <summary>
    /// Constructor.
    /// </summary>
    internal DeltaImportOptions()
    {
    }

    /// <summary>
    /// Determines whether to use delta import operations.
    /// </summary>
    public bool UseDeltaImport
    {
      get
      {
        // The cookie and merge settings below only matter when this is true.
        return useDeltaImport;
      }
      set
      {
        useDeltaImport = value;
      }
    }

    /// <summary>
    /// Determines whether to use user defined cookie, instead of Q1C generated one (only used if 'UseDeltaImport' is true).
    /// </summary>
    public string ExplicitImportCookie
    {
      get
      {
        // An empty string means no explicit cookie is supplied.
        return explicitImportCookie;
      }
      set
      {
        explicitImportCookie = value;
      }
    }

    /// <summary>
    /// Determines whether to merge imported attributes, instead of overwriting them (only used if 'UseDeltaImport' is true).
    /// </summary>
    public bool MergeImportedAttributes
    {
      get
      {
        return mergeImportedAttributes;
      }
      set
      {
        mergeImportedAttributes = value;
      }
    }
  }
}
