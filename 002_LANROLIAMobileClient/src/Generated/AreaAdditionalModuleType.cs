/*
 * Optional area module; None is zero and so the default.
 */
namespace LANROLIA.MobileClient.Generated
{
    public enum AreaAdditionalModuleType
    {
        None,
        FirstAiderOnly,
    }
}
