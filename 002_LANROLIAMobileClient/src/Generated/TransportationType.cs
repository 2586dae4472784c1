/*
 * Travel modes; ByFoot is zero, so it is the default.
 */
namespace LANROLIA.MobileClient.Generated
{
    public enum TransportationType
    {
        ByFoot,
        Bike,
        Car,
    }
}
