using System.IO;
using System.Threading.Tasks;

namespace LANROLIA.MobileClient.AppControl
{
    /// <summary>
    /// Platform services AppControl needs; the platform registers its implementation with the
    /// DependencyService.
    /// </summary>
    public interface IAppControlImpl
    {
        void BringMainActivityToFront();

        AppControlWakeLock CreateWakeLock();

        /// <summary>
        /// Null when the asset does not exist.
        /// </summary>
        Stream GetAssetStream(string filename);

        /// <summary>
        /// Whether the app may keep running in the background (battery optimisation exemption).
        /// </summary>
        Task<bool> CheckPermissions();

        Task<bool> EnsurePermissions();

        ApplicationInfo GetApplicationInfo();
    }
}
