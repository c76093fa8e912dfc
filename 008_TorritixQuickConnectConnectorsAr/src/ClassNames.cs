namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    internal static class ClassNames
    {
        public const string builtinDomain = "builtinDomain";
        public const string computer = "computer";
        public const string contact = "contact";
        public const string container = "container";
        public const string domainDNS = "domainDNS";
        public const string group = "group";
        public const string infrastructureUpdate = "infrastructureUpdate";
        public const string msExchSystemObjectsContainer = "msExchSystemObjectsContainer";
        public const string organization = "organization";
        public const string organizationalUnit = "organizationalUnit";
        public const string printQueue = "printQueue";
        public const string publicFolder = "publicFolder";
        public const string serviceConnectionPoint = "serviceConnectionPoint";
        public const string user = "user";
        public const string volume = "volume";
    }
}
