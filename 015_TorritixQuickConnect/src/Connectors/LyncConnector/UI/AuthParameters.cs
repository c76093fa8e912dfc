namespace Torritix.QuickConnect.Connectors.LyncConnector.UI
{
    // FILE CONTAINS AUTH PARAMETERS NAMES AND HELPS TO DECREASE LENGTH OF COMMANDS IN CODE
    internal static class AuthParameters
    {
        /// <summary>
        /// These strings are the keys stored in the connection parameter collection, so renaming
        /// one orphans values that are already saved.
        /// </summary>
        public const string LyncUrl = "ServiceAPIUrl";
        public const string Login = "AdministratorLogin";
        public const string Password = "AdministratorPassword";
    }
}
