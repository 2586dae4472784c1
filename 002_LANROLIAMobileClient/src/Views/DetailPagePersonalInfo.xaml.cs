/*
 * Shows one of three child views inside the CurrentPersonalInfo container, chosen by the
 * configuration singleton's LoginState: a login/register view when logged out, a pending view
 * while logging in, and an edit view when logged in. While the page is visible it listens to the
 * singleton's PropertyChanged and rebuilds the child whenever LoginState changes, then stops
 * listening when it disappears. Children implementing IManagedContentView are told when they
 * appear and disappear. Pressing back switches the menu to the home page.
 */
using System.Linq;
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANROLIA.Common.ViewHelpers;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPagePersonalInfo : ContentPage
    {
        public DetailPagePersonalInfo()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this page's own members.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (App.FlyoutPage.Detail is NavigationPage NavPage)
            {
                // Resources defined in App.xaml cannot include dynamic resources
                // Therefore, we need to redefine these colours on the code-behind
                NavPage.BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["Color_Green_Dark"];
                NavPage.BarTextColor = (Color)Xamarin.Forms.Application.Current.Resources["Color_Text_OnGreen"];
            }

            // Removing before adding keeps exactly one subscription if OnAppearing runs again
            // without OnDisappearing, so one LoginState change triggers one rebuild.
            ConfigurationManager.ConfigurationManager.Instance.PropertyChanged -= OnConfigurationChanged;
            ConfigurationManager.ConfigurationManager.Instance.PropertyChanged += OnConfigurationChanged;

            SetContent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Only index 0 is checked because SetContent swaps a single child at that position.
            if (CurrentPersonalInfo.Children.Any())
            {
                if (CurrentPersonalInfo.Children[0] is IManagedContentView managedContentView)
                {
                    managedContentView.OnViewDisappeared();
                }
            }

            ConfigurationManager.ConfigurationManager.Instance.PropertyChanged -= OnConfigurationChanged;
        }

        private void OnConfigurationChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LoginState")
            {
                SetContent();
            }
        }

        protected void SetContent()
        {
            // PropertyChanged is raised on whichever thread changed LoginState, and the visual
            // tree must be changed on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (CurrentPersonalInfo.Children.Any())
                {
                    // The outgoing view is notified before it is removed, so it can react while
                    // still attached.
                    if (CurrentPersonalInfo.Children[0] is IManagedContentView previousContentView)
                    {
                        previousContentView.OnViewDisappeared();
                    }

                    CurrentPersonalInfo.Children.RemoveAt(0);
                }

                switch (ConfigurationManager.ConfigurationManager.Instance.LoginState)
                {
                    case ConfigurationManager.ConfigurationManager.ELoginState.eLoggedOut:
                        CurrentPersonalInfo.Children.Add(new DetailPagePersonalInfoLoginRegister(true));
                        break;

                    case ConfigurationManager.ConfigurationManager.ELoginState.eLoggingIn:
                        CurrentPersonalInfo.Children.Add(new DetailPagePersonalInfoLoginPending());
                        break;

                    case ConfigurationManager.ConfigurationManager.ELoginState.eLoggedIn:
                        CurrentPersonalInfo.Children.Add(new DetailPagePersonalInfoEdit());
                        break;
                }

                // The new view gets OnViewAppeared only after it is in the tree.
                if (CurrentPersonalInfo.Children[0] is IManagedContentView managedContentView)
                {
                    managedContentView.OnViewAppeared();
                }
            });
        }

        protected override bool OnBackButtonPressed()
        {
            App.MenuPage.SelectDetailPage(MasterDetailPageMenuItem.HOME);
            // Returning true consumes the back press, so the page is not popped and the app is not
            // closed.
            return true;
        }
    }
}
