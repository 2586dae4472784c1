/*
 * Four alarm kinds; Heart is zero and so the default.
 */
namespace LANROLIA.MobileClient.Generated
{
    public enum AlarmType
    {
        Heart,
        Traffic,
        Dive,
        Emergency,
    }
}
