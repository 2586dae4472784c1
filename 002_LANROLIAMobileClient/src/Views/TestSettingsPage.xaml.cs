/*
 * Code-behind for a test settings page that binds to itself, so the XAML view reads and writes the
 * email text, validity flag and email pattern exposed here. The command handlers act on that
 * state: OnAddToTestGroup sends the entered email together with the device's notification token to
 * the server, and reports the outcome in a toast. The other handlers push the registrations or
 * members pages onto the page's navigation stack, or close the modal. On appearing, it recolours
 * the bar of the topmost modal navigation page.
 */
using Acr.UserDialogs;
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.ServerCommunication;
using Serilog;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestSettingsPage : ContentPage
    {
        #region Properties and Locals

        /// <summary>
        /// Logger tagged with this page type, so every entry carries its source context.
        /// </summary>
        protected ILogger ClassLog { get; } = Log.ForContext<TestSettingsPage>();

        /// <summary>
        /// Reads the shared singleton on every access; nothing is cached here.
        /// </summary>
        public ConfigurationManager.ConfigurationManager ConfigMgr
        {
            get { return ConfigurationManager.ConfigurationManager.Instance; }
        }

        private string m_addMeToTestGroupName;

        public const string AddMeToTestGroupNamePropertyName = "AddMeToTestGroupName";

        /// <summary>
        /// The setter ignores unchanged values, so bound views only refresh on a real change; the
        /// name constant must match the property name or the binding will not update.
        /// </summary>
        public string AddMeToTestGroupName
        {
            get
            {
                return m_addMeToTestGroupName;
            }

            set
            {
                if (m_addMeToTestGroupName == value)
                {
                    return;
                }

                m_addMeToTestGroupName = value;
                OnPropertyChanged(AddMeToTestGroupNamePropertyName);
            }
        }

        private bool m_emailValid;

        public const string EmailValidPropertyName = "EmailValid";

        /// <summary>
        /// Acts as the gate for OnAddToTestGroup: while false, the subscription request is never
        /// sent.
        /// </summary>
        public bool EmailValid
        {
            get
            {
                return m_emailValid;
            }

            set
            {
                if (m_emailValid == value)
                {
                    return;
                }

                m_emailValid = value;
                OnPropertyChanged(EmailValidPropertyName);
            }
        }

        /// <summary>
        /// Pattern handed to the view for email validation; the final label must be 2 to 17 letters
        /// or digits.
        /// </summary>
        public String EmailRegex
        {
            get
            {
                return "^([0-9a-zA-Z]([\\+\\-_\\.][0-9a-zA-Z]+)*)+@(([0-9a-zA-Z][-\\w]*[0-9a-zA-Z]*\\.)+[a-zA-Z0-9]{2,17})$";
            }
        }

        #endregion

        #region Init

        public TestSettingsPage()
        {
            InitializeComponent();

            // Binding to the page itself lets the XAML resolve the properties above without a
            // separate view model.
            BindingContext = this;
        }

        #endregion

        #region Event Handler Overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Takes the last page on the flyout's modal stack; if that stack is empty or its last
            // page is not a NavigationPage, the bar colours are left unchanged.
            var navPage = App.FlyoutPage.Navigation.ModalStack.LastOrDefault() as NavigationPage;
            if (navPage != null)
            {
                // The casts throw if either resource key is missing or does not hold a Color.
                navPage.BarBackgroundColor = (Color)Application.Current.Resources["Color_Grey_Dark"];
                navPage.BarTextColor = (Color)Application.Current.Resources["Color_Text_OnWhite"];
            }
        }
        #endregion

        #region Commands

        private async void OnAddToTestGroup()
        {
            // Returns silently, with no message shown to the user.
            if (!EmailValid)
            {
                return;
            }

            // The loading overlay is disposed when the using block ends, including on the early
            // return after a failure.
            using (UserDialogs.Instance.Loading(AppResources.TestSettings_Progress_RegisteringToTestGroup))
            {

                var testgroupRegistration = new TestGroupSubscriptionProxy()
                {
                    OwnerEmail = AddMeToTestGroupName,
                    NotificationId = ServerCommunicationManager.Instance.Token
                };

                ClassLog.Debug("Try to suscribe to test testgroup: Mail={Mail}", AddMeToTestGroupName);
                var result = await ServerCommunicationManager.Instance.TestGroupSubscriptionService.Post(testgroupRegistration);
                // A result of 0 counts as failure; any other value is reported as success.
                if (result == 0)
                {
                    ClassLog.Information("Failed to subscribe to '{Subscription}'", AddMeToTestGroupName);

                    UserDialogs.Instance.Toast(String.Format(AppResources.TestSettings_AddToTestGroup_Toast_Failed, AddMeToTestGroupName), TimeSpan.FromSeconds(2));
                    return;
                }

                ClassLog.Information("Successfully subscribed to '{Subscription}'", AddMeToTestGroupName);
                UserDialogs.Instance.Toast(String.Format(AppResources.TestSettings_AddToTestGroup_Toast_Success, AddMeToTestGroupName), TimeSpan.FromSeconds(2));
            }
        }

        private async void OnRegistrations()
        {
            ClassLog.Information("show registrations");
            // Pushes within this page's own navigation stack, so the new page stays inside the
            // modal.
            await Navigation.PushAsync(new TestSettingsGroupRegistrations());
        }

        private async void OnMembers()
        {
            ClassLog.Information("show registrations");
            await Navigation.PushAsync(new TestSettingsGroupMembers());
        }


        private async void OnBack()
        {
            ClassLog.Information("test settings closed");
            // Closes the whole modal and returns to the page beneath it.
            await Navigation.PopModalAsync();
        }

        #endregion
    }
}
