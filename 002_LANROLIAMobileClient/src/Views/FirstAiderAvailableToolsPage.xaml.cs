/*
 * Lets a first aider mark which tools they carry in a modal page. The constructor takes the first
 * aider info from the app control singleton, or makes an empty one, and binds the page to itself.
 * On appearing, the page recolors the bar of the topmost modal navigation page. Each click handler
 * copies its button's Selected state into the matching flag on that info.
 */
using System.Linq;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Helpers;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstAiderAvailableToolsPage : ContentPage
    {
        private readonly FirstAiderInfo m_firstAiderInfo;

        protected ILogger ClassLog { get; } = Log.ForContext<FirstAiderAvailableToolsPage>();

        public FirstAiderAvailableToolsPage()
        {
            m_firstAiderInfo = AppControl.AppControl.Instance.FirstAider.Info;

            // if there is no entered first aider information, create a new object
            if (m_firstAiderInfo == null)
            {
                // A new object made here is held only by this page.
                m_firstAiderInfo = new FirstAiderInfo();
            }

            InitializeComponent();
            // Binding to the page itself lets the XAML reach the FirstAiderInfo property.
            BindingContext = this;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The newest modal on the flyout's stack is taken to be the NavigationPage hosting
            // this page.
            NavigationPage modalPage = App.FlyoutPage.Navigation.ModalStack.Last() as NavigationPage;
            modalPage.BarBackgroundColor = (Color) Xamarin.Forms.Application.Current.Resources["Color_Green_Dark"];
            modalPage.BarTextColor = (Color) Xamarin.Forms.Application.Current.Resources["Color_Text_OnGreen"];
        }


        public FirstAiderInfo FirstAiderInfo => m_firstAiderInfo;


        async void OnBack()
        {
            ClassLog.Information("available tools closed");
            // Pops only this modal and returns to the page beneath it.
            await Navigation.PopModalAsync(); // close the modal page
        }


        void OnEmergencyBoxClicked()
        {
            // Writing to the shared info keeps the choice once the page is closed.
            FirstAiderInfo.EmergencyBoxAvailable = btnEmergencyBox.Selected;
        }


        void OnO2Clicked()
        {
            FirstAiderInfo.O2Available = btnO2.Selected;
        }


        void OnLANROLIAClicked()
        {
            FirstAiderInfo.LANROLIAAvailable = btnLANROLIA.Selected;
        }
    }
}
