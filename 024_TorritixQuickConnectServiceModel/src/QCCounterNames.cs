namespace Torritix.QuickConnect.ServiceModelPublic
{
    // Counter names available within the Quick Connect Service Public Interface
    public static class QCCounterNames
    {
        // The total amount of objects processed  at source side of synchronization rule.
        public static readonly string ProcessedSrcObj = "ProcessedSrcObj";
        // The total amount of objects processed at target side of synchronization rule.
        public static readonly string ProccessedTgtObj = "ProccessedTgtObj";
        // The total amount of objects that didnt match source entry filter.
        public static readonly string SrcObjOutOfScope = "SrcObjOutOfScope";
        // The total amount of objects that didnt match target entry filter.
        public static readonly string TgtObjOutOfScope = "TgtObjOutOfScope";
        // The total amount of objects that existed in mapping table and were updated on source side of synchronization rule
        public static readonly string MappedSrcObj = "MappedSrcObj";
        // The total amount of objects that do existed in mapping table and were updated on target side of synchronization rule
        public static readonly string MappedTgtObj = "MappedTgtObj";
        // The total amount of objects that did NOT exist in mapping table and didnt match any entry on target side
        public static readonly string NotMappedSrcObj = "NotMappedSrcObj";
        // The total amount of objects that did NOT exist in mapping table and didnt match any entry on source side
        public static readonly string NotMappedTgtObj = "NotMappedTgtObj";
        // The total amount of objects that did NOT exist in mapping table and where matched to other object from different connection in order other entries mapping to be completed 
        public static readonly string SrcObjToMap = "SrcObjToMap";
        // The total amount of objects that did NOT exist in mapping table and where matched to other object from different connection in order other entries mapping to be completed 
        public static readonly string TgtObjToMap = "TgtObjToMap";
        // The total amount of objects that did NOT exist in mapping table and where matched to multiple objects from source connection
        public static readonly string SrcAmbiguities = "SrcAmbiguities";
        // The total amount of objects that did NOT exist in mapping table and where matched to multiple objects from target connection
        public static readonly string TgtAmbiguities = "TgtAmbiguities";
        // The total amount of objects from source connection exist on mapping table but out of the rule scope (source connection removed from mapping)
        public static readonly string SrcObjToUnmap = "SrcObjToUnmap";
        // The total amount of objects from target connection exist on mapping table but out of the rule scope (target connection removed from mapping)
        public static readonly string TgtObjToUnmap = "TgtObjToUnmap";

        // Amount of object to provision
        public static readonly string ObjToProvision = "ObjToProvision";
        // Amount of object to update
        public static readonly string ObjToUpdate = "ObjToUpdate";
        // Amount of objects to deprovision
        public static readonly string ObjToDeprovision = "ObjToDeprovision";

        // Amount of provision requests errors
        public static readonly string ProvisionRequestErrors = "ProvisionRequestErrors";
        // Amount of update requests errors
        public static readonly string UpdateRequestErrors = "UpdateRequestErrors";
        // Amount of deprovision requests errors
        public static readonly string DeprovisionRequestErrors = "DeprovisionRequestErrors";

        // For Import Statistics
        public static readonly string SrcObjMappedThisRun = "SrcObjMappedThisRun";
        public static readonly string TgtObjMappedThisRun = "TgtObjMappedThisRun";
        public static readonly string SrcObjUnmappedThisRun = "SrcObjUnmappedThisRun";
        public static readonly string TgtObjUnmappedThisRun = "TgtObjUnmappedThisRun";

        // For Provisioning Statistics
        public static readonly string ProvisionedObj = "ProvisionedObj";
        public static readonly string ProvisionErrors = "ProvisionErrors";
        public static readonly string UpdatedObj = "UpdatedObj";
        public static readonly string UpdateErrors = "UpdateErrors";
        public static readonly string DeprovisionedObj = "DeprovisionedObj";
        public static readonly string DeprovisionErrors = "DeprovisionErrors";

        //
        //  Quick Connect workflow trio counters
        //
        public static readonly string TgtImportObjectsArrangedFromDuplicates = "TgtImportObjectsArrangedFromDuplicates";
        public static readonly string SrcImportObjectsArrangedFromDuplicates = "SrcImportObjectsArrangedFromDuplicates";
    }
}
