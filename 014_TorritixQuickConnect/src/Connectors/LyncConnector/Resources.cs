namespace Torritix.QuickConnect.Connectors.LyncConnector
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The connector's strings and its schema (LyncSchema: the classes and attributes, as
    /// XmlSerializer writes a List&lt;LyncClassSchema&gt;), from Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Torritix.QuickConnect.Connectors.LyncConnector.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }

        internal static string LyncSchema { get { return Get("LyncSchema"); } }
        internal static string Text_ConnectionComputerNameNotSpecified { get { return Get("Text_ConnectionComputerNameNotSpecified"); } }
        internal static string Text_ConnectionUsernameOrPasswordNotSpecified { get { return Get("Text_ConnectionUsernameOrPasswordNotSpecified"); } }
        internal static string Text_CreateUserIdenityNotSpecified { get { return Get("Text_CreateUserIdenityNotSpecified"); } }
        internal static string Text_CreateUserRequiredAttributesNotSpecified { get { return Get("Text_CreateUserRequiredAttributesNotSpecified"); } }
        internal static string Text_PolicyIdentityNotSpecified { get { return Get("Text_PolicyIdentityNotSpecified"); } }
        internal static string Text_PolicyNotFoundFormat { get { return Get("Text_PolicyNotFoundFormat"); } }
        internal static string Text_UnknownObjectTypeFormat { get { return Get("Text_UnknownObjectTypeFormat"); } }
        internal static string Text_UserIdentityNotSpecified { get { return Get("Text_UserIdentityNotSpecified"); } }
        internal static string Text_UserNotFoundFormat { get { return Get("Text_UserNotFoundFormat"); } }
    }
}
