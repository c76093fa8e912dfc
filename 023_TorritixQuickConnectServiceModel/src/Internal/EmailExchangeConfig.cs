namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public partial class EmailExchangeConfig : IEmailConfigBase
    {
    }
}
