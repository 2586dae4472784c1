/*
 * Code-behind for a modal page that shows application info and database sync status, with its XAML
 * bound to the page itself. The constructor reads the application info once from the AppControl
 * singleton. The bound properties read that info or the sync manager singleton each time they are
 * read. When the page appears it recolours the hosting navigation bar, and its tap handlers close
 * the modal or open URLs through the system launcher.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using LANROLIA.MobileClient.AppControl;
using Serilog;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    /// <summary>
    /// App info page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        private readonly ApplicationInfo m_appInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        public AboutPage()
        {
            // Assigned before the binding context is set, so the first binding pass already finds
            // AppInfo filled.
            m_appInfo = AppControl.AppControl.Instance.GetApplicationInfo();
            InitializeComponent();
            // The page is its own binding source, and these getters raise no change notifications,
            // so the values shown are those read when bindings evaluate.
            BindingContext = this;
        }

        /// <summary>
        /// Gets product info.
        /// </summary>
        public ApplicationInfo AppInfo
        {
            get
            {
                return m_appInfo;
            }
        }

        /// <summary>
        /// Gets product version info.
        /// </summary>
        public string Version
        {
            get
            {
                string strBuild = string.Empty;
                // strBuild is empty, so the result is just AppInfo.Version as text.
                return $"{AppInfo.Version}{strBuild}";
            }
        }

        public string LastSync
        {
            get
            {
                // While a sync runs, a localized in-progress text replaces the timestamp.
                if(SyncManager.DBSyncInProgress)
                {
                    return LANROLIA.MobileClient.Resources.AppResources.About_LastSyncInProgress;
                }
                return SyncManager.LastSyncRun.ToString(CultureInfo.CurrentCulture);
            }
        }

        public DBSynchronisationManager SyncManager { get => DBSynchronisationManager.Instance; }

        /// <summary>
        /// Xamarin.Forms lifecycle methods
        /// On apperaing => event raised
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Takes the topmost modal page of the app's flyout page, expected to be the
            // NavigationPage hosting this page.
            var page = App.FlyoutPage.Navigation.ModalStack.Last() as NavigationPage;

            page.BarBackgroundColor = (Color)Application.Current.Resources["Color_Grey_Dark"];
            page.BarTextColor = (Color)Application.Current.Resources["Color_Text_OnWhite"];
        }

        /// <summary>
        /// Xamarin.Forms lifecycle methods
        /// On back button pressed => event raised
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Returning false lets the default back navigation proceed; true would cancel it.
            return false;
        }

        private async void OnClose(object sender, EventArgs e)
        {
            // Removes the modal this page was pushed in.
            await Navigation.PopModalAsync();
        }

        private async void OnAppURLTapped(object sender, EventArgs e)
        {
            await Launcher.OpenAsync(AppInfo.AppURL);
        }

        private async void OnCompanyURLTapped(object sender, EventArgs e)
        {
            await Launcher.OpenAsync(AppInfo.CompanyURL);
        }

        private async void OnSupportedURLTapped(object sender, EventArgs e)
        {
            // Uses a localized resource URL rather than one from AppInfo.
            await Launcher.OpenAsync(LANROLIA.MobileClient.Resources.AppResources.About_SupportedURL);
        }
        private async void OnManagementURLTapped(object sender, EventArgs e)
        {
            await Launcher.OpenAsync(LANROLIA.MobileClient.Resources.AppResources.About_ManagementSiteURL);
        }
    }
}
