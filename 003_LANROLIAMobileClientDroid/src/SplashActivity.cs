/*
 * Launcher activity shown with the splash theme that immediately starts MainActivity; NoHistory
 * keeps it off the back stack, so going back never returns to it.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace LANROLIA.MobileClient.Droid
{
    [Activity(Label = "First Aider",Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(typeof(MainActivity));
        }
    }
}
