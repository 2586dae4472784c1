/*
 * Two alarm states; Active is zero and so the default.
 */
namespace LANROLIA.MobileClient.Generated
{
    public enum AlarmStatus
    {
        Active,
        Finished,
    }
}
