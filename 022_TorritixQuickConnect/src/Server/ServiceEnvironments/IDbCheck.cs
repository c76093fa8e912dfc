/*
 * Runs a check that returns a bool, with Message for accompanying text.
 */
namespace Torritix.QuickConnect.Server.ServiceEnvironments
{
    interface IDbCheck
    {
        bool Check();
        string Message { get; }
    }
}
