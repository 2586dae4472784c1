// Stand-in for Microsoft.AppCenter.Analytics: the service type the app starts.
namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Usage analytics; started like any App Center service, it collects nothing here.
    /// </summary>
    public class Analytics : AppCenterService
    {
        protected Analytics()
        {
        }
    }
}
