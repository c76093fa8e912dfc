/*
 * Defines three database choices as enum values: new, join or take.
 */
namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Models {
    public enum DbOption {
        NewDb,
        JoinDb,
        TakeDb
    }
}
