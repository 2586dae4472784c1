/*
 * Distinguishes event from facility areas; Event is the default value.
 */
namespace LANROLIA.MobileClient.Generated
{
    public enum AreaType
    {
        Event,
        Facility,
    }
}
