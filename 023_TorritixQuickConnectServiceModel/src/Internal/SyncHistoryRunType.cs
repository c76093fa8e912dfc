namespace Torritix.QuickConnect.ServiceModel.Internal
{
}
