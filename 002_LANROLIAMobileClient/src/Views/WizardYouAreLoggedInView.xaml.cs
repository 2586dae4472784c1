/*
 * Content view whose layout comes entirely from its compiled XAML; the constructor only loads it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WizardYouAreLoggedInView : ContentView
	{
        public WizardYouAreLoggedInView ()
		{
			InitializeComponent ();
		}
    }
}
