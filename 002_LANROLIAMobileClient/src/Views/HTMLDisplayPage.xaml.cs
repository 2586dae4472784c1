/*
 * Hosts an HTML display view whose content is chosen by page name, and runs either as a modal
 * dialog or as a detail page of the flyout menu. The dialog flag is fixed at construction and
 * decides whether back and close pop the modal or return to the home menu entry. On appearing, the
 * page recolors the bar of the topmost modal navigation page, or else of the flyout detail page.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HTMLDisplayPage : ContentPage, IMenuPage
    {
        /// <summary>
        /// True means the page is shown modally, so back and close must not switch the flyout
        /// detail page.
        /// </summary>
        readonly bool m_useInDialogMode;

        public HTMLDisplayPage () : this (false)
        {
            
        }
        
        public HTMLDisplayPage(bool useInDialogMode)
        {
            m_useInDialogMode = useInDialogMode;
            
            InitializeComponent();

            BindingContext = this;
        }

        public string PageName 
        {
            get => DisplayView.PageName;
            set => DisplayView.PageName = value;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The modal stack is checked first, so an open dialog gets the green bar rather than
            // the detail page behind it.
            NavigationPage navigationPage = App.FlyoutPage.Navigation.ModalStack.LastOrDefault() as NavigationPage;
            if ( navigationPage == null )
                navigationPage = App.FlyoutPage.Detail as NavigationPage;

            if ( navigationPage != null )
            {
                navigationPage.BarBackgroundColor = (Color)Application.Current.Resources["Color_Green_Dark"];
                navigationPage.BarTextColor = (Color)Application.Current.Resources["Color_Text_OnGreen"];
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false leaves back to the default handling, which closes the modal dialog.
            if ( m_useInDialogMode )
                return false;
            
            // Outside dialog mode, back goes to the home entry, and returning true marks the press
            // as handled.
            App.MenuPage.SelectDetailPage(MasterDetailPageMenuItem.HOME);
            return true;
        }

        public string Parameter
        {
            get => PageName;
            set => PageName = value;
        }

        async void OnClose(object sender, EventArgs e)
        {
            if (m_useInDialogMode)
                await Navigation.PopModalAsync();
            else
                OnBackButtonPressed();
        }
    } 
}
