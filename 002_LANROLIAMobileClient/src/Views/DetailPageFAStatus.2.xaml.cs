using LANROLIA.Common.DB;
using LANROLIA.Common.POCO;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.Interfaces;
using LANROLIA.MobileClient.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPageFAStatus : ContentPage
    {
    }
}
