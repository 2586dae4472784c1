/*
 * Shows a page for calling first aiders only. The user confirms with a slide gesture, which starts
 * a rescue call only when a data connection exists. The page is its own binding source. It resizes
 * a cross graphic whenever it gets a new size, and turns the navigation bar red while visible. The
 * back button is handled here and switches the app's main page to the help-request page.
 */
using System;
using Acr.UserDialogs;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.TelephonyManagement;
using MasterDetails.Controls;
using LANROLIA.MobileClient.Resources;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPageCallFirstAiders : ContentPage
    {
        #region Private fields

        private readonly ILogger ClassLog = Log.ForContext<DetailPageCallFirstAiders>();

        #endregion

        #region Constructor

        public DetailPageCallFirstAiders()
        {
            InitializeComponent();
            // Binding to the page itself lets XAML reach CrossSize, CrossBarWidth and the two
            // singleton accessors without a separate view model.
            BindingContext = this;
        }

        #endregion

        #region Properties

        public AppControl.AppControl ApplicationControl => AppControl.AppControl.Instance;
        public ConfigurationManager.ConfigurationManager ConfigMgr => ConfigurationManager.ConfigurationManager.Instance;

        private double m_crossSize = 0;
        public double CrossSize
        {
            get { return m_crossSize; }
            set
            {
                // Skipping equal values avoids raising PropertyChanged on every size allocation
                // when nothing changed.
                if(m_crossSize == value) return;
                m_crossSize = value;
                OnPropertyChanged(CrossSizePropertyName);
            }
        }
        public const string CrossSizePropertyName = "CrossSize";

        private double m_crossBarWidth = 0;
        public double CrossBarWidth
        {
            get { return m_crossBarWidth; }
            set
            {
                if(m_crossBarWidth == value) return;
                m_crossBarWidth = value;
                OnPropertyChanged(CrossBarWidthPropertyName);
            }
        }
        public const string CrossBarWidthPropertyName = "CrossBarWidth";

        #endregion

        #region Page overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The colours are changed only when the flyout detail is a NavigationPage; any other
            // detail page keeps its bar as it is.
            if(App.FlyoutPage.Detail is NavigationPage navPage)
            {
                navPage.BarBackgroundColor = (Color) App.Current.Resources["Color_Red_Light2"];
                navPage.BarTextColor = (Color) App.Current.Resources["Color_Text_OnRed"];
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            const double divHeight = 1.7;
            // This uses the Height and Width properties, not the parameters. For a 400x800 page,
            // boundByHeight is 800/1.7 ≈ 470.6 and boundByWidth is 380. CrossSize is therefore 380
            // and CrossBarWidth is 95.
            double boundByHeight = Height / divHeight;
            double boundByWidth = Width - 20;

            CrossSize = Math.Min(boundByHeight, boundByWidth);
            CrossBarWidth = CrossSize * 0.25;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        #endregion

        #region Event handling

        private void OnSlideRightCompleted(object sender, EventArgs e)
        {
            // With no data connection, a three-second toast is shown and no rescue call is made.
            if (!TelephonyManagement.TelephonyControl.Instance.NetworkState.HasDataConnection)
            {
                UserDialogs.Instance.Toast(AppResources.CallHelp_NoNetworkConnection, TimeSpan.FromSeconds(3));
                return;
            }

            ClassLog.Information($"!!! Calling help for: first aiders only !!!");

            // Emergency alarm type together with the state that restricts the call to first
            // aiders.
            ApplicationControl.CallRescue(ConfigurationManager.ConfigurationManager.EAlarmType.eEmergency, ConfigurationManager.ConfigurationManager.EFirstAiderState.eOnlyFirstAidersCalled);
        }

        private void OnBack()
        {
            ClassLog.Information($"Going back");

            ApplicationControl.ChangeCurrentDisplayedMainPage(AppControl.AppControl.MainPageState.RequestHelp);
        }

        protected override bool OnBackButtonPressed()
        {
            OnBack();
            // Returning true consumes the hardware back press, so the page is not popped; OnBack
            // does the navigation instead.
            return true;
        }

        #endregion
    }
}
