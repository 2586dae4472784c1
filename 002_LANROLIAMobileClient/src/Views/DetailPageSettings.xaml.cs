/*
 * Settings page shown as the flyout's detail. Each time it appears it recolors the shared
 * navigation bar from app resources. Its handlers open the test or advanced settings pages as
 * modals. The hardware back button switches the detail back to the home menu item instead of
 * navigating back.
 */
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPageSettings : ContentPage
    {
        protected ILogger ClassLog { get; } = Log.ForContext<DetailPageSettings>();

        public DetailPageSettings()
        {
            InitializeComponent();
            // Binding to the page itself lets the XAML bindings resolve against this page's own
            // members.
            BindingContext = this;
        }

        #region Event handlers
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The bar colors are set only when the detail is a NavigationPage; otherwise the bar
            // is left unchanged.
            if (App.FlyoutPage.Detail is NavigationPage navigationPage)
            {
                navigationPage.BarBackgroundColor = (Color) Application.Current.Resources["Color_Grey_Dark"];
                navigationPage.BarTextColor = (Color) Application.Current.Resources["Color_Text_OnWhite"];
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        async void OnTestSettings()
        {
            ClassLog.Information("test settings clicked");
            // Wrapping the page in a new NavigationPage gives the modal its own bar and navigation
            // stack.
            await Navigation.PushModalAsync(new NavigationPage(new TestSettingsPage()));
        }

        async void OnAdvancedSettings()
        {
            ClassLog.Information("advanced settings clicked");
            await Navigation.PushModalAsync(new NavigationPage(new AdvancedSettingsPage()));
        }

        protected override bool OnBackButtonPressed()
        {
            App.MenuPage.SelectDetailPage(MasterDetailPageMenuItem.HOME);
            // Returning true consumes the back press, so the default back navigation does not also
            // run.
            return true;
        }
        #endregion
    }
}
