using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Resources
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ValueDefinitions : ResourceDictionary
	{
		public ValueDefinitions ()
		{
			// Loads the sizes, margins and radii declared in the XAML.
			InitializeComponent ();
		}
	}
}
