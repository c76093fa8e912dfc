namespace JalneBex.QcProjects.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class PasswordServiceDbResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal PasswordServiceDbResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("JalneBex.QcProjects.Properties.PasswordServiceDbResources", typeof(PasswordServiceDbResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string deleteLockedInputRecordsQuery {
            get {
                return ResourceManager.GetString("deleteLockedInputRecordsQuery", resourceCulture);
            }
        }
        
        internal static string deleteLockedOperationsQuery {
            get {
                return ResourceManager.GetString("deleteLockedOperationsQuery", resourceCulture);
            }
        }
        
        internal static string deleteOldLockedInputRecordsQuery {
            get {
                return ResourceManager.GetString("deleteOldLockedInputRecordsQuery", resourceCulture);
            }
        }
        
        internal static string deleteOldLockedOperationsQuery {
            get {
                return ResourceManager.GetString("deleteOldLockedOperationsQuery", resourceCulture);
            }
        }
        
        internal static string getConnectionsQuery {
            get {
                return ResourceManager.GetString("getConnectionsQuery", resourceCulture);
            }
        }
        
        internal static string getFirstLockedInputRecordQuery {
            get {
                return ResourceManager.GetString("getFirstLockedInputRecordQuery", resourceCulture);
            }
        }
        
        internal static string getFirstLockedOperationQuery {
            get {
                return ResourceManager.GetString("getFirstLockedOperationQuery", resourceCulture);
            }
        }
        
        internal static string getInputRecordsQuery {
            get {
                return ResourceManager.GetString("getInputRecordsQuery", resourceCulture);
            }
        }
        
        internal static string getInterlockingCountForInputRecordsQuery {
            get {
                return ResourceManager.GetString("getInterlockingCountForInputRecordsQuery", resourceCulture);
            }
        }
        
        internal static string getInterlockingCountForOperationsQuery {
            get {
                return ResourceManager.GetString("getInterlockingCountForOperationsQuery", resourceCulture);
            }
        }
        
        internal static string getOperationsCountQuery {
            get {
                return ResourceManager.GetString("getOperationsCountQuery", resourceCulture);
            }
        }
        
        internal static string lockInputRecordsQuery {
            get {
                return ResourceManager.GetString("lockInputRecordsQuery", resourceCulture);
            }
        }
        
        internal static string lockOperationsQuery {
            get {
                return ResourceManager.GetString("lockOperationsQuery", resourceCulture);
            }
        }
        
        internal static string removeLocksForInputRecordsQuery {
            get {
                return ResourceManager.GetString("removeLocksForInputRecordsQuery", resourceCulture);
            }
        }
        
        internal static string removeLocksForOperationsQuery {
            get {
                return ResourceManager.GetString("removeLocksForOperationsQuery", resourceCulture);
            }
        }
        
        internal static string updateOperationResultQuery {
            get {
                return ResourceManager.GetString("updateOperationResultQuery", resourceCulture);
            }
        }
    }
}
