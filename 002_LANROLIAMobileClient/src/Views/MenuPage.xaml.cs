using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Resources;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    /// <summary>
    /// The flyout menu. Each entry opens its page, wrapped in a NavigationPage, as the flyout's
    /// detail page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        public const string TermsAndConditionsPageName = "TermsAndConditions";
        public const string PrivacyPolicyPageName = "PrivacyPolicy";

        protected ILogger ClassLog { get; } = Log.ForContext<MenuPage>();

        public MenuPage()
        {
            // Xamarin.Forms 5 refuses a flyout page without a title, and App assigns the flyout
            // before it calls Initialize.
            Title = AppResources.MenuPage_Title;

            InitializeComponent();

            BindingContext = this;
        }

        public ObservableCollection<MasterDetailPageMenuItem> MenuList { get; } = new ObservableCollection<MasterDetailPageMenuItem>();

        private ConfigurationManager.ConfigurationManager ConfigMgr => ConfigurationManager.ConfigurationManager.Instance;

        /// <summary>
        /// Fills the menu, in the order of App.EDetailNavigationPage, and follows the login state
        /// for the personal-info entry's text.
        /// </summary>
        public void Initialize()
        {
            MenuList.Clear();
            MenuList.Add(new MasterDetailPageMenuItem(App.EDetailNavigationPage.eMapPage, AppResources.MenuPage_Entry_CallHelp, () => new DetailPageCallHelp()));
            MenuList.Add(new MasterDetailPageMenuItem(App.EDetailNavigationPage.eFirstAiderStatus, AppResources.MenuPage_Entry_FA_Status, () => new DetailPageFAStatus()));
            MenuList.Add(new MasterDetailPageMenuItem(App.EDetailNavigationPage.ePersonalInfo, PersonalInfoEntryTitle, () => new DetailPagePersonalInfo()));
            MenuList.Add(new MasterDetailPageMenuItem(App.EDetailNavigationPage.eSettings, AppResources.MenuPage_Entry_Settings, () => new DetailPageSettings()));
            MenuList.Add(new MasterDetailPageMenuItem(App.EDetailNavigationPage.eHelp, AppResources.MenuPage_Entry_Help, () => new DetailPageHelp()));
            MenuList.Add(new MasterDetailPageMenuItem(App.EDetailNavigationPage.eTutorial, AppResources.MenuPage_Entry_Tutorial, CreateTutorialPage));
            MenuList.Add(new MasterDetailPageMenuItem(App.EDetailNavigationPage.eDonate, AppResources.MenuPage_Entry_Donate, () => new DetailPageDonate()));
            MenuList.Add(new MasterDetailPageMenuItem(App.EDetailNavigationPage.eTermsAndConditions, AppResources.MenuPage_Entry_TC, () => new HTMLDisplayPage(), TermsAndConditionsPageName));
            MenuList.Add(new MasterDetailPageMenuItem(App.EDetailNavigationPage.ePrivacyPolicy, AppResources.MenuPage_Entry_PrivacyPolicy, () => new HTMLDisplayPage(), PrivacyPolicyPageName));

            // Removing first keeps a single subscription if Initialize runs again.
            ConfigMgr.PropertyChanged -= OnConfigurationChanged;
            ConfigMgr.PropertyChanged += OnConfigurationChanged;
        }

        /// <summary>
        /// Shows the menu entry at the given index as the detail page and marks it as the selected
        /// entry. An index outside the menu is logged and ignored.
        /// </summary>
        public void SelectDetailPage(int index)
        {
            if (index < 0 || index >= MenuList.Count)
            {
                ClassLog.Error("No menu entry with index {Index}", index);
                return;
            }

            var entry = MenuList[index];
            ClassLog.Information("Showing detail page '{Entry}'", entry.Id);

            var page = entry.PageFactory();
            if (page is IMenuPage menuPage)
            {
                menuPage.Parameter = entry.Parameter;
                menuPage.Title = entry.Title;
            }

            for (int i = 0; i < MenuList.Count; i++)
            {
                MenuList[i].IsSelected = (i == index);
            }

            App.FlyoutPage.Detail = new NavigationPage(page);
            App.FlyoutPage.IsPresented = false;
        }

        /// <summary>
        /// The tutorial walks through the steps of the first-run setup again; finishing it returns
        /// to the home page.
        /// </summary>
        private Page CreateTutorialPage()
        {
            var platform = DependencyService.Get<IAppControlImpl>();
            var wizard = new WizardPage(() =>
            {
                // As on the first run: first aiders must be reachable in the background.
                if (ConfigMgr.DoHelpAsFirstAider)
                {
                    platform?.EnsurePermissions();
                }
                SelectDetailPage(MasterDetailPageMenuItem.HOME);
            }, true);
            wizard.Entries = FirstRunWizard.CreateEntries(platform);
            return wizard;
        }

        private string PersonalInfoEntryTitle =>
            ConfigMgr.LoginState == ConfigurationManager.ConfigurationManager.ELoginState.eLoggedIn
                ? AppResources.MenuPage_Entry_UserInfo
                : AppResources.MenuPage_Entry_Login;

        private void OnConfigurationChanged(object sender, PropertyChangedEventArgs e)
        {
            // The login state changes on the login task's thread; the menu is changed on the main
            // thread.
            if (e.PropertyName == "LoginState")
            {
                Device.BeginInvokeOnMainThread(() =>
                    MenuList[(int)App.EDetailNavigationPage.ePersonalInfo].Title = PersonalInfoEntryTitle);
            }
        }

        private void OnMenuItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is MasterDetailPageMenuItem entry)
            {
                SelectDetailPage(MenuList.IndexOf(entry));
            }

            // The ListView's own selection is not used: entries show their state through
            // IsSelected.
            MenuItemsListView.SelectedItem = null;
        }
    }
}
