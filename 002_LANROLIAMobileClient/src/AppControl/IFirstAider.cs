namespace LANROLIA.MobileClient.AppControl
{
    /// <summary>
    /// Read-only view of this device's first aider; the alarm handling is on IFirstAiderControl.
    /// </summary>
    public interface IFirstAider
    {
        FirstAiderInfo Info { get; }
    }
}
