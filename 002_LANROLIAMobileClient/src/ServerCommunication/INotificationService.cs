/*
 * Exposes one read-only string token used for notifications.
 */
namespace LANROLIA.MobileClient.ServerCommunication
{
    public interface INotificationService
    {
        string Token { get; }
    }
}
