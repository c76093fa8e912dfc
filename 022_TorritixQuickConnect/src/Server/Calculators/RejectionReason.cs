/*
 * Reasons an operation may be rejected, with None for no rejection.
 */
namespace Torritix.QuickConnect.Server.Calculators
{
    public enum RejectionReason
    {
        None,
        NotMeetCriteria,
        UpToDate,
        CalculationError
    }
}
