/*
 * Engagement states; an unset value is zero, which reads as Declined.
 */
namespace LANROLIA.MobileClient.Generated
{
    public enum EngagementStatus
    {
        Declined,
        OnHisWay,
        CollectingUtilities,
        SiteReached,
    }
}
