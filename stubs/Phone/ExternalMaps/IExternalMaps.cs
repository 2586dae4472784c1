// Stand-in for Plugin.ExternalMaps.Abstractions: the navigation call the app makes.
using System.Threading.Tasks;

namespace Plugin.ExternalMaps.Abstractions
{
    public enum NavigationType
    {
        Default,
        Driving,
        Walking
    }

    public interface IExternalMaps
    {
        /// <summary>
        /// Opens the phone's navigation app with a route to the place; false when the place is no position.
        /// </summary>
        Task<bool> NavigateTo(string name, double latitude, double longitude, NavigationType navigationType = NavigationType.Default);
    }
}
