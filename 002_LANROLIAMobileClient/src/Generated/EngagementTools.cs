namespace LANROLIA.MobileClient.Generated
{
    /// <summary>
    /// Values are powers of two and combine as flags, e.g. EmergencyBox|LANROLIA equals 5.
    /// </summary>
    public enum EngagementTools
    {
        NoTool = 0,
        EmergencyBox = 1,
        O2 = 2,
        LANROLIA = 4,
    }
}
